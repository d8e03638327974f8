using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// One entry on the title menu wheel. Its place, fade, scale and tilt come from the wheel
    /// rotation, and it can show a row of sub menu values that swipe left and right.
    /// </summary>
    public class MenuItem : SpriteText
    {
        // Ball move time for switching submenus
        private const double SubMenuTime = 0.35;

        // Class variables
        private string m_Text;
        private float m_AngleOffset;
        private Vector2 m_WheelCentre;
        private bool m_Moving;

        // Sub menu variables
        private string[] m_SubMenus;        // Sub menu items, null for no sub menu
        private int m_SubIndex;

        // Sub menu animation variables
        private Vector2 m_SubPosition;      // Drawing position
        private float m_SubRotation;        // Rotation of text box
        private float m_SubAlpha;           // Alpha transition
        private Vector2 m_SubStartPosition; // Menu transition start position
        private int m_SubMenuDir;           // Current image transition direction (1 to the right, -1 to the left)
        private double m_SubMenuTimer;      // Sub menu swap timer (between images)
        private Vector2 m_OldSubPosition;   // Outgoing text box position
        private string m_OldSubText;

        /// <summary>
        /// Starts far off screen so nothing shows at the origin before the first update places it.
        /// </summary>
        public MenuItem(TitleScene parent, SpriteFont font, string text, float angleOffset, Vector2 wheelCentre, int spacing, string[] subMenus)
            : base(parent, font, text, false, new Vector2(-10000, -10000), spacing)
        {
            m_Text = text;
            m_AngleOffset = angleOffset;
            m_WheelCentre = wheelCentre;
            m_SubMenus = subMenus;
        }

        /// <summary>
        /// Selected sub menu index value
        /// </summary>
        public int SubMenuIndex
        {
            get { return m_SubIndex; }
            set { m_SubIndex = value; }
        }

        /// <summary>
        /// Sub menu direction
        /// </summary>
        public int SubMenuDir
        {
            get { return m_SubMenuDir; }
        }

        /// <summary>
        /// Set up the menu item properties for drawing
        /// </summary>
        private void SetProperties()
        {            
            // Only works under a TitleScene; any other parent gives null here.
            TitleScene parent = ParentScene as TitleScene;
            Vector2 newPos = Vector2.Zero;
            // Angle is measured from the selected slot, where 0 is the centre item and each
            // neighbour is AngleSpacing further on.
            float newAngle = parent.MenuWheelRotation + m_AngleOffset;

            // Small rotation extension to make lower menu items appear bigger
            float lift = 0;
            // Only items below centre get the extra lift. With a spacing of 28 the next item down
            // (56°) gets 30° more.
            if (newAngle > 0)
            {
                lift = 15 * (newAngle / parent.AngleSpacing);
            }
            
            // Set up member values for drawing
            m_Moving = (newAngle % parent.AngleSpacing == 0) ? false : true;
                                    
            float angle = MathHelper.ToRadians(newAngle + lift);
            newPos.X = (float)Math.Cos(angle) * Global.MenuWheelProjection.X;
            newPos.Y = (float)Math.Sin(angle) * Global.MenuWheelProjection.Y;
            Position = newPos + m_WheelCentre;

            // Center item has max alpha, drop off alpha for items above and below
            float newAlpha = MathHelper.Max(0, 1.0f - Math.Abs(newAngle) / (parent.AngleSpacing * 3.5f));
            MaxAlpha = newAlpha;
            Alpha = newAlpha;
            ComponentColor = new Vector3(newAlpha, newAlpha, newAlpha);            
            Rotation = MathHelper.ToRadians((newAngle + lift) * 0.2f);
            // Width follows alpha, and height is stretched up to 1.35 times at the centre.
            Scale = new Vector2(Alpha, newAlpha * (1 + newAlpha * 0.35f));

        
            // Sub menu items
            if (m_SubMenus != null)
            {
                // Sub menu value sits a little further round the wheel and further out from it
                // than its label.
                lift += 10;
                m_SubRotation = MathHelper.ToRadians(newAngle + lift);
                m_SubPosition = m_WheelCentre;
                m_SubPosition.X += (float)Math.Cos(m_SubRotation) * (Global.MenuWheelProjection.X + 120);
                m_SubPosition.Y += (float)Math.Sin(m_SubRotation) * (Global.MenuWheelProjection.Y + 22);
                // Tilt uses the raw angle without lift, unlike the label.
                m_SubRotation = MathHelper.ToRadians(newAngle * 0.2f);
                m_SubAlpha = Alpha;
            }
        }

        /// <summary>
        /// Change the sub menu value if allowed
        /// </summary>
        public bool ChangeSubMenu(int direction)
        {
            // Check for valid sub menu
            if (m_SubMenus == null || m_SubMenuDir != 0 || m_Moving)
            {
                return false;
            }
            
            // Rotate left or right through submenu values
            m_SubMenuDir = direction;
            m_SubMenuTimer = 0;
            m_SubStartPosition = m_SubPosition;
            m_OldSubText = m_SubMenus[m_SubIndex];

            // Wraps around at both ends, so swiping past the last value returns to the first.
            m_SubIndex += direction;
            if (m_SubIndex >= m_SubMenus.Length)
            {
                m_SubIndex = 0;
            }
            else if (m_SubIndex < 0)
            {
                m_SubIndex = m_SubMenus.Length - 1;
            }

            return true;
        }

        public override void Initialise()
        {
            base.Initialise();
        }

        public override void Update(double elapsed)
        {
            base.Update(elapsed);

            if (ParentScene.State == SceneState.Active)
            {
                SetProperties();
            }
        }

        public override void Draw(double elapsed, SpriteBatch batch)
        {
            base.Draw(elapsed, batch);

            if (m_SubMenus != null)
            {
         
                // Sub menu text transition box
                if (m_SubMenuDir != 0)
                {
                    // Swap animation is timed in Draw, so it only advances when the item is drawn.
                    m_SubMenuTimer += elapsed;
                    float blend = (float)Math.Min(1.0f, m_SubMenuTimer / SubMenuTime);
                    // Outgoing text slides 100 pixels in the swipe direction while the new value
                    // fades in from zero.
                    m_OldSubPosition = Vector2.Lerp(m_SubStartPosition, new Vector2(m_SubStartPosition.X + 100 * m_SubMenuDir, m_SubStartPosition.Y), blend);
                    m_SubAlpha = blend;
                    
                    // End of transition
                    if (blend == 1.0f)
                    {
                        m_SubMenuDir = 0;
                    }
                }

                Vector2 scale = Scale * 0.65f;
                Vector2 size;
                Color col;

                // Outgoing sub menu image
                if (m_SubMenuDir != 0)
                {
                    size = Font.MeasureString(m_OldSubText);
                    // Blue channel is scaled by a quarter, which gives the value text a yellow
                    // tint.
                    col = new Color(1 - m_SubAlpha, 1 - m_SubAlpha, (1 - m_SubAlpha) * 0.25f, 1 - m_SubAlpha);
                    batch.DrawString(Font, m_OldSubText, m_OldSubPosition, col, m_SubRotation, size * 0.5f, scale, SpriteEffects.None, 1.0f);
                }

                // Outside the active state the value follows the label's alpha, so both fade
                // together in scene transitions.
                if (ParentScene.State != SceneState.Active)
                {
                    m_SubAlpha = Alpha;
                }

                size = Font.MeasureString(m_SubMenus[m_SubIndex]);
                col = new Color(m_SubAlpha, m_SubAlpha, m_SubAlpha * 0.25f, m_SubAlpha);
                batch.DrawString(Font, m_SubMenus[m_SubIndex], m_SubPosition, col, m_SubRotation, size * 0.5f, scale, SpriteEffects.None, 1.0f);
            }
        }
    }
}
