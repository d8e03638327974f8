/*
 * Draws one line of text centred on a point and animates changes to it. SetText keeps the previous
 * and new strings with their measured sizes and starts a transition. Update moves the transition's
 * progress from 0 to 1 over a quarter second, and Draw slides the old text up and out while the
 * new text rises from below and fades in. A change requested during a transition is held as
 * pending, and Draw starts it once progress reaches 1. Drawing can be clipped to a scissor
 * rectangle, and every vertical position is shifted by the parent scene's Y.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
        public class FontRenderer
        {
                // in seconds
                private const double TransitionTime = 0.25;
                
                private Scene m_ParentScene;
                private SpriteFont m_Font;
                /// <summary>
                /// X and Y are where the text centre sits at rest. Height is the initial text
                /// height plus heightOffset and is also the slide distance. Draw never reads Width.
                /// </summary>
                private Rectangle m_Bounds;
                private Rectangle m_ScissorBounds;
                private bool m_UseScissor;
                
                // char spacing value
                private float m_Spacing;
                
                /// <summary>
                /// Holds null until the first SetText. It is only drawn while a transition runs,
                /// and non-direct SetText fills it in the same call that starts one.
                /// </summary>
                private string m_LastText;
                private Vector2 m_LastTextSize;
                private string m_Text;
                private Vector2 m_TextSize;
                
                private string m_PendingText;
                
                private bool m_Transition;
                private double m_TransitionTimer;
                /// <summary>
                /// Starts at 1 so the first Draw shows the initial text at rest, in full colour.
                /// </summary>
                private float m_TransitionPosition = 1f;
                
                RasterizerState m_RState;
                

                public FontRenderer(Scene parentScene, SpriteFont font, Vector2 position, string initialText, int heightOffset, float spacing)
                        : this(parentScene, font, position, initialText, heightOffset, spacing, Rectangle.Empty)
                {
                        // The chained constructor runs first and sets this to true, so this line
                        // must come after it to turn scissoring off.
                        m_UseScissor = false;
                }

                public FontRenderer(Scene parentScene, SpriteFont font, Vector2 position, string initialText, int heightOffset, float spacing, Rectangle scissorBounds)
                {
                        m_ParentScene = parentScene;
                        m_Font = font;
                        m_Spacing = spacing;

                        m_Text = initialText;
                        m_TextSize = font.MeasureString(initialText);
                        // For example, text measuring 120x30 at (400,50) with heightOffset 10
                        // gives bounds (400,50,120,40), so the slide distance is 40.
                        m_Bounds = new Rectangle((int)position.X, (int)position.Y, (int)m_TextSize.X, (int)m_TextSize.Y + heightOffset);

                        // ScissorRectangle only clips when the rasterizer state enables the
                        // scissor test. Culling is turned off here too.
                        m_RState = new RasterizerState { ScissorTestEnable = true, CullMode = CullMode.None };

                        m_ScissorBounds = scissorBounds;
                        m_UseScissor = true;
                }

                internal SpriteFont Font
                {
                        // The cached text sizes are not measured again here. They keep the old
                        // font's sizes until the next SetText.
                        set { m_Font = value; }
                }
                
                private void DrawText(SpriteBatch batch, string text, Vector2 position, float colorComponent, Vector2 textSize)
                {
                        // The origin is the text's own centre, so old and new strings of different
                        // widths both centre on the same point.
                        Vector2 origin = new Vector2(textSize.X / 2f, textSize.Y / 2f);
                        
                        // All four channels scale with the progress value, so the text fades to
                        // transparent as it goes to 0.
                        Color color = new Color(colorComponent, colorComponent, colorComponent, colorComponent);
                        
                        if (m_UseScissor)
                        {
                                // When the scissor is in use, alpha stays at 1 and only the RGB
                                // channels follow colorComponent.
                                color = new Color(colorComponent, colorComponent, colorComponent, 1f);//alpha!
                        }
                        
                        // origin approach origin = vec, position = vec
                        batch.DrawString(m_Font, text, position, color, 0f, origin, 1f, SpriteEffects.None, 1f);
                }

                public void SetText(string text)
                {
                        SetText(text, false);
                }
                /// <summary>
                /// With direct set, the strings are swapped without touching the transition flag or
                /// progress. At rest, progress is 1, so the new text appears at once.
                /// </summary>
                public void SetText(string text, bool direct)
                {
                        if (!direct && m_Transition)
                        {
                                // if we have a pending transition, just set that
                                m_PendingText = text;
                        }
                        else
                        {
                                if (!direct)
                                {
                                        // otherwise, do transition
                                        m_Transition = true;
                                        m_TransitionTimer = 0.0;
                                        m_TransitionPosition = 0f;
                                }


                                // finally, make a note to ourselves (pun?)

                                m_LastText = m_Text;
                                m_LastTextSize = m_Font.MeasureString(m_LastText);

                                m_Text = text;
                                m_TextSize = m_Font.MeasureString(m_Text);
                        }
                }
                
                public void Update(double elapsed)
                {
                        if (m_Transition)
                        {
                                m_TransitionTimer += elapsed;

                                // For example, two 0.1 s updates give progress 0.8, and a third
                                // gives 0.3/0.25 = 1.2, which is clamped to 1.
                                m_TransitionPosition = (float)Math.Min(1.0, m_TransitionTimer / FontRenderer.TransitionTime);
                        }
                }
                
                public void Draw(SpriteBatch batch)
                {
                        if (m_UseScissor)
                        {
                                batch.GraphicsDevice.ScissorRectangle = m_ScissorBounds;
                                // A null blend state makes SpriteBatch use alpha blending, the
                                // same as the non-scissor branch.
                                batch.Begin(SpriteSortMode.Deferred, null, null, null, m_RState);
                        }
                        else
                        {
                        batch.Begin(SpriteSortMode.Deferred,
                                BlendState.AlphaBlend);
                        }
                        
                        
                        // two drawstrings
                        // last text moving away
                        // new text moving upwards

                        // so
                        // last text is at 0, moving up to -height
                        // new text is at height, moving up to 0
                        
                        if (m_Transition)
                        {
                                // With height 40 and progress 0.5, the old text sits at Y-20 at
                                // half colour and the new text at Y+20 at half colour.
                                DrawText(batch, m_LastText, new Vector2(m_Bounds.X,
                                m_Bounds.Y - m_TransitionPosition * m_Bounds.Height // if m_TransitionPosition is 1f, then the bound's height
                                + m_ParentScene.Position.Y), 1f - m_TransitionPosition,
                                        m_LastTextSize);
                                
                                
                                DrawText(batch, m_Text, new Vector2(m_Bounds.X,
                                m_Bounds.Y + (m_Bounds.Height - m_TransitionPosition * m_Bounds.Height) // if m_TransitionPosition is 1f, then at 0
                                + m_ParentScene.Position.Y), m_TransitionPosition,
                                        m_TextSize);
                        }
                        else
                        {
                        // Outside a transition, progress is 1, so the offset is zero and the
                        // colour is full.
                        DrawText(batch, m_Text, new Vector2(m_Bounds.X,
                                m_Bounds.Y + (m_Bounds.Height - m_TransitionPosition * m_Bounds.Height) // if m_TransitionPosition is 1f, then at 0
                                + m_ParentScene.Position.Y), m_TransitionPosition,
                                        m_TextSize);
                                
                        }

                        // An exact comparison works because Math.Min returns exactly 1.0. The end
                        // is detected after the frame at progress 1 has been drawn.
                        if (m_TransitionPosition == 1f)
                        {
                                m_Transition = false;
                                if (!String.IsNullOrEmpty(m_PendingText)) // if there was a pending transition to this actual text
                                {
                                        // m_Transition was just cleared, so this starts a new
                                        // transition rather than queueing again. The pending text
                                        // is cleared afterwards, and empty pending text is never
                                        // started.
                                        SetText(m_PendingText);
                                        m_PendingText = String.Empty;
                                }
                        }
                        
                        batch.End();
                }
        }
}
