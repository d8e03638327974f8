/*
 * A static hub that decouples the game engine's parts by routing named notifications through
 * static events, with one nested argument class per payload shape. Engine code calls an On...
 * invoker or one of the public request methods, which raises the matching event synchronously; the
 * real originator travels inside the argument object, because every raise passes null as the
 * sender. Internal events link engine parts to one another, while public events let outside code
 * subscribe, though only engine code can call their internal invokers. Subscriptions live in
 * static fields for the life of the process, so a subscriber stays registered until it removes its
 * own handler.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    public static class EventManager
    {
        #region EventArg Classes
        /// <summary>
        /// Base payload carrying the object that raised the event; since every invoker passes null
        /// as the delegate's sender, handlers must read Sender here to learn the source.
        /// </summary>
        public class IBEventArgs : EventArgs
        {
            /// <summary>
            /// Set once by the constructor and exposed read-only, so the source cannot change while
            /// handlers run.
            /// </summary>
            private IBObject m_Sender = null;

            public IBEventArgs(IBObject sender)
            {
                m_Sender = sender;
            }

            public IBObject Sender
            {
                get { return m_Sender; }
            }
        }

        /// <summary>
        /// Derives straight from EventArgs, so unlike the IBEventArgs family it has no Sender; it
        /// only wraps the upgrade given to its constructor.
        /// </summary>
        public class IBUpgradeEventArgs : EventArgs
        {
            private IBUpgrade m_Upgrade = null;

            public IBUpgradeEventArgs(IBUpgrade upgrade)
            {
                m_Upgrade = upgrade;
            }

            public IBUpgrade Upgrade
            {
                get { return m_Upgrade; }
            }
        }

        /// <summary>
        /// Adds one boolean per axis to the sender; both flags are stored as passed and read by
        /// BallMoved subscribers, the one event typed to this class.
        /// </summary>
        public class BallEventArgs : IBEventArgs
        {
            private bool m_XVector;
            private bool m_YVector;
            
            public BallEventArgs(IBObject sender, bool xVector, bool yVector) : base(sender)
            {
                this.m_XVector = xVector;
                this.m_YVector = yVector;
            }

            public bool XVector
            {
                get { return m_XVector; }
            }

            public bool YVector
            {
                get { return m_YVector; }
            }
        }

        /// <summary>
        /// Collision payload: per-axis flags, the other object involved, and two integer indexes
        /// that use -1 when the caller did not supply them.
        /// </summary>
        public class BallCollisionEventArgs : IBEventArgs
        {
            private bool m_XCollision;
            private bool m_YCollision;
            private IBObject m_CollidedWith;
            private int m_WallHit;
            private int m_PartIndex;

            /// <summary>
            /// Shortest form for collisions with another object; it chains with wallHit = -1, which
            /// in turn chains with partIndex = -1, so both indexes read -1.
            /// </summary>
            public BallCollisionEventArgs(IBObject sender, bool xCollision, bool yCollision, IBObject collidedWith) : this(sender, xCollision, yCollision, collidedWith, -1)
            {
            }

            /// <summary>
            /// Used when a wall index is known but no part index, leaving PartIndex at -1.
            /// </summary>
            public BallCollisionEventArgs(IBObject sender, bool xCollision, bool yCollision, IBObject collidedWith, int wallHit) : this(sender, xCollision, yCollision, collidedWith, wallHit, -1)
            {
            }

            /// <summary>
            /// Every other constructor ends here, so this is the only place fields are assigned; a
            /// new field must be set here to reach all callers.
            /// </summary>
            public BallCollisionEventArgs(IBObject sender, bool xCollision, bool yCollision, IBObject collidedWith, int wallHit, int partIndex) : base(sender)
            {
                this.m_XCollision = xCollision;
                this.m_YCollision = yCollision;
                this.m_CollidedWith = collidedWith;
                this.m_WallHit = wallHit;
                this.m_PartIndex = partIndex;
            }

            public bool XCollision
            {
                get { return m_XCollision; }
            }

            public bool YCollision
            {
                get { return m_YCollision; }
            }

            public IBObject CollidedWith
            {
                get { return m_CollidedWith; }
            }

            public int WallHit
            {
                get { return m_WallHit; }
            }

            public int PartIndex
            {
                get { return m_PartIndex; }
            }
        }

        /// <summary>
        /// Built only by MovePlatformToTarget below, pairing the requested x coordinate with the
        /// kind of move.
        /// </summary>
        public class PlatformMoveEventArgs : EventArgs
        {
            private float m_TargetXPosition;
            private PlatformMoveType m_MoveType;

            public PlatformMoveEventArgs(float targetXPosition, PlatformMoveType moveType)
            {
                m_TargetXPosition = targetXPosition;
                m_MoveType = moveType;
            }

            public float TargetXPosition
            {
                get { return m_TargetXPosition; }
            }

            public PlatformMoveType MoveType
            {
                get { return m_MoveType; }
            }
        }

        /// <summary>
        /// Wraps the platform for PlatformMoved; unlike IBEventArgs it holds an IBPlatform rather
        /// than an IBObject.
        /// </summary>
        public class PlatformEventArgs : EventArgs
        {
            private IBPlatform m_Platform = null;

            public PlatformEventArgs(IBPlatform platform)
            {
                m_Platform = platform;
            }

            public IBPlatform Platform
            {
                get { return m_Platform; }
            }
        }

        /// <summary>
        /// XNormal is kept as given: the two-argument release method clamps it to [-1, 1], but the
        /// one-argument method passes any value straight through.
        /// </summary>
        public class ReleaseBallsEventArgs : EventArgs
        {
            private float m_XNormal;

            public ReleaseBallsEventArgs(float xNormal)
            {
                m_XNormal = xNormal;
            }

            public float XNormal
            {
                get { return m_XNormal; }
            }
        }

        /// <summary>
        /// Carries the score as a plain int; no range is enforced here.
        /// </summary>
        public class ScoreAddedEventArgs : EventArgs
        {
            private int m_Score;

            public ScoreAddedEventArgs(int score)
            {
                m_Score = score;
            }

            public int Score
            {
                get { return m_Score; }
            }
        }

        /// <summary>
        /// Brick-hit payload; the two constructors differ only in whether NoSound is supplied.
        /// </summary>
        public class BrickHitEventArgs : EventArgs
        {
            private bool m_NoSound;
            private bool m_Smashed;

            /// <summary>
            /// NoSound keeps its default of false here, so a hit built this way is never marked
            /// silent.
            /// </summary>
            public BrickHitEventArgs(bool smashed)
            {
                m_Smashed = smashed;
            }

            public BrickHitEventArgs(bool smashed, bool noSound)
            {
                m_Smashed = smashed;
                m_NoSound = noSound;
            }

            public bool NoSound
            {
                get { return m_NoSound; }
            }

            public bool Smashed
            {
                get { return m_Smashed; }
            }
        }

        /// <summary>
        /// Vector2 is a struct, so the position is a copy taken at construction and later platform
        /// movement does not change it.
        /// </summary>
        public class LifeStatusChangeEventArgs : EventArgs
        {
            private Vector2 m_PlatformPosition;
            private bool m_LifeLost;

            public LifeStatusChangeEventArgs(Vector2 platformPosition, bool lifeLost)
            {
                m_PlatformPosition = platformPosition;
                m_LifeLost = lifeLost;
            }

            public Vector2 PlatformPosition
            {
                get { return m_PlatformPosition; }
            }

            public bool LifeLost
            {
                get { return m_LifeLost; }
            }
        }

        /// <summary>
        /// Describes a shot for ProjectileFired subscribers; the projectile is identified by a
        /// string and its speed by an int.
        /// </summary>
        public class ProjectileFiredEventArgs : EventArgs
        {
            private string m_Projectile;
            private float m_RotationAngle;
            private Vector2 m_Position;
            private ProjectileType m_ProjectileType;
            private int m_Velocity;

            /// <summary>
            /// The parameter order (position, angle, projectile, type, velocity) differs from the
            /// field order, so callers must match this signature and not the field list.
            /// </summary>
            public ProjectileFiredEventArgs(Vector2 position, float rotationAngle, string projectile, ProjectileType projectileType, int velocity)
            {
                m_Projectile = projectile;
                m_RotationAngle = rotationAngle;
                m_Position = position;
                m_ProjectileType = projectileType;
                m_Velocity = velocity;
            }

            public string Projectile
            {
                get { return m_Projectile; }
            }

            public float RotationAngle
            {
                get { return m_RotationAngle; }
            }

            public Vector2 Position
            {
                get { return m_Position; }
            }

            public ProjectileType ProjectileType
            {
                get { return m_ProjectileType; }
            }

            public int Velocity
            {
                get { return m_Velocity; }
            }
        }

        /// <summary>
        /// Adds the index of the wall a projectile hit to the IBEventArgs sender.
        /// </summary>
        public class ProjectileHitWallEventArgs : IBEventArgs
        {
            private int m_WallHit;

            public ProjectileHitWallEventArgs(IBObject sender, int wallHit) : base(sender)
            {
                m_WallHit = wallHit;
            }

            public int WallHit
            {
                get { return m_WallHit; }
            }
        }

        /// <summary>
        /// The sound is named by a string that is handed to PlaySound subscribers unchanged.
        /// </summary>
        public class PlaySoundEventArgs : EventArgs
        {
            private string m_Sound;

            public PlaySoundEventArgs(string sound)
            {
                m_Sound = sound;
            }

            public string Sound
            {
                get { return m_Sound; }
            }
        }

        /// <summary>
        /// Records where the boss was struck, copied at construction as a Vector2 value, together
        /// with the sender.
        /// </summary>
        public class BossHitEventArgs : IBEventArgs
        {
            private Vector2 m_HitPosition;

            public BossHitEventArgs(IBObject sender, Vector2 hitPosition) : base(sender)
            {
                m_HitPosition = hitPosition;
            }

            public Vector2 HitPosition
            {
                get { return m_HitPosition; }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Internal events can be subscribed to only inside the engine assembly; public ones are
        /// open to any code, but raising still needs the internal invokers or the public request
        /// methods below.
        /// </summary>
        internal static event EventHandler<BallEventArgs> BallMoved;
        internal static event EventHandler<PlatformEventArgs> PlatformMoved;
        public static event EventHandler<IBEventArgs> PlatformStateChanged;
        internal static event EventHandler<IBEventArgs> ObjectMoved;
        public static event EventHandler<IBEventArgs> MutatorCaught;
        public static event EventHandler<IBEventArgs> MutatorLost;
        public static event EventHandler<IBEventArgs> MutatorReset;
        public static event EventHandler<BallCollisionEventArgs> BallCollided;
        internal static event EventHandler<EventArgs> BrickScaledToNormal;
        internal static event EventHandler<ProjectileFiredEventArgs> ProjectileFired;
        internal static event EventHandler<IBEventArgs> ProjectileDestroyedPlatform;
        public static event EventHandler<IBEventArgs> ProjectileHitPlatformShield;
        public static event EventHandler<ProjectileHitWallEventArgs> ProjectileHitWall;
        internal static event EventHandler<IBEventArgs> BossInReadyPosition;
        public static event EventHandler<IBEventArgs> BossDestructionSequence;
        public static event EventHandler<IBEventArgs> BossLevelCompleted;
        public static event EventHandler<IBEventArgs> HazardDestroyed;
        public static event EventHandler<IBEventArgs> IonBall;
        public static event EventHandler<IBEventArgs> SecondChance;
        internal static event EventHandler<IBEventArgs> BrickWarp;
        internal static event EventHandler<PlatformMoveEventArgs> MovePlatform;
        internal static event EventHandler<ReleaseBallsEventArgs> ReleaseBalls;
        public static event EventHandler<PlaySoundEventArgs> PlaySound;
        public static event EventHandler<EventArgs> LevelStarted;
        public static event EventHandler<EventArgs> LevelSequenceStarted;
        public static event EventHandler<EventArgs> LevelFinished;
        public static event EventHandler<EventArgs> LevelEndSequence;
        public static event EventHandler<LifeStatusChangeEventArgs> LifeStatusChange;
        public static event EventHandler<ScoreAddedEventArgs> ScoreAdded;
        public static event EventHandler<BrickHitEventArgs> BrickHit;
        public static event EventHandler<EventArgs> XPGained;
        public static event EventHandler<IBEventArgs> PlatformReset;
        public static event EventHandler<IBEventArgs> BallSmashed;
        public static event EventHandler<EventArgs> DemoFinished;
        public static event EventHandler<EventArgs> BossLevelStart;
        public static event EventHandler<BossHitEventArgs> BossHit;
        #endregion

        #region Event Invokers
        #region Incoming Events
        /// <summary>
        /// Each invoker follows this pattern: with no subscribers the event field is null and the
        /// call does nothing, otherwise handlers run in subscription order on the caller's thread,
        /// and an exception from one handler stops the rest and reaches the caller.
        /// </summary>
        internal static void OnBallMoved(BallEventArgs e)
        {
            if (BallMoved != null) BallMoved(null, e);
        }

        internal static void OnPlatformMoved(PlatformEventArgs e)
        {
            if (PlatformMoved != null) PlatformMoved(null, e);
        }

        /// <summary>
        /// PlatformStateChanged is public to subscribe to but raised only from inside the engine
        /// through this invoker.
        /// </summary>
        internal static void OnPlatformStateChanged(IBEventArgs e)
        {
            if (PlatformStateChanged != null) PlatformStateChanged(null, e);
        }

        internal static void OnObjectMoved(IBEventArgs e)
        {
            if (ObjectMoved != null) ObjectMoved(null, e);
        }

        internal static void OnMutatorCaught(IBEventArgs e)
        {
            if (MutatorCaught != null) MutatorCaught(null, e);
        }

        internal static void OnMutatorLost(IBEventArgs e)
        {
            if (MutatorLost != null) MutatorLost(null, e);
        }

        internal static void OnMutatorReset(IBEventArgs e)
        {
            if (MutatorReset != null) MutatorReset(null, e);
        }

        /// <summary>
        /// Raises a public event, so handlers outside the engine see each collision with its flags
        /// and indexes as built by the caller.
        /// </summary>
        internal static void OnBallCollided(BallCollisionEventArgs e)
        {
            if (BallCollided != null) BallCollided(null, e);
        }

        /// <summary>
        /// Passes a plain EventArgs, so handlers get no sender or data and must already know which
        /// brick changed.
        /// </summary>
        internal static void OnBrickScaledToNormal(EventArgs e)
        {
            if (BrickScaledToNormal != null) BrickScaledToNormal(null, e);
        }

        internal static void OnProjectileFired(ProjectileFiredEventArgs e)
        {
            if (ProjectileFired != null) ProjectileFired(null, e);
        }

        internal static void OnProjectileDestroyedPlatform(IBEventArgs e)
        {
            if (ProjectileDestroyedPlatform != null) ProjectileDestroyedPlatform(null, e);
        }

        internal static void OnProjectileHitPlatformShield(IBEventArgs e)
        {
            if (ProjectileHitPlatformShield != null) ProjectileHitPlatformShield(null, e);
        }

        /// <summary>
        /// The wall index reaches handlers exactly as the caller stored it.
        /// </summary>
        internal static void OnProjectileHitWall(ProjectileHitWallEventArgs e)
        {
            if (ProjectileHitWall != null) ProjectileHitWall(null, e);
        }

        internal static void OnBossInReadyPosition(IBEventArgs e)
        {
            if (BossInReadyPosition != null) BossInReadyPosition(null, e);
        }

        internal static void OnBossDestructionSequence(IBEventArgs e)
        {
            if (BossDestructionSequence != null) BossDestructionSequence(null, e);
        }

        internal static void OnBossLevelCompleted(IBEventArgs e)
        {
            if (BossLevelCompleted != null) BossLevelCompleted(null, e);
        }

        internal static void OnHazardDestroyed(IBEventArgs e)
        {
            if (HazardDestroyed != null) HazardDestroyed(null, e);
        }

        /// <summary>
        /// Raised with an IBEventArgs, so the source object is available to handlers through
        /// Sender.
        /// </summary>
        internal static void OnIonBall(IBEventArgs e)
        {
            if (IonBall != null) IonBall(null, e);
        }

        internal static void OnSecondChance(IBEventArgs e)
        {
            if (SecondChance != null) SecondChance(null, e);
        }

        internal static void OnBrickWarp(IBEventArgs e)
        {
            if (BrickWarp != null) BrickWarp(null, e);
        }
        #endregion

        #region Outgoing Events
        /// <summary>
        /// The direction is the reverse of the invokers: any caller may ask for a platform move,
        /// but only engine code can subscribe to MovePlatform, so the request goes to engine
        /// handlers.
        /// </summary>
        public static void MovePlatformToTarget(float targetXPosition, PlatformMoveType moveType)
        {
            if (MovePlatform != null)
            {
                // The argument object is created only when a handler is attached, so a request
                // with no listener allocates nothing.
                MovePlatform(null, new PlatformMoveEventArgs(targetXPosition, moveType));
            }
        }

        /// <summary>
        /// Releases balls with a ready-made sideways factor; the value is not checked, so a caller
        /// can exceed the [-1, 1] range that the touch-based overload guarantees.
        /// </summary>
        public static void ReleaseBallsFromPlatform(float xNormal)
        {
            if (ReleaseBalls != null)
            {
                ReleaseBalls(null, new ReleaseBallsEventArgs(xNormal));
            }
        }

        /// <summary>
        /// Converts a touch position into the sideways factor and forwards it to the one-argument
        /// overload.
        /// </summary>
        public static void ReleaseBallsFromPlatform(float touchX, float platformX)
        {
            // A touch half the play area away from the platform, or more, sends the ball out at
            // the full sideways speed; a touch on the platform sends it straight up.
            ReleaseBallsFromPlatform(MathHelper.Clamp((touchX - platformX) / (IBGlobal.PlayArea.Width / 2), -1, 1));
        }

        /// <summary>
        /// Sound requests go to any public subscriber; the engine itself only names the sound.
        /// </summary>
        internal static void OnPlaySound(PlaySoundEventArgs e)
        {
            if (PlaySound != null) PlaySound(null, e);
        }

        internal static void OnLevelStarted(EventArgs e)
        {
            if (LevelStarted != null) LevelStarted(null, e);
        }

        internal static void OnLevelSequenceStarted(EventArgs e)
        {
            if (LevelSequenceStarted != null) LevelSequenceStarted(null, e);
        }

        internal static void OnLevelFinished(EventArgs e)
        {
            if (LevelFinished != null) LevelFinished(null, e);
        }

        internal static void OnLevelEndSequence(EventArgs e)
        {
            if (LevelEndSequence != null) LevelEndSequence(null, e);
        }

        /// <summary>
        /// LifeLost tells handlers which way the change went, and the platform position is a
        /// snapshot from when the argument was built.
        /// </summary>
        internal static void OnLifeStatusChange(LifeStatusChangeEventArgs e)
        {
            if (LifeStatusChange != null) LifeStatusChange(null, e);
        }

        /// <summary>
        /// Forwards the score in the argument without adding it anywhere itself; any running total
        /// belongs to the subscribers.
        /// </summary>
        internal static void OnScoreAdded(ScoreAddedEventArgs e)
        {
            if (ScoreAdded != null) ScoreAdded(null, e);
        }

        /// <summary>
        /// Smashed and NoSound arrive as the caller set them, with NoSound false unless the
        /// two-argument constructor was used.
        /// </summary>
        internal static void OnBrickHit(BrickHitEventArgs e)
        {
            if (BrickHit != null) BrickHit(null, e);
        }

        internal static void OnXPGained(EventArgs e)
        {
            if (XPGained != null) XPGained(null, e);
        }

        /// <summary>
        /// Raised with the reset platform as Sender inside an IBEventArgs, not with
        /// PlatformEventArgs.
        /// </summary>
        internal static void OnPlatformReset(IBEventArgs e)
        {
            if (PlatformReset != null) PlatformReset(null, e);
        }

        internal static void OnBallSmashed(IBEventArgs e)
        {
            if (BallSmashed != null) BallSmashed(null, e);
        }

        internal static void OnDemoFinished(EventArgs e)
        {
            if (DemoFinished != null) DemoFinished(null, e);
        }

        internal static void OnBossLevelStart(EventArgs e)
        {
            if (BossLevelStart != null) BossLevelStart(null, e);
        }

        /// <summary>
        /// The last invoker, following the same null-check and null-sender pattern, carrying the
        /// boss and the hit position.
        /// </summary>
        internal static void OnBossHit(BossHitEventArgs e)
        {
            if (BossHit != null) BossHit(null, e);
        }
        #endregion
        #endregion
    }
}
