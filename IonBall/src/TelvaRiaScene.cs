/*
 * Shows the logo intro: cog and text sprites start enlarged and at zero composite colour at screen
 * centre, then over 3.8 seconds shrink to normal size and brighten while the cog's rotation runs
 * from 0 to 360. After a 2.5-second hold the scene loads the title scene, or a user-music scene
 * when the game does not control media playback. The intro song plays once if the game has that
 * control.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

#endregion

namespace IonBall
{
    /// <summary>
    ///  Scene that plays the TelvaRia Logo animation intro
    /// </summary>
    public class TelvaRiaScene : Scene
    {
        /// <summary>
        /// Animation length in seconds and the scale factor both sprites start from.
        /// </summary>
        private const double ScaleTime = 3.8;
        private const float StartScale = 4.5f;
        private double m_ScaleTimer;

        private Sprite m_Cog;
        private Sprite m_Text;

        /// <summary>
        /// Seconds held after the animation completes, before moving on.
        /// </summary>
        private double m_PauseTimer;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="manager">The scene manager</param>
        public TelvaRiaScene(SceneManager manager) : base(manager, 0, 1.5, SceneTransitionStyle.ItemFade)
        {
        }

        public override void UnhookEvents()
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            m_Cog = new Sprite(this, Content.Load<Texture2D>("Titles\\telvaria_logo_cog"), new Vector2(0.5f, 0.5f));
            m_Cog.Scale = new Vector2(StartScale, StartScale);
            // Composite colour starts at 0 and Update raises it to 1 alongside the shrink.
            m_Cog.SetFullCompositeColor(0.0f);
            m_Cog.Position = new Vector2(Global.Resolution.X / 2, Global.Resolution.Y / 2);
            AddSceneItem(m_Cog, 0.2f);

            m_Text = new Sprite(this, Content.Load<Texture2D>("Titles\\telvaria_logo_text"), new Vector2(0.5f, 0.5f));
            m_Text.Scale = new Vector2(StartScale, StartScale);
            m_Text.SetFullCompositeColor(0.0f);
            m_Text.Position = new Vector2(Global.Resolution.X / 2, Global.Resolution.Y / 2);
            AddSceneItem(m_Text, 0.3f);

            // Any InvalidOperationException from loading or playing the song is ignored, so the
            // intro still runs without music.
            try
            {
                if (MediaPlayer.GameHasControl)
                {
                    Song introSong = Content.Load<Song>("Audio\\Intro");
                    MediaPlayer.Volume = 1.0f;
                    MediaPlayer.Play(introSong);
                    // The song plays once rather than looping.
                    MediaPlayer.IsRepeating = false;
                }
            }
            catch (InvalidOperationException)
            {
            }

        }

        /// <summary>
        ///  Update the logo animation and move on once it has finished
        /// </summary>
        /// <param name="gameTime">Timing values for this update</param>
        /// <param name="coveredByOtherScene">Whether another scene covers this one</param>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            #region Handling & Error Checking

            base.Update(gameTime, coveredByOtherScene);
            // The animation waits until the transition-on phase has finished.
            if (State != SceneState.Active)
                return;

            #endregion

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            m_ScaleTimer += elapsed;

            // Worked example: at 1.9 seconds amount is 0.5, giving scale 2.75, composite colour
            // 0.5 and rotation 180.
            float amount = (float)Math.Min(1.0, m_ScaleTimer / ScaleTime);

            m_Cog.SetFullCompositeColor(amount);
            m_Text.SetFullCompositeColor(amount);

            m_Cog.Scale = Vector2.Lerp(new Vector2(StartScale, StartScale), Vector2.One, amount);
            m_Text.Scale = Vector2.Lerp(new Vector2(StartScale, StartScale), Vector2.One, amount);
            m_Cog.Rotation = 360.0f * amount;

            // Because amount is clamped with Math.Min, it reaches exactly 1.0 and this comparison
            // can succeed.
            if (amount == 1.0f)
            {
                m_PauseTimer += elapsed;
                if (m_PauseTimer >= 2.5)
                {
                    // Without media control the user-music scene is loaded instead of the title
                    // scene.
                    if (!MediaPlayer.GameHasControl)
                    {
                        LoadingScene.Load(Manager, false, new UserMusicScene(Manager));
                        return;
                    }

                    LoadingScene.Load(Manager, true, new TitleScene(Manager));
                }
            }
        }
    }
}
