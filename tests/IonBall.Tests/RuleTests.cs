/*
 * Checks game rules that span several engine parts by driving the engine, its static GameInfo and
 * EventManager state and, through reflection, private fields and methods. Most tests run a real
 * game through GameRunner, enter play, then raise events or call engine methods directly and
 * assert on counters, positions and registered sets. XP, bounce counters and saved menu indexes
 * are static, so the tests reset them first or restore them in a finally block. Every handler
 * added to a static event is removed again, so later tests see no stray counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Issue 6: game rules whose parts must meet.
    /// </summary>
    public class RuleTests
    {
        [Theory]
        [InlineData(PlatformPosition.normal, 660)]
        [InlineData(PlatformPosition.elevated, 600)]
        public void PlatformAndEnergyBarSitAtTheChosenPosition(PlatformPosition position, int y)
        {
            // The engine instance is discarded. The test relies only on the constructor writing
            // the chosen position into both statics read below.
            new IBEngine(false, Difficulty.experienced, position, AutoAssistLevel.none);

            // The platform and the collision manager's energy bar must agree, or the bar would sit
            // at a different height from the platform it belongs to.
            Assert.Equal(y, IBGlobal.BasePlatformYPos);
            Assert.Equal(y, CollisionManager.EnergyBarPosition);
        }

        [Fact]
        public void AddingXPRaisesXPGained()
        {
            // Counts every XPGained raise. The handler is static-event state, so it is removed in
            // the finally block even if an AddXP call throws.
            int raised = 0;
            EventHandler<EventArgs> onXP = (s, e) => raised++;
            EventManager.XPGained += onXP;
            try
            {
                // Clears earlier XP so the raise count and the leftover XPUnit depend only on the
                // adds below.
                GameInfo.Reset();
                GameInfo.AddXP(5);
                GameInfo.AddXP(20);
                // One add that crosses several XP levels counts each, leaving a fraction of the next.
                GameInfo.AddXP(600);
            }
            finally
            {
                EventManager.XPGained -= onXP;
            }
            // Three raises for three AddXP calls. XPUnit must stay below one whole unit, so no
            // unspent level is left over.
            Assert.Equal(3, raised);
            Assert.InRange(GameInfo.XPUnit, 0f, 0.999f);
        }

        [Fact]
        public void ACaughtMultiBallSendsASecondBallAwayFromTheFirst()
        {
            using (GameRunner runner = new GameRunner())
            {
                GameScene scene;
                IBEngine engine = runner.EnterPlay(out scene);
                IBBall first = (IBBall)engine.Balls[0];
                // Launches the balls from the platform's current X so the first ball is in flight
                // before the mutator is caught.
                EventManager.ReleaseBallsFromPlatform(200, engine.Platform.Position.X);
                // Screen Y grows downward, so a Y under 550 means the ball has left the platform
                // area.
                runner.RunUntil(() => first.Position.Y < 550);

                // Takes the first mutator object and forces its type, so the catch always produces
                // MultiBall whatever the level assigned.
                IBMutator mutator = (IBMutator)engine.GameObjects[GameObjectType.Mutator][0];
                mutator.MutatorType = Mutator.MultiBall;
                EventManager.OnMutatorCaught(new EventManager.IBEventArgs(mutator));
                // Single also asserts that exactly one other active ball exists after the catch.
                IBBall second = (IBBall)engine.Balls.Single(b => b != first && b.Active);
                Vector2 start = second.Position;
                for (int i = 0; i < 10; i++)
                    runner.Game.RunOneFrame();
                Assert.NotEqual(start, first.Position);
                Assert.NotEqual(start, second.Position);
                // Both balls must have moved off the spawn point and be more than 20 units apart,
                // so the second ball did not follow the first.
                Assert.True(Vector2.Distance(first.Position, second.Position) > 20);
            }
        }

        [Fact]
        public void TitleMenuRestoresEverySavedSetting()
        {
            using (GameRunner runner = new GameRunner())
            {
                runner.RunUntil(() => runner.Top<TitleScene>() != null);
                // A clone, because the loop below writes straight into the live array that the
                // finally block puts back.
                int[] saved = (int[])Global.GameData.MenuSubIndexes.Clone();
                // Difficulty, ControlMethod, PlatformPosition, AutoAssist, AmbienceVolume, EffectsVolume.
                int[] settings = { 2, 1, 1, 2, 1, 2 };
                try
                {
                    // Settings start at sub-index 2, so settings[0] goes to MenuSubIndexes[2] and
                    // settings[5] to MenuSubIndexes[7].
                    for (int i = 0; i < settings.Length; i++)
                        Global.GameData.MenuSubIndexes[i + 2] = settings[i];

                    // A fresh TitleScene is built after the indexes are written, so its
                    // constructor is what must read them back into its menus.
                    TitleScene title = new TitleScene(runner.Manager);
                    runner.Manager.AddScene(title);

                    MenuItem[] menus = GameRunner.Field<MenuItem[]>(title, "m_Menus");
                    for (int i = 0; i < settings.Length; i++)
                        Assert.Equal(settings[i], menus[i + 2].SubMenuIndex);
                }
                finally
                {
                    Global.GameData.MenuSubIndexes = saved;
                }
            }
        }

        [Fact]
        public void LevelRulesMeetInPlay()
        {
            using (GameRunner runner = new GameRunner())
            {
                GameScene scene;
                IBEngine engine = runner.EnterPlay(out scene);
                var objects = GameRunner.Field<Dictionary<GameObjectType, List<IBObject>>>(engine, "m_GameObjects");
                List<IBBrick> bricks = objects[GameObjectType.Brick].Cast<IBBrick>().ToList();
                // Eternal and Shield bricks are left out of the count of bricks that can be
                // broken.
                int breakable = bricks.Count(b => b.InUse && b.BrickType != BrickType.Eternal && b.BrickType != BrickType.Shield);

                // Mutators are handed out when the level starts.
                Assert.True(bricks.Count(b => b.Mutator != null) >= Math.Min(IBGlobal.MinMutators, breakable));

                // Wall and platform bounces are both counted, and Skill XP is their ratio: 9 / 4 gives 50.
                IBBall ball = (IBBall)objects[GameObjectType.Ball][0];
                // Both counters are zeroed so the totals asserted below come only from these
                // thirteen collisions.
                GameInfo.PlatformBounces = 0;
                GameInfo.WallBounces = 0;
                // The four collisions with no object, in either flag order and with any side
                // index, must all count as wall bounces (four, as asserted below).
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, true, false, null, 0));
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, true, false, null, 2));
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, null, 1));
                EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, true, false, null, 0));
                for (int i = 0; i < 9; i++)
                {
                    // Repositions the ball on the platform before each platform collision, which
                    // then counts as a platform bounce.
                    ball.SetStuckPositionOnPlatform(engine.Platform);
                    EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs(ball, false, true, engine.Platform));
                }
                Assert.Equal(4, GameInfo.WallBounces);
                Assert.Equal(9, GameInfo.PlatformBounces);
                Assert.Equal(50, engine.SkillXP);

                // An Ion-Ball chain that takes out a death-blossom neighbour fires its spikes from that neighbour.
                IBBrick brick = bricks.First(b => b.Active && b.MapX < 7 && bricks[b.Index + 1].Active);
                IBBrick neighbour = bricks[brick.Index + 1];
                neighbour.SetupBrick("DeathBlossomBrick", BrickType.DeathBlossom);
                // Raises the Ion-Ball shop upgrade to level 4 through AddLevel before the chain is
                // tried.
                while (IBEngine.ShopUpgrades[UpgradeType.IonBall].Level < 4)
                    IBEngine.ShopUpgrades[UpgradeType.IonBall].AddLevel();
                // Resets every projectile, so any active DeathBlossom projectile found afterwards
                // came from this chain.
                foreach (IBObject p in objects[GameObjectType.Projectile])
                    p.Reset(false);
                bool chained = false, silentSmash = false;
                EventHandler<EventManager.IBEventArgs> onIonBall = (s, e) => chained = true;
                // The flag is or-ed in, so it stays true once any hit is both smashed and silent,
                // whatever hits follow.
                EventHandler<EventManager.BrickHitEventArgs> onBrickHit = (s, e) => silentSmash |= e.Smashed && e.NoSound;
                EventManager.IonBall += onIonBall;
                EventManager.BrickHit += onBrickHit;
                try
                {
                    MethodInfo ionBall = typeof(IBEngine).GetMethod("IonBall", GameRunner.Private);
                    // Calls the private IonBall method up to 100 times and stops as soon as the
                    // IonBall event has fired.
                    for (int i = 0; i < 100 && !chained; i++)
                        ionBall.Invoke(engine, new object[] { brick });
                }
                finally
                {
                    EventManager.IonBall -= onIonBall;
                    EventManager.BrickHit -= onBrickHit;
                }
                Assert.True(chained);
                // The neighbour smashed without a sound is still reported to the scene.
                Assert.True(silentSmash);
                List<IBProjectile> spikes = objects[GameObjectType.Projectile].Cast<IBProjectile>().Where(p => p.Active && p.ProjectileType == ProjectileType.DeathBlossom).ToList();
                Assert.NotEmpty(spikes);
                // Every spike starts at the neighbour's position, not at the brick the Ion-Ball
                // chain began from.
                Assert.All(spikes, p => Assert.Equal(neighbour.Position, p.Position));

                // A hazard roams within the play area's walls.
                IBHazard hazard = (IBHazard)objects[GameObjectType.Hazard][0];
                hazard.Activate("Hazard1");
                // Reads the hazard's private bounds after activation; its right edge must fall
                // between the play area's left and right walls.
                Assert.InRange(GameRunner.Field<Rectangle>(hazard, "m_Bounds").Right, IBGlobal.PlayArea.Left, IBGlobal.PlayArea.Right);

                // Every effect the scene triggers has a set registered.
                IDictionary sets = GameRunner.Field<IDictionary>(GameRunner.Field<ParticleSystem>(scene, "m_ParticleSystem"), "m_EmitterSets");
                ParticleEffect[] triggered =
                {
                    ParticleEffect.PlatformShield, ParticleEffect.BallSmashed, ParticleEffect.IonBall, ParticleEffect.SecondChance,
                    ParticleEffect.BossHit, ParticleEffect.LostBall, ParticleEffect.ExtraLife, ParticleEffect.HazardExplosion,
                    ParticleEffect.BossExplosion, ParticleEffect.BulbSparksBlue, ParticleEffect.BulbSparksOrange
                };
                Assert.All(triggered, effect => Assert.True(sets.Contains(effect), effect + " is not registered"));
            }
        }
    }
}
