using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// Text item drawn with a sprite font; caches its measured size and on-screen bounds so touches
    /// can be tested without re-measuring, and can cycle its alpha to flash.
    /// </summary>
    public class SpriteText : SceneItem
    {
        private SpriteFont m_Font;
        private Vector2 m_Size;

        private string m_Text;              // Actual text to display
        private float m_Spacing;            // Space between each character

        private bool m_MidHandle;
        private Vector2 m_Origin;           // Text origin (for drawing)
        private Vector2 m_Scale;            // Text scale (for drawing)
        private Rectangle m_Bounds;         // Bounds of text area on screen
        private float m_Rotation;           // Rotation

        // Flashing flags
        private bool m_Flashing;            // Set if text is flashing
        private double m_FlashOnTime;       // Time to stay on before fading out
        private double m_FlashFadeTime;     // Fade in/out speed
        private double m_FlashTimer;        // Flash logic timer
        private int m_FlashFadeDirection;   // Is the text currently fading in (1) or out (-1)

        public SpriteText(Scene parent, SpriteFont font, string text, bool midHandle, Vector2 position) : this(parent, font, text, midHandle, position, 0) { }
        public SpriteText(Scene parent, SpriteFont font, string text, bool midHandle, Vector2 position, int spacing) : this(parent, font, text, midHandle, position, spacing, Vector2.One) { }

        /// <summary>
        /// Spacing is stored but never used when drawing. With midHandle the origin is half the
        /// measured size, so position is the text centre; otherwise position is the top-left
        /// corner.
        /// </summary>
        public SpriteText(Scene parent, SpriteFont font, string text, bool midHandle, Vector2 position,
            int spacing, Vector2 textScale) : base(parent)
        {
            m_Font = font;
            m_Text = text;
            m_Spacing = spacing;
            this.position = position;
            m_Origin = Vector2.Zero;
            m_Size = font.MeasureString(text);
            
            if (midHandle)
            {
                // Set the origin at the text origin if we want the text drawn from the centre
                m_Origin = new Vector2(m_Size.X / 2, m_Size.Y / 2);
            }

            m_MidHandle = midHandle;
            // Bounds are offset by the unscaled origin but sized by the scaled text, so with a
            // scale other than one the touch area is not centred on the drawn text.
            m_Bounds = new Rectangle((int)(position.X - m_Origin.X), (int)(position.Y - m_Origin.Y), (int)(m_Size.X * textScale.X), (int)(m_Size.Y * textScale.Y));

            m_Scale = textScale;
        }

        /// <summary>
        /// Sprite font object for this text object
        /// </summary>
        protected SpriteFont Font { get { return m_Font; } }

        /// <summary>
        /// Main text to display
        /// </summary>
        internal string Text
        {
            get { return m_Text; }
            set
            {
                // Changing the text re-measures it and rebuilds origin and bounds; a centred item
                // stays centred as its width changes.
                m_Text = value;
                m_Size = m_Font.MeasureString(m_Text);
                if (m_MidHandle) m_Origin = new Vector2(m_Size.X / 2, m_Size.Y / 2);
                m_Bounds = new Rectangle((int)(Position.X - m_Origin.X), (int)(Position.Y - m_Origin.Y), (int)(m_Size.X * m_Scale.X), (int)(m_Size.Y * m_Scale.Y));
            }
        }
        
        /// <summary>
        /// Positioning of the text sprite
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            // Bounds are rebuilt on every move; the origin is left as it is.
            set
            {
                base.Position = value;
                m_Size = m_Font.MeasureString(m_Text);
                m_Bounds = new Rectangle((int)(Position.X - m_Origin.X), (int)(Position.Y - m_Origin.Y), (int)(m_Size.X * m_Scale.X), (int)(m_Size.Y * m_Scale.Y));
            }
        }
        
        /// <summary>
        /// Offset for sprite font draw method (if required)
        /// </summary>
        public Vector2 Origin
        {
            // Value is a fraction of the measured size, so (0, 0.5) puts the origin at the left
            // edge, halfway down. Bounds are not rebuilt here; they catch up on the next Position
            // or Text set.
            set { Vector2 size = m_Font.MeasureString(m_Text); m_Origin = new Vector2(value.X * size.X, value.Y * size.Y); }
        }

        /// <summary>
        /// Text size
        /// </summary>
        public Vector2 Scale
        {
            get { return m_Scale; }
            // Bounds keep the old scale until Position or Text is set again.
            set { m_Scale = value; }
        }

        /// <summary>
        /// Bounds of the text section on screen
        /// </summary>
        public Rectangle Bounds
        {
            get { return m_Bounds; }
        }

        /// <summary>
        /// Rotation of the text
        /// </summary>
        public float Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        /// <summary>
        /// Determine if the point given is inside the bounds of the text drawn on screen
        /// </summary>        
        public override bool Touched(Vector2 touchPosition)
        {
            // Edges are inclusive, so a point on the right or bottom border counts as a touch.
            return touchPosition.X >= m_Bounds.Left && touchPosition.X <= m_Bounds.Right &&
                   touchPosition.Y >= m_Bounds.Top && touchPosition.Y <= m_Bounds.Bottom;
        }

        /// <summary>
        /// Set the text to flash with the specified values
        /// </summary>
        public void SetFlashValues(double onTime, double fadeTime)
        {
            m_FlashOnTime = onTime;
            m_FlashFadeTime = fadeTime;
            m_Flashing = true;
        }

        public override void Update(double elapsed)
        {
            base.Update(elapsed);

            // Check for text to be flashing
            if (m_Flashing && ParentScene.State == SceneState.Active)
            {
                m_FlashTimer += elapsed;

                // Direction 0 is the hold phase, -1 is fading out and 1 is fading in.
                if (m_FlashFadeDirection == 0)
                {
                    // Waiting to start fading process
                    if (m_FlashTimer >= m_FlashOnTime)
                    { 
                        m_FlashFadeDirection = -1;
                        m_FlashTimer = 0;
                    }
                }
                else
                {
                    // Clamping at 1 lets the equality test below end the phase exactly. With
                    // fadeTime 0.5 and 0.25 s gone, blend is 0.5.
                    float blend = (float)Math.Min(1.0f, m_FlashTimer / m_FlashFadeTime);
                    SetFullCompositeColor(m_FlashFadeDirection > 0 ? blend : 1 - blend);

                    if (blend == 1.0f)
                    {
                        // Complete fading in/out process and setup next part
                        if (m_FlashFadeDirection < 0)
                        {
                            m_FlashFadeDirection = 1;
                        }
                        else
                        {
                            m_FlashFadeDirection = 0;
                        }

                        // Reset so each phase is timed from its start. Any overshoot past the
                        // phase length is dropped rather than carried over.
                        m_FlashTimer = 0;
                    }
                }
            }
        }

        public override void Draw(double elapsed, SpriteBatch batch)
        {
            // Positions are relative to the parent scene, so scene movement carries the text with
            // it.
            Vector2 drawPosition = Position + ParentScene.Position;
            Color col = new Color(ComponentColor.X, ComponentColor.Y, ComponentColor.Z, Alpha);
            batch.DrawString(m_Font, m_Text, drawPosition, col, m_Rotation, m_Origin, m_Scale, SpriteEffects.None, DrawOrder);
        }
    }
}
