#region Using Directives
using System.Collections.Generic;
using System.Collections;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IonBall
{
    /// <summary>
    ///  Struct for passing on information about compositing multiple small 
    ///  textures into a single large texture
    /// </summary>
    public struct GameObjectCompositeTextureInfo
    {
        #region Fields

        /// <summary>
        /// Because this is a struct, copies share the same dictionary, so AddPartInfo through one
        /// copy is seen by all of them.
        /// </summary>
        private Texture2D m_Texture;
        private Dictionary<string, GameObjectCompositeTexturePartInfo> m_PartInfos;

        #endregion

        #region Constructor

        public GameObjectCompositeTextureInfo(Texture2D texture)
        {
            m_Texture = texture;
            m_PartInfos = new Dictionary<string, GameObjectCompositeTexturePartInfo>();
        }

        #endregion

        #region Properties

        /// <summary>
        ///  The texture that holds all the texture parts
        /// </summary>
        public Texture2D Texture
        {
            get { return m_Texture; }
        }

        /// <summary>
        ///  Information about all the texture parts that have been composited into this texture.
        /// </summary>
        public Dictionary<string, GameObjectCompositeTexturePartInfo> PartInfos
        {
            get { return m_PartInfos; }
        }

        #endregion

        /// <summary>
        ///  Adds information about a composited part of the texture
        /// </summary>
        /// <param name="key">Key for the part (unique within the texture)</param>
        /// <param name="partInfo">Part information</param>
        public void AddPartInfo(string key, GameObjectCompositeTexturePartInfo partInfo)
        {
            // If a key is added twice, the first part info is kept and the later one is silently
            // ignored.
            if (!m_PartInfos.ContainsKey(key))
            {
                m_PartInfos.Add(key, partInfo);
            }
        }

        /// <summary>
        ///  Gets the pixel data for a sprite part.
        /// </summary>
        /// <param name="partKey">Key for the part</param>
        /// <returns>Bit array that holds transparency information for each pixel</returns>
        public BitArray GetPixelData(string partKey)
        {
            // Get data from the image
            Color[] colorData = new Color[m_Texture.Width * m_Texture.Height];
            // This reads the whole texture back on every call, even though only one part's region
            // is used.
            m_Texture.GetData<Color>(colorData);

            // Copy data for the part
            Rectangle drawRegion = m_PartInfos[partKey].DrawRegion;
            BitArray bitData = new BitArray(drawRegion.Width * drawRegion.Height);

            for (int y = 0; y < drawRegion.Height; ++y)
            {
                for (int x = 0; x < drawRegion.Width; ++x)
                {
                    // This is the index of the region's top-left pixel in row-major order; for
                    // example, Left 10 and Top 2 in a 256-wide texture give 522.
                    int start = drawRegion.Left + (drawRegion.Top * m_Texture.Width);
                    int bitOffset = x + (y * drawRegion.Width);
                    int colorOffset = start + (y * m_Texture.Width) + x;      
                    
                    Color pixCol = colorData[colorOffset];
                    // Pixels with alpha of 21 or more count as opaque, so faint edge pixels are
                    // treated as transparent.
                    if (pixCol.A > 20)
                    {
                        bitData[bitOffset] = true;
                    }
                    else
                    {
                        bitData[bitOffset] = false;
                    }
                }
            }

            return bitData;
        }
    }
}
