/*
 * Shows a pause menu over the game: a cog banner, the stored hi score, and four tappable text
 * items for resume, music mute, effects mute and quit. Initialise subscribes to the manager's exit
 * message box events, and UnhookEvents removes the same handlers. HandleInput hit-tests each tap
 * against every item's Bounds, with all four edges inclusive. The back button or the resume item
 * closes the scene with ExitScene, while the quit item opens a Yes/No message box whose answer
 * returns through those manager events.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using IonBall.Engine;
using Microsoft.Devices;

namespace IonBall
{
    public class PauseScene : Scene
    {
        public PauseScene(SceneManager manager) : base(manager, 0.5, 0.5, SceneTransitionStyle.SlideTopToBottom) {}

        /// <summary>
        /// Left empty, so answering No in the quit box just leaves the pause menu open.
        /// </summary>
        private void Manager_ExitMessageBoxCancelled(object sender, EventArgs e)
        {
        }

        private void Manager_ExitMessageBoxConfirmed(object sender, EventArgs e)
        {
            // Load calls ExitScene on every scene the manager holds, this one and the game beneath
            // it included, then adds a LoadingScene that shows its slow-load animation while a
            // fresh TitleScene is added.
            LoadingScene.Load(Manager, true, new TitleScene(Manager));
        }

        /// <summary>
        /// Must remove exactly the handlers Initialise added; a subscription left behind would
        /// still answer the manager's events, and each one would start its own Load when quit is
        /// confirmed.
        /// </summary>
        public override void UnhookEvents()
        {
            Manager.ExitMessageBoxConfirmed -= Manager_ExitMessageBoxConfirmed;
            Manager.ExitMessageBoxCancelled -= Manager_ExitMessageBoxCancelled;
        }

        public override void Initialise()
        {
            base.Initialise();

            // Pass on the delegate functions to the level manager
            Manager.ExitMessageBoxConfirmed += new EventHandler<EventArgs>(Manager_ExitMessageBoxConfirmed);
            Manager.ExitMessageBoxCancelled += new EventHandler<EventArgs>(Manager_ExitMessageBoxCancelled);

            // Add a banner title
            CogsSprite cogs = new CogsSprite(this, new Vector2(150, 90), Manager.Fonts[SceneFont.Scene_HeaderFont], "Game Paused", new Vector2(410, 95), -30);
            cogs.SpeedModifier = 0.25f;
            AddSceneItem(cogs, 0.3f);

            // Current score
            SpriteText currentHiScore = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "HiScore: " + Global.GameData.HiScore.ToString("000000"), true, new Vector2(Global.Resolution.X / 2, 145), 0, new Vector2(0.825f, 0.825f));
            // The hi score is zero-padded to six digits, so 4521 is shown as "HiScore: 004521".
            currentHiScore.ComponentColor = new Vector3(1, 0.9f, 0.5f);
            AddSceneItem(currentHiScore, 0.301f);

            // Resume game text
            m_Resume = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "Resume Game", false, new Vector2(100f, 190), -12);
            AddSceneItem(m_Resume, 0.3f);

            // Muting
            m_MuteAmbient = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "Mute Music: (" + (AudioManager.MasterAmbientMuted ? "On" : "Off") + ")", false, new Vector2(100f, 250), -12);
            AddSceneItem(m_MuteAmbient, 0.3f);

            m_MuteEffects = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "Mute Effects: (" + (AudioManager.MasterEffectsMuted ? "On" : "Off") + ")", false, new Vector2(100f, 310), -12);
            AddSceneItem(m_MuteEffects, 0.3f);

            // Quit text
            m_Quit = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "Quit Game", false, new Vector2(100f, 370), -12);
            AddSceneItem(m_Quit, 0.3f);
        }

        public override void LoadContent()
        {
            // Use supplied method to automatically create and add the "border" picture to the scene, which
            // will effect all objects below it
            LoadBorderFade(34);
        }

        public override void HandleInput(InputState input)
        {
            if (input.BackClicked)
            {
                // Returning here skips the tap checks below, so a back press and a tap in the same
                // frame cannot both act.
                ExitScene();
                return;
            }

            if (input.ScreenTapped)
            {
                // The checks are independent ifs rather than else-ifs, so a tap is tested against
                // every item. Tapping quit only opens the message box; nothing leaves the scene
                // until its confirmed event arrives.
                if (input.TouchPosition.X >= m_Quit.Bounds.Left && input.TouchPosition.X <= m_Quit.Bounds.Right &&
                    input.TouchPosition.Y >= m_Quit.Bounds.Top && input.TouchPosition.Y <= m_Quit.Bounds.Bottom)
                    Manager.AddScene(new MessageBoxScene(Manager, "Are you sure you want to quit?", new String[] { "Yes", "No" }));

                if (input.TouchPosition.X >= m_MuteAmbient.Bounds.Left && input.TouchPosition.X <= m_MuteAmbient.Bounds.Right &&
                    input.TouchPosition.Y >= m_MuteAmbient.Bounds.Top && input.TouchPosition.Y <= m_MuteAmbient.Bounds.Bottom)
                {
                    // The label is rebuilt after the toggle by reading MasterAmbientMuted again,
                    // so it shows the new state, "On" meaning muted.
                    AudioManager.MuteMusic();
                    m_MuteAmbient.Text = "Mute Music: (" + (AudioManager.MasterAmbientMuted ? "On" : "Off") + ")";
                }

                if (input.TouchPosition.X >= m_MuteEffects.Bounds.Left && input.TouchPosition.X <= m_MuteEffects.Bounds.Right &&
                    input.TouchPosition.Y >= m_MuteEffects.Bounds.Top && input.TouchPosition.Y <= m_MuteEffects.Bounds.Bottom)
                {
                    AudioManager.MuteSoundEffects();
                    m_MuteEffects.Text = "Mute Effects: (" + (AudioManager.MasterEffectsMuted ? "On" : "Off") + ")";
                }

                // Resume is tested last, so the mute toggles above have already run for this tap.
                if (input.TouchPosition.X >= m_Resume.Bounds.Left && input.TouchPosition.X <= m_Resume.Bounds.Right &&
                    input.TouchPosition.Y >= m_Resume.Bounds.Top && input.TouchPosition.Y <= m_Resume.Bounds.Bottom)
                    ExitScene();
            }
        }

        // Variables
        private SpriteText m_Resume;
        private SpriteText m_Quit;
        private SpriteText m_MuteAmbient;
        private SpriteText m_MuteEffects;
    }
}
