/*
 * Draws one upgrade entry inside a scrolling shop window and reports which of its button
 * rectangles a touch lands on. Draw and ButtonPressed both place the item at the window's left and
 * at its top plus the window's ScrollOffsetY plus this item's OffsetY. Because both use that same
 * sum, taps line up with what is drawn. The item's height comes from the template texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using IonBall.Engine;

namespace IonBall
{
    public class ShopWindowItem
    {
        #region Construction and public accessors

        public ShopWindowItem(Texture2D template, Texture2D icon, Texture2D upgradeLevel, IBUpgrade upgrade, ShopWindow parentWindow, params Rectangle[] buttons)
        {
            m_Template = template;
            m_Icon = icon;
            // Integer halves of the icon size give its centre, so a 63x40 icon gets handle (31,
            // 20) and is centred on the point where Draw places it.
            m_IconHandle = new Vector2(m_Icon.Width / 2, m_Icon.Height / 2);
            m_UpgradeLevel = upgradeLevel;
            m_Upgrade = upgrade;
            m_ParentWindow = parentWindow;
            m_Buttons = buttons;
            m_Height = (float)template.Height;
        }

        public IBUpgrade Upgrade
        {
            get { return m_Upgrade; }
        }

        public float Height
        {
            get { return m_Height; }
        }

        #endregion

        /// <summary>
        /// Button rectangles are relative to the item's top-left. With window left 20 and top 100,
        /// scroll -50, OffsetY 200 and button (10, 30, 80, 40), the button covers x 30 to 110 and y
        /// 280 to 320, edges included. The result is that button's index, or -1 when no button is
        /// hit.
        /// </summary>
        public int ButtonPressed(Vector2 touchPosition)
        {
            int returnID = -1;
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                // Get the absolute bounds of the element
                float left = m_ParentWindow.WindowBounds.Left + m_Buttons[i].Left;
                float top = m_Buttons[i].Y + m_ParentWindow.WindowBounds.Top + m_ParentWindow.ScrollOffsetY + OffsetY;

                if (touchPosition.X >= left && touchPosition.X <= left + m_Buttons[i].Width &&
                    touchPosition.Y >= top && touchPosition.Y <= top + m_Buttons[i].Height)
                {
                    returnID = i;
                    // Stopping here means the earliest button in the array wins if rectangles
                    // overlap.
                    break;
                }
            }
            return returnID;
        }

        #region Object Draw and update methods

        public void Draw(SpriteBatch batch)
        {
            // Calculate the render position of this item
            Vector2 renderPos = new Vector2(m_ParentWindow.WindowBounds.Left, m_ParentWindow.WindowBounds.Top + m_ParentWindow.ScrollOffsetY + OffsetY);

            // Calculate if this should be drawn
            Rectangle templateRect = new Rectangle((int)renderPos.X, (int)renderPos.Y, m_ParentWindow.WindowBounds.Width, (int)m_Height);

            // Draw it
            if (templateRect.Intersects(m_ParentWindow.WindowBounds))
            {
                // Draw it
                batch.Draw(m_Template, renderPos, Color.White);

                batch.Draw(m_Icon, renderPos + new Vector2(135, 56), null, Color.White, 0, m_IconHandle, 1, SpriteEffects.None, 1);

                // The meter shows a level by cutting (4 - Level) * 16 pixels off the left of its
                // texture. Level 1 gives xSub 48, so drawing starts at x 48 with width Width - 48;
                // level 4 gives 0 and draws it whole.
                if (m_Upgrade.Level > 0)
                {
                    int xSub = (4 - m_Upgrade.Level) * 16;
                    Rectangle sourceRect = new Rectangle(xSub, 0, m_UpgradeLevel.Width - xSub, m_UpgradeLevel.Height);
                    batch.Draw(m_UpgradeLevel, renderPos + new Vector2(24, 48), sourceRect, Color.White);
                }

                int costOffset = 108;

                batch.DrawString(m_ParentWindow.TitleFont, m_Upgrade.Title, renderPos + new Vector2(180, 10), Color.White);
                batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.Description, renderPos + new Vector2(185, 47), Color.White);
                // Below level 4 the cost is zero-padded to five digits, so 750 becomes "00750";
                // from level 4 up, dashes replace it.
                if (m_Upgrade.Level < 4)
                    batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.Cost.ToString("00000"), renderPos + new Vector2(359 + costOffset, 92), Color.White);
                else
                    batch.DrawString(m_ParentWindow.DescriptionFont, "-----", renderPos + new Vector2(359 + costOffset, 92), Color.White);
                batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.ModificationDescription, renderPos + new Vector2(86, 125), Color.White);
            }
        }

        #endregion
        #region Private variables
        private Texture2D m_Template;
        private Texture2D m_Icon;
        private Vector2 m_IconHandle;
        private Texture2D m_UpgradeLevel;
        private IBUpgrade m_Upgrade;
        private ShopWindow m_ParentWindow;
        private Rectangle[] m_Buttons;
        private float m_Height;
        /// <summary>
        /// Vertical position of this item within the window's scrolled content, added by both Draw
        /// and ButtonPressed.
        /// </summary>
        public float OffsetY;
        #endregion
    }
}
