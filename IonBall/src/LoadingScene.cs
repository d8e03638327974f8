using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// This scene introduces the process of loading new game levels or screens,
    /// displays tips and shows the completed progress.
    /// </summary>
    public class LoadingScene : Scene
    {
        #region Measure times
        /// <summary>
        /// Private so scenes are only started through Load, which first tells the current scenes to
        /// exit. The 0.5 is the transition time and ItemFade the transition style, both passed to
        /// the base Scene.
        /// </summary>
        private LoadingScene(SceneManager sceneManager, bool loadingIsSlow, Scene[] scenesToLoad)
            : base(sceneManager, 0.5, 0.0f, SceneTransitionStyle.ItemFade)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.scenesToLoad = scenesToLoad;

            // Determine the total amount 
            // of progress we have to go 
            m_ProgressTotal = 0;
            // The bar gets one segment per unit of ProgressTotal across all scenes. Two scenes
            // with totals 3 and 5 give 8 segments. An empty array gives 0, and then no bar is
            // drawn.
            for (int i = 0; i < scenesToLoad.Length; i++)
                m_ProgressTotal += scenesToLoad[i].ProgressTotal;

            // The thread and exit event exist only for slow loads. On a fast load, Update simply
            // adds the scenes without starting any thread.
            if (loadingIsSlow)
            {
                // When we're loading content from a thread, we need GraphicsDevice
                // to live so we can swap buffers to clear the screen.
                graphicsDevice = sceneManager.GraphicsDevice;

                // Kick off a thread so we can animate while
                // loading.  Sometimes the loads are so fast we
                // don't even get a chance to draw the loading
                // screen, which is bad since it causes a initial
                // "pop" when the menu isn't there.
                backgroundThread = new Thread(BackgroundWorkerThread);
                backgroundThreadExit = new ManualResetEvent(false);
            }

            // Sets this scene's draw order to 1.
            DrawOrder = 1f;
        }

        public override void UnhookEvents()
        {
        }

        #endregion

        #region Loading
        /// <summary>
        /// Activates the loading screen.
        /// </summary>
        public static void Load(SceneManager sceneManager, bool loadingIsSlow,
                                         params Scene[] scenesToLoad)
        {
            // Tell all the current scenes to transition off.
            Global.Loading = true;
            // Walks backwards so that scenes which remove themselves during ExitScene don't shift
            // the indices still to be visited.
            for (int i = sceneManager.Scenes.Count - 1; i >= 0; i--)
                sceneManager.Scenes[i].ExitScene();

            // Create and activate the loading screen.
            LoadingScene loadingScreen = new LoadingScene(sceneManager, loadingIsSlow, scenesToLoad);
            // Global.Loading stays true until Update has handed the scenes to the manager and
            // removed this scene.
            sceneManager.AddScene(loadingScreen);
        }

        #endregion


        #region Game Initialisation and Update
        public override void Initialise()
        {
            base.Initialise();

            if (loadingIsSlow)
            {
                // Sized to the full resolution. Only created on slow loads, because graphicsDevice
                // is null otherwise.
                m_RenderTarget = new RenderTarget2D(graphicsDevice, Global.Resolution.X, Global.Resolution.Y);

                Vector2 middle = new Vector2(Global.Resolution.X / 2, Global.Resolution.Y - 160);
                // The cogs sit 160 pixels above the bottom and the caption 80 below them. On a
                // fast load cogSprite stays null and is never added.
                cogSprite = new CogsSprite(this, middle, Manager.Fonts[SceneFont.MenuItem_HeaderFont],"Loading...", new Vector2(middle.X, middle.Y + 80), -10);
                progress = Content.Load<Texture2D>("Progress");
                // Centres the whole bar. For example, a 480 wide screen with a 10 pixel segment
                // and 20 segments starts at (480 - 200) / 2 = 140.
                progressPos
                            = new Vector2((Global.Resolution.X - (progress.Width * m_ProgressTotal)) / 2, middle.Y + 110);
            }
        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone)
            {
                if (loadingIsSlow)
                {
                    // Added only once the other scenes are gone, so the animation starts with the
                    // load.
                    AddSceneItem(cogSprite, 0.9f);

                    if (backgroundThread != null)
                    {
                        // The worker thread builds its GameTime from this sample, so it must be
                        // set before Start.
                        loadStartTime = gameTime;
                        // MonoGame draws only on the game thread, which the load below blocks, so
                        // the cogs, bar and tip are drawn and shown once here before it starts.
                        DrawLoadAnimation(gameTime);
                        // Adding scenes and the Join below both run in this same Update call. On
                        // the phone the thread animated while the new scenes were added; here its
                        // first draw throws and ends the animation. It is stopped before Update
                        // returns.
                        backgroundThread.Start();
                    }
                }

                // Add new scenes to the manager object, and wipe out 
                // this loading scene
                foreach (Scene loadedScene in scenesToLoad)
                    if (loadedScene != null)
                        Manager.AddScene(loadedScene);

                // Signal the background load thread to exit.
                if (backgroundThread != null)
                {
                    // Setting the event ends the worker's WaitOne loop. Join then blocks until its
                    // last frame has finished, so the device is not shared once this scene is
                    // removed.
                    backgroundThreadExit.Set();

                    // Wait for the background load thread to exit.  This will also 
                    // ensure that any pending drawing we've done gets flushed to the
                    // device.
                    backgroundThread.Join();
                }

                // Cleared only after the new scenes are added and the worker has stopped.
                Global.Loading = false;

                Manager.RemoveScene(this);

                // Stops the time spent loading from showing up as one huge elapsed step in the
                // first frame of the new scenes.
                Manager.Game.ResetElapsedTime();
                GC.Collect();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Update the base, but ensure there are no scenes being drawn yet
            base.Draw(gameTime);

            // This scene is now active, so we only have one now.
            if (State == SceneState.Active && Manager.Scenes.Count == 1)
                otherScreensAreGone = true;
        }
        #endregion

        #region Load animation thread and implementation
        private void BackgroundWorkerThread()
        {
            // Create a GameTime class based on the actual clock.
            long timestamp = Stopwatch.GetTimestamp();

            // Redraws about every 33 ms, roughly 30 frames per second, until the exit event is
            // set.
            while (!backgroundThreadExit.WaitOne(33))
            {
                // Update the game time.
                GameTime gameTime = GetGameTime(ref timestamp);

                // Push the load animation forward in time.
                DrawLoadAnimation(gameTime);
            }
        }

        /// <summary>
        /// Turns Stopwatch ticks into TimeSpan ticks. With Frequency at 1,000,000 and a delta of
        /// 33,000, that is 330,000 ticks, or 33 ms. Total time grows by each delta from the start
        /// of the load.
        /// </summary>
        private GameTime GetGameTime(ref long lastTime)
        {
            // Figure out how much time has passed since the last query.
            long newTimestamp = Stopwatch.GetTimestamp();

            long delta = newTimestamp - lastTime;
            lastTime = newTimestamp;

            TimeSpan elapsedTime = TimeSpan.FromTicks((delta * TimeSpan.TicksPerSecond) /
                                                      Stopwatch.Frequency);

            // Update the game time based on the last global update time sample.
            var totalGameTime = loadStartTime.TotalGameTime + elapsedTime;

            loadStartTime = new GameTime(totalGameTime, elapsedTime);
            return loadStartTime;
        }

        /// <summary>
        /// Worker thread used to draw a loading screen and flush the new scene to the device
        /// </summary>
        private void DrawLoadAnimation(GameTime gameTime)
        {
            // graphicsDevice is set to null after any failure, and from then on every frame is
            // skipped.
            if (graphicsDevice == null || graphicsDevice.IsDisposed)
                return;

            // Any exception in drawing permanently disables the loading animation for this scene
            // instead of ending the app.
            try
            {
                // Clear the back buffer.
                graphicsDevice.Clear(Color.Black);

                // Draw the loading screen
                Draw(gameTime);

                // Progress to be drawn
                if (m_ProgressTotal > 0)
                {
                    // Calculate the current progress
                    int progressValue = 0;
                    // Reads each scene's progress while the main thread is loading it. The count
                    // may change between frames.
                    for (int i = 0; i < scenesToLoad.Length; i++)
                        progressValue += scenesToLoad[i].ProgressValue;

                    // Render the progress bar in this buffer
                    Batch.Begin();
                    // Dim background segments are drawn first, then the completed ones over them
                    // at full brightness, both faded by transitionPosition.
                    for (int x = 0; x < m_ProgressTotal; x++)
                        Batch.Draw(progress, progressPos + new Vector2(x * progress.Width, 0), new Color(transitionPosition * 0.35f, transitionPosition * 0.35f, transitionPosition * 0.35f, transitionPosition));
                    for (int x = 0; x < progressValue; x++)
                        Batch.Draw(progress, progressPos + new Vector2(x * progress.Width, 0), new Color(transitionPosition, transitionPosition, transitionPosition, transitionPosition));
                    Batch.End();
                }

                
                Batch.Begin();
                SpriteFont f = Manager.Fonts[SceneFont.MenuFont_Main];

                // Tips are wrapped to 75% of the screen width and centred horizontally.
                float maxWidth = Global.Resolution.X * 0.75f;
                // Draw the tips
                if (m_TipTimer <= 0)
                {
                    // Picks a new tip whenever the timer has run out, including the very first
                    // frame, when the timer starts at 0.
                    m_Tip = Tips.GetNextTip(f, maxWidth);
                    m_TipTimer = TipTime;
                }
                else
                    m_TipTimer -= gameTime.ElapsedGameTime.TotalSeconds;

                float tipX = (Global.Resolution.X - maxWidth ) / 2;
                float y = 30;

                Batch.DrawString(f, m_Tip, new Vector2(tipX, y), Color.White);
                Batch.End();

                // Done
                graphicsDevice.Present();
            }
            catch
            {
                // Just in case the UI thread accesses the graphics device at the same time the
                // worker thread does, we'll have the possibility of throwing an exception.  This 
                // would crash the whole app, which we don't want to do during loading.  So just
                // eat all errors.
                graphicsDevice = null;
            }
        }
        #endregion

        #region Variablee
        /// <summary>
        /// Each tip is shown for 5 seconds.
        /// </summary>
        private const double TipTime = 5.0f;

        private bool loadingIsSlow;
        private bool otherScreensAreGone;

        private Scene[] scenesToLoad;

        // The background thread we use to draw the loading animation
        private Thread backgroundThread;
        private EventWaitHandle backgroundThreadExit;

        // The GraphicsDevice that is used to redraw the load animation
        private GraphicsDevice graphicsDevice;

        // Stored time the loading starts
        private GameTime loadStartTime;

        // Drawable objects
        private CogsSprite cogSprite;
        private Texture2D progress;
        private RenderTarget2D m_RenderTarget;

        // Progress
        private Vector2 progressPos;
        private int m_ProgressTotal;

        // Timer that upates the tips
        private double m_TipTimer;
        private string m_Tip;

        #endregion
    }
}
