/*
 * Models the player's bat, which sits centred at the bottom of the play area and is driven by
 * MovePlatform. A Touch move starts a timed, eased glide toward an absolute x, while a Slide or
 * Accelerometer move is an offset that is applied in one step on the next Update. Both kinds of
 * move share m_MoveTargetX. Every position change goes through SetPosition, which raises the
 * platform-moved event. Update also counts down the freeze and hit timers. Reset recentres the
 * bat, clears its mutator and freeze, and refills its shields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall.Engine
{
    /// <summary>
    /// Class to represent the player bat in the game
    /// </summary>
    public class IBPlatform : IBObject, ICircleCollider
    {

        #region consts
        /// <summary>
        /// Length in seconds of the hit reaction; UnitHitTime divides the remaining time by this,
        /// so it falls from 1 to 0, e.g. 0.0625 s left gives 0.5.
        /// </summary>
        private const double BaseHitTime = 0.125;
        #endregion

        #region fields
        private Mutator m_Mutator;
        private double m_HitTime;
        private int m_BaseShields;
        private int m_Shields;
        private float m_MoveTargetX;
        private bool m_MoveToTarget;
        private int m_MoveDirection;
        private double m_MoveTime;
        private double m_MoveElapsed;
        private float m_MoveStartPos;
        private float m_MoveLength;
        private bool m_Frozen;
        private double m_FreezeTimer;
        private bool m_MoveToPosition;
        private float m_LastXPosDif;
        #endregion

        #region constructor
        internal IBPlatform(int baseShields)
            : base("BatNormal0")
        {
            // Centres the bat horizontally within the play area.
            position.X = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Right - IBGlobal.PlayArea.Left) / 2;
            position.Y = IBGlobal.BasePlatformYPos;

            m_BaseShields = baseShields;
        }
        #endregion

        #region event handlers
        private void EventManager_MovePlatform(object sender, EventManager.PlatformMoveEventArgs e)
        {
            MovePlatform(e.MoveType, e.TargetXPosition);
        }
        #endregion

        #region properties
        public List<CollisionCircle> CollisionCircles
        {
            get { return ObjectInfo.CollisionCircles; }
        }
        public Mutator CurrentMutator
        {
            get { return m_Mutator; }
            internal set
            {
                m_Mutator = value;
                // The texture follows the mutator; otherwise the Grow upgrade level is appended,
                // e.g. level 2 gives "BatNormal2". Assigning TextureKey also records the previous
                // key in the base class.
                if (m_Mutator == Mutator.StickyBatMutator)
                    TextureKey = "StickyBat";
                else if (m_Mutator == Mutator.SmallBatMutator)
                    TextureKey = "SmallBat";
                else
                    TextureKey = "BatNormal" + IBEngine.ShopUpgrades[UpgradeType.Grow].Level;
            }
        }
        public bool IsHit
        {
            get { return m_HitTime > 0; }
        }
        public float UnitHitTime
        {
            get { return (float)(m_HitTime / BaseHitTime); }
        }
        public float ShieldRadius
        {
            get { return 84.0f; }
        }
        internal int BaseShields
        {
            get
            {
                // The ShieldEnhancer modifier is truncated to int before it is added to the base
                // count.
                return m_BaseShields + (int)IBEngine.ShopUpgrades[UpgradeType.ShieldEnhancer].Modifier;
            }
        }
        public int Shields
        {
            get { return m_Shields; }
        }
        public float NormalPosition
        {
            get
            {
                // Maps the bat's centre onto 0..1 across the range it can travel, e.g. with Left
                // 0, Width 480 and CellWidth 80, x = 40 gives 0, x = 240 gives 0.5 and x = 440
                // gives 1. During a Touch glide it reports the destination, not the current x.
                if(m_MoveToTarget)
                    return ((m_MoveTargetX - (ObjectInfo.CellWidth / 2 + IBGlobal.PlayArea.Left)) / (IBGlobal.PlayArea.Width - ObjectInfo.CellWidth));
                else
                    return ((position.X - (ObjectInfo.CellWidth / 2 + IBGlobal.PlayArea.Left)) / (IBGlobal.PlayArea.Width - ObjectInfo.CellWidth));
            }
        }
        public bool Frozen
        {
            get { return m_Frozen; }
            // Setting true starts a 2.5 second freeze that Update ends by setting false again;
            // every assignment raises the state-changed event.
            internal set
            {
                m_Frozen = value;
                if (m_Frozen)
                    m_FreezeTimer = 2.5;

                EventManager.OnPlatformStateChanged(new EventManager.IBEventArgs(this));
            }
        }
        internal float LastXPosDif
        {
            get { return m_LastXPosDif; }
        }
        #endregion

        #region methods
        #region private
        private void SetPosition(float x, float y)
        {
            position.X = x;
            position.Y = y;

            // fire event
            EventManager.OnPlatformMoved(new EventManager.PlatformEventArgs(this));
        }
        /// <summary>
        /// Clamps the destination so the bat's half-width stays inside the play area, then sets the
        /// glide so its duration scales with distance, e.g. half the play-area width takes half of
        /// PlatformMoveTime.
        /// </summary>
        private void SetMoveTarget(float targetX)
        {
            m_MoveTargetX = targetX;
            m_MoveToTarget = true;

            int halfCellWidth = ObjectInfo.CellWidth / 2;
            if (m_MoveTargetX - halfCellWidth < IBGlobal.PlayArea.Left)
                m_MoveTargetX = IBGlobal.PlayArea.Left + halfCellWidth;
            if (m_MoveTargetX + halfCellWidth > IBGlobal.PlayArea.Right)
                m_MoveTargetX = IBGlobal.PlayArea.Right - halfCellWidth;

            // work out direction
            m_MoveDirection = targetX < position.X ? -1 : 1;

            // work out actual move x difference
            m_MoveLength = Math.Abs(targetX - position.X);

            // set current move elapsed
            m_MoveTime = IBGlobal.PlatformMoveTime * (m_MoveLength / IBGlobal.PlayArea.Width);
            m_MoveElapsed = 0.0;

            // set start pos
            m_MoveStartPos = position.X;
        }
        #endregion

        #region internal
        /// <summary>
        /// For Touch, targetXPosition is an absolute x. For Slide and Accelerometer it is an offset
        /// added to the current x, clamped to the play area, and applied on the next Update.
        /// </summary>
        internal void MovePlatform(PlatformMoveType moveType, float targetXPosition)
        {
            if (moveType == PlatformMoveType.Touch)
            {
                SetMoveTarget(targetXPosition);
            }

            if (moveType == PlatformMoveType.Slide || moveType == PlatformMoveType.Accelerometer)
            {
                int halfCellWidth = ObjectInfo.CellWidth / 2;
                float targetPosition = position.X + targetXPosition;
                if (targetPosition - halfCellWidth < IBGlobal.PlayArea.Left)
                    targetPosition = IBGlobal.PlayArea.Left + halfCellWidth;
                if (targetPosition + halfCellWidth > IBGlobal.PlayArea.Right)
                    targetPosition = IBGlobal.PlayArea.Right - halfCellWidth;

                m_MoveToPosition = true;
                m_MoveTargetX = targetPosition;
            }
        }

        /// <summary>
        /// Reduces the number of shields the platform has by 1
        /// </summary>
        internal void Hit()
        {
            // Nothing here stops the count at zero; the hit timer restarts at full length on each
            // hit.
            m_Shields--;
            m_HitTime = BaseHitTime;

            // fire ProjectileHitPlatformShield event
            EventManager.OnProjectileHitPlatformShield(new EventManager.IBEventArgs(this));
        }
        /// <summary>
        /// Shields are refilled only when activated; an inactive reset keeps the current count.
        /// </summary>
        internal override void Reset(bool activated)
        {
            base.Reset(activated);

            // centre object in screen, at bottom
            Vector2 baseP = new Vector2(IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Right - IBGlobal.PlayArea.Left) / 2,
                IBGlobal.BasePlatformYPos);
            LastPosition = baseP;
            SetPosition(baseP.X, baseP.Y);

            CurrentMutator = Mutator.None;

            // freezing
            m_FreezeTimer = 0;
            m_Frozen = false;

            // set shields from upgrades
            if (activated)
                m_Shields = BaseShields;

            // fire the PlatformReset event
            EventManager.OnPlatformReset(new EventManager.IBEventArgs(this));
        }

        internal override void Update(double elapsed)
        {
            // The base update still runs animation and fading while the bat is inactive; only
            // freeze, hit and movement handling stop.
            base.Update(elapsed);
            if (!Active)
                return;

            // freezing
            if (m_FreezeTimer > 0)
            {
                m_FreezeTimer -= elapsed;
                if (m_FreezeTimer <= 0)
                    Frozen = false;
            }

            // hits
            if (m_HitTime > 0)
                m_HitTime = Math.Max(0.0, m_HitTime - elapsed);

            // movement
            if (m_MoveToTarget)
            {
                m_MoveElapsed += elapsed;
                // Clamping t to 1 guarantees the glide reaches its destination and the flag
                // clears, even when a frame overshoots m_MoveTime.
                float t = (float)Math.Min(1.0, m_MoveElapsed / m_MoveTime);

                Vector2 bezStart = new Vector2(m_MoveStartPos, position.Y);
                Vector2 bezEnd = new Vector2(m_MoveTargetX, position.Y);
                // Start and end are each passed twice as control points, so the bat eases out of
                // its start and into its target.
                Vector2 bezFinal = MathsHelper.GetBezier(bezStart, bezStart, bezEnd, bezEnd, t);
                SetPosition(bezFinal.X, position.Y);

                if (t == 1.0f)
                    m_MoveToTarget = false;
            }
            else if (m_MoveToPosition)
            {
                // A pending slide or accelerometer offset is applied in one step, and it takes
                // effect only when no Touch glide is running.
                SetPosition(m_MoveTargetX, position.Y);
                m_MoveToPosition = false;
            }

            // set last pos
            m_LastXPosDif = (position.X - LastPosition.X);
        }

        public void UnhookEvents()
        {
        }
        #endregion
        #endregion
    }
}
