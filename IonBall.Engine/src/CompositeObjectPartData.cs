/*
 * Describes one part of a composite object, built from a part info record and linked into a tree
 * through SetParent and AddChild. Calling Update on a root part places each child at a point found
 * from the parent's final position and rotation, then recurses so grandchildren see fresh parent
 * positions. A part's public Position is its placed position plus its own Offset, so children are
 * measured from the parent's offset position. Collision circle offsets follow the part's rotation
 * only when CalculateCollisionCircles is called; Update does not call it.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Composite Object part data structure.
    /// </summary>
    public class CompositeObjectPartData
    {
        #region Private Fields

        // Management
        private CompositeObjectPartData m_Parent;
        /// <summary>
        /// Filled only by AddChild; Update walks this list, not the parent link, so a part must be
        /// added here to be moved.
        /// </summary>
        private List<CompositeObjectPartData> m_Children;
        /// <summary>
        /// Starts true and is cleared by SetParent with a non-null parent; nothing shown sets it
        /// back to true.
        /// </summary>
        private bool m_Root = true;

        // Position
        private Vector2 m_Position;
        /// <summary>
        /// The Stored* members only hold values written and read by other engine code; nothing in
        /// this class uses them.
        /// </summary>
        private Vector2 m_StoredPosition;
        private Vector2 m_Offset;
        private int m_TopOffset;
        private Vector2 m_StoredOffset;
        private float m_Rotation;
        private float m_StoredRotation;

        // Images and Graphics
        private string m_PartKey;
        private BitArray m_PixelData;

        // Metadata
        private List<CollisionCircle> m_CollisionCircles;
        private Vector2 m_HandleOffset;
        private Vector2 m_Size;
        private Vector2 m_Handle;
        private float m_Projection;
        /// <summary>
        /// In Update this is added straight to the parent's radian rotation, so here it acts as
        /// radians.
        /// </summary>
        private float m_RotationOffset;
        private int m_WeaponProjection;
        private int m_WeaponRotationOffset;

        private int m_ProjectileVelocity;
        private string m_ProjectileTextureKey;
        private bool m_BallShot;

        /// <summary>
        /// Both limits are kept in radians, converted from the degree values in the info record.
        /// </summary>
        private float m_MinRotationAngle;
        private float m_MaxRotationAngle;
        private bool m_Shielded;
        #endregion

        #region Constructor

        /// <summary>
        /// Copies the part's layout and weapon settings from the info record and converts the
        /// rotation limits to radians. The children list is created empty, and circle offsets are
        /// computed once at rotation zero.
        /// </summary>
        internal CompositeObjectPartData(CompositeObjectPartInfo info)
        {
            m_PartKey = info.PartKey;

            // The same list object as the info's, so offsets computed here are written into
            // circles seen by every holder of that list.
            m_CollisionCircles = info.CollisionCircles;
            m_HandleOffset = info.HandleOffset;
            m_TopOffset = info.TopOffset;
            m_Size = info.Size;
            m_Handle = info.Handle;
            m_Projection = info.Projection;
            m_RotationOffset = info.RotationOffset;
            m_WeaponProjection = info.WeaponProjection;
            m_WeaponRotationOffset = info.WeaponRotationOffset;

            m_ProjectileVelocity = info.ProjectileVelocity;
            m_ProjectileTextureKey = info.ProjectileTextureKey;
            m_BallShot = info.BallShot;

            m_MinRotationAngle = MathHelper.ToRadians(info.MinRotationAngle);
            m_MaxRotationAngle = MathHelper.ToRadians(info.MaxRotationAngle);
            m_Shielded = info.Shielded;

            m_Children = new List<CompositeObjectPartData>();

            CalculateCollisionCircles();
        }
        #endregion

        #region Properties

        #region Position

        /// <summary>
        /// The getter adds Offset, but the setter stores only the base position, so setting X and
        /// reading it back gives X plus Offset.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return m_Position + m_Offset;
            }

            internal set
            {
                m_Position = value;
            }
        }

        internal Vector2 StoredPosition
        {
            get
            {
                return m_StoredPosition;
            }

            set
            {
                m_StoredPosition = value;
            }
        }

        public Vector2 Offset
        {
            get
            {
                return m_Offset;
            }

            internal set
            {
                m_Offset = value;
            }
        }

        public int TopOffset
        {
            get
            {
                return m_TopOffset;
            }

            internal set
            {
                m_TopOffset = value;
            }
        }

        internal Vector2 StoredOffset
        {
            get
            {
                return m_StoredOffset;
            }

            set
            {
                m_StoredOffset = value;
            }
        }

        public float Rotation
        {
            get
            {
                return m_Rotation;
            }

            internal set
            {
                m_Rotation = value;
            }
        }

        internal float StoredRotation
        {
            get
            {
                return m_StoredRotation;
            }

            set
            {
                m_StoredRotation = value;
            }
        }

        internal bool Root
        {
            get
            {
                return m_Root;
            }
        }
        #endregion

        #region Images and Graphics

        public string PartKey
        {
            get { return m_PartKey; }
        }

        internal BitArray PixelData
        {
            get { return m_PixelData; }
        }
        #endregion

        #region Metadata

        public List<CollisionCircle> CollisionCircles
        {
            get
            {
                return m_CollisionCircles;
            }
        }

        public Vector2 HandleOffset
        {
            get
            {
                return m_HandleOffset;
            }
        }

        internal Vector2 Size
        {
            get
            {
                return m_Size;
            }
        }

        internal Vector2 Handle
        {
            get
            {
                return m_Handle;
            }
        }

        internal float Projection
        {
            get
            {
                return m_Projection;
            }
        }

        internal float RotationOffset
        {
            get
            {
                return m_RotationOffset;
            }
        }

        internal int WeaponProjection
        {
            get
            {
                return m_WeaponProjection;
            }
        }

        internal int WeaponRotationOffset
        {
            get
            {
                return m_WeaponRotationOffset;
            }
        }

        internal int ProjectileVelocity
        {
            get
            {
                return m_ProjectileVelocity;
            }
        }

        internal string ProjectileTextureKey
        {
            get
            {
                return m_ProjectileTextureKey;
            }
        }

        internal bool BallShot
        {
            get
            {
                return m_BallShot;
            }
        }

        internal float MinRotationAngle
        {
            get
            {
                return m_MinRotationAngle;
            }
        }

        internal float MaxRotationAngle
        {
            get
            {
                return m_MaxRotationAngle;
            }
        }

        internal bool Shielded
        {
            get
            {
                return m_Shielded;
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Internal

        /// <summary>
        /// Recomputes each circle's offset from the part's current Rotation; it has to be called
        /// again after Rotation changes, or the circles stay at their old angle.
        /// </summary>
        internal void CalculateCollisionCircles()
        {
            for (int c = 0; c < m_CollisionCircles.Count; c++)
            {
                m_CollisionCircles[c].CalculateOffset(m_Rotation);
            }
        }

        /// <summary>
        /// Passing null leaves Root as it was, so a part that once had a parent stays non-root.
        /// </summary>
        internal void SetParent(CompositeObjectPartData parent)
        {
            m_Parent = parent;
            if (m_Parent != null)
            {
                m_Root = false;
            }
        }

        /// <summary>
        /// Does not set the child's parent; SetParent must also be called, or Update on the child
        /// will not move it.
        /// </summary>
        internal void AddChild(CompositeObjectPartData child)
        {
            m_Children.Add(child);
        }

        /// <summary>
        /// Root parts keep whatever Position was set on them; only parts with a parent are moved.
        /// Example: parent at (100, 50) with rotation 0, offset angle 0 and projection 20 puts the
        /// child at (120, 50) before the child's own Offset is added.
        /// </summary>
        internal void Update()
        {
            Vector2 position = Vector2.Zero;
            if (m_Parent != null)
            {
                float totalRotation = m_Parent.Rotation + m_RotationOffset;
                position = new Vector2((float)System.Math.Cos(totalRotation) * m_Projection, (float)System.Math.Sin(totalRotation) * m_Projection);
                m_Position = m_Parent.Position + position;
            }

            for (int c = 0; c < m_Children.Count; c++)
            {
                // Children update after this part's position is set, so each one is measured from
                // the new position.
                m_Children[c].Update();
            }
        }
        #endregion

        #endregion
    }
}
