/*
 * Runs the brick-breaking game rules. The constructor writes difficulty settings into globals, and
 * InitialiseEngine builds fixed pools of platform, balls, bricks, mutators, hazards, bosses and
 * projectiles, loads level maps, registers colliders and subscribes to EventManager; ClearEngine
 * undoes all of that. StartLevel lays out a level from its map or readies a boss, and the caller
 * then drives Update with the elapsed time to advance the pools, timers and mode. Most gameplay
 * results arrive as EventManager events, whose handlers score hits, apply mutators, spawn
 * projectiles and take lives. Objects are recycled through Reset, Activate and Disable during
 * play, and brick index, mutator index and grid cell line up one to one. State is shared through
 * the static IBGlobal, GameInfo, CollisionManager and the static shop-upgrade table.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Collections;

#endregion

namespace IonBall.Engine
{
    /// <summary>
    /// An instance must be constructed before InitialiseEngine, because object creation reads the
    /// IBGlobal settings and m_BossHitPoints that the constructor writes.
    /// </summary>
    public class IBEngine
    {
        #region Variables

        #region Public

        #endregion

        #region Private

        /// <summary>
        /// Hit points per boss, chosen by difficulty in the constructor; entry i goes to the boss
        /// built from BossTextureKeys[i].
        /// </summary>
        private int[] m_BossHitPoints;
        /// <summary>
        /// Texture key per boss index; CreateBosses also builds each boss's sequence file path from
        /// it, so IBGlobal.Bosses must not exceed its seven entries.
        /// </summary>
        private string[] BossTextureKeys = new string[]
        {
            "BossSphere",
            "BossCannon",
            "BossBomber",
            "BossCrab",
            "BossDome",
            "BossSpider",
            "BigBoss"
        };
        /// <summary>
        /// Display name per boss index, read by BossName through GameInfo.BossIndex and parallel to
        /// BossTextureKeys and m_BossHitPoints.
        /// </summary>
        private string[] BossNames = new string[]
        {
            "Centurion",
            "Forsaker",
            "The Thief",
            "Scimitar",
            "ThunderDrone",
            "Arachnoid",
            "Leviathan"
        };
        /// <summary>
        /// Every pooled object by category, filled once by CreateGameObjects; in editor mode the
        /// Hazard and Mutator lists are empty and the Boss entry is null.
        /// </summary>
        private Dictionary<GameObjectType, List<IBObject>> m_GameObjects;
        /// <summary>
        /// Starts as an empty list from the constructor and is replaced by the Ball pool list on
        /// the first Update; m_Projectiles works the same way.
        /// </summary>
        private List<IBObject> m_Balls;
        private List<IBObject> m_Projectiles;
        /// <summary>
        /// Slot just after the last projectile activated; the next search starts here, and it may
        /// equal the pool size, which ActivateProjectile wraps back to 0.
        /// </summary>
        private int m_ProjectileIndex = 0;
        private bool m_EditorMode = false;
        private GameMode m_Mode;
        /// <summary>
        /// Level maps indexed by GameInfo.Level - 1.
        /// </summary>
        private List<LevelInfo> m_Levels;
        /// <summary>
        /// In-use bricks started so far by ActivateNextRandomBrick this level, compared against
        /// m_BrickCount to tell when the entry sequence is done.
        /// </summary>
        private int m_BrickActivatedCount;
        /// <summary>
        /// Every in-use cell of the current map, Shield and Eternal bricks included.
        /// </summary>
        private int m_BrickCount;
        /// <summary>
        /// Bricks still to smash, excluding Shield and Eternal types; it drives LevelProgressUnit
        /// and caps mutator assignment.
        /// </summary>
        private int m_BricksLeft;
        /// <summary>
        /// m_BricksLeft at level start plus one, the divisor of LevelProgressUnit.
        /// </summary>
        private int m_BrickLevelTotal;
        /// <summary>
        /// Bricks currently counted as present; BrickWarp uses it to size its random pick.
        /// </summary>
        private int m_ActiveBrickCount;
        /// <summary>
        /// Set on boss levels whose boss shoots the ball; it keeps CheckBallState from taking a
        /// life when no ball is on screen and keeps ResetPlatform from resetting balls.
        /// </summary>
        private bool m_NoBallCheck;
        /// <summary>
        /// Active hazards; UpdateHazards spawns only while this is below IBGlobal.MaxHazards.
        /// </summary>
        private int m_HazardCount = 0;
        /// <summary>
        /// Elapsed time gathered towards the next hazard spawn, cleared after each spawn attempt.
        /// </summary>
        private double m_HazardTimer = 0;
        /// <summary>
        /// Countdown until a contacted brick may receive a mutator mid-play; CheckBallState lowers
        /// it only while a free ball is in play.
        /// </summary>
        private double m_MutatorTimer = 0;
        /// <summary>
        /// Length of the running timed mutator; zero means none is running and makes MutatorActive
        /// false.
        /// </summary>
        private double m_ActiveMutatorTime = 0;
        /// <summary>
        /// Time since the running timed mutator was caught, counted up in Update.
        /// </summary>
        private double m_ActiveMutatorTimer = 0;
        /// <summary>
        /// Fraction of the mutator time used, from 0 to 1.
        /// </summary>
        private double m_ActiveMutatorUnitTime = 0;
        /// <summary>
        /// Same object as entry 0 of the Platform pool.
        /// </summary>
        private IBPlatform m_Platform;
        /// <summary>
        /// Static, so every IBEngine instance shares it; CreateShopUpgrades replaces it and
        /// ClearEngine empties it.
        /// </summary>
        private static Dictionary<UpgradeType, IBUpgrade> m_ShopUpgrades;
        /// <summary>
        /// Base XP of the last completed level, set in LevelDone.
        /// </summary>
        private int m_LevelXP = 0;

        #endregion
        #endregion
        #region Constructor

        /// <summary>
        /// Writes difficulty, assist level and platform height into the static IBGlobal, so the
        /// settings hold for anything that reads IBGlobal until another engine overwrites them.
        /// </summary>
        public IBEngine(bool trialMode, Difficulty difficulty, PlatformPosition platformPosition, AutoAssistLevel assistLevel)
        {
            IBGlobal.TrialMode = trialMode;
            IBGlobal.GameDifficulty = difficulty;
            IBGlobal.GameAutoAssist = assistLevel;
            // Elevated puts the platform at 600 and any other position at 660; CollisionManager
            // gets the same height for its energy bar.
            IBGlobal.BasePlatformYPos = platformPosition == PlatformPosition.elevated ? 600 : 660;
            CollisionManager.EnergyBarPosition = IBGlobal.BasePlatformYPos;

            // Every ball speed component is multiplied by 0.65 and then by IBGlobal.TargetFPS;
            // beginner normal speed, for example, is 7 × 0.65 = 4.55 on each axis before that
            // second multiplication.
            float speedScale = 0.65f;

            // Harder settings give fewer shields and lives, more hazards, tougher bosses and a
            // vertical speed above the horizontal one; veteran normal speed has Y 9.5 × 0.65 =
            // 6.175 against X 4.55.
            switch (difficulty)
            {
                case Difficulty.beginner:
                    {
                        IBGlobal.MaxHazards = 2;
                        IBGlobal.BasePlatformShields = 3;
                        IBGlobal.BaseLives = 7;
                        m_BossHitPoints = new int[] { 2, 4, 4, 5, 5, 7, 8 };
                        IBGlobal.BallSpeedSlow = new Vector2(4.0f * speedScale, 4.0f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedNormal = new Vector2(7.0f * speedScale, 7.0f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedFast = new Vector2(12.0f * speedScale, 12.0f * speedScale) * IBGlobal.TargetFPS;
                        break;
                    }
                case Difficulty.experienced:
                    {
                        IBGlobal.MaxHazards = 3;
                        IBGlobal.BasePlatformShields = 2;
                        IBGlobal.BaseLives = 5;
                        m_BossHitPoints = new int[] { 4, 6, 6, 9, 9, 12, 12 };
                        IBGlobal.BallSpeedSlow = new Vector2(4.0f * speedScale, 5.0f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedNormal = new Vector2(7.0f * speedScale, 8.0f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedFast = new Vector2(12.0f * speedScale, 13.0f * speedScale) * IBGlobal.TargetFPS;
                        break;
                    }
                case Difficulty.veteran:
                    {
                        IBGlobal.MaxHazards = 4;
                        IBGlobal.BasePlatformShields = 1;
                        IBGlobal.BaseLives = 3;
                        m_BossHitPoints = new int[] { 5, 7, 8, 10, 12, 14, 18 };
                        IBGlobal.BallSpeedSlow = new Vector2(4.0f * speedScale, 6.0f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedNormal = new Vector2(7.0f * speedScale, 9.5f * speedScale) * IBGlobal.TargetFPS;
                        IBGlobal.BallSpeedFast = new Vector2(12.0f * speedScale, 14.5f * speedScale) * IBGlobal.TargetFPS;
                        break;
                    }
            }

            // Empty lists sized to the pool capacities; Update later replaces them with the pool
            // lists themselves.
            m_Balls = new List<IBObject>(IBGlobal.MaxBalls);
            m_Projectiles = new List<IBObject>(IBGlobal.MaxProjectiles);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Returns the live pools, so changes a caller makes to these lists affect the engine.
        /// </summary>
        public Dictionary<GameObjectType, List<IBObject>> GameObjects
        {
            get { return m_GameObjects; }
        }
        /// <summary>
        /// Empty until the first Update, then the whole Ball pool, inactive balls included.
        /// </summary>
        public List<IBObject> Balls
        {
            get { return m_Balls; }
        }
        /// <summary>
        /// Empty until the first Update, then the whole Projectile pool, inactive slots included.
        /// </summary>
        public List<IBObject> Projectiles
        {
            get { return m_Projectiles; }
        }
        /// <summary>
        /// Must be set before InitialiseEngine for CreateGameObjects to skip hazards, mutators and
        /// bosses; afterwards it still blocks mid-play mutator drops, hazard and mutator updates
        /// and LevelDone.
        /// </summary>
        public bool EditorMode
        {
            get { return m_EditorMode; }
            set { m_EditorMode = value; }
        }
        public GameMode Mode
        {
            get { return m_Mode; }
        }
        public int BricksLeft
        {
            get { return m_BricksLeft; }
        }
        /// <summary>
        /// Keeps its last value after a mutator ends (1 after expiry), so read it together with
        /// MutatorActive.
        /// </summary>
        public double ActiveMutatorUnitTime
        {
            get { return m_ActiveMutatorUnitTime; }
        }
        public bool MutatorActive
        {
            get { return m_ActiveMutatorTime > 0; }
        }
        public IBPlatform Platform
        {
            get { return m_Platform; }
        }
        /// <summary>
        /// Null until InitialiseEngine calls CreateShopUpgrades.
        /// </summary>
        public static Dictionary<UpgradeType, IBUpgrade> ShopUpgrades
        {
            get { return m_ShopUpgrades; }
        }
        public int Score
        {
            get { return GameInfo.Score; }
        }
        public int Lives
        {
            get { return GameInfo.Lives; }
        }
        public int Level
        {
            get { return GameInfo.Level; }
        }
        /// <summary>
        /// Level is 1-based, and the map list must exist from InitialiseEngine with a file or from
        /// StartLevel(map).
        /// </summary>
        public string LevelName
        {
            get { return m_Levels[GameInfo.Level - 1].Name; }
        }
        /// <summary>
        /// Wraps the name in single quotes, so index 5 gives 'Arachnoid'.
        /// </summary>
        public string BossName
        {
            get { return "'" + BossNames[GameInfo.BossIndex] + "'"; }
        }
        public bool IsBossLevel
        {
            get { return GameInfo.BossLevel; }
        }
        /// <summary>
        /// With 40 countable bricks the divisor is 41, so progress starts at 40/41 ≈ 0.976 and
        /// reaches 0 when none remain; the extra one also keeps a map with no countable bricks from
        /// dividing by zero.
        /// </summary>
        public float LevelProgressUnit
        {
            get { return Math.Min(1.0f, (float)m_BricksLeft / (float)m_BrickLevelTotal); }
        }
        public float XPUnit
        {
            get { return GameInfo.XPUnit; }
        }
        public int XPLevel
        {
            get { return GameInfo.XPLevel; }
        }
        public int XP
        {
            get { return GameInfo.XPPoints; }
        }
        public int LevelXP
        {
            get { return m_LevelXP; }
        }
        /// <summary>
        /// Platform bounces over wall bounces, with walls floored at 1 so zero walls cannot divide
        /// by zero, capped at 4 and truncated before multiplying: 10 platform and 4 wall bounces
        /// give 2.5, which becomes 2 × BaseSkillXP.
        /// </summary>
        public int SkillXP
        {
            get { return (int)Math.Min(4.0f, ((float)GameInfo.PlatformBounces / Math.Max(1.0f, (float)GameInfo.WallBounces))) * IBGlobal.BaseSkillXP; }
        }
        public int PerfectRoundXP
        {
            get { return GameInfo.PerfectRound ? IBGlobal.BasePerfectRoundXP : 0; }
        }
        public float LevelUnitValue
        {
            get
            {
                int level = GameInfo.Level;
                // Goes from 1 at level 1 down by 1/35 per level, so level 35 gives about 0.029.
                return 1 - ((level - 1) / (float)IBGlobal.TotalLevels);
            }
        }
        public static int TotalLevels
        {
            get { return IBGlobal.TotalLevels; }
        }
        public static int BaseBossLevel
        {
            get { return IBGlobal.BaseBossLevel; }
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Runs each time a brick raises BrickScaledToNormal and starts the next random brick,
        /// chaining the entry sequence; once ActivateNextRandomBrick reports all bricks started,
        /// play begins and warping is allowed.
        /// </summary>
        private void EventManager_BrickScaledToNormal(object sender, EventArgs e)
        {
            if (ActivateNextRandomBrick())
            {
                EventManager.OnLevelStarted(EventArgs.Empty);
                m_Mode = GameMode.Playing;
                IBGlobal.AllowWarping = true;
            }
        }
        /// <summary>
        /// A running timed effect is undone first so timed effects do not stack: catching SlowBall
        /// during FastBall resets speed to Normal before applying Slow. One-off types act once and
        /// never become CurrentMutator or start the timer.
        /// </summary>
        private void EventManager_MutatorCaught(object sender, EventManager.IBEventArgs e)
        {
            if (m_Platform.CurrentMutator != Mutator.None)
            {
                ResetActiveMutator(m_Platform);
            }

            IBMutator mutator = e.Sender as IBMutator;

            bool oneOffMutator = (mutator.MutatorType == Mutator.MultiBall ||
                                  mutator.MutatorType == Mutator.ExtraBat ||
                                  mutator.MutatorType == Mutator.LoseLife ||
                                  mutator.MutatorType == Mutator.ClearStage);
            
            if (!oneOffMutator)
            {
                m_Platform.CurrentMutator = mutator.MutatorType;
            }

            // StickyBatMutator and SmallBatMutator have no case here; for them, setting
            // CurrentMutator above is all this handler does.
            switch (mutator.MutatorType)
            {
                case Mutator.EnergyBar:
                    {
                        CollisionManager.EnergyBar = true;
                        break;
                    }
                case Mutator.MultiBall:
                    {
                        ActivateNextBall();
                        break;
                    }
                case Mutator.ExplosiveBall:
                    {
                        SetBallState(BallState.Exploder);
                        break;
                    }
                case Mutator.SlowBall:
                    {
                        SetBallSpeed(BallSpeed.Slow);
                        break;
                    }
                case Mutator.FastBall:
                    {
                        SetBallSpeed(BallSpeed.Fast);
                        break;
                    }
                case Mutator.ExtraBat:
                    {
                        GameInfo.AddLife(m_Platform.Position);
                        break;
                    }
                case Mutator.LoseLife:
                    {
                        LoseLife();
                        break;
                    }
                case Mutator.ClearStage:
                    {
                        DestroyAllBricks();
                        break;
                    }
            }

            // Returns the caught pickup to its idle state so its slot can be reused.
            mutator.Reset(false);

            // The timed length is 7 scaled by the MutatorEnhancer modifier, so a modifier of 1.5
            // gives 10.5 in the units of elapsed; Update counts m_ActiveMutatorTimer up to it.
            if (!oneOffMutator)
            {
                m_ActiveMutatorTime = 7 * m_ShopUpgrades[UpgradeType.MutatorEnhancer].Modifier;
                m_ActiveMutatorTimer = 0;
            }
        }
        /// <summary>
        /// The ball resolves its own bounce first, then the engine applies the gameplay result for
        /// whatever it hit: a brick, a hazard or a boss part.
        /// </summary>
        private void EventManager_BallCollided(object sender, EventManager.BallCollisionEventArgs e)
        {
            IBBall ball = e.Sender as IBBall;
            ball.DoCollision(e);

            if (e.CollidedWith is IBBrick)
            {
                IBBrick brick = e.CollidedWith as IBBrick;

                // Mid-play drop: once m_MutatorTimer has run out, the next non-Eternal brick
                // contacted while its Hits is 1 gets a random mutator and the timer is drawn again
                // between MutatorTimeMin and MutatorTimeMax. Hits is read before brick.Hit runs
                // below.
                if (m_EditorMode == false && brick.Hits == 1 && brick.BrickType != BrickType.Eternal && m_MutatorTimer <= 0)
                {
                    // Mutator slot i belongs to brick i, since both pools are built over the same
                    // grid in the same order.
                    IBMutator mutator = m_GameObjects[GameObjectType.Mutator][brick.Index] as IBMutator;
                    mutator.MutatorType = GetMutatorType();
                    brick.Mutator = mutator;
                    m_MutatorTimer = RandomHelper.GetRandomDouble(IBGlobal.MutatorTimeMin, IBGlobal.MutatorTimeMax);
                }

                bool hitBrick = true;

                // Destructable bricks take damage only when the ball's last Y velocity was not
                // negative, Y growing down the screen as CheckBallState's bottom test shows; an
                // upward hit only plays a metallic sound.
                if (brick.BrickType == BrickType.Destructable)
                {
                    if (ball.LastVelocity.Y < 0)
                    {
                        hitBrick = false;
                        EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("MetallicHit"));
                    }
                }
                else if (brick.BrickType == BrickType.Key)
                {
                    // The key effect fires on every contact, before the brick itself is hit.
                    KeyBrick();
                }
                else if (brick.BrickType == BrickType.DeathBlossom)
                {
                    // Spikes fire on every contact, whether or not this hit smashes the brick.
                    DeathBlossom(brick);
                }

                if (hitBrick)
                {
                    brick.Hit();
                }

                // Shield and Eternal bricks give no score. A counted hit scores 10 + Level and a
                // smash adds 27 + bonus × Level, the bonus being 10, 5 or 15 for beginner,
                // experienced and veteran: at level 4 on experienced that is 14 plus 47.
                if (hitBrick && brick.BrickType != BrickType.Eternal && brick.BrickType != BrickType.Shield)
                {
                    GameInfo.AddScore(10 + GameInfo.Level);

                    if (brick.Smashed)
                    {
                        int bonus = 5;
                        if (IBGlobal.GameDifficulty == Difficulty.beginner)
                        {
                            bonus = 10;
                        }
                        else if (IBGlobal.GameDifficulty == Difficulty.veteran)
                        {
                            bonus = 15;
                        }
                        GameInfo.AddScore(27 + (bonus * GameInfo.Level));
                        // These counters drop only for smashes of countable bricks;
                        // CheckLevelState decides completion from brick states, not from them.
                        m_BricksLeft--;
                        m_ActiveBrickCount--;

                        // The ion-ball spread is skipped while the ExplosiveBall mutator is
                        // active.
                        if (m_ShopUpgrades[UpgradeType.IonBall].Level > 0 &&
                            m_Platform.CurrentMutator != Mutator.ExplosiveBall)
                        {
                            IonBall(brick);
                        }
                    }
                }
            }
            else if (e.CollidedWith is IBHazard)
            {
                // Each hazard hit removes the hazard and scores 39 + 15 × Level, which is 99 at
                // level 4.
                IBHazard hazard = e.CollidedWith as IBHazard;
                hazard.Destroy();
                m_HazardCount--;
                GameInfo.AddScore(39 + (15 * GameInfo.Level));

                // luck is the random draw plus one and passes when it is at most Modifier × 10; a
                // modifier of 5 gives a threshold of 50. IonBall and SecondChance use the same
                // roll.
                if (m_ShopUpgrades[UpgradeType.ChainReaction].Level > 0)
                {
                    int luck = (RandomHelper.GetRandomInt(1000) + 1);

                    if (luck <= (m_ShopUpgrades[UpgradeType.ChainReaction].Modifier * 10.0f))
                    {
                        DestroyAllHazards();
                    }
                }
            }
            else if (e.CollidedWith is IBBoss)
            {
                IBBoss boss = e.CollidedWith as IBBoss;
                // Shielding is per boss part, chosen by the part index the collision reported.
                if (boss.PartDatasList[e.PartIndex].Shielded == false)
                {
                    boss.Hit(ball.Position);
                }
                else
                {
                    EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("MetallicHit"));
                }
            }
        }
        private void EventManager_ReleaseBalls(object sender, EventManager.ReleaseBallsEventArgs e)
        {
            ReleaseActiveBalls(e);
        }
        /// <summary>
        /// Stuck balls ride along with the platform each time it moves.
        /// </summary>
        private void EventManager_PlatformMoved(object sender, EventManager.PlatformEventArgs e)
        {
            PositionActiveBalls(e.Platform);
        }
        /// <summary>
        /// Input moves the platform only in Playing or Boss mode, so it stays still during the
        /// level start and between levels.
        /// </summary>
        private void EventManager_MovePlatform(object sender, EventManager.PlatformMoveEventArgs e)
        {
            if (m_Mode == GameMode.Playing || m_Mode == GameMode.Boss)
            {
                m_Platform.MovePlatform(e.MoveType, e.TargetXPosition);
            }
        }
        private void EventManager_ProjectileFired(object sender, EventManager.ProjectileFiredEventArgs e)
        {
            ActivateProjectile(e.Position, e.RotationAngle, e.Projectile, e.ProjectileType, e.Velocity);
        }
        /// <summary>
        /// Every projectile is cleared before the life is lost, so none remains for the respawn.
        /// </summary>
        private void EventManager_ProjectileDestroyedPlatform(object sender, EventManager.IBEventArgs e)
        {
            DeactivateAllProjectiles();
            LoseLife();
        }
        /// <summary>
        /// When any boss part has BallShot set, every active ball is reset and reported through
        /// BallSmashed; in both cases the level start is then announced.
        /// </summary>
        private void EventManager_BossInReadyPosition(object sender, EventManager.IBEventArgs e)
        {
            IBBoss boss = e.Sender as IBBoss;

            bool ballShot = false;

            for (int i = 0; i < boss.PartDatasList.Count; i++)
            {
                if (boss.PartDatasList[i].BallShot == true)
                {
                    ballShot = true;
                    break;
                }
            }

            if (ballShot == true)
            {
                List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
                for (int i = 0; i < balls.Count; i++)
                {
                    if (balls[i].Active == true)
                    {
                        balls[i].Reset(false);
                        EventManager.OnBallSmashed(new EventManager.IBEventArgs(balls[i]));
                    }
                }
            }

            EventManager.OnLevelStarted(EventArgs.Empty);
        }
        private void EventManager_BossLevelCompleted(object sender, EventManager.IBEventArgs e)
        {
            LevelDone();
        }
        /// <summary>
        /// Every ball, active or not, is set Stuck and disabled, and all projectiles are cleared
        /// while the boss is destroyed.
        /// </summary>
        private void EventManager_BossDestructionSequence(object sender, EventManager.IBEventArgs e)
        {
            SetBallState(BallState.Stuck, true);
            DeactivateAllProjectiles();
        }
        /// <summary>
        /// The warping brick is reset, then one slot that is neither Active nor Enabled is chosen
        /// by a draw over 64 minus m_ActiveBrickCount and told to warp in with its index; if the
        /// draw exceeds the matching slots, no slot warps.
        /// </summary>
        private void EventManager_BrickWarp(object sender, EventManager.IBEventArgs e)
        {
            IBBrick brick = e.Sender as IBBrick;
            brick.Reset(false);

            int luck = RandomHelper.GetRandomInt(64 - m_ActiveBrickCount);
            int count = 0;

            List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
            for (int i = 0; i < bricks.Count; i++)
            {
                if (bricks[i].Active == false && bricks[i].Enabled == false)
                {
                    if (count == luck)
                    {
                        (bricks[i] as IBBrick).SetWarp(i);
                        return;
                    }

                    count++;
                }
            }
        }
        /// <summary>
        /// The spike count is 2 on beginner, 3 on veteran and 1 otherwise; each spike leaves the
        /// brick through the projectile pool at a random angle from 30 to 150 degrees, converted to
        /// radians, with velocity 8.
        /// </summary>
        private void DeathBlossom(IBBrick brick)
        {
            int spikes = 1;
            if (IBGlobal.GameDifficulty == Difficulty.beginner)
            {
                spikes = 2;
            }
            else if (IBGlobal.GameDifficulty == Difficulty.veteran)
            {
                spikes = 3;
            }

            for (int i = 0; i < spikes; i++)
            {
                ActivateProjectile(brick.Position, MathHelper.ToRadians(RandomHelper.GetRandomFloat(30.0f, 150.0f)), "DeathBlossom", ProjectileType.DeathBlossom, 8);
            }
        }
        /// <summary>
        /// Eternal bricks destroyed this way lower only m_ActiveBrickCount, since DestroyBrick
        /// never counts them in m_BricksLeft.
        /// </summary>
        private void KeyBrick()
        {
            // The player has hit a key brick. Take out all eternal bricks.

            List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
            for (int i = 0; i < bricks.Count; i++)
            {
                var b = bricks[i] as IBBrick;
                if (b.BrickType == BrickType.Eternal && b.Active)
                {
                    DestroyBrick(b, true);
                }
            }
            EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("BigExplosion"));
        }
        /// <summary>
        /// Removes a brick without scoring: Shield bricks change no counter, Eternal bricks lower
        /// only the active count and every other type lowers both.
        /// </summary>
        private void DestroyBrick(IBBrick brick, bool noSound)
        {
            brick.Destroy(noSound);
            if (brick.BrickType != BrickType.Shield)
            {
                if (brick.BrickType != BrickType.Eternal && brick.BrickType != BrickType.Shield)
                {
                    m_BricksLeft--;
                }
                m_ActiveBrickCount--;
            }
        }
        /// <summary>
        /// After a smash, a roll against the IonBall modifier destroys the four edge neighbours by
        /// map position (left, up, right, down, no diagonals). Eternal neighbours survive, Key and
        /// DeathBlossom neighbours fire their effects first, and no score is given.
        /// </summary>
        private void IonBall(IBBrick brick)
        {
            int luck = (RandomHelper.GetRandomInt(1000) + 1);

            if (luck <= (m_ShopUpgrades[UpgradeType.IonBall].Modifier * 10.0f))
            {
                List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
                for (int i = 0; i < bricks.Count; i++)
                {
                    var checkBrick = bricks[i] as IBBrick;
                    // The whole pool is scanned because bricks store their grid coordinates; a
                    // brick on the grid edge simply has fewer matches.
                    if (checkBrick.MapX == brick.MapX - 1 && checkBrick.MapY == brick.MapY ||
                        checkBrick.MapX == brick.MapX && checkBrick.MapY == brick.MapY - 1 ||
                        checkBrick.MapX == brick.MapX + 1 && checkBrick.MapY == brick.MapY ||
                        checkBrick.MapX == brick.MapX && checkBrick.MapY == brick.MapY + 1)
                    {
                        if (checkBrick.Active == true && checkBrick.BrickType != BrickType.Eternal)
                        {
                            if (checkBrick.BrickType == BrickType.Key)
                            {
                                KeyBrick();
                            }
                            else if (checkBrick.BrickType == BrickType.DeathBlossom)
                            {
                                DeathBlossom(checkBrick);
                            }
                            DestroyBrick(checkBrick, true);
                        }
                    }
                }

                // Raised whenever the roll succeeds, even if no neighbour was active.
                EventManager.OnIonBall(new EventManager.IBEventArgs(brick));
            }
        }
        /// <summary>
        /// The texture key must exist in IBGlobal.ObjectInfos, otherwise the lookup throws
        /// KeyNotFoundException; with an empty pool nothing happens.
        /// </summary>
        private void ActivateProjectile(Vector2 position, float rotation, string texture, ProjectileType projectileType, int velocity)
        {
            List<IBObject> projectiles = m_GameObjects[GameObjectType.Projectile];

            // Guards against an index left past the end, such as 10 in a pool of 10 after slot 9
            // was used.
            if (m_ProjectileIndex >= projectiles.Count)
            {
                m_ProjectileIndex = 0;
            }

            // A round-robin search starts just after the last slot used and wraps back to the
            // slots before it, so a shot is dropped only when every slot is busy.
            for (int n = 0; n < projectiles.Count; n++)
            {
                int i = (m_ProjectileIndex + n) % projectiles.Count;
                var p = projectiles[i] as IBProjectile;
                if (p.Active == false)
                {
                    // Non-looping animations are restarted before the projectile is activated.
                    if (IBGlobal.ObjectInfos[texture].LoopAnim == false)
                    {
                        p.RunAnimation(false, true);
                    }
                    p.Activate(position, rotation, texture, projectileType, velocity);
                    // With index 8, slot 8 busy and slot 9 free, slot 9 is used and the next
                    // search starts at 10, which the guard above wraps to 0.
                    m_ProjectileIndex = i + 1;
                    break;
                }
            }
        }
        /// <summary>
        /// Announces the reset, then undoes the current timed effect and sets CurrentMutator to
        /// None; m_ActiveMutatorTime and m_ActiveMutatorTimer are left to the caller.
        /// </summary>
        private void ResetActiveMutator(IBPlatform platform)
        {
            EventManager.OnMutatorReset(new EventManager.IBEventArgs(platform));

            if (platform.CurrentMutator == Mutator.ExplosiveBall)
            {
                SetBallState(BallState.Normal);
            }
            else if (platform.CurrentMutator == Mutator.FastBall ||
                     platform.CurrentMutator == Mutator.SlowBall)
            {
                SetBallSpeed(BallSpeed.Normal);
            }
            else if (platform.CurrentMutator == Mutator.EnergyBar)
            {
                CollisionManager.EnergyBar = false;
            }

            platform.CurrentMutator = Mutator.None;
        }
        /// <summary>
        /// Boss levels never end here; they end through BossLevelCompleted. A brick level ends when
        /// no Active, unsmashed brick of type Standard, Destructable, Key, Warp or DeathBlossom
        /// remains, so Shield and Eternal bricks never hold a level open.
        /// </summary>
        private void CheckLevelState()
        {
            bool levelDone;

            if (GameInfo.BossLevel)
            {
                levelDone = false;
            }
            else
            {
                levelDone = true;
                List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
                for (int i = 0; i < bricks.Count; i++)
                {
                    var b = bricks[i] as IBBrick;
                    if (b.Active == true && b.Smashed == false)
                    {
                        if (b.BrickType == BrickType.Standard ||
                            b.BrickType == BrickType.Destructable ||
                            b.BrickType == BrickType.Key ||
                            b.BrickType == BrickType.Warp ||
                            b.BrickType == BrickType.DeathBlossom)
                        {
                            levelDone = false;
                            break;
                        }
                    }
                }
            }

            if (levelDone)
            {
                LevelDone();
            }
        }
        /// <summary>
        /// In editor mode nothing happens, so the editor keeps playing the map.
        /// </summary>
        private void LevelDone()
        {
            if (m_EditorMode)
            {
                return;
            }

            // Starts the clear-down; in NextLevel mode Update keeps disabling objects until all
            // are off.
            DeactivateAllGameObjects();
            DeactivateMutators();

            if (GameInfo.BossLevel == true)
            {
                m_LevelXP = IBGlobal.BaseBossLevelXP;
            }
            else
            {
                m_LevelXP = IBGlobal.BaseLevelXP;
            }

            // The XP is (base + SkillXP + PerfectRoundXP) × the XPMultiplier modifier, which
            // Convert.ToInt32 rounds to the nearest integer with halves going to even: (100 + 20 +
            // 50) × 1.25 = 212.5 gives 212.
            int xp = Convert.ToInt32((m_LevelXP + SkillXP + PerfectRoundXP) * m_ShopUpgrades[UpgradeType.XPMultiplier].Modifier);
            GameInfo.AddXP(xp);
            m_Mode = GameMode.NextLevel;
            EventManager.OnLevelEndSequence(EventArgs.Empty);
        }
        /// <summary>
        /// True only when no pooled object in any category is Enabled; it reads every list, so it
        /// relies on Update calling it only outside editor mode, where the Boss list is not null.
        /// </summary>
        private bool AllObjectsDeactivated()
        {
            bool allDeactivated = true;
            foreach (var gameObject in m_GameObjects)
            {
                for (int i = 0; i < gameObject.Value.Count; i++)
                {
                    if (gameObject.Value[i].Enabled == true)
                    {
                        allDeactivated = false;
                    }
                }
            }
            return allDeactivated;
        }
        private void DeactivateAllProjectiles()
        {
            List<IBObject> projectiles = m_GameObjects[GameObjectType.Projectile];
            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Reset(false);
            }
        }
        /// <summary>
        /// Stuck balls shift by the platform's move since its last position, so a move from X 300
        /// to 312 shifts them 12. Free balls heading up get a sideways push of LastXPosDif × the
        /// Force Projection modifier when that upgrade is owned.
        /// </summary>
        private void PositionActiveBalls(IBPlatform platform)
        {
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i] as IBBall;
                if (ball.Active == true && ball.State == BallState.Stuck)
                {
                    ball.SetStuckPositionOnPlatform(m_Platform, ball.Position.X + (platform.Position.X - platform.LastPosition.X));
                }
                else if (ball.Velocity.Y < 0 && m_ShopUpgrades[UpgradeType.ForceProjection].Level > 0)
                {
                    ball.SetAdditionalVectorX(m_Platform.LastXPosDif * m_ShopUpgrades[UpgradeType.ForceProjection].Modifier);
                }
            }
        }
        private void SetBallState(BallState newState)
        {
            SetBallState(newState, false);
        }
        /// <summary>
        /// Every ball, active or not, takes the new state; with disable false only active balls are
        /// enabled, and with disable true every ball is disabled.
        /// </summary>
        private void SetBallState(BallState newState, bool disable)
        {
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i] as IBBall;
                ball.State = newState;
                if ((ball.Active == true && disable == false) ||
                    disable == true)
                {
                    ball.Enabled = !disable;
                }
            }
        }
        /// <summary>
        /// Inactive balls are included, so a MultiBall spawn keeps the current speed.
        /// </summary>
        private void SetBallSpeed(BallSpeed newSpeed)
        {
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i] as IBBall;
                ball.Speed = newSpeed;
            }
        }
        private void ReleaseActiveBalls(EventManager.ReleaseBallsEventArgs e)
        {
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i] as IBBall;
                if (ball.Active == true)
                {
                    ball.ReleaseBall(e);
                }
            }
        }
        /// <summary>
        /// Spawns one extra ball from a spare slot at an active ball's position, mirrored on X and
        /// always moving up: velocity (3, 5) gives (-3, -5). With every slot active nothing
        /// happens; with none active the new ball starts at Vector2.Zero with zero velocity.
        /// </summary>
        private void ActivateNextBall()
        {
            IBBall inactiveBall = null;
            bool activeBall = false;
            Vector2 activeBallPosition = Vector2.Zero;
            Vector2 activeBallDirection = Vector2.Zero;
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i] as IBBall;
                if (ball.Active)
                {
                    activeBallPosition = ball.Position;
                    activeBallDirection = ball.Velocity;
                    activeBall = true;
                }
                else
                {
                    inactiveBall = ball;
                }

                // The scan stops once one of each kind has been seen; until then the latest active
                // and inactive balls found are kept.
                if (inactiveBall != null && activeBall)
                {
                    break;
                }
            }

            if (inactiveBall != null)
            {
                inactiveBall.Velocity = new Vector2(-activeBallDirection.X, -Math.Abs(activeBallDirection.Y));
                inactiveBall.Position = activeBallPosition;
                inactiveBall.State = BallState.Normal;
                inactiveBall.Active = true;
                inactiveBall.Enabled = true;
            }
        }
        /// <summary>
        /// Builds the fixed-size pools once per InitialiseEngine. Bricks and mutators are both
        /// created row by row over BrickGridHeight × BrickGridWidth, so index i maps to column i %
        /// width and row i / width in both, and the platform comes first because every ball is
        /// given it.
        /// </summary>
        private void CreateGameObjects()
        {
            // Create game objects.
            m_GameObjects = new Dictionary<GameObjectType, List<IBObject>>();

            // Platform
            List<IBObject> platformObjects = new List<IBObject>(1);
            IBPlatform platform = new IBPlatform(IBGlobal.BasePlatformShields);
            platformObjects.Add(platform);
            m_Platform = platform;

            // Balls
            List<IBObject> balls = new List<IBObject>(IBGlobal.MaxBalls);
            for (int i = 0; i < IBGlobal.MaxBalls; i++)
            {
                IBBall b = new IBBall(m_Platform);
                balls.Add(b);
            }

            // Bricks
            List<IBObject> bricks = new List<IBObject>(64);
            for (int i = 0; i < IBGlobal.BrickGridHeight; i++)
            {
                for (int j = 0; j < IBGlobal.BrickGridWidth; j++)
                {
                    IBBrick b = new IBBrick();
                    bricks.Add(b);
                }
            }

            // Hazards, mutators and bosses
            List<IBObject> hazards = new List<IBObject>(IBGlobal.MaxHazards);
            List<IBObject> mutators = new List<IBObject>(64);
            List<IBObject> boss = null;
            if (!m_EditorMode)
            {
                // No hazards or mutators in editor.
                for (int i = 0; i < IBGlobal.MaxHazards; i++)
                {
                    IBHazard h = new IBHazard();
                    hazards.Add(h);
                }

                for (int i = 0; i < IBGlobal.BrickGridHeight; i++)
                {
                    for (int j = 0; j < IBGlobal.BrickGridWidth; j++)
                    {
                        IBMutator m = new IBMutator();
                        mutators.Add(m);
                    }
                }

                // Bosses are built only outside the editor; otherwise the Boss entry stays null,
                // which InitialiseEngine and ClearEngine skip.
                boss = CreateBosses();
            }

            // Projectiles
            List<IBObject> projectiles = new List<IBObject>(IBGlobal.MaxProjectiles);
            for (int i = 0; i < IBGlobal.MaxProjectiles; i++)
            {
                var p = new IBProjectile();
                projectiles.Add(p);
            }

            // Create the game object dictionary.
            m_GameObjects.Add(GameObjectType.Brick, bricks);
            m_GameObjects.Add(GameObjectType.Mutator, mutators);
            m_GameObjects.Add(GameObjectType.Hazard, hazards);
            m_GameObjects.Add(GameObjectType.Boss, boss);
            m_GameObjects.Add(GameObjectType.Projectile, projectiles);
            m_GameObjects.Add(GameObjectType.Platform, platformObjects);
            m_GameObjects.Add(GameObjectType.Ball, balls);
        }
        /// <summary>
        /// One boss per IBGlobal.Bosses with the matching texture key, the sequence file
        /// Data/&lt;key&gt;_Sequences.xml and the difficulty's hit points; each is reset and parked
        /// at X = -300 with Y at the hub part's centre, its TopOffset plus half its height.
        /// </summary>
        private List<IBObject> CreateBosses()
        {
            // List of bosses
            List<IBObject> boss = new List<IBObject>(IBGlobal.Bosses);

            for (int i = 0; i < IBGlobal.Bosses; i++)
            {
                var b = new IBBoss(BossTextureKeys[i], "Data/" + BossTextureKeys[i] + "_Sequences.xml", m_BossHitPoints[i]);
                b.Reset(false);
                b.ResetPositions(new Vector2(-300.0f, b.PartDatas["hub"].TopOffset + b.PartDatas["hub"].Size.Y / 2.0f));
                boss.Add(b);
            }

            return boss;
        }
        /// <summary>
        /// Nine upgrades, each with a name, a description and a five-entry table starting at 0; the
        /// Level and Modifier of these objects are what the rolls and multipliers in this class
        /// read. The table is static, so building it here affects every engine.
        /// </summary>
        private void CreateShopUpgrades()
        {
            // Create the list of upgrades in the shop.
            m_ShopUpgrades = new Dictionary<UpgradeType, IBUpgrade>();

            m_ShopUpgrades.Add(UpgradeType.ChainReaction,
                new IBUpgrade(UpgradeType.ChainReaction,
                              "Chain Reaction",
                              "Chance to destroy all hazards on" + Environment.NewLine + "contact with one.",
                              new int[5] { 0, 75, 150, 325, 450 }));
            m_ShopUpgrades.Add(UpgradeType.MutatorEnhancer,
                new IBUpgrade(UpgradeType.MutatorEnhancer,
                              "Mutator Enhancer",
                              "Increase the time allotted to mutator" + Environment.NewLine + "powerups.",
                              new int[5] { 0, 100, 200, 400, 550 }));
            m_ShopUpgrades.Add(UpgradeType.ShieldEnhancer,
                new IBUpgrade(UpgradeType.ShieldEnhancer,
                              "Shield Enhancer",
                              "Increases the number of boss hits " + Environment.NewLine + "the platform can absorb.",
                              new int[5] { 0, 150, 250, 400, 700 }));
            m_ShopUpgrades.Add(UpgradeType.XPMultiplier,
                new IBUpgrade(UpgradeType.XPMultiplier,
                              "XP Multiplier",
                              "Increases the number of experience points" + Environment.NewLine + "gained.",
                              new int[5] { 0, 200, 300, 450, 800 }));
            m_ShopUpgrades.Add(UpgradeType.ForceProjection,
                new IBUpgrade(UpgradeType.ForceProjection,
                              "Force Projection",
                              "Influence the direction of the ball after" + Environment.NewLine + "it has left the platform.",
                              new int[5] { 0, 250, 450, 650, 900 }));
            m_ShopUpgrades.Add(UpgradeType.Power,
                new IBUpgrade(UpgradeType.Power,
                              "Hit Power",
                              "Increase the damage done by the ball.",
                              new int[5] { 0, 275, 500, 700, 1025 }));
            m_ShopUpgrades.Add(UpgradeType.Grow,
                new IBUpgrade(UpgradeType.Grow,
                              "Grow Platform",
                              "Increase the size of the platform.",
                              new int[5] { 0, 350, 650, 1050, 1450 }));
            m_ShopUpgrades.Add(UpgradeType.IonBall,
                new IBUpgrade(UpgradeType.IonBall,
                              "Ion-Ball",
                              "Chance to destroy surrounding bricks" + Environment.NewLine + "when one is smashed.",
                              new int[5] { 0, 700, 1150, 1750, 2400 }));
            m_ShopUpgrades.Add(UpgradeType.SecondChance,
                new IBUpgrade(UpgradeType.SecondChance,
                              "Second Chance",
                              "Chance for ball to reappear when lost.",
                              new int[5] { 0, 800, 1350, 2000, 2850 }));
        }
        /// <summary>
        /// Unless m_NoBallCheck is set, balls count as lost until an active ball is found above
        /// PlayArea.Bottom; active balls at or below that line are reset on the spot.
        /// </summary>
        private void CheckBallState(double elapsed)
        {
            bool ballsLost = !m_NoBallCheck;
            bool iffyBall = false;
            for (int i = 0; i < m_GameObjects[GameObjectType.Ball].Count; i++)
            {
                var ball = m_GameObjects[GameObjectType.Ball][i] as IBBall;
                if (ball.Active == true && ball.Position.Y < IBGlobal.PlayArea.Bottom)
                {
                    ballsLost = false;
                    // Only a ball moving freely, not stuck to the platform, lets the mutator drop
                    // timer run down.
                    if (ball.State != BallState.Stuck)
                    {
                        iffyBall = true;
                    }
                }
                else if (ball.Active == true && ball.Position.Y >= IBGlobal.PlayArea.Bottom)
                {
                    // Ball is low, so reset it (say for bricks that can warp towards the bottom of the screen).
                    ball.Reset(false);
                }
            }

            if (iffyBall == true && m_MutatorTimer > 0)
            {
                m_MutatorTimer -= elapsed;
            }

            // With Second Chance owned, a successful roll resets the platform and balls instead of
            // costing a life.
            if (ballsLost == true)
            {
                if (m_ShopUpgrades[UpgradeType.SecondChance].Level > 0)
                {
                    if (SecondChance() == false)
                    {
                        LoseLife();
                    }
                }
                else
                {
                    LoseLife();
                }
            }
        }
        /// <summary>
        /// Mutator effects end first, and the platform position is captured before Reset moves the
        /// platform so RemoveLife gets where it was.
        /// </summary>
        private void LoseLife()
        {
            var lastPlatPosition = m_Platform.Position;
            DeactivateMutators();
            m_Platform.Reset(false);
            GameInfo.RemoveLife(lastPlatPosition);
        }
        /// <summary>
        /// On success the platform and balls reset and ball 0 is reported through SecondChance; a
        /// failed roll changes nothing and leaves the life loss to the caller.
        /// </summary>
        private bool SecondChance()
        {
            bool secondChanceResult = false;
            int luck = (RandomHelper.GetRandomInt(1000) + 1);
            if (luck <= (m_ShopUpgrades[UpgradeType.SecondChance].Modifier * 10.0f))
            {
                secondChanceResult = true;
                ResetPlatform();
                EventManager.OnSecondChance(new EventManager.IBEventArgs(m_GameObjects[GameObjectType.Ball][0]));
            }
            return secondChanceResult;
        }
        /// <summary>
        /// Returns every mutator pickup to idle, undoes the active effect and zeroes both timers,
        /// so MutatorActive becomes false.
        /// </summary>
        private void DeactivateMutators()
        {
            List<IBObject> mutators = m_GameObjects[GameObjectType.Mutator];
            for (int i = 0; i < mutators.Count; i++)
            {
                mutators[i].Reset(false);
            }

            ResetActiveMutator(m_Platform);
            m_ActiveMutatorTime = 0;
            m_ActiveMutatorTimer = 0;
        }
        /// <summary>
        /// Disables each object unless it is fading; fading ones are left to finish, and Update
        /// calls this again on each NextLevel step until AllObjectsDeactivated holds.
        /// </summary>
        private void DeactivateAllGameObjects()
        {
            foreach (var gameObject in m_GameObjects)
            {
                for (int i = 0; i < gameObject.Value.Count; i++)
                {
                    if (!gameObject.Value[i].Fade)
                    {
                        gameObject.Value[i].Disable();
                    }
                }
            }
        }
        /// <summary>
        /// Each reset starts with one ball: ball 0 is reset active and stuck to the platform, and
        /// every other ball is reset inactive.
        /// </summary>
        private void ResetBalls()
        {
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                if (i > 0)
                {
                    balls[i].Reset(false);
                }
                else
                {
                    balls[i].Reset(true);
                    (balls[i] as IBBall).SetStuckPositionOnPlatform(m_Platform);
                }
            }
        }
        /// <summary>
        /// Index i reads Map[i % width, i / width] of the level for GameInfo.Level; empty or null
        /// cells leave the brick unused. m_BrickCount counts every used cell, m_BricksLeft only
        /// those that are not Shield or Eternal.
        /// </summary>
        private void ResetBricks()
        {
            // Sets up all the starting bricks position and state info.
            m_BrickCount = 0;
            m_BricksLeft = 0;
            m_ActiveBrickCount = 0;
            List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
            for (int i = 0; i < bricks.Count; i++)
            {
                int positionX = i % IBGlobal.BrickGridWidth;
                int positionY = i / IBGlobal.BrickGridWidth;

                string value = m_Levels[GameInfo.Level - 1].Map[positionX, positionY];

                var brick = bricks[i] as IBBrick;
                brick.Index = i;
                brick.MapX = positionX;
                brick.MapY = positionY;
                brick.Reset(false);

                // Any name other than the listed specials becomes Standard, and the raw name is
                // still passed to SetupBrick.
                if (!String.IsNullOrEmpty(value))
                {
                    brick.InUse = true;
                    m_ActiveBrickCount++;

                    BrickType brickType = BrickType.Standard;
                    if (value == "BrickShield")
                    {
                        brickType = BrickType.Shield;
                    }
                    else if (value == "BrickEternal")
                    {
                        brickType = BrickType.Eternal;
                    }
                    else if (value == "DestructableBrick")
                    {
                        brickType = BrickType.Destructable;
                    }
                    else if (value == "KeyBrick")
                    {
                        brickType = BrickType.Key;
                    }
                    else if (value == "WarpBrick")
                    {
                        brickType = BrickType.Warp;
                    }
                    else if (value == "DeathBlossomBrick")
                    {
                        brickType = BrickType.DeathBlossom;
                    }

                    // Set brick up.
                    brick.SetupBrick(value, brickType);

                    m_BrickCount++;
                    if (brickType != BrickType.Eternal && brickType != BrickType.Shield)
                    {
                        m_BricksLeft++;
                    }
                }
                else
                {
                    brick.InUse = false;
                }

                // Every slot, used or not, gets its grid position: column 2 of row 1 sits at
                // BricksOffset + (2 × CellWidth, CellHeight).
                ObjectInfo brickInfo = bricks[i].ObjectInfo;
                float placeX = (brickInfo.CellWidth * (i % IBGlobal.BrickGridWidth));
                float placeY = (bricks[i].ObjectInfo.CellHeight * (i / IBGlobal.BrickGridWidth));
                bricks[i].Position = IBGlobal.BricksOffset + new Vector2(placeX, placeY);
            }
            m_BrickLevelTotal = m_BricksLeft + 1; // So a level is always about 98%.
            // Restarts the entry count that ActivateNextRandomBrick compares with m_BrickCount.
            m_BrickActivatedCount = 0;
        }
        /// <summary>
        /// Draws a mutator count from MinMutators upward with GetRandomInt, caps it at
        /// m_BricksLeft, then gives each mutator to a random active brick that has none yet, using
        /// mutator slot i for brick i.
        /// </summary>
        private void AssignMutators()
        {
            // Assigns the mutators to bricks.
            List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];

            int mutatorCount = RandomHelper.GetRandomInt((IBGlobal.MaxMutators - IBGlobal.MinMutators)) + IBGlobal.MinMutators;
			mutatorCount = Math.Min(m_BricksLeft, mutatorCount);
            int assignedMutators = 0;
            while (mutatorCount > 0)
            {
                // Picks the luck-th qualifying brick in index order; a pass in which luck exceeds
                // the qualifying bricks assigns nothing, and the loop draws again.
                int luck = (RandomHelper.GetRandomInt(m_BricksLeft - assignedMutators));
                int counter = 0;
                for (int i = 0; i < bricks.Count; i++)
                {
                    var brick = bricks[i] as IBBrick;
                    if (brick.Active == true && brick.Mutator == null)
                    {
                        if (counter == luck)
                        {
                            IBMutator mutator = m_GameObjects[GameObjectType.Mutator][i] as IBMutator;
                            mutator.MutatorType = GetMutatorType();
                            brick.Mutator = mutator;
                            mutatorCount--;
                            assignedMutators++;
                        }
                        counter++;
                    }
                }
            }
        }
        /// <summary>
        /// Every time this is called a new random mutator type is generated.
        /// </summary>
        private Mutator GetMutatorType()
        {
            // firstLuck below 50 picks the common group (StickyBat, FastBall, EnergyBar), 50 to 95
            // the middle group (ExplosiveBall, SlowBall, SmallBat, MultiBall) and 96 up the rare
            // group (LoseLife, ExtraBat, ClearStage); secondLuck then splits the group by its
            // thresholds, so 97 and 55 give ExtraBat.
            Mutator result = Mutator.None;

            int firstLuck = RandomHelper.GetRandomInt(100);
            int secondLuck = RandomHelper.GetRandomInt(100);

            if (firstLuck < 50)
            {
                if (secondLuck <= 33)
                {
                    result = Mutator.StickyBatMutator;
                }
                else if (secondLuck <= 66)
                {
                    result = Mutator.FastBall;
                }
                else
                {
                    result = Mutator.EnergyBar;
                }
            }
            else if (firstLuck < 96)
            {
                if (secondLuck <= 25)
                {
                    result = Mutator.ExplosiveBall;
                }
                else if (secondLuck <= 50)
                {
                    result = Mutator.SlowBall;
                }
                else if (secondLuck <= 75)
                {
                    result = Mutator.SmallBatMutator;
                }
                else
                {
                    result = Mutator.MultiBall;
                }
            }
            else
            {
                if (secondLuck <= 40)
                {
                    result = Mutator.LoseLife;
                }
                else if (secondLuck <= 80)
                {
                    result = Mutator.ExtraBat;
                }
                else
                {
                    result = Mutator.ClearStage;
                }
            }

            return result;
        }
        /// <summary>
        /// Anchors mutator i at brick i's position, so it must run after ResetBricks has placed the
        /// bricks.
        /// </summary>
        private void ResetMutators()
        {
            // Resets the mutators.
            List<IBObject> mutators = m_GameObjects[GameObjectType.Mutator];
            for (int i = 0; i < mutators.Count; i++)
            {
                var mutator = mutators[i] as IBMutator;
                ObjectInfo mutInfo = mutator.ObjectInfo;
                float placeX = (mutInfo.CellWidth * (i % IBGlobal.BrickGridWidth));
                float placeY = (mutator.ObjectInfo.CellHeight * (i / IBGlobal.BrickGridWidth));
                mutator.SetBasePosition(m_GameObjects[GameObjectType.Brick][i].Position);
                mutator.Reset(false);
            }
        }
        /// <summary>
        /// Starts one random in-use brick that is not yet active with Reset(true) and counts it; it
        /// returns true only on a call made after all m_BrickCount bricks were started, so with 3
        /// used bricks the fourth call returns true.
        /// </summary>
        private bool ActivateNextRandomBrick()
        {
            bool allBricksActivated = false;
            if (m_BrickActivatedCount == m_BrickCount)
            {
                allBricksActivated = true;
            }
            else
            {
                // Sequence the bricks in to visible screen area one at at time.
                // Randomly get the next brick to activate.
                int luck = RandomHelper.GetRandomInt(m_BrickCount - m_BrickActivatedCount);
                int count = 0;
                for (int i = 0; i < m_GameObjects[GameObjectType.Brick].Count; i++)
                {
                    var brick = m_GameObjects[GameObjectType.Brick][i] as IBBrick;
                    if (brick.Active == false && brick.InUse == true)
                    {
                        if (count == luck)
                        {
                            brick.Reset(true);
                            break;
                        }
                        count++;
                    }
                }
                m_BrickActivatedCount++;
            }
            return allBricksActivated;
        }
        /// <summary>
        /// Each level element, matched case-insensitively, becomes a LevelInfo whose map gets one
        /// cell per brick element: a brick with position "3,1" and text KeyBrick sets map[3,1] to
        /// KeyBrick. Unlisted cells stay null, which ResetBricks treats as empty.
        /// </summary>
        private void CreateLevelInfos(string levelMapsFile)
        {
            m_Levels = new List<LevelInfo>();

            using var reader = XmlReader.Create(TitleContainer.OpenStream(levelMapsFile), new XmlReaderSettings { CloseInput = true });

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var elementName = reader.Name;
                    if (elementName.ToLower() == "level")
                    {
                        string levelName = reader.GetAttribute("name");
                        string[,] map = new string[IBGlobal.BrickGridWidth, IBGlobal.BrickGridHeight];
                        var innerReader = reader.ReadSubtree();
                        bool xmlChanged = false;
                        int x = 0;
                        int y = 0;
                        string value = String.Empty;
                        while (innerReader.Read())
                        {
                            if (innerReader.NodeType == XmlNodeType.Element)
                            {
                                var innerElementName = innerReader.Name;
                                if (innerElementName.ToLower() == "brick")
                                {
                                    // A missing position attribute gives null and Split throws;
                                    // non-numeric or out-of-grid coordinates throw in int.Parse or
                                    // in the array store.
                                    string[] position = innerReader.GetAttribute("position").Split(',');
                                    x = int.Parse(position[0]);
                                    y = int.Parse(position[1]);
                                }
                            }
                            else if (innerReader.NodeType == XmlNodeType.Text)
                            {
                                value = innerReader.Value;
                                xmlChanged = true;
                            }

                            // Text is stored at the coordinates of the latest brick element read.
                            if (xmlChanged == true)
                            {
                                map[x, y] = value;
                                xmlChanged = false;
                            }
                        }
                        // Closing the subtree reader leaves the outer reader on the end of this
                        // level element, so the outer loop carries on with the next one.
                        innerReader.Close();

                        LevelInfo levelInfo = new LevelInfo(levelName, map);
                        m_Levels.Add(levelInfo);
                    }
                }
            }

            reader.Close();
        }
        /// <summary>
        /// Hazards spawn one at a time with a gap of 5 + 3 × the active count: 5 with none, 11 with
        /// two. Spawning pauses on boss levels, during NextLevel and at MaxHazards, while existing
        /// hazards still update.
        /// </summary>
        private void UpdateHazards(double elapsed)
        {
            List<IBObject> hazards = m_GameObjects[GameObjectType.Hazard];

            for (int i = 0; i < hazards.Count; i++)
            {
                hazards[i].Update(elapsed);
            }

            if (m_Mode != GameMode.Boss && m_Mode != GameMode.NextLevel && m_HazardCount < IBGlobal.MaxHazards)
            {
                m_HazardTimer += elapsed;
                double nextHazardTime = 5 + (m_HazardCount * 3);
                if (m_HazardTimer >= nextHazardTime)
                {
                    // Uses the first slot that is neither active nor still being destroyed,
                    // textured Hazard1, Hazard2 and so on by slot; the timer restarts even if no
                    // slot was free.
                    for (int i = 0; i < hazards.Count; i++)
                    {
                        var hazard = hazards[i] as IBHazard;
                        if (!hazard.Active && !hazard.Destroying)
                        {
                            hazard.Activate("Hazard" + (i + 1).ToString());
                            m_HazardCount++;
                            break;
                        }
                    }
                    m_HazardTimer = 0;
                }
            }
        }
        /// <summary>
        /// Each active hazard destroyed here scores the same as a direct hit.
        /// </summary>
        private void DestroyAllHazards()
        {
            List<IBObject> hazards = m_GameObjects[GameObjectType.Hazard];
            for (int i = 0; i < hazards.Count; i++)
            {
                var hazard = hazards[i] as IBHazard;
                if (hazard.Active)
                {
                    hazard.Destroy();
                    m_HazardCount--;
                    GameInfo.AddScore(39 + (15 * GameInfo.Level));
                }
            }
        }
        private void ResetHazards()
        {
            List<IBObject> hazards = m_GameObjects[GameObjectType.Hazard];
            for (int i = 0; i < hazards.Count; i++)
            {
                hazards[i].Reset(false);
            }
            m_HazardCount = 0;
            m_HazardTimer = 0;
        }

        #region Public Methods

        /// <summary>
        /// Only raises values: the level moves up to the requested one and never down, and XP is
        /// topped up to initialXP, for example from 120 to 300 by adding 180.
        /// </summary>
        public void SetStartLevel(int level, int initialXP)
        {
            if (GameInfo.Level <= level)
            {
                GameInfo.Level = level;
            }

            if (GameInfo.XPPoints < initialXP)
            {
                GameInfo.AddXP(initialXP - GameInfo.XPPoints);
            }
        }
        /// <summary>
        /// Clears every active, unsmashed brick except Eternal ones, with no score, then forces
        /// m_BricksLeft to 0 so LevelProgressUnit reads 0.
        /// </summary>
        public void DestroyAllBricks()
        {
            List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
            for (int i = 0; i < bricks.Count; i++)
            {
                var b = bricks[i] as IBBrick;
                if (b.Active && !b.Smashed)
                {
                    if (b.BrickType != BrickType.Eternal)
                    {
                        DestroyBrick(b, true);
                    }
                }
            }
            EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("BigExplosion"));
            m_BricksLeft = 0;
        }
        /// <summary>
        /// Pools and upgrades exist before colliders register, and maps load only when a file name
        /// is given, leaving StartLevel(map) to supply one. Balls are not registered as colliders,
        /// and the null editor Boss list is skipped.
        /// </summary>
        public void InitialiseEngine(string levelMapsFile)
        {
            CreateGameObjects();
            CreateShopUpgrades();

            if (!String.IsNullOrEmpty(levelMapsFile))
            {
                CreateLevelInfos(levelMapsFile);
            }

            // Collision manager needs to know about all objects on screen.
            CollisionManager.Initialise();
            foreach (var gameObject in m_GameObjects)
            {
                if (gameObject.Key != GameObjectType.Ball && gameObject.Value != null)
                {
                    for (int i = 0; i < gameObject.Value.Count; i++)
                    {
                        CollisionManager.AddCollider(gameObject.Value[i]);
                    }
                }
            }

            // Reset game info.
            GameInfo.Reset();

            // Hook up event handlers.
            EventManager.BrickScaledToNormal += EventManager_BrickScaledToNormal;
            // ClearEngine removes exactly these subscriptions; a second InitialiseEngine without
            // it in between would add each handler again.
            EventManager.BallCollided += EventManager_BallCollided;
            EventManager.MutatorCaught += EventManager_MutatorCaught;
            EventManager.PlatformMoved += EventManager_PlatformMoved;
            EventManager.MovePlatform += EventManager_MovePlatform;
            EventManager.ReleaseBalls += EventManager_ReleaseBalls;
            EventManager.ProjectileFired += EventManager_ProjectileFired;
            EventManager.ProjectileDestroyedPlatform += EventManager_ProjectileDestroyedPlatform;
            EventManager.BossInReadyPosition += EventManager_BossInReadyPosition;
            EventManager.BossDestructionSequence += EventManager_BossDestructionSequence;
            EventManager.BossLevelCompleted += EventManager_BossLevelCompleted;
            EventManager.BrickWarp += EventManager_BrickWarp;
        }
        /// <summary>
        /// Empties the pools, level maps, static upgrade table and global object info tables, then
        /// unsubscribes; SetObjectInfo and SetCompositeObjectInfo must be called again before
        /// objects that read those tables are used.
        /// </summary>
        public void ClearEngine()
        {
            m_Platform.UnhookEvents();
            CollisionManager.UnhookEvents();

            // Clear game objects
            foreach (var gameObject in m_GameObjects)
            {
                if (gameObject.Value != null)
                {
                    gameObject.Value.Clear();
                }
            }
            m_GameObjects.Clear();
            m_Levels.Clear();
            m_ShopUpgrades.Clear();

            // Clear out the composite infos and assets.
            foreach (var compositeObjects in IBGlobal.CompositeObjectInfos)
            {
                compositeObjects.Value.Clear();
            }
            IBGlobal.CompositeObjectInfos.Clear();
            IBGlobal.ObjectInfos.Clear();

            // Unhook event handlers.
            EventManager.BrickScaledToNormal -= EventManager_BrickScaledToNormal;
            EventManager.BallCollided -= EventManager_BallCollided;
            EventManager.MutatorCaught -= EventManager_MutatorCaught;
            EventManager.PlatformMoved -= EventManager_PlatformMoved;
            EventManager.MovePlatform -= EventManager_MovePlatform;
            EventManager.ReleaseBalls -= EventManager_ReleaseBalls;
            EventManager.ProjectileFired -= EventManager_ProjectileFired;
            EventManager.ProjectileDestroyedPlatform -= EventManager_ProjectileDestroyedPlatform;
            EventManager.BossInReadyPosition -= EventManager_BossInReadyPosition;
            EventManager.BossDestructionSequence -= EventManager_BossDestructionSequence;
            EventManager.BossLevelCompleted -= EventManager_BossLevelCompleted;
            EventManager.BrickWarp -= EventManager_BrickWarp;
        }
        /// <summary>
        /// PerfectRound is re-armed only when coming from WaitingForStartLevel, the mode Update
        /// enters after a finished level, and warping stays off until the bricks are in place.
        /// </summary>
        public void StartLevel()
        {
            if (m_Mode == GameMode.WaitingForStartLevel)
            {
                GameInfo.PerfectRound = true;
            }

            IBGlobal.AllowWarping = false;

            // The platform and one stuck ball are reset, and the mutator drop timer gets a fresh
            // random delay.
            m_GameObjects[GameObjectType.Platform][0].Reset(true);
            ResetBalls();

            m_MutatorTimer = RandomHelper.GetRandomDouble(IBGlobal.MutatorTimeMin, IBGlobal.MutatorTimeMax);
            m_NoBallCheck = false;

            // A boss level needs no bricks: the boss at BossIndex is reset, and if it shoots the
            // ball the lost-ball check is turned off.
            if (GameInfo.BossLevel)
            {
                m_Mode = GameMode.Boss;

                IBBoss boss = m_GameObjects[GameObjectType.Boss][GameInfo.BossIndex] as IBBoss;
                boss.Reset(true);

                m_NoBallCheck = boss.BallShooter;

                // Boss level ship sequence started.
                EventManager.OnBossLevelStart(EventArgs.Empty);
            }
            else
            {
                ResetBricks();
                ResetMutators();
                ResetHazards();

                List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
                for (int i = 0; i < bricks.Count; i++)
                {
                    var b = bricks[i] as IBBrick;

                    // Rows enter in waves, row 0 after 1.0 and row 3 after 2.5.
                    float delay = 1.0f + (b.MapY * 0.5f);
                    if (b.InUse)
                    {
                        b.RunStartSequence(delay);
                    }
                }

                m_Mode = GameMode.LevelStart;

                // Level starting sequence.
                EventManager.OnLevelSequenceStarted(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Replaces the level list with one unnamed map at index 0, the slot LevelName and
        /// ResetBricks read when GameInfo.Level is 1, resets GameInfo and starts normally.
        /// </summary>
        public void StartLevel(string[,] map)
        {
            if (m_Levels == null)
            {
                m_Levels = new List<LevelInfo>();
            }
            m_Levels.Clear();
            LevelInfo li = new LevelInfo("", map);
            m_Levels.Add(li);
            GameInfo.Reset();
            StartLevel();
        }
        /// <summary>
        /// Balls are left alone when the boss shoots the ball.
        /// </summary>
        public void ResetPlatform()
        {
            m_Platform.Reset(true);
            if (m_NoBallCheck == false)
            {
                ResetBalls();
            }
        }
        /// <summary>
        /// Registers sprite info under key in the global table; Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        public void SetObjectInfo(string key, List<BitArray> pixelData, int cellWidth, int cellHeight, Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
        {
            ObjectInfo objInfo = new ObjectInfo(pixelData, cellWidth, cellHeight, bounds, origin, frames, fps, loopAnim);
            IBGlobal.ObjectInfos.Add(key, objInfo);
        }
        public void SetObjectInfo(string key, List<BitArray> pixelData, List<CollisionCircle> collisionCircles, int cellWidth, int cellHeight, Rectangle bounds, Vector2 origin, int frames, int fps, bool loopAnim)
        {
            ObjectInfo objInfo = new ObjectInfo(pixelData, collisionCircles, cellWidth, cellHeight, bounds, origin, frames, fps, loopAnim);
            IBGlobal.ObjectInfos.Add(key, objInfo);
        }
        /// <summary>
        /// Unlike SetObjectInfo, a duplicate key is ignored and the first list stays.
        /// </summary>
        public void SetCompositeObjectInfo(string key, List<CompositeObjectPartInfo> partInfos)
        {
            if (!IBGlobal.CompositeObjectInfos.ContainsKey(key))
            {
                IBGlobal.CompositeObjectInfos.Add(key, partInfos);
            }
        }
        /// <summary>
        /// One step of the game: finish the level start, move the platform, projectiles and
        /// hazards, then bricks and mutators or the bosses, then the balls, then check losses and
        /// completion, then advance after a finished level.
        /// </summary>
        public void Update(double elapsed)
        {
            if (m_Mode == GameMode.LevelStart)
            {
                // The start is complete once no in-use brick is still sequencing in.
                bool startComplete = true;
                for (int i = 0; i < m_GameObjects[GameObjectType.Brick].Count; i++)
                {
                    var b = m_GameObjects[GameObjectType.Brick][i] as IBBrick;
                    if (b.SequencingIn && b.InUse)
                    {
                        startComplete = false;
                        break;
                    }
                }

                if (startComplete == true)
                {
                    // The bricks are only Active once sequenced in, which AssignMutators needs. The
                    // editor has no mutators.
                    if (!m_EditorMode)
                        AssignMutators();
                    EventManager.OnLevelStarted(EventArgs.Empty);
                    m_Mode = GameMode.Playing;
                    IBGlobal.AllowWarping = true;
                }
            }

            if (m_Mode == GameMode.Playing || m_Mode == GameMode.NextLevel || m_Mode == GameMode.Boss)
            {
                m_GameObjects[GameObjectType.Platform][0].Update(elapsed);

                List<IBObject> projectiles = m_GameObjects[GameObjectType.Projectile];
                for (int i = 0; i < projectiles.Count; i++)
                {
                    projectiles[i].Update(elapsed);
                }
                // Points the public Projectiles list at the pool on each step.
                m_Projectiles = projectiles;

                if (m_Mode != GameMode.Boss && !m_EditorMode)
                {
                    UpdateHazards(elapsed);
                }
            }

            if (m_Mode != GameMode.Boss)
            {
                List<IBObject> bricks = m_GameObjects[GameObjectType.Brick];
                for (int i = 0; i < bricks.Count; i++)
                {
                    bricks[i].Update(elapsed);
                }

                if (!m_EditorMode)
                {
                    List<IBObject> mutators = m_GameObjects[GameObjectType.Mutator];
                    for (int i = 0; i < mutators.Count; i++)
                    {
                        mutators[i].Update(elapsed);
                    }

                    // Unit time is timer over duration capped at 1, so 3.5 into a 7-long mutator
                    // gives 0.5; reaching 1 undoes the effect, raises MutatorLost and stops the
                    // timer.
                    if (m_ActiveMutatorTime > 0)
                    {
                        m_ActiveMutatorTimer += elapsed;

                        m_ActiveMutatorUnitTime = Math.Min(1, m_ActiveMutatorTimer / m_ActiveMutatorTime);

                        if (m_ActiveMutatorUnitTime == 1)
                        {
                            ResetActiveMutator(m_Platform);

                            EventManager.OnMutatorLost(new EventManager.IBEventArgs(m_Platform));

                            m_ActiveMutatorTime = 0;
                        }
                    }
                }
            }
            else if (!m_EditorMode)
            {
                // Every boss in the pool is updated, not only the one at BossIndex.
                List<IBObject> boss = m_GameObjects[GameObjectType.Boss];
                for (int i = 0; i < boss.Count; i++)
                {
                    boss[i].Update(elapsed);
                }
            }

            // Balls update in every mode, and the public Balls list is pointed at the pool.
            List<IBObject> balls = m_GameObjects[GameObjectType.Ball];
            for (int i = 0; i < balls.Count; i++)
            {
                balls[i].Update(elapsed);
            }
            m_Balls = balls;

            // Ball losses and brick completion are checked only during active play.
            if (m_Mode == GameMode.Playing || m_Mode == GameMode.Boss)
            {
                CheckBallState(elapsed);
                CheckLevelState();
            }

            // Boss levels advance at once; brick levels wait until every object is disabled,
            // disabling again on each step meanwhile, then the level number goes up and the engine
            // waits for StartLevel.
            if (m_Mode == GameMode.NextLevel && !m_EditorMode)
            {
                if (AllObjectsDeactivated() || GameInfo.BossLevel == true)
                {
                    GameInfo.AddLevel();
                    m_Mode = GameMode.WaitingForStartLevel;
                }
                else
                {
                    DeactivateAllGameObjects();
                }
            }
        }

        #endregion
        #endregion
    }
}
