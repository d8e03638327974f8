/*
 * Runs a list of scenes as one game component, with the last scene in the list treated as the
 * topmost. Initialize creates the sprite batch, render target and input state, then loads every
 * SceneFont with per-font spacing. After that, AddScene initialises and loads each added scene.
 * Update skips frames while the game is inactive, polls input once, then updates a copy of the
 * list from top to bottom. The first active or opening scene covers those below it, and only an
 * active one receives input. Draw paints from the bottom up. The manager also hosts events that
 * scenes and background layers raise through its On methods.
 */
namespace IonBall
{
    using System;
    using System.Collections.Generic;
    using global::IonBall.Engine;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class SceneManager : DrawableGameComponent
    {
        /// <summary>
        /// Set at the end of Initialize. Scenes added or removed earlier are not loaded or unloaded
        /// here.
        /// </summary>
        private bool m_IsInitialised;
        private InputState m_Input;
        private RenderTarget2D m_RenderTarget;

        private SpriteBatch m_Batch;
        private Dictionary<SceneFont, SpriteFont> m_Fonts;

        /// <summary>
        /// Order matters: index 0 is drawn first and updated last.
        /// </summary>
        private List<Scene> m_Scenes = new List<Scene>(5);

        /// <summary>
        /// This is only used for iterating the update call
        /// </summary>
        private List<Scene> m_ScenesToUpdate = new List<Scene>(5);

        public SceneManager(Game game) : base(game)
        {
        }

        #region ScrollGameBackground

        /// <summary>
        /// Carries the normalized target, the axis and a large-scroll flag for a background scroll
        /// request.
        /// </summary>
        public class BGScrollEventArgs : EventArgs
        {
            private bool m_LargeScroll;

            private Axis m_Axis;
            private float m_Target;

            public BGScrollEventArgs(float target, Axis axis, bool largeScroll)
            {
                this.m_Target = target;
                this.m_LargeScroll = largeScroll;
                this.m_Axis = axis;
            }

            public Axis TargetAxis
            {
                get { return this.m_Axis; }
            }

            public float Target
            {
                get { return this.m_Target; }
            }

            public bool LargeScroll
            {
                get { return this.m_LargeScroll; }
            }
        }

        public event EventHandler<BGScrollEventArgs> ScrollGameBackground;

        public void OnScrollGameBackground(BGScrollEventArgs e)
        {
            if (this.ScrollGameBackground != null)
            {
                this.ScrollGameBackground(this, e);
            }
        }

        #endregion

        #region BackgroundFinishedScrolling

        public event EventHandler<EventArgs> BackgroundFinishedScrolling;

        /// <summary>
        /// Raised by BGLayer when a vertical scroll it was told to report reaches its target.
        /// </summary>
        public void OnBackgroundFinishedScrolling(EventArgs e)
        {
            if (this.BackgroundFinishedScrolling != null)
            {
                this.BackgroundFinishedScrolling(this, e);
            }
        }

        #endregion

        #region SequenceFinished

        public class SequenceFinishedEventArgs : EventArgs
        {
            private SequenceKey m_SequenceKey;

            public SequenceFinishedEventArgs(SequenceKey sequenceKey)
            {
                m_SequenceKey = sequenceKey;
            }

            public SequenceKey SequenceKey
            {
                get { return this.m_SequenceKey; }
            }
        }

        public event EventHandler<SequenceFinishedEventArgs> SequenceFinished;

        public void OnSequenceFinished(SequenceFinishedEventArgs e)
        {
            if (this.SequenceFinished != null)
            {
                this.SequenceFinished(this, e);
            }
        }

        #endregion

        #region SceneExited

        public class SceneExitedEventArgs : EventArgs
        {
            private Type m_SceneType;

            public SceneExitedEventArgs(Type sceneType)
            {
                this.m_SceneType = sceneType;
            }

            public Type SceneType
            {
                get { return this.m_SceneType; }
            }
        }

        public event EventHandler<SceneExitedEventArgs> SceneExited;

        public void OnSceneExited(SceneExitedEventArgs e)
        {
            if (this.SceneExited != null)
            {
                this.SceneExited(this, e);
            }
        }

        #endregion

        #region ShopUpgradeAction

        public class ShopUpgradeEventArgs : EventArgs
        {
            private IBUpgrade m_Upgrade;
            private bool m_Added;

            public ShopUpgradeEventArgs(IBUpgrade upgrade, bool added)
            {
                this.m_Upgrade = upgrade;
                this.m_Added = added;
            }

            public IBUpgrade Upgrade
            {
                get { return this.m_Upgrade; }
            }

            public bool Added
            {
                get { return this.m_Added; }
            }
        }

        public event EventHandler<ShopUpgradeEventArgs> ShopUpgradeAction;

        public void OnShopUpgradeAction(ShopUpgradeEventArgs e)
        {
            if (this.ShopUpgradeAction != null)
            {
                this.ShopUpgradeAction(this, e);
            }
        }

        #endregion

        #region ExitMessageBoxOptionAction

        public event EventHandler<EventArgs> ExitMessageBoxConfirmed;

        public void OnExitMessageBoxConfirmed(EventArgs e)
        {
            if (this.ExitMessageBoxConfirmed != null)
            {
                this.ExitMessageBoxConfirmed(this, e);
            }
        }

        public event EventHandler<EventArgs> ExitMessageBoxCancelled;

        public void OnExitMessageBoxCancelled(EventArgs e)
        {
            if (this.ExitMessageBoxCancelled != null)
            {
                this.ExitMessageBoxCancelled(this, e);
            }
        }

        #endregion

        public List<Scene> Scenes
        {
            get { return this.m_Scenes; }
        }

        public Dictionary<SceneFont, SpriteFont> Fonts
        {
            get { return this.m_Fonts; }
        }

        /// <summary>
        /// Before exiting, restores the MediaPlayer volume, but only if the game controls it. A
        /// stored volume of 0 or less is replaced by full volume.
        /// </summary>
        public void ExitGame()
        {
            if (Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl)
            {
                if (Global.StoredMediaVolume > 0f)
                {
                    Microsoft.Xna.Framework.Media.MediaPlayer.Volume = Global.StoredMediaVolume;
                }
                else
                {
                    Microsoft.Xna.Framework.Media.MediaPlayer.Volume = 1f;
                }
            }

            this.Game.Exit();
        }

        public override void Initialize()
        {
            base.Initialize();

            this.m_RenderTarget = new RenderTarget2D(this.GraphicsDevice, Global.Resolution.X, Global.Resolution.Y);
            this.m_Batch = new SpriteBatch(this.GraphicsDevice);
            this.m_Input = new InputState();

            this.m_Fonts = new Dictionary<SceneFont, SpriteFont>();
            // Each font loads from "Fonts/" followed by its enum name. This relies on name i
            // matching enum value i.
            List<string> fontNames = FunctionHelper.GetNames(typeof(SceneFont));
            for (int i = 0; i < fontNames.Count; i++)
            {
                SceneFont curFont = (SceneFont)Enum.ToObject(typeof(SceneFont), i);
                SpriteFont newFont = this.Game.Content.Load<SpriteFont>("Fonts/" + fontNames[i]);
                // Negative Spacing packs the glyphs closer together. Fonts with no case here keep
                // the spacing they were loaded with.
                switch (curFont)
                {
                    case SceneFont.Scene_HeaderFont:
                        newFont.Spacing = -12f;
                        break;
                    case SceneFont.Game_HudDigits:
                        newFont.Spacing = -3f;
                        break;
                    case SceneFont.Game_HudTVDigits:
                        newFont.Spacing = -1f;
                        break;
                    case SceneFont.ShopDigits:
                    case SceneFont.ShopDigitsRed:
                        newFont.Spacing = -4f;
                        break;
                    case SceneFont.EndSequence:
                        newFont.Spacing = -18f;
                        break;
                    case SceneFont.MenuFont_Main:
                        newFont.Spacing = -15f;
                        newFont.LineSpacing = 32;
                        break;
                    case SceneFont.MenuItem_HeaderFont:
                        newFont.Spacing = -14f;
                        break;
                    case SceneFont.ShopTitle:
                    case SceneFont.ShopDescription:
                        newFont.Spacing = -3f;
                        break;
                }

                this.m_Fonts.Add(curFont, newFont);
            }

            this.m_IsInitialised = true;
        }

        /// <summary>
        /// After initialisation the scene is initialised and loaded before it is appended, so it
        /// becomes the topmost scene already able to draw.
        /// </summary>
        public void AddScene(Scene scene)
        {
            if (this.m_IsInitialised)
            {
                scene.Initialise();
                scene.LoadContent();
            }

            this.m_Scenes.Add(scene);
        }

        public void RemoveScene(Scene scene)
        {
            // The exit event fires before the scene's content is unloaded and before it leaves the
            // list.
            this.OnSceneExited(new SceneExitedEventArgs(scene.GetType()));

            if (this.m_IsInitialised)
            {
                scene.UnloadContent();
                scene.UnhookEvents();
            }
            this.m_Scenes.Remove(scene);
            // Removing the scene from the pending copy as well means a scene removed during
            // another scene's update is not updated later in the same pass.
            this.m_ScenesToUpdate.Remove(scene);
            scene = null;
        }

        public override void Update(GameTime gameTime)
        {
            //Don't do anything if called while we're obscured
            if (!this.Game.IsActive)
            {
                return;
            }

            //as long as there is a single scene running, the scene manager's update method will be called, so we update
            //the scene input here too
            this.m_Input.Update(gameTime.ElapsedGameTime.TotalSeconds);

            //Make a copy of the master scene list, because we may
            //need to add or remove scenes during the update pass.
            this.m_ScenesToUpdate.Clear();
            foreach (Scene scene in this.m_Scenes)
            {
                this.m_ScenesToUpdate.Add(scene);
            }

            // Becomes true once a scene that covers those below it has been updated. Each later,
            // lower scene receives true.
            bool IsCoveredByOtherScene = false;
            Scene curScene;
            while (this.m_ScenesToUpdate.Count > 0)
            {
                // Taken from the end, so the topmost scene goes first. For example, with [Game,
                // Pause] and Pause active, Pause gets false and handles input, then Game gets true
                // and no input.
                curScene = this.m_ScenesToUpdate[this.m_ScenesToUpdate.Count - 1];
                this.m_ScenesToUpdate.RemoveAt(this.m_ScenesToUpdate.Count - 1);
                curScene.Update(gameTime, IsCoveredByOtherScene);

                // Scenes in other states, such as closing or hidden ones, neither take input nor
                // cover the scenes beneath them.
                if (curScene.State == SceneState.Active || curScene.State == SceneState.TransitionOn)
                {
                    if (!IsCoveredByOtherScene)
                    {
                        if (curScene.State == SceneState.Active)
                        {
                            //Only active scenes respond to input
                            curScene.HandleInput(this.m_Input);
                        }

                        IsCoveredByOtherScene = true; //active scenes get priority in the Input handling
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(Color.Black);
            // List order makes later scenes draw over earlier ones, the reverse of the update
            // order.
            foreach (Scene scene in this.m_Scenes)
            {
                scene.Draw(gameTime);
            }
        }
    }
}
