/*
 * Drives the three platform control methods, the ball's release direction and the Back key through
 * the engine and input code, checking the exact positions each one gives. Engine tests build an
 * editor-mode IBEngine by hand, setting its private level list and mode through reflection, then
 * step only the platform one frame at a time. The tilt and Back tests also need a GameRunner, so
 * that a SceneManager and MonoGame's keyboard exist. The control method, the pressed-key list and
 * the engine are static or shared, so each is put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IonBall.Engine;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// The three control methods, the release direction and Back, through the engine's
    /// EventManager and platform update and GameScene's input handling.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Each update step is one 30th of a second, and every helper and test passes this same
        /// frame time.
        /// </summary>
        private const double Frame = 1.0 / 30.0;

        /// <summary>
        /// An editor engine in Playing mode, with a 100 pixel wide platform at the play area's
        /// centre (527) and ball 0 stuck on it.
        /// </summary>
        private static IBEngine StartEngine()
        {
            IBEngine engine = new IBEngine(false, Difficulty.beginner, PlatformPosition.normal, AutoAssistLevel.none);
            engine.EditorMode = true;
            engine.InitialiseEngine(null);
            // The bat and ball entries are replaced with fixed sizes of 100 by 20 and 16 by 16,
            // and the positions asserted below depend on these sizes.
            IBGlobal.ObjectInfos.Remove("BatNormal0");
            IBGlobal.ObjectInfos.Remove("BallNormal");
            engine.SetObjectInfo("BatNormal0", null, 100, 20, new Microsoft.Xna.Framework.Rectangle(0, 0, 100, 20), Microsoft.Xna.Framework.Vector2.Zero, 1, 1, false);
            engine.SetObjectInfo("BallNormal", null, 16, 16, new Microsoft.Xna.Framework.Rectangle(0, 0, 16, 16), Microsoft.Xna.Framework.Vector2.Zero, 1, 1, false);
            // A new instance of the private level list's own type takes its place, and the mode is
            // set to Playing, so that play runs without a level being started.
            FieldInfo levels = typeof(IBEngine).GetField("m_Levels", BindingFlags.NonPublic | BindingFlags.Instance);
            levels.SetValue(engine, Activator.CreateInstance(levels.FieldType));
            GameRunner.SetField(engine, "m_Mode", global::IonBall.Engine.GameMode.Playing);
            engine.ResetPlatform();
            Assert.Equal(527, engine.Platform.Position.X);
            return engine;
        }

        /// <summary>
        /// Updates the platform alone, without calling IBEngine.Update.
        /// </summary>
        private static void RunPlatform(IBEngine engine, int frames)
        {
            for (int i = 0; i < frames; i++)
                engine.Platform.Update(Frame);
        }

        [Fact]
        public void SlideMovesThePlatformByTheDragAndStopsAtTheWall()
        {
            IBEngine engine = StartEngine();
            try
            {
                // A slide moves the platform by the drag distance: 527 - 40 gives 487 after one
                // frame.
                EventManager.MovePlatformToTarget(-40, PlatformMoveType.Slide);
                RunPlatform(engine, 1);
                Assert.Equal(487, engine.Platform.Position.X);

                // A drag of 1000 would reach 1487, but the platform stops at 939.
                EventManager.MovePlatformToTarget(1000, PlatformMoveType.Slide);
                RunPlatform(engine, 1);
                Assert.Equal(939, engine.Platform.Position.X);
            }
            finally
            {
                engine.ClearEngine();
            }
        }

        [Fact]
        public void TouchMovesThePlatformToTheTouchedXAndATouchOnItKeepsItThere()
        {
            IBEngine engine = StartEngine();
            try
            {
                // A touch eases the platform toward the touched X. After two frames it lies
                // strictly between start and target, and ten more frames bring it there.
                EventManager.MovePlatformToTarget(300, PlatformMoveType.Touch);
                RunPlatform(engine, 2);
                Assert.InRange(engine.Platform.Position.X, 300.5f, 526.5f);
                RunPlatform(engine, 10);
                Assert.Equal(300, engine.Platform.Position.X);

                // A second click on the same spot.
                EventManager.MovePlatformToTarget(300, PlatformMoveType.Touch);
                RunPlatform(engine, 2);
                Assert.Equal(300, engine.Platform.Position.X);

                // The 400-pixel move from 300 to 700 completes within twelve frames.
                EventManager.MovePlatformToTarget(700, PlatformMoveType.Touch);
                RunPlatform(engine, 12);
                Assert.Equal(700, engine.Platform.Position.X);
            }
            finally
            {
                engine.ClearEngine();
            }
        }

        [Fact]
        public void TiltLeftAndRightMoveThePlatformThroughGameSceneInput()
        {
            // The control method is a shared setting, so its earlier value is saved here and
            // restored in the finally block.
            ControlMethod method = Global.GameControlMethod;
            IBEngine engine = StartEngine();
            Accelerometer accelerometer = new Accelerometer();
            try
            {
                // The runner supplies the Game that SceneManager needs. The scene's private
                // engine, mode and accelerometer fields are set directly rather than loaded.
                using (GameRunner runner = new GameRunner())
                {
                    GameScene scene = new GameScene(new SceneManager(runner.Game));
                    GameRunner.SetField(scene, "m_Engine", engine);
                    GameRunner.SetField(scene, "m_Mode", global::IonBall.GameMode.Playing);
                    GameRunner.SetField(scene, "m_Accelerometer", accelerometer);
                    GameRunner.SetField(scene, "m_AccelerometerEnabled", true);
                    Global.GameControlMethod = ControlMethod.tilt;
                    accelerometer.Start();
                    // The private handler is invoked directly, so the test chooses each reading
                    // itself.
                    MethodInfo reading = typeof(GameScene).GetMethod("Accelerometer_ReadingChanged", BindingFlags.NonPublic | BindingFlags.Instance);

                    // The stand-in's reading while Left is held.
                    reading.Invoke(scene, new object[] { accelerometer, new AccelerometerReadingEventArgs { Y = 0.5 } });
                    // HandleInput turns the stored reading into a move, and one platform frame
                    // takes the platform from 527 to 503, 24 pixels to the left.
                    scene.HandleInput(new InputState());
                    RunPlatform(engine, 1);
                    Assert.Equal(503, engine.Platform.Position.X);

                    // Right.
                    reading.Invoke(scene, new object[] { accelerometer, new AccelerometerReadingEventArgs { Y = -0.5 } });
                    scene.HandleInput(new InputState());
                    RunPlatform(engine, 1);
                    // Two frames of Right reach 551, which is 48 pixels past 503, twice the first
                    // frame's 24.
                    scene.HandleInput(new InputState());
                    RunPlatform(engine, 1);
                    Assert.Equal(551, engine.Platform.Position.X);
                }
            }
            finally
            {
                accelerometer.Stop();
                Global.GameControlMethod = method;
                engine.ClearEngine();
            }
        }

        [Fact]
        public void ATouchLeftOfThePlatformReleasesTheBallLeftAndRightReleasesItRight()
        {
            IBEngine engine = StartEngine();
            try
            {
                IBBall ball = (IBBall)engine.GameObjects[GameObjectType.Ball][0];
                // A touch at 200, left of the platform at 527, sends the ball left and up the
                // screen.
                EventManager.ReleaseBallsFromPlatform(200, engine.Platform.Position.X);
                Assert.True(ball.Velocity.X < 0);
                Assert.True(ball.Velocity.Y < 0);

                // ResetPlatform centres the platform again before the second release, which
                // happens at 800 on its right.
                engine.ResetPlatform();
                EventManager.ReleaseBallsFromPlatform(800, engine.Platform.Position.X);
                Assert.True(ball.Velocity.X > 0);
                Assert.True(ball.Velocity.Y < 0);
            }
            finally
            {
                engine.ClearEngine();
            }
        }

        [Fact]
        public void AHeldEscapeGivesBackClickedOnlyOnTheFirstFrame()
        {
            using (GameRunner runner = new GameRunner())
            {
                // The keys the window has seen pressed, as SDL's key events fill them in.
                List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                InputState input = new InputState();
                try
                {
                    input.Update(Frame);
                    Assert.False(input.BackClicked);

                    // Adding Escape to MonoGame's private key list acts as a key press. Only the
                    // frame where it goes down reports BackClicked, and later frames while it is
                    // held do not.
                    keys.Add(Keys.Escape);
                    input.Update(Frame);
                    Assert.True(input.BackClicked);
                    input.Update(Frame);
                    Assert.False(input.BackClicked);
                    input.Update(Frame);
                    Assert.False(input.BackClicked);

                    // Releasing the key and pressing it again gives a fresh click.
                    keys.Remove(Keys.Escape);
                    input.Update(Frame);
                    Assert.False(input.BackClicked);
                    keys.Add(Keys.Escape);
                    input.Update(Frame);
                    Assert.True(input.BackClicked);
                }
                finally
                {
                    // Escape is removed even if an assert fails, because the static key list would
                    // otherwise leave it held for later tests.
                    keys.Remove(Keys.Escape);
                }
            }
        }
    }
}
