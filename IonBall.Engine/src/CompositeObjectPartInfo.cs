using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IonBall.Engine;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Holder object to hold part information such as rendered portion, handle offset and collision circles
    /// </summary>
    public class CompositeObjectPartInfo
    {
        #region fields
        /// <summary>
        /// Looked up again by name elsewhere, so it has to match the key the part was registered
        /// with.
        /// </summary>
        private string m_PartKey;
        // the index of the parent part
        private int m_ParentIndex;
        // the offset of the center of the part
        private Vector2 m_HandleOffset;
        // the y offset of the top of the object from the center
        private int m_TopOffset;
        // bitarray to flag whether certain pixels have been hit (for animating the composite part)
        private BitArray m_PixelData;
        // the list of collision circles
        private List<CollisionCircle> m_CollisionCircles;
        // size of the part
        private Vector2 m_Size;
        // handle to render the part around
        private Vector2 m_Handle;
        // the projection of the part around the handle - projection = max(offsetY, offsetX)
        private float m_Projection;
        // angle of rotation
        private float m_RotationOffset;
        // "head"/weapon projection (x) and orientation (y) offsets
        int m_WeaponProjection;
        int m_WeaponRotationOffset;
        // the velocity of shot projectiles
        private int m_ProjectileVelocity;
        // the shot projectile texture key
        private string m_ProjectileTextureKey;
        // whether to shoot the ball
        private bool m_BallShot;
        // min/max angular movement limit
        private float m_MinRotationAngle;
        private float m_MaxRotationAngle;
        // whether the part is shielded
        private bool m_Shielded;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CompositeObjectPartInfo(
            string partKey,
            int parentIndex,
            List<CollisionCircle> collisionCircles,
            Vector2 handleOffset,
            int topOffset,
            Vector2 size,
            Vector2 handle,
            int weaponProjection,
            int weaponRotationOffset,
            int projectileVelocity,
            string projectileTextureKey,
            float minAngle,
            float maxAngle,
            bool shielded)
        {
            m_PartKey = partKey;
            m_ParentIndex = parentIndex;
            // The list is stored as given, not copied, so later edits by the caller show up in
            // this part.
            m_CollisionCircles = collisionCircles;
            m_HandleOffset = handleOffset;
            m_TopOffset = topOffset;
            m_Size = size;
            m_Handle = handle;
            m_WeaponProjection = weaponProjection;
            m_WeaponRotationOffset = weaponRotationOffset;
            m_ProjectileVelocity = projectileVelocity;
            m_ProjectileTextureKey = projectileTextureKey;
            // ToLower throws when the texture key is null, so every part must be given a key, even
            // one that never shoots.
            if (m_ProjectileTextureKey.ToLower() == "ball")
            {
                m_BallShot = true;
            }
            m_MinRotationAngle = minAngle;
            m_MaxRotationAngle = maxAngle;

            // offset angle
            m_RotationOffset = (float)Math.Atan2(handleOffset.Y, handleOffset.X);
            // projection
            m_Projection = handleOffset.Length();
            m_Shielded = shielded;
        }
        #endregion

        #region properties
        #region internal
        internal string PartKey
        {
            get { return m_PartKey; }
        }
        internal int ParentIndex
        {
            get { return m_ParentIndex; }
        }
        internal Vector2 HandleOffset
        {
            get { return m_HandleOffset; }
        }
        internal int TopOffset
        {
            get { return m_TopOffset; }
        }
        /// <summary>
        /// Nothing in this class assigns the pixel data, so this stays null unless it is set some
        /// other way.
        /// </summary>
        internal BitArray PixelData
        {
            get { return m_PixelData; }
        }
        internal List<CollisionCircle> CollisionCircles
        {
            get { return m_CollisionCircles; }
        }
        internal Vector2 Size
        {
            get { return m_Size; }
        }
        internal Vector2 Handle
        {
            get { return m_Handle; }
        }
        internal float Projection
        {
            get { return m_Projection; }
        }
        internal float RotationOffset
        {
            get { return m_RotationOffset; }
        }
        internal int WeaponProjection
        {
            get { return m_WeaponProjection; }
        }
        internal int WeaponRotationOffset
        {
            get { return m_WeaponRotationOffset; }
        }
        internal int ProjectileVelocity
        {
            get { return m_ProjectileVelocity; }
        }
        internal string ProjectileTextureKey
        {
            get { return m_ProjectileTextureKey; }
        }
        internal bool BallShot
        {
            get { return m_BallShot; }
        }
        internal float MinRotationAngle
        {
            get { return m_MinRotationAngle; }
        }
        internal float MaxRotationAngle
        {
            get { return m_MaxRotationAngle; }
        }
        internal bool Shielded
        {
            get { return m_Shielded; }
        }
        #endregion
        #endregion
    }
}
