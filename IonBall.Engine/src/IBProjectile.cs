/*
 * Moves balls and projectiles in a straight line and keeps them inside the play area walls.
 * Activate sets the start point, the velocity from an angle and per-frame speed, and the facing.
 * Each Update moves the object by its velocity, bounces it off the side walls, resets it when it
 * leaves through the top or bottom, and eases the trail angle toward the direction of travel.
 * ReflectFromPlatform sends the object back up at an angle that depends on where it hit the
 * platform.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Class representing the active in-game projectiles.
    /// </summary>
    public class IBProjectile : IBObject, ICircleCollider
    {
        #region Private Fields

        private Vector2 m_Velocity;
        private ProjectileType m_ProjectileType;
        private bool m_HasBounced;
        private float m_TargetTailRotation;
        private float m_TailRotation;
        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty texture key, so Update does nothing until Activate assigns one.
        /// </summary>
        internal IBProjectile() : base(string.Empty)
        {
        }
        #endregion

        #region Properties

        #region ICircleCollider

        /// <summary>
        /// Comes from the shared object info, so every projectile using that info shares these
        /// circles.
        /// </summary>
        public List<CollisionCircle> CollisionCircles
        {
            get { return ObjectInfo.CollisionCircles; }
        }
        #endregion

        public ProjectileType ProjectileType
        {
            get { return m_ProjectileType; }
        }

        internal bool HasBounced
        {
            get { return m_HasBounced; }
        }

        public float TailRotation
        {
            get { return m_TailRotation; }
        }

        public bool HasTrail
        {
            get
            {
                // Only green and red balls draw a trail; CometTrailTextureKey returns an empty
                // string for every other type.
                return m_ProjectileType == IonBall.Engine.ProjectileType.GreenBall || m_ProjectileType == IonBall.Engine.ProjectileType.RedBall;
            }
        }

        public string CometTrailTextureKey
        {
            get
            {
                string trailKey = string.Empty;
                if (m_ProjectileType == IonBall.Engine.ProjectileType.GreenBall)
                {
                    trailKey = "BallTrail_Normal";
                }
                else if (m_ProjectileType == IonBall.Engine.ProjectileType.RedBall)
                {
                    trailKey = "BallTrail_Explosive";
                }

                return trailKey;
            }
        }
        #endregion

        #region Methods

        #region Internal

        /// <summary>
        /// Clearing the bounce flag lets auto assist act again on the next use.
        /// </summary>
        internal override void Reset(bool activated)
        {
            base.Reset(activated);

            m_HasBounced = false;
        }

        internal void Activate(Vector2 position, float rotation, string textureKey, ProjectileType projectileType, int velocity)
        {
            this.position = position;

            // Multiplying by TargetFPS turns the per-frame speed into a per-second velocity to
            // match Update's multiply by elapsed time. Example: speed 8 at rotation 0 gives (480,
            // 0).
            m_Velocity = new Vector2(
                (float)Math.Cos(rotation) * (velocity * IBGlobal.TargetFPS),
                (float)Math.Sin(rotation) * (velocity * IBGlobal.TargetFPS));

            // The sprite's facing is a quarter turn ahead of its direction of travel.
            this.rotation = rotation + MathHelper.PiOver2;
            // Starting trail angle: Atan2(x, -y) minus 90 degrees. For straight-up travel (0,
            // -480) it is -Pi/2.
            m_TailRotation = (float)Math.Atan2(m_Velocity.X, -m_Velocity.Y) - MathHelper.ToRadians(90.0f);

            TextureKey = textureKey;
            m_ProjectileType = projectileType;

            Reset(true);
        }

        /// <summary>
        /// The further from the platform centre the hit lands, the steeper the sideways speed. With
        /// a half width of 64, a hit 32 to the right gives percent 0.5 and an X speed of 0.6875
        /// times BallSpeedFast.X, heading right.
        /// </summary>
        internal void ReflectFromPlatform(IBPlatform platform)
        {
            // Fix X
            float relativeX = position.X - platform.Position.X;
            float percent = Math.Abs(relativeX) / (platform.ObjectInfo.CellWidth / 2);
            m_Velocity.X = (0.125f + (1.125f * percent)) * IBGlobal.BallSpeedFast.X * Math.Sign(relativeX);

            // A hit dead centre gives Math.Sign 0 and so X 0; a small random X is then used
            // instead.
            if (Math.Abs(m_Velocity.X) < 0.2f)
            {
                m_Velocity.X = RandomHelper.GetRandomFloat(-0.2f, 0.2f);
            }

            // Fix Y
            position.Y = LastPosition.Y;
            // Reverses the vertical direction and sets its size to BallSpeedFast.Y; if Y was zero,
            // it stays zero.
            m_Velocity.Y = -(IBGlobal.BallSpeedFast.Y * Math.Sign(m_Velocity.Y));

            EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("HitPlatform"));
            platform.RunAnimation(true);
            // Once set, this turns off auto assist slowdown until the next Reset.
            m_HasBounced = true;
        }

        /// <summary>
        /// Returns before base.Update while no texture is set, and returns after it if the object
        /// is inactive.
        /// </summary>
        internal override void Update(double elapsed)
        {
            if (string.IsNullOrEmpty(TextureKey))
            {
                return;
            }

            base.Update(elapsed);

            if (!Active)
            {
                return;
            }

            // Works on a copy, so the assist slowdown affects only this frame's movement and not
            // the stored velocity.
            Vector2 velocity = m_Velocity;

            // Auto Assist
            if (m_ProjectileType == IonBall.Engine.ProjectileType.GreenBall && !m_HasBounced &&
                IBGlobal.GameAutoAssist != AutoAssistLevel.none && position.Y >= IBGlobal.PlayArea.Bottom - (IBGlobal.PlayArea.Height / 3) && m_Velocity.Y > 0.0f)
            {
                // Applies only to an unbounced green ball moving down through the lowest third of
                // the play area. With the default area, that third begins at y 504 (744 minus
                // 240).
                if (IBGlobal.GameAutoAssist == AutoAssistLevel.high)
                {
                    velocity *= 0.75f;
                }
                else
                {
                    velocity *= 0.9f;
                }
            }

            position += velocity * (float)elapsed;

            // A wall is hit when the object's half cell width reaches past the side.
            bool outOfBoundsRight = position.X + ObjectInfo.CellWidth / 2 >= IBGlobal.PlayArea.Right;
            bool outOfBoundsLeft = position.X - ObjectInfo.CellWidth / 2 <= IBGlobal.PlayArea.Left;
            if (outOfBoundsRight || outOfBoundsLeft)
            {
                m_Velocity.X = -m_Velocity.X;

                if (outOfBoundsRight)
                {
                    // Moving the object one pixel past the half width inside the wall keeps the
                    // same wall from being hit again next frame.
                    position.X = IBGlobal.PlayArea.Right - (ObjectInfo.CellWidth / 2 + 1);
                    EventManager.OnProjectileHitWall(new EventManager.ProjectileHitWallEventArgs(this, 2));
                }
                else
                {
                    position.X = IBGlobal.PlayArea.Left + (ObjectInfo.CellWidth / 2 + 1);
                    EventManager.OnProjectileHitWall(new EventManager.ProjectileHitWallEventArgs(this, 0));
                }

                // Points the sprite along the reflected stored velocity.
                rotation = (float)Math.Atan2(m_Velocity.X, -m_Velocity.Y);
            }

            // Leaving through the top or bottom resets the object, but the rest of this update
            // still runs.
            if (position.Y < IBGlobal.PlayArea.Top || position.Y >= IBGlobal.PlayArea.Bottom)
            {
                Reset(false);
            }

            m_TargetTailRotation = (float)Math.Atan2(velocity.X, -velocity.Y) - MathHelper.ToRadians(90.0f);
            if (m_TailRotation != m_TargetTailRotation)
            {
                // Eases the trail angle a fraction of 0.325 toward the target each update instead
                // of snapping to it.
                m_TailRotation = MathsHelper.ArcLerp(m_TailRotation, m_TargetTailRotation, 0.325f);
            }

            EventManager.OnObjectMoved(new EventManager.IBEventArgs(this));
        }
        #endregion

        #endregion
    }
}
