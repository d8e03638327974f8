/*
 * Game-wide settings shared by the engine, grouped as compile-time constants plus static fields
 * that can be changed at runtime. The constants set the frame rate, level and boss counts, object
 * limits, grid size, experience values and sprite draw layers. The static fields hold play area
 * geometry, difficulty and assist settings, life and shield defaults, shared object info lookups,
 * ball speeds, and mutator and hazard ranges. Some fields start with defaults here, while
 * difficulty, assist level, trial flags and ball speeds keep their type defaults until something
 * assigns them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Global information and settings. Not for general consumption.
    /// This class stores values obtained from the config file by the
    /// graphics engine so that both the graphics and logic engines don't
    /// have to duplicate data.
    /// </summary>
    public static class IBGlobal
    {
        #region Constants

        #region Gameplay

        /// <summary>
        /// Projectiles multiply their per-frame speed by this value to get a per-second velocity.
        /// </summary>
        public const float TargetFPS = 60.0f;

        internal const float NullPosition = -9999999.0f;
        internal const double PlatformMoveTime = 0.35;

        internal const double BaseMutatorTime = 7.0;
        #endregion

        #region Levels

        public const int TotalLevels = 35;
        internal const int BaseBossLevel = 3;
        internal const int Bosses = 7;
        #endregion

        #region Projectiles and Lasers

        public const int MaxBalls = 3;
        public const int MaxProjectiles = 20;
        #endregion

        #region Bricks 
        public const int BrickGridWidth = 8;
        public const int BrickGridHeight = 8;
        #endregion

        #region Experience

        internal const int BaseXPTarget = 15;
        internal const int BaseLevelXP = 100;
        internal const int BaseBossLevelXP = 250;
        internal const int BaseSkillXP = 25;
        internal const int BasePerfectRoundXP = 100;
        #endregion

        #region Draw Order Layers

        /// <summary>
        /// The layers rise in steps of 0.01 from 0.8 to 0.86, giving each object category its own
        /// draw depth.
        /// </summary>
        internal const float DrawOrderBrick = 0.8f;
        internal const float DrawOrderBoss = 0.81f;
        internal const float DrawOrderHazard = 0.82f;
        internal const float DrawOrderMutator = 0.83f;
        internal const float DrawOrderPlatform = 0.84f;
        internal const float DrawOrderProjectile = 0.85f;
        internal const float DrawOrderBall = 0.86f;
        #endregion

        #endregion

        #region Public Fields

        /// <summary>
        /// Read-only public view of the internal, writable BasePlatformYPos.
        /// </summary>
        public static int BasePlatformPos
        {
            get
            {
                return BasePlatformYPos;
            }
        }

        // Gameplay
        public static Rectangle PlayArea = new Rectangle(65, 24, 924, 720);
        #endregion

        #region Internal Fields

        // Gameplay 
        internal static Difficulty GameDifficulty;

        /// <summary>
        /// Starts at 680, which lies inside the default play area running from y 24 to 744.
        /// </summary>
        internal static int BasePlatformYPos = 680;
        internal static int MaxHazards = 4;

        internal static AutoAssistLevel GameAutoAssist;

        internal static bool TrialMode;
        internal static bool AllowWarping;

        internal static int BasePlatformShields = 3;

        internal static int BaseLives = 5;

        // Collections
        internal static Dictionary<string, ObjectInfo> ObjectInfos = new Dictionary<string, ObjectInfo>();
        /// <summary>
        /// Maps a key to the list of part infos that make up one composite object.
        /// </summary>
        internal static Dictionary<string, List<CompositeObjectPartInfo>> CompositeObjectInfos = new Dictionary<string, List<CompositeObjectPartInfo>>();

        // Gameplay
        internal static Vector2 BallSpeedSlow;
        /// <summary>
        /// These speed vectors are zero until assigned; projectile platform bounces read
        /// BallSpeedFast.
        /// </summary>
        internal static Vector2 BallSpeedNormal;
        internal static Vector2 BallSpeedFast;

        public static Vector2 BricksOffset = new Vector2(224.0f, 96.0f);
        #endregion

        #region Internal

        // Mutators
        internal static float MutatorDropSpeedMin = 210.0f;
        /// <summary>
        /// Lower and upper limits of the mutator fall speed range.
        /// </summary>
        internal static float MutatorDropSpeedMax = 330.0f;

        internal static int MinMutators = 5;
        internal static int MaxMutators = 10;

        /// <summary>
        /// Lower and upper limits of a mutator duration.
        /// </summary>
        internal static double MutatorTimeMin = 5.0;
        internal static double MutatorTimeMax = 10.0;

        // Hazards
        internal static float HazardMaxYPos = 270.0f;

        /// <summary>
        /// Hazards pick each curve's travel time from this range, between 2.0 and 3.5 by default.
        /// </summary>
        internal static float MinHazardMoveTime = 2.0f;
        internal static float MaxHazardMoveTime = 3.5f;
        #endregion
    }
}
