/*
 * Shows a modal message with one or two touchable button labels and reports the choice through the
 * scene manager. The constructor lays out the message and the buttons as scene items. HandleInput
 * raises the manager's confirmed event for the first button, and its cancelled event for the
 * second button or the back button. Each choice then exits the scene, and LoadContent adds a
 * border fade sized by BorderSize.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

using IonBall.Engine;

namespace IonBall
{
    public class MessageBoxScene : Scene
    {
        private const int BorderSize = 132;

        private SpriteText m_Message;
        /// <summary>
        /// There are always two slots; the second stays null when only one label is given, which
        /// HandleInput checks.
        /// </summary>
        private SpriteText[] m_ButtonTexts = new SpriteText[2];

        public MessageBoxScene(SceneManager manager, String message, String[] buttonTexts)
            : base (manager, 0.0, 0.0, SceneTransitionStyle.None)
        {
            // Rejects empty arrays and arrays of three or more labels; a null array throws as soon
            // as Length is read.
            if (buttonTexts.Length > 2 || buttonTexts.Length == 0)
            {
                throw new Exception("MessageBoxScene 'buttonTexts' should be a value between 1 and 2");
            }

            // Vertical screen position shared by both buttons.
            int buttonY = 315;

            m_Message = new SpriteText(
                this, Manager.Fonts[SceneFont.MenuFont_Main], message, true, 
                new Vector2(Global.Resolution.X / 2, 182));
            AddSceneItem(m_Message, 0.2f);

            m_ButtonTexts[0] = new SpriteText(
                this, Manager.Fonts[SceneFont.MenuFont_Main], buttonTexts[0], true, 
                new Vector2 (Global.Resolution.X / 2, buttonY), 0, new Vector2 (1.5f, 1.5f));
            AddSceneItem(m_ButtonTexts[0], 0.3f);

            // With two labels the first moves 120 pixels left of centre and the second sits 120
            // right, so a single label stays centred.
            if (buttonTexts.Length == 2)
            {
                m_ButtonTexts[0].Position = new Vector2(Global.Resolution.X / 2 - 120, buttonY);

                m_ButtonTexts[1] = new SpriteText(
                    this, Manager.Fonts[SceneFont.MenuFont_Main], buttonTexts[1], true, 
                    new Vector2(Global.Resolution.X / 2 + 120, buttonY), 0, new Vector2(1.5f, 1.5f));
                AddSceneItem(m_ButtonTexts[1], 0.3f);
            }            
        }

        /// <summary>
        /// Nothing to detach, since this scene subscribes to no manager events.
        /// </summary>
        public override void UnhookEvents ()
        {}

        public override void HandleInput (InputState input)
        {
            base.HandleInput(input);

            if (input.ScreenTouched)
            {
                Vector2 t_Position = input.TouchPosition;

                // The first label confirms.
                if (m_ButtonTexts[0].Touched(t_Position))
                {
                    Manager.OnExitMessageBoxConfirmed(EventArgs.Empty);
                    ExitScene();
                }

                if (m_ButtonTexts[1] != null && m_ButtonTexts[1].Touched(t_Position))
                {
                    Manager.OnExitMessageBoxCancelled(EventArgs.Empty);
                    ExitScene();
                }
            }

            // Back cancels even when only one button is shown.
            if (input.BackClicked)
            {
                Manager.OnExitMessageBoxCancelled(EventArgs.Empty);
                ExitScene();
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            LoadBorderFade(BorderSize);
        }
    }
}
