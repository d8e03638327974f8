/*
 * Draws the scrolling game background as five stacked layers, plus bridge and girder strips cut
 * from one shared texture. Initialise subscribes to the scene manager's ScrollGameBackground event
 * and allocates the layer array, so it must run before LoadContent fills that array. LoadContent
 * loads its textures in three steps to match ProgressTotal. Each scroll event retargets every
 * non-static layer, and Update advances all layers each frame. Draw places the bridges and girders
 * relative to the vertical offsets of layers 3 and 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


using IonBall.Engine;

namespace IonBall
{
    public class GameBackgroundScene : Scene
    {
        /// <summary>
        /// Base durations passed to ScrollLayer: a vertical scroll picks the large or small one per
        /// event, and a horizontal scroll always uses the third.
        /// </summary>
        private const double ScrollTimeLarge = 5.0;
        private const double ScrollTimeSmall = 2.0;
        private const double ScrollTimeHorizontal = 3.0;
        private const int DrawWidth = 596;

        private BGLayer[] m_Layers;

        private Texture2D m_BridgeTexture;
        /// <summary>
        /// Top edges of the four bridges, in the same vertical coordinates as layer 3's YOffset.
        /// </summary>
        private int[] m_BridgeYPositions;
        /// <summary>
        /// Top edges of the girders in layer 2's coordinates, filled by LoadContent.
        /// </summary>
        private int[] m_GirderYPositions;
        
        public GameBackgroundScene (SceneManager manager)
            : base (manager, 0.0, 1.5, SceneTransitionStyle.None)
        {
            // Matches the three ProgressValue increments in LoadContent.
            ProgressTotal = 3;
        }

        /// <summary>
        /// Handles the manager's scroll request by retargeting every non-static layer along the
        /// requested axis.
        /// </summary>
        void Manager_ScrollGameBackground (object sender, SceneManager.BGScrollEventArgs e)
        {
            for (int i = 0; i < m_Layers.Length; i++)
            {
                if (!m_Layers[i].StaticImage)
                {
                    if (e.TargetAxis == Axis.XAxis)
                    {
                        m_Layers[i].ScrollLayer(e.TargetAxis, e.Target, ScrollTimeHorizontal);
                    }
                    else
                    {
                        // The duration starts from the large or small base. When the target lies
                        // beyond the layer's NormalY, it is multiplied by the distance: a large
                        // scroll from NormalY 1 to target 3 takes 5 × 2 = 10. A target at or below
                        // NormalY keeps the base time.
                        double t = (e.LargeScroll) ? (ScrollTimeLarge) : (ScrollTimeSmall);

                        if (e.Target > m_Layers[i].NormalY)
                        {
                            t *= (e.Target - m_Layers[i].NormalY);
                        }

                        m_Layers[i].ScrollLayer(e.TargetAxis, e.Target, t);
                    }
                }
            }
        }

        public override void Initialise ()
        {
            base.Initialise ();

            // Paired with the removal in UnhookEvents; without that removal the manager keeps a
            // reference to this scene and keeps invoking the handler.
            Manager.ScrollGameBackground += Manager_ScrollGameBackground;
            // The array is only allocated here and LoadContent fills all five slots, so Update and
            // Draw need both methods to have run.
            m_Layers = new BGLayer[5];

            m_BridgeYPositions = new int[] { 500, 1200, 2000, 2644 };
        }

        public override void UnhookEvents ()
        {
            Manager.ScrollGameBackground -= Manager_ScrollGameBackground;
        }

        public override void LoadContent ()
        {
            Texture2D t_Sky = Content.Load<Texture2D>("BG/Sky");
            Texture2D t_Moon = Content.Load<Texture2D>("BG/Moon");

            ProgressValue += 1;

            Texture2D t_BackTop = Content.Load<Texture2D>("BG/BackTop");
            Texture2D t_BackBottom = Content.Load<Texture2D>("BG/BackDown");

            ProgressValue += 1;

            Texture2D t_WallsTop = Content.Load<Texture2D>("BG/WallsTop_NoRed");
            Texture2D t_WallsBottom = Content.Load<Texture2D>("BG/WallsDown_NoRed");

            m_BridgeTexture = Content.Load<Texture2D>("BG/Bridge");

            ProgressValue += 1;

            m_Layers[0] = new BGLayer(Manager, new Vector2(34, 0.0f), 628, 480, false, false, new Texture2D[] { t_Sky });

            m_Layers[1] = new BGLayer(Manager, new Vector2(390, 18.0f), 0, 0, true, false, new Texture2D[] { t_Moon });

            m_Layers[2] = new BGLayer(Manager, new Vector2(34, 0), 628, 480, false, true, new Texture2D[] { t_BackTop, t_BackBottom });

            // Both wall layers share the top and bottom wall textures, sit at X -37 and 603, and
            // get their own horizontal scroll parameters.
            m_Layers[3] = new BGLayer(Manager, new Vector2(-37, 0), 148, 480, false, false, new Texture2D[] { t_WallsTop, t_WallsBottom });
            m_Layers[3].SetTextureScrollXParameters(0, -20, -54, false, 2.75);

            m_Layers[4] = new BGLayer(Manager, new Vector2(603, 0), 148, 480, false, false, new Texture2D[] { t_WallsTop, t_WallsBottom });
            m_Layers[4].SetTextureScrollXParameters(148, 586, 620, true, 2.75);

            m_GirderYPositions = new int[7];

            // Integer division truncates the gap, and TotalLevels must exceed 1 or this divides by
            // zero.
            int t_LevelYGap = m_Layers[2].TextureHeight / (IBEngine.TotalLevels - 1);
            int t_BaseHeight = m_Layers[2].TextureHeight;
            int t_Level = IBEngine.BaseBossLevel - 1;

            // Each girder sits at the height of one level. The level step grows by one each pass:
            // if BaseBossLevel were 5, the levels would run 4, 9, 15, 22, 30, 39, 49.
            for (int i = 0; i < 7; i++)
            {
                // Level 1 maps to the bottom of layer 2's texture, and each higher level sits one
                // gap further up.
                m_GirderYPositions[i] = t_BaseHeight - ((t_Level - 1) * t_LevelYGap);

                t_Level += i + IBEngine.BaseBossLevel;
            }
        }

        public override void Update (GameTime gameTime, bool coveredByOtherScene)
        {
            // Ignores coveredByOtherScene and always reports the scene as uncovered, so the layers
            // advance every frame regardless.
            base.Update (gameTime, false);

            for (int i = 0; i < m_Layers.Length; i++)
            {
                m_Layers[i].Update(gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        public override void Draw (GameTime gameTime)
        {
            Batch.Begin();

            for (int i = 0; i < m_Layers.Length; i++)
            {
                // All four channels take the layer's alpha, scaling colour with opacity as the
                // premultiplied blending of the default SpriteBatch state expects.
                Color t_Colour = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha,
                                           m_Layers[i].Alpha, m_Layers[i].Alpha);
                
                // Static layers draw their whole texture, while scrolling ones draw only their
                // current DrawRegion.
                if (m_Layers[i].StaticImage)
                {
                    Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, t_Colour);
                }
                else
                {
                    Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, t_Colour);
                }
            }

            for (int i = 0; i < m_BridgeYPositions.Length; i++)
            {
                // A bridge is drawn only when its 198-pixel strip overlaps the screen window that
                // starts at layer 3's YOffset. For example, a YOffset of 400 puts the bridge at
                // 500 on screen at Y 100.
                if (m_Layers[3].YOffset + Global.Resolution.Y >= m_BridgeYPositions[i] &&
                    m_Layers[3].YOffset <= m_BridgeYPositions[i] + 198)
                {
                    // The bridge is the 588×198 region at the top of the shared texture, drawn 100
                    // pixels right of the left wall layer.
                    Batch.Draw(
                        m_BridgeTexture,
                        new Vector2(
                            m_Layers[3].Position.X + 100, 
                            (float)(m_BridgeYPositions[i] - m_Layers[3].YOffset)), 
                        new Rectangle(0, 0, 588, 198), Color.White);
                }
            }

            for (int i = 0; i < m_GirderYPositions.Length; i++)
            {
                // Girders follow layer 2's offset and use the 740×44 strip just below the bridge
                // in the same texture.
                if (m_Layers[2].YOffset + Global.Resolution.Y >= m_GirderYPositions[i] &&
                    m_Layers[2].YOffset <= m_GirderYPositions[i] + 44)
                {
                    // X centres the full texture width over the play area.
                    Batch.Draw(
                        m_BridgeTexture,
                        new Vector2(
                            IBGlobal.PlayArea.Left - (m_BridgeTexture.Width - IBGlobal.PlayArea.Width) / 2,
                            m_GirderYPositions[i] - m_Layers[2].YOffset),
                        new Rectangle(0, 198, 740, 44), Color.White);
                }
            }

            Batch.End();
        }
    }
}
