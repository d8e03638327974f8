/*
 * Holds one collision circle that sits a fixed distance from its parent's centre at a fixed angle
 * from the parent's facing. The circle keeps that distance, angle and radius, and turns them into
 * an x/y offset whenever CalculateOffset is given the parent's current rotation.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Circle used for collision in composites
    /// </summary>
    public class CollisionCircle
    {
        #region Private Fields

        // Position
        private float m_Projection;
        /// <summary>
        /// Angle in degrees, added to the parent's rotation after that rotation is converted from
        /// radians.
        /// </summary>
        private float m_RotationOffset;
        private float m_Radius;

        // Calculated at runtime
        private Vector2 m_Offset;
        #endregion

        #region Constructor

        public CollisionCircle(float projection, float rotationOffset, float radius)
        {
            m_Projection = projection;
            m_RotationOffset = rotationOffset;
            m_Radius = radius;
        }
        #endregion

        #region Properties

        public float Projection
        {
            get
            {
                return m_Projection;
            }
        }

        public float RotationOffset
        {
            get
            {
                return m_RotationOffset;
            }
        }

        public float Radius
        {
            get
            {
                return m_Radius;
            }
        }

        public Vector2 Offset
        {
            get
            {
                return m_Offset;
            }

            // Only engine code can overwrite the offset directly; elsewhere it changes only
            // through CalculateOffset.
            internal set
            {
                m_Offset = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The parent rotation in radians is turned into degrees, the offset angle is added, and
        /// the sum goes back to radians for Cos and Sin. Example: rotation Pi/2, offset 0 and
        /// projection 10 give an offset of about (0, 10).
        /// </summary>
        public void CalculateOffset(float parentRotation)
        {
            float angle = MathHelper.ToDegrees(parentRotation) + m_RotationOffset;
            m_Offset = new Vector2((float)Math.Cos(MathHelper.ToRadians(angle)) * m_Projection, (float)Math.Sin(MathHelper.ToRadians(angle)) * m_Projection);
        }
        #endregion
    }
}
