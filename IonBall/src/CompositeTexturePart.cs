/*
 * Holds one named rectangle of a composite texture together with a list of draw entries, each of
 * which can be placed, scaled, faded and rotated on its own. The constructor fixes the source
 * rectangle and turns a fractional handle into a pixel offset. Callers then add entries with
 * AddDrawInfo and change them by index through the Set methods. Each Set method checks the index
 * the same way and writes the changed entry back into the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace IonBall
{
    public class CompositeTexturePart
    {
        private string m_Key;
        private Rectangle m_Bounds;
        private Vector2 m_HandleOffset = Vector2.Zero;
        private int m_Frames;
        private Rectangle m_DrawRegion = new Rectangle();
        private double m_AnimSpeed;
        private List<CompositeDrawInfo> m_DrawInfos = new List<CompositeDrawInfo>();

        /// <summary>
        /// The handle is a fraction of the part's size. Bounds of 64 by 32 with a handle of (0.5,
        /// 0.5) give a HandleOffset of (32, 16), which is the centre of the part.
        /// </summary>
        public CompositeTexturePart(string key, Rectangle bounds, int frames, double animSpeed, Vector2 handle)
        {
            m_Key = key;
            m_Bounds = bounds;
            m_DrawRegion = bounds;
            m_Frames = frames;
            m_AnimSpeed = animSpeed;
            m_HandleOffset = new Vector2(bounds.Width * handle.X, bounds.Height * handle.Y);
        }

        public string Key
        {
            get
            {
                return m_Key;
            }
        }

        public Rectangle Bounds
        {
            get
            {
                return m_Bounds;
            }
        }

        public Vector2 HandleOffset
        {
            get
            {
                return m_HandleOffset;
            }
        }

        public Rectangle DrawRegion
        {
            get
            {
                return m_DrawRegion;
            }
        }

        public List<CompositeDrawInfo> DrawInfos
        {
            get
            {
                return m_DrawInfos;
            }
        }

        #region Methods

        /// <summary>
        /// setXOnly keeps the stored Y and setYOnly keeps the stored X. With a stored (10, 20) and
        /// a new (5, 7), setXOnly gives (5, 20). If both flags are true, the stored position is
        /// left as it was.
        /// </summary>
        public void SetPosition(int drawInfoIndex, Vector2 position, bool setXOnly, bool setYOnly)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));
            }

            CompositeDrawInfo drawInfo = m_DrawInfos[drawInfoIndex];

            if (setXOnly)
            {
                position.Y = drawInfo.Position.Y;
            }
            if (setYOnly)
            {
                position.X = drawInfo.Position.X;
            }
            drawInfo.Position = position;
            // The entry is copied to a local, changed and stored back at the same index, so the
            // list holds the new values whether CompositeDrawInfo is a value type or a reference
            // type.
            m_DrawInfos[drawInfoIndex] = drawInfo;
        }

        public void SetScaleAndAlpha(int drawInfoIndex, Vector2 scale, float alpha)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));
            }

            CompositeDrawInfo drawInfo = m_DrawInfos[drawInfoIndex];

            drawInfo.Scale = scale;
            drawInfo.Alpha = alpha;
            m_DrawInfos[drawInfoIndex] = drawInfo;
        }

        public void SetRotation(int drawInfoIndex, float rotation)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));
            }

            CompositeDrawInfo drawInfo = m_DrawInfos[drawInfoIndex];

            drawInfo.Rotation = rotation;
            m_DrawInfos[drawInfoIndex] = drawInfo;
        }

        public void AddDrawInfo(CompositeDrawInfo info)
        {
            // Contains compares with Equals, so an entry equal to one already in the list is
            // skipped instead of being added twice.
            if (!m_DrawInfos.Contains(info))
            {
                m_DrawInfos.Add(info);
            }
        }

        public void Update(double elapsed)
        {
        }
        #endregion
    }
}
