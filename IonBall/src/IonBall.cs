/*
 * Hosts the game at the configured resolution with a fixed step of thirty frames per second. While
 * the first frames draw it shows an initialising image, then builds the scene manager and loads
 * the first scene, once. Audio is advanced from Update, and the saved game data is written
 * whenever the game is deactivated.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
    public class IonBall : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private Texture2D initialisingText;

        private bool contentLoaded;
        private int frameCount;

        public IonBall()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Global.Resolution.X;
            graphics.PreferredBackBufferHeight = Global.Resolution.Y;
            Content.RootDirectory = "Content";
            TargetElapsedTime = TimeSpan.FromSeconds(1d/30d);
        }

        protected override void Initialize()
        {
            // A window here; the phone ran full screen.
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();

            Deactivated += IonBall_Deactivated;
            base.Initialize();
        }

        void IonBall_Deactivated(object sender, EventArgs e)
        {
            // Global.GameData is set only in SetupGame; before that there is nothing to save.
            if (Global.GameData != null)
                Global.GameData.SaveToFile();
        }

        void SetupGame()
        {
            SceneManager sceneManager = new SceneManager(this);
            // Stores the player's media volume before audio starts, then loads saved data, falling
            // back to defaults. Only after that is the scene manager initialised and added as a
            // component, from which point it updates and draws with the game.
            Global.StoredMediaVolume = MediaPlayer.Volume;
            Global.GameData = SystemData.FromFile();
            AudioManager.Initialise(Content);
            sceneManager.Initialize();
            Components.Add(sceneManager);
            LoadingScene.Load(sceneManager, false, new TelvaRiaScene(sceneManager));
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            initialisingText = Content.Load<Texture2D>("Initialising");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            AudioManager.Update(gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            if (!contentLoaded)
            {
                spriteBatch.Begin();
                // The image is drawn at the bottom right with a 20-pixel margin. At 800 by 480
                // with a 200 by 40 image, it sits at (580, 420).
                spriteBatch.Draw(initialisingText, new Vector2(Global.Resolution.X - (initialisingText.Width + 20), Global.Resolution.Y - (initialisingText.Height + 20)), Color.White);
                spriteBatch.End();
                frameCount++;
            }
            base.Draw(gameTime);

            // Setup runs only after more than ten frames have shown the initialising image, and
            // contentLoaded keeps it from running twice.
            if (!contentLoaded && frameCount > 10)
            {
                SetupGame();
                contentLoaded = true;
            }
        }
    }
}
