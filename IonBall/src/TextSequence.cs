/*
 * Builds and scrolls a vertical column of word-wrapped text entries. AddText wraps each entry to
 * the boundary width and stacks it below the earlier ones as a SequenceText. It also moves the end
 * position so the whole column clears the screen. Update interpolates the position from start to
 * end over the scroll time, and Draw renders every entry relative to that position inside the
 * boundary, using a uniform fade component.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    /// <summary>
    /// Read-only record of one entry: its font, wrapped text, an offset whose Y already includes
    /// the height of the entries above it, a centring flag and a scale.
    /// </summary>
    class SequenceText
    {
        private SpriteFont m_Font;
        private String m_Text;
        private Vector2 m_Offset;
        private bool m_Centre;
        private Vector2 m_Scale;

        public SequenceText (SpriteFont font, String text, Vector2 offset, bool centre, Vector2 scale)
        {
            m_Font = font;
            m_Text = text;
            m_Offset = offset;
            m_Centre = centre;
            m_Scale = scale;
        }

        public SpriteFont Font { get { return m_Font; } }
        public String Text { get { return m_Text; } }
        public Vector2 Offset { get { return m_Offset; } }
        public bool Centre { get { return m_Centre; } }
        public Vector2 Scale { get { return m_Scale; } }
    }


    public class TextSequence
    {
        private Vector2 m_Position;
        private Vector2 m_StartPosition;
        private Vector2 m_EndPosition;
        private float m_UnitTime;

        /// <summary>
        /// Running total height of all added entries, used as the next entry's Y offset.
        /// </summary>
        private int m_SequenceHeight;

        private double m_ScrollTime;
        private double m_ScrollTimer;

        private Rectangle m_Boundary;

        private List<SequenceText> m_SequenceText;

        public TextSequence (Vector2 startPosition, double scrollTime, Rectangle boundary)
        {
            m_StartPosition = startPosition;
            m_ScrollTime = scrollTime;
            m_Boundary = boundary;
            m_SequenceText = new List<SequenceText>();
            m_SequenceHeight = 0;
        }

        /// <summary>
        /// Scroll progress from 0 to 1, clamped at 1 once the scroll time has passed.
        /// </summary>
        public float UnitTime { get { return m_UnitTime; } }

        /// <summary>
        /// Adds a plain, unscaled entry with no extra offset.
        /// </summary>
        public void AddText (SpriteFont font, String text, bool centre)
        {
            AddText(font, text, Vector2.Zero, centre, false);
        }

        public void AddText(SpriteFont font, String text, Vector2 offset, bool centre, bool title)
        {
            int stringSize = 0;
            int totalSize = 0;
            string inputString = String.Empty;


            
            // Greedy wrap: the running width sums word widths only, not spaces. When a word pushes
            // the width past the boundary, a line break goes before that word and the count
            // restarts at its width. A first word wider than the boundary gets a leading break,
            // and every word keeps a trailing space.
            foreach (var stringChunk in text.Split(' '))
            {
                stringSize += (int)font.MeasureString(stringChunk).X;

                if (stringSize > m_Boundary.Width)
                {
                    inputString = inputString + Environment.NewLine + stringChunk + " ";
                    stringSize = (int)font.MeasureString(stringChunk).X;
                }
                else
                {
                    inputString = inputString + stringChunk + " ";
                }
                totalSize += stringChunk.Length;
            }

            Vector2 scale = Vector2.One;

            // Titles draw at 1.25 times normal size.
            if (title)
            {
                scale.X = 1.25f;
                scale.Y = 1.25f;
            }
            
            // The entry is placed with its unscaled offset, but the offset is scaled before it is
            // added to the height.
            SequenceText t_Item = new SequenceText(font, inputString, new Vector2(offset.X, m_SequenceHeight + offset.Y), centre, scale);
            m_SequenceText.Add(t_Item);

            offset *= scale;

            // For example, a title with offset Y 20 and text 30 high adds (int)(30 × 1.25) = 37
            // plus 25, so the next entry starts 62 lower.
            int t_Height = (int)(font.MeasureString(inputString).Y * scale.Y);
            
            m_SequenceHeight += (int)(t_Height + offset.Y);

            // Recomputed after every entry, so the scroll ends once the column's full height plus
            // half a screen has moved up past the start.
            m_EndPosition = m_StartPosition;
            m_EndPosition.Y -= (m_SequenceHeight + (Global.Resolution.Y / 2));
        }

        public void Update (double elapsed)
        {
            // Stops advancing once the timer reaches the scroll time. Until the first call the
            // position stays at (0, 0), and a zero scroll time never moves it.
            if (m_ScrollTimer < m_ScrollTime)
            {
                m_ScrollTimer += elapsed;
                m_UnitTime = (float)Math.Min(1.0, m_ScrollTimer / m_ScrollTime);

                m_Position = Vector2.Lerp(m_StartPosition, m_EndPosition, m_UnitTime);
            }
        }

        public void Draw (double elapsed, SpriteBatch batch, float component)
        {
            for (int i = 0; i < m_SequenceText.Count; i++)
            {
                // All channels equal the component, so it fades colour and alpha together.
                var t_Colour = new Color(component, component, component, component);

                // Centred entries ignore Offset.X and draw with their origin at half the unscaled
                // text size. The origin is anchored to the boundary's horizontal centre, so the
                // scale grows around the middle.
                if (m_SequenceText[i].Centre)
                {
                    Vector2 t_Offset = m_SequenceText[i].Font.MeasureString(m_SequenceText[i].Text) / 2.0f;

                    batch.DrawString(m_SequenceText[i].Font, m_SequenceText[i].Text,
                                     new Vector2(m_Position.X + m_Boundary.Left + (m_Boundary.Width / 2), 
                                                 m_Position.Y + m_SequenceText [i].Offset.Y),
                                     t_Colour, 0.0f, t_Offset, m_SequenceText[i].Scale, SpriteEffects.None, 1.0f);
                }
                else
                {
                    // Left-aligned entries start at the boundary's left edge plus their X offset.
                    batch.DrawString(m_SequenceText[i].Font, m_SequenceText[i].Text,
                                     new Vector2(m_Position.X + m_Boundary.Left + m_SequenceText[i].Offset.X,
                                                 m_Position.Y + m_SequenceText[i].Offset.Y),
                                     t_Colour, 0.0f, Vector2.Zero, m_SequenceText[i].Scale, SpriteEffects.None, 1.0f);
                }
            }
        }
    }
}
