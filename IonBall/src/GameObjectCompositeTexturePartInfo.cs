/*
 * Describes one composite texture part for a game object as a key, a source rectangle, a handle
 * and an offset, all fixed by the constructor.
 */
using Microsoft.Xna.Framework;

namespace IonBall
{
    /// <summary>
    /// The key is stored but has no public getter. Only DrawRegion, Handle and Offset can be read.
    /// </summary>
    public struct GameObjectCompositeTexturePartInfo
    {
        private string m_Key;
        private Rectangle m_DrawRegion;
        private Vector2 m_Handle;
        private Vector2 m_Offset;

        public GameObjectCompositeTexturePartInfo(string key, Rectangle drawRegion, Vector2 handle, Vector2 offset)
        {
            m_Key = key;
            m_DrawRegion = drawRegion;
            m_Handle = handle;
            m_Offset = offset;
        }

        public Rectangle DrawRegion
        {
            get
            {
                return m_DrawRegion;
            }
        }

        public Vector2 Handle
        {
            get
            {
                return m_Handle;
            }
        }

        public Vector2 Offset
        {
            get
            {
                return m_Offset;
            }
        }
    }
}
