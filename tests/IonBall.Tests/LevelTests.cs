using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Issue 4: a new game plays its levels and bosses from the data files and their art.
    /// </summary>
    public class LevelTests : IClassFixture<LevelTests.TitleGame>
    {
        private const double Frame = 1.0 / 30.0;

        /// <summary>One game for the class, run to its title: a GameScene needs its graphics, fonts and sound.</summary>
        public sealed class TitleGame : IDisposable
        {
            public readonly GameRunner Runner = new GameRunner();

            public TitleGame()
            {
                Runner.RunUntil(() => Runner.Top<TitleScene>() != null);
            }

            public void Dispose()
            {
                Runner.Dispose();
            }
        }

        private readonly GameRunner m_Runner;

        public LevelTests(TitleGame title)
        {
            m_Runner = title.Runner;
        }

        /// <summary>
        /// Sets up a GameScene as SceneManager.AddScene does, without putting it on the stack: its
        /// engine then holds every texture of Data\ObjectTexture_Info.xml and the maps of
        /// Data\Levels.xml, and the test drives it frame by frame.
        /// </summary>
        private void WithEngine(Action<IBEngine> test)
        {
            GameScene scene = new GameScene(m_Runner.Manager);
            scene.Initialise();
            scene.LoadContent();
            try
            {
                test((IBEngine)typeof(GameScene).GetField("m_Engine", GameRunner.Private).GetValue(scene));
            }
            finally
            {
                scene.UnloadContent();
                scene.UnhookEvents();
            }
        }

        private static void Run(IBEngine engine, Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                engine.Update(Frame);
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames");
        }

        /// <summary>Starts the engine's current level as GameScene does and runs it until it is playing.</summary>
        private static void StartLevel(IBEngine engine)
        {
            bool started = false;
            EventHandler<EventArgs> onStarted = (s, e) => started = true;
            EventManager.LevelStarted += onStarted;
            try
            {
                engine.StartLevel();
                Run(engine, () => started, 600);
            }
            finally
            {
                EventManager.LevelStarted -= onStarted;
            }
        }

        /// <summary>Smashes every breakable brick with ball 0 and runs until the level has finished.</summary>
        private static void ClearLevel(IBEngine engine)
        {
            bool finished = false;
            EventHandler<EventArgs> onFinished = (s, e) => finished = true;
            EventManager.LevelFinished += onFinished;
            try
            {
                IBBall ball = (IBBall)engine.Balls[0];
                List<IBBrick> breakable = engine.GameObjects[GameObjectType.Brick].Cast<IBBrick>()
                    .Where(b => b.Active && b.BrickType != BrickType.Eternal && b.BrickType != BrickType.Shield).ToList();
                Assert.NotEmpty(breakable);
                foreach (IBBrick brick in breakable)
                {
                    // One brick left standing keeps the level going.
                    if (brick == breakable.Last())
                    {
                        for (int i = 0; i < 5; i++)
                            engine.Update(Frame);
                        Assert.False(finished);
                    }
                    for (int hits = 0; !brick.Smashed; hits++)
                    {
                        Assert.True(hits < 10, brick.TextureKey + " outlasted 10 hits");
                        EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, brick));
                    }
                }
                Run(engine, () => finished, 300);
            }
            finally
            {
                EventManager.LevelFinished -= onFinished;
            }
        }

        [Fact]
        public void LevelOneFromTheDataFilesPlacesItsBricksBallAndPlatform()
        {
            WithEngine(engine =>
            {
                StartLevel(engine);

                // Level 1 is rows 1 to 3 of green bricks, each 64x32 cell placed from BricksOffset.
                Assert.Equal("First Contact", engine.LevelName);
                List<IBBrick> bricks = engine.GameObjects[GameObjectType.Brick].Cast<IBBrick>().Where(b => b.Active).ToList();
                Assert.Equal(24, bricks.Count);
                Assert.Equal(24, engine.BricksLeft);
                Assert.All(bricks, b =>
                {
                    Assert.Equal("BrickGreen", b.TextureKey);
                    Assert.InRange(b.MapY, 1, 3);
                    // Placed bricks hover a pixel or so up and down.
                    Assert.Equal(IBGlobal.BricksOffset.X + 64 * b.MapX, b.Position.X);
                    Assert.InRange(b.Position.Y - (IBGlobal.BricksOffset.Y + 32 * b.MapY), -2, 2);
                });

                // The platform is centred at the foot of the play area with one ball stuck on top.
                Assert.True(engine.Platform.Active);
                Assert.Equal(new Vector2(527, 660), engine.Platform.Position);
                IBBall ball = (IBBall)engine.Balls.Single(b => b.Active);
                Assert.Equal(BallState.Stuck, ball.State);
                Assert.Equal(527, ball.Position.X);
                Assert.InRange(ball.Position.Y, 600, 659);
            });
        }

        [Fact]
        public void ClearingLevelOneLeadsToLevelTwoAndLevelTwoToTheFirstBoss()
        {
            WithEngine(engine =>
            {
                StartLevel(engine);
                ClearLevel(engine);
                Assert.Equal(2, engine.Level);
                Assert.False(engine.IsBossLevel);

                StartLevel(engine);
                Assert.Equal("Second Wave", engine.LevelName);
                ClearLevel(engine);
                Assert.True(engine.IsBossLevel);
                Assert.Equal("'Centurion'", engine.BossName);
            });
        }

        [Fact]
        public void BossSphereComesToItsReadyPositionFiresAndFallsToTheBall()
        {
            WithEngine(engine =>
            {
                // Straight to level 2, as continuing does, whose clear brings in the first boss.
                engine.SetStartLevel(2, 0);
                StartLevel(engine);
                ClearLevel(engine);

                bool ready = false, demoFinished = false;
                EventHandler<EventManager.IBEventArgs> onReady = (s, e) => ready = true;
                EventHandler<EventArgs> onDemoFinished = (s, e) => demoFinished = true;
                EventManager.BossInReadyPosition += onReady;
                EventManager.DemoFinished += onDemoFinished;
                try
                {
                    StartLevel(engine);
                    Assert.True(ready);
                    IBBoss boss = (IBBoss)engine.GameObjects[GameObjectType.Boss][0];
                    Assert.True(boss.Active);
                    // BossSphere's enter sequence moves its hub to 0.5, 0.2 of the play area.
                    Assert.Equal(new Vector2(527, 168), boss.PartDatas["hub"].Position);

                    Run(engine, () => engine.Projectiles.Any(p => p.Active), 150);
                    Assert.Equal("LaserShot", engine.Projectiles.First(p => p.Active).TextureKey);

                    // Each ball hit on the hub takes a hit point; the last one sinks the boss and,
                    // in the trial, ends the demo.
                    IBBall ball = (IBBall)engine.Balls[0];
                    for (int hits = 0; boss.Active; hits++)
                    {
                        Assert.True(hits < 20, "the boss outlasted 20 hits");
                        EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, boss, -1, 0));
                        Run(engine, () => !boss.IsHit, 30);
                    }
                    Run(engine, () => demoFinished, 300);
                    // The game scene hands over to the end-of-demo scene through a loading scene.
                    m_Runner.RunUntil(() => m_Runner.Top<EndDemoScene>() != null);

                    // Reset for another play, the boss has all its hit points and no hit under way.
                    boss.Reset(true);
                    Assert.Equal(1f, boss.UnitHitPoints);
                    Assert.False(boss.IsHit);
                }
                finally
                {
                    EventManager.BossInReadyPosition -= onReady;
                    EventManager.DemoFinished -= onDemoFinished;
                }
            });
        }

        [Fact]
        public void EveryTextureTheDataFilesNameIsInContentAndEveryBossHasItsSequences()
        {
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            string content = Path.Combine(AppContext.BaseDirectory, "Content");

            XElement[] objects = XDocument.Load(Path.Combine(data, "ObjectTexture_Info.xml")).Root.Elements().ToArray();
            Assert.All(objects, t => Assert.True(File.Exists(Path.Combine(content, (string)t.Attribute("folder"), t.Attribute("key").Value + ".xnb")), t.Attribute("key").Value));
            HashSet<string> keys = new HashSet<string>(objects.Select(t => (string)t.Attribute("key")));

            // Level maps name bricks, boss parts and boss sequences their projectiles, all by object texture key.
            XElement[] levels = XDocument.Load(Path.Combine(data, "Levels.xml")).Root.Elements("level").ToArray();
            Assert.Equal(IBEngine.TotalLevels, levels.Length);
            Assert.All(levels.Descendants("brick"), b => Assert.Contains(b.Value, keys));
            Assert.All(objects.Descendants("part").Attributes("projectiletexture"), a => Assert.Contains(a.Value, keys));

            // The HUD composites name textures at the root of Content.
            Assert.All(XDocument.Load(Path.Combine(data, "UICompositeTexture_Info.xml")).Root.Elements("texture"),
                t => Assert.True(File.Exists(Path.Combine(content, t.Attribute("name").Value + ".xnb")), t.Attribute("name").Value));

            string[] bosses = (string[])typeof(IBEngine).GetField("BossTextureKeys", GameRunner.Private)
                .GetValue(new IBEngine(true, Difficulty.beginner, PlatformPosition.normal, AutoAssistLevel.none));
            Assert.Equal(7, bosses.Length);
            foreach (string boss in bosses)
            {
                Assert.Contains(objects, t => t.Name == "compositetexture" && (string)t.Attribute("key") == boss);
                string sequences = Path.Combine(data, boss + "_Sequences.xml");
                Assert.True(File.Exists(sequences), sequences);
                foreach (XAttribute method in XDocument.Load(sequences).Descendants("cmd").Attributes("method"))
                {
                    string[] quoted = method.Value.Split('\'');
                    if (quoted.Length > 1 && method.Value.StartsWith("FireWeapon("))
                        Assert.Contains(quoted[1], keys);
                }
            }
        }
    }
}
