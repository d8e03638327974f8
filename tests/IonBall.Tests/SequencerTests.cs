/*
 * Drives a running game through a GameRunner to check how Sequencer steps play out on the HUD
 * composite renderer. The first test makes the GameScene lose its balls until it reaches GameOver,
 * then feeds it a tap built by setting a private InputState field. The second test builds its own
 * Sequencer over the scene's renderer and advances it with explicit Update times, reading draw
 * info before and after. Both tests learn which sequences finished through the manager's
 * SequenceFinished event, subscribed before anything is triggered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Issue 3: the Sequencer runs the HUD's animations from Data\Sequencer_Info.xml.
    /// </summary>
    public class SequencerTests
    {
        [Fact]
        public void LosingABallRunsTheNewPlatformSequenceAndTheLastLifeShowsGameOverUntilATap()
        {
            using (GameRunner runner = new GameRunner())
            {
                GameScene scene;
                IBEngine engine = runner.EnterPlay(out scene);
                int lives = engine.Lives;
                List<SequenceKey> finished = new List<SequenceKey>();
                // Subscribed before the balls go, so the NewPlatform completion is recorded; later
                // keys land here too, hence the FindAll filter below.
                runner.Manager.SequenceFinished += (s, e) => finished.Add(e.SequenceKey);

                // Deactivating every ball makes the scene take the ball as lost; the runner then
                // waits, with limits of 100 and 300, for the mode to reach NewPlatform and return
                // to Playing.
                foreach (IBObject ball in engine.GameObjects[GameObjectType.Ball])
                    ball.Active = false;
                runner.RunUntil(() => GameRunner.Field<GameMode>(scene, "m_Mode") == GameMode.NewPlatform, 100);
                runner.RunUntil(() => GameRunner.Field<GameMode>(scene, "m_Mode") == GameMode.Playing, 300);

                Assert.Equal(lives - 1, engine.Lives);
                // One lost ball must raise NewPlatform exactly once.
                Assert.Equal(new[] { SequenceKey.NewPlatform }, finished.FindAll(k => k == SequenceKey.NewPlatform));

                // The last life shows the game-over text; once it has run, a tap returns to the title.
                while (GameRunner.Field<GameMode>(scene, "m_Mode") != GameMode.GameOver)
                {
                    foreach (IBObject ball in engine.GameObjects[GameObjectType.Ball])
                        ball.Active = false;
                    // Each pass spends one life; waiting for the mode to leave Playing and then to
                    // leave NewPlatform lets the loop end whether the scene returns to Playing or
                    // moves on to GameOver.
                    runner.RunUntil(() => GameRunner.Field<GameMode>(scene, "m_Mode") != GameMode.Playing, 100);
                    runner.RunUntil(() => GameRunner.Field<GameMode>(scene, "m_Mode") != GameMode.NewPlatform, 300);
                }
                // Waiting for the GameOver key makes the tap arrive only after the game-over
                // sequence has finished.
                runner.RunUntil(() => finished.Contains(SequenceKey.GameOver), 100);
                InputState tap = new InputState();
                // The tap flag is set by reflection on the private m_ScreenTapped field and passed
                // straight to the scene's HandleInput.
                typeof(InputState).GetField("m_ScreenTapped", GameRunner.Private).SetValue(tap, true);
                scene.HandleInput(tap);
                runner.RunUntil(() => runner.Top<TitleScene>() != null);
            }
        }

        [Fact]
        public void StepsFollowTheirDrawInfoTimeAndLinkedPosition()
        {
            using (GameRunner runner = new GameRunner())
            {
                GameScene scene;
                runner.EnterPlay(out scene);
                CompositeTextureRenderer renderer = GameRunner.Field<CompositeTextureRenderer>(scene, "m_CompositeRenderer");
                Sequencer sequencer = new Sequencer(runner.Manager, renderer);
                List<SequenceKey> finished = new List<SequenceKey>();
                // The sender check keeps only events raised by the manager itself.
                runner.Manager.SequenceFinished += (s, e) => { if (s == runner.Manager) finished.Add(e.SequenceKey); };

                // The int overload puts every step on the given draw info.
                Vector2 other = renderer.GetDrawInfo(CompositeType.HUD, "OrangeBulb", 2).Scale;
                // Draw info 2's scale is captured first so the test can show that only index 3
                // changes; one Update of 1 s completes LightOrangeBulb.
                sequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulb, 3);
                Assert.True(sequencer.Executing);
                sequencer.Update(1);
                Assert.Equal(Vector2.One, renderer.GetDrawInfo(CompositeType.HUD, "OrangeBulb", 3).Scale);
                Assert.Equal(other, renderer.GetDrawInfo(CompositeType.HUD, "OrangeBulb", 2).Scale);
                Assert.False(sequencer.Executing);

                // OverrideStepTime is added to each step's own time (0.2 s here).
                sequencer.OverrideStepTime = 1.0;
                sequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ExtinguishOrangeBulb, 3);
                // Worked time: the step lasts 0.2 + 1.0 = 1.2 s, so at 0.6 s the alpha is halfway
                // at 0.5, and a further 0.7 s (1.3 s in all) runs past the end.
                sequencer.Update(0.6);
                Assert.Equal(0.5f, renderer.GetDrawInfo(CompositeType.HUD, "OrangeBulb", 3).Alpha, 3);
                sequencer.Update(0.7);
                Assert.False(sequencer.Executing);
                // Reset so the later sequences run at their own step times.
                sequencer.OverrideStepTime = 0;

                // A linked coordinate of -1 keeps the part's own one.
                Vector2 wall = renderer.GetDrawInfo(CompositeType.HUD, "LeftWallLight", 0).OriginalPosition;
                sequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimLeftWall);
                // Passing true lets LightLeftWall take over while DimLeftWall is still executing.
                sequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
                sequencer.LinkedPosition = new Vector2(-1, 300);
                // A short update suffices to place the part: X keeps wall.X from the original
                // position and Y takes 300.
                sequencer.Update(0.01);
                Assert.Equal(new Vector2(wall.X, 300), renderer.GetDrawInfo(CompositeType.HUD, "LeftWallLight", 0).Position);

                // Busy without restart: the request is ignored; the interrupted DimLeftWall raised nothing.
                sequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimRightWall);
                sequencer.Update(1);
                // Exactly three keys in order; DimRightWall is absent because it never started.
                Assert.Equal(new[] { SequenceKey.LightOrangeBulb, SequenceKey.ExtinguishOrangeBulb, SequenceKey.LightLeftWall }, finished);

                // A drawinfo written with its own closing tag reads as one drawn place.
                string closedTags = Path.Combine(AppContext.BaseDirectory, "Data", "ClosedTags_Info.xml");
                // Written under the output's Data folder so the renderer can load it by relative
                // path; index 1 must hold the second drawinfo's position, 20,180.
                File.WriteAllText(closedTags, "<composites><texture name=\"HUD\"><part key=\"OrangeBulb\" bounds=\"0,0,16,16\">"
                    + "<drawinfo position=\"20,150\"></drawinfo><drawinfo position=\"20,180\"></drawinfo></part></texture></composites>");
                try
                {
                    CompositeTextureRenderer closed = new CompositeTextureRenderer(scene, @"Data\ClosedTags_Info.xml");
                    Assert.Equal(new Vector2(20, 180), closed.GetDrawInfo(CompositeType.HUD, "OrangeBulb", 1).Position);
                }
                finally
                {
                    // Deleted in finally so a failed assertion leaves no extra file in Data.
                    File.Delete(closedTags);
                }
            }
        }
    }
}
