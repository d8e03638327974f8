using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall.Engine
{
    /// <summary>
    /// This class contains the information about an upgrade that a GameInfo
    /// object can have. It contains data such as the level of that upgrade
    /// that the current GameInfo object has purchased and the Modifier
    /// which is how much that upgrade will enhance its function.
    ///
    /// The upgrades are: ChainReaction, Grow, ForceProjection, MutatorEnhancer,
    /// ShieldEnhancer, Power, IonBall, SecondChance and XPMultiplier.
    /// </summary>
    public class IBUpgrade
    {
        #region Fields

        /// <summary>
        /// m_Level is the level currently selected and m_BaseLevel is the level already paid for.
        /// Both start at 0, and m_Level never goes below m_BaseLevel or above 4.
        /// </summary>
        private UpgradeType m_UpgradeType;
        private int m_Level;
        private int m_BaseLevel;
        private string m_Title;
        private string m_Description;
        private int[] m_Cost;

        #endregion

        /// <summary>
        /// The cost array is indexed by level, and index 0 is never read. With the level capped at
        /// 4, it needs at least 5 entries.
        /// </summary>
        internal IBUpgrade(UpgradeType upgradeType,
                           string title,
                           string description,
                           int[] cost)
        {
            m_UpgradeType = upgradeType;
            m_Title = title;
            m_Description = description;
            m_Cost = cost;
        }

        #region Public methods

        public UpgradeType UpgradeType
        {
            get { return m_UpgradeType; }
        }

        public int Level
        {
            get { return m_Level; }
        }

        public string Title
        {
            get { return m_Title; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// Cost of the next level. At level 4 this reads index 5, so the cost array needs 6 entries
        /// or reading Cost at the top level throws.
        /// </summary>
        public int Cost
        {
            get { return m_Cost[m_Level + 1]; }
        }

        /// <summary>
        /// Total cost of the levels chosen beyond the paid base. For example, with a base of 1 and
        /// a level of 3, it adds cost[2] and cost[3]. It is 0 when nothing new is chosen.
        /// </summary>
        public int PurchaseCost
        {
            get
            {
                int cost = 0;
                for (int i = m_BaseLevel; i < m_Level; i++)
                    cost += m_Cost[i + 1];

                return cost;
            }
        }

        /// <summary>
        /// Each table has 5 entries, one per level from 0 to 4, and level 0 is the not-installed
        /// value. The tables are rebuilt on every read. Any type without a case returns 0.
        /// </summary>
        public float Modifier
        {
            get
            {
                int[] chainReactionPercent = { 0, 30, 50, 75, 100 };
                // Stored as percentages, so level 2 gives 25, which is shown as "25.0% growth".
                float[] growPercent = { 0.0f, 0.125f * 100, 0.25f * 100, 0.375f * 100, 0.5f * 100 };
                // Stored as fractions, which ModificationDescription multiplies by 100. For
                // example, 0.12 is shown as 12%.
                float[] forceBallModifier = { 0.0f, 0.05f, 0.12f, 0.22f, 0.38f };
                float[] times = { 1.0f, 1.25f, 1.6f, 2.0f, 2.5f };
                int[] shieldModifier = { 0, 1, 2, 4, 6 };
                int[] hitPower = { 1, 2, 3, 5, 7 };
                int[] ionBallPercent = { 0, 15, 28, 42, 60 };
                int[] secondChancePercent = { 0, 5, 10, 15, 25 };
                // Stored as a multiplier, and the description shows the part above 1. For example,
                // 1.25 is shown as a 25% increase.
                float[] XPMultipliers = { 1, 1.1f, 1.15f, 1.25f, 1.4f };

                switch (m_UpgradeType)
                {
                    case UpgradeType.ChainReaction:
                        return chainReactionPercent[m_Level];
                    case UpgradeType.Grow:
                        return growPercent[m_Level];
                    case UpgradeType.ForceProjection:
                        return forceBallModifier[m_Level];
                    case UpgradeType.MutatorEnhancer:
                        return times[m_Level];
                    case UpgradeType.ShieldEnhancer:
                        return shieldModifier[m_Level];
                    case UpgradeType.Power:
                        return hitPower[m_Level];
                    case UpgradeType.IonBall:
                        return ionBallPercent[m_Level];
                    case UpgradeType.SecondChance:
                        return secondChancePercent[m_Level];
                    case UpgradeType.XPMultiplier:
                        return XPMultipliers[m_Level];
                }
                return 0.0f;
            }
        }

        /// <summary>
        /// Shows "Not installed" at level 0 whatever the type.
        /// </summary>
        public string ModificationDescription
        {
            get
            {
                string modification = "Not installed";
                if(m_Level > 0)
                {
                    switch (m_UpgradeType)
                    {
                        case UpgradeType.ChainReaction:
                            modification = string.Format("Level {0}:   {1}% chance", m_Level, Modifier.ToString("0"));
                            break;
                        case UpgradeType.Grow:
                            modification = string.Format("Level {0}:   {1}% growth", m_Level, Modifier.ToString("0.0"));
                            break;
                        case UpgradeType.ForceProjection:
                            modification = string.Format("Level {0}:   {1}% influence", m_Level, (Modifier * 100.0f).ToString("0"));
                            break;
                        case UpgradeType.MutatorEnhancer:
                            modification = string.Format("Level {0}:   {1} x Basic Time", m_Level, Modifier.ToString("0.0"));
                            break;
                        case UpgradeType.ShieldEnhancer:
                            modification = string.Format("Level {0}:   +{1} shields", m_Level, Modifier.ToString("0"));
                            break;
                        case UpgradeType.Power:
                            modification = string.Format("Level {0}:   +{1} hit power", m_Level, Modifier.ToString("0"));
                            break;
                        case UpgradeType.IonBall:
                            modification = string.Format("Level {0}:   {1}% chance", m_Level, Modifier.ToString("0"));
                            break;
                        case UpgradeType.SecondChance:
                            modification = string.Format("Level {0}:   {1}% chance", m_Level, Modifier.ToString("0"));
                            break;
                        case UpgradeType.XPMultiplier:
                            modification = string.Format("Level {0}:   {1}% increase", m_Level, ((Modifier - 1.0f) * 100.0f).ToString("0"));
                            break;
                    }
                }

                return modification;
            }
        }

        /// <summary>
        /// Takes away the cost of the selected levels and then makes them the new base, so the
        /// charge is not repeated. The order matters, because PurchaseCost reads m_BaseLevel. No
        /// check is made that enough XP is held.
        /// </summary>
        public void PurchaseUpgrade()
        {
            GameInfo.XPPoints -= PurchaseCost;
            m_BaseLevel = m_Level;
        }

        /// <summary>
        /// Drops any levels that were chosen but not bought.
        /// </summary>
        public void ResetUpgrade()
        {
            m_Level = m_BaseLevel;
        }

        /// <summary>
        /// Cannot go below the purchased level.
        /// </summary>
        public void RemoveLevel()
        {
            m_Level = Math.Max(m_BaseLevel, m_Level - 1);
        }

        public void AddLevel()
        {
            // Capped at 4, the last index of the Modifier tables.
            m_Level = Math.Min(4, m_Level + 1);
        }

        #endregion
    }

    /// <summary>
    /// This struct is used to initialise and retrieve information about an IBObject.
    /// In entensive cases this object should be cached by the specific IBObject
    /// class as a performance optimisation.
    /// </summary>
    internal struct ObjectInfo
    {
        #region Fields

        // The list of animation frame sprite informations
        List<System.Collections.BitArray> m_PixelData;

        // This list can be null or empty if the object does not contain any collision circles.
        // 
        // If it does not contain any circles then the collision class will use default
        // Rectangle collision detection (this is used just string the field as null).
        // 
        // If it contains Collision Circles then it will try to perform
        // Circle-Circle collision detection (it can only work with an
        // IBObject object that is of Composite class type).
        List<CollisionCircle> m_CollisionCircles;

        // For objects that are boundable, this rectangle contains the top, left,
        // right and bottom offset values from the origin handle location.
        // We do this so we can draw an anchored rectangle around an object
        // on a per animation basis, which allows for irregulat shapes to be
        // created and still be able to adjust their anchor handle if needs to
        // (e.g. the platform bottom anchor as player upgrades to add shields
        // expands the top up, rather than causing it to drift down the screen
        // as it expands)
        Rectangle m_Bounds;

        // For objects that need an alignment origin, this vector contains
        // the anchor origin position (e.g. when defining collision circle points)
        Vector2 m_Origin;

        // The initial grid cell width of the spright
        int m_CellWidth;

        // The initial grid cell height of the sprite
        int m_CellHeight;

        // The number of frames in the object sprite
        int m_Frames;

        // The number of frames per second (for animation)
        int m_Fps;

        // Determines rather an animation should continoue to loop or simply
        // remain at the last frame once it has completed its run
        bool m_LoopAnim;

        #endregion

        /// <summary>
        /// Sets no collision circles, so the object uses box and pixel collision.
        /// </summary>
        internal ObjectInfo(List<System.Collections.BitArray> pixelData,
                            int cellWidth,
                            int cellHeight,
                            Rectangle bounds,
                            Vector2 origin,
                            int frames,
                            int fps,
                            bool loopAnim)
        {
            m_PixelData = pixelData;
            m_CollisionCircles = null;
            m_CellWidth = cellWidth;
            m_CellHeight = cellHeight;
            m_Bounds = bounds;
            m_Origin = origin;
            m_Frames = frames;
            m_Fps = fps;
            m_LoopAnim = loopAnim;
        }

        /// <summary>
        /// The list must not be null, because each circle's offset is worked out here at angle 0.
        /// </summary>
        internal ObjectInfo(List<System.Collections.BitArray> pixelData,
                            List<CollisionCircle> collisionCircles,
                            int cellWidth,
                            int cellHeight,
                            Rectangle bounds,
                            Vector2 origin,
                            int frames,
                            int fps,
                            bool loopAnim)
        {
            m_PixelData = pixelData;
            m_CollisionCircles = collisionCircles;
            m_CellWidth = cellWidth;
            m_CellHeight = cellHeight;
            m_Bounds = bounds;
            m_Origin = origin;
            m_Frames = frames;
            m_Fps = fps;
            m_LoopAnim = loopAnim;

            // Initialise and calcualte default Offset vector for collision point
            for (int i = 0; i < m_CollisionCircles.Count; i++)
                m_CollisionCircles[i].CalculateOffset(0.0f);
        }

        #region Public methods

        internal List<System.Collections.BitArray> PixelData
        {
            get { return m_PixelData; }
        }

        internal List<CollisionCircle> CollisionCircles
        {
            get { return m_CollisionCircles; }
        }

        internal int CellWidth
        {
            get { return m_CellWidth; }
        }

        internal int CellHeight
        {
            get { return m_CellHeight;}
        }
        internal Rectangle Bounds
        {
            get { return m_Bounds; }
        }

        internal Vector2 Origin
        {
            get { return m_Origin; }
        }

        internal int Frames
        {
            get { return m_Frames; }
        }

        internal int Fps
        {
            get { return m_Fps; }
        }

        internal bool LoopAnim
        {
            get { return m_LoopAnim; }
        }

        #endregion
    }

    /// <summary>
    /// This class is used to store and retrieve map level objects
    /// for the MapManager class.
    /// </summary>
    internal struct LevelInfo
    {
        string m_Name;
        string[,] m_Map;

        /// <summary>
        /// The map is kept as passed in, not copied.
        /// </summary>
        internal LevelInfo(string name, string[,] map)
        {
            m_Name = name;
            m_Map = map;
        }

        internal string Name
        {
            get { return m_Name; }
        }

        internal string[,] Map
        {
            get { return m_Map; }
        }
    }
}
