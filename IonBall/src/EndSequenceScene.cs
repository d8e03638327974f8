/*
 * Plays the closing scene: a landscape that scrolls vertically, a sun, two windmills with turning
 * arms and five clouds that drift off screen, while credit text rolls over it and end music plays.
 * LoadContent builds the background layers, sprites, cloud paths and credit sequence. Update
 * places the sun, windmills and clouds by subtracting the landscape layer's current
 * DrawRegion.Top, so they move with the scrolling scenery. Draw renders the landscape layer, then
 * the scene items, then the remaining layers and the credits. A touch after the landscape reaches
 * its scroll value, or a back press, loads the title scene.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace IonBall
{
    /// <summary>
    ///  Scene that plays the end sequence and rolls the credits
    /// </summary>
    public class EndSequenceScene : Scene
    {
        /// <summary>
        /// Length in seconds of the cloud drift; it is also passed to SetStaticScroll on the
        /// building layer, so both use the same 28-second span.
        /// </summary>
        private const double CloudMoveTime = 28;

        /// <summary>
        /// Initialise makes five slots but LoadContent fills only slots 0 to 2, so Update and Draw
        /// skip null entries; slot 0 is the landscape, drawn beneath the scene items, and later
        /// slots are drawn above them.
        /// </summary>
        private BGLayer[] m_Layers;

        private Sprite m_Sun;
        /// <summary>
        /// Windmill bodies and their arm sprites are paired by index; each arm is placed at a fixed
        /// offset from its windmill on every update.
        /// </summary>
        private Sprite[] m_Windmills;
        private Sprite[] m_Arms;

        private Sprite[] m_Clouds;

        /// <summary>
        /// Seconds of cloud drift so far, compared against CloudMoveTime.
        /// </summary>
        private double m_CloudMoveTimer;
        /// <summary>
        /// Start and end points for each cloud, index-aligned with m_Clouds, so all three arrays
        /// must hold five entries.
        /// </summary>
        private Vector2[] m_CloudStartPositions;
        private Vector2[] m_CloudTargetPositions;

        private TextSequence m_Credits;

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="manager">The scene manager</param>
        public EndSequenceScene(SceneManager manager) : base(manager, 1, 1, SceneTransitionStyle.ItemFade)
        {
            // Registers the EndSequence sound layer set type, which LoadContent fills with the
            // music layer.
            SetSoundLayerSetTypes(SoundLayerSetType.EndSequence);
        }

        public override void UnhookEvents()
        {
        }

        public override void Initialise()
        {
            base.Initialise();

            // LoadContent writes into this array, so it must exist before LoadContent runs.
            m_Layers = new BGLayer[5];
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Back always leaves; a touch only counts once the landscape layer's NormalY equals
            // exactly 0.9f, the value passed to ScrollLayer in LoadContent, so earlier taps are
            // ignored.
            if ((input.ScreenTouched && m_Layers[0].NormalY == 0.9f) || input.BackClicked)
            {
                LoadingScene.Load(Manager, true, new TitleScene(Manager));
            }
        }

        public override void LoadContent()
        {
            Song endSeqSong = Content.Load<Song>("Audio/EndSequenceMusic");
            SoundLayer endSeqLayer = new SoundLayer(false, 99, 99, 0, new Song[]{endSeqSong});
            AudioManager.AddLayerSet(SoundLayerSetType.EndSequence, endSeqLayer);
            // The layer set is registered either way, but playback only starts when background
            // sounds are enabled.
            if (!Global.NoBGSounds)
            {
                AudioManager.PlayLayerSet(SoundLayerSetType.EndSequence);
            }
            
            Texture2D landscapeTexture = Content.Load<Texture2D>("EndSequence/Landscape");
            Texture2D factoryTexture = Content.Load<Texture2D>("EndSequence/FactoryWall");
            Texture2D buildingTexture = Content.Load<Texture2D>("EndSequence/SecondBuild");

            m_Layers[0] = new BGLayer(Manager, Vector2.Zero, 800, 480, false, false, landscapeTexture);
            // Building and factory layers are placed so their bottom edge meets y = 480; a texture
            // 200 pixels high, for example, starts at y = 280.
            m_Layers[1] = new BGLayer(Manager, new Vector2(0, 480 - buildingTexture.Height), 800, 480, true, false, buildingTexture);
            m_Layers[2] = new BGLayer(Manager, new Vector2(0, 480 - factoryTexture.Height), 800, 480, true, false, factoryTexture);

            // HandleInput and the sun's alpha in Update both read this layer's NormalY.
            m_Layers[0].ScrollLayer(Axis.YAxis, 0.9f, 54 );

            m_Layers[1].SetStaticScroll(new Vector2(0, 380), CloudMoveTime);
            m_Layers[2].SetStaticScroll( new Vector2(0, 400), 36);

            m_Sun = new Sprite(this, Content.Load<Texture2D>("EndSequence/Sun"), Vector2.Zero);
            // Layer values: sun 0.1, arms 0.2 and 0.201, windmill bodies 0.202 and 0.203, clouds
            // from 0.203 upward.
            AddSceneItem(m_Sun, 0.1f);

            m_Windmills = new Sprite[] { new Sprite(this, Content.Load<Texture2D>("EndSequence/MillBig"), new Vector2(0, 0)),
                                       new Sprite(this, Content.Load<Texture2D>("EndSequence/MillSmall"), new Vector2(0, 0))};
            // Arm origins are fractional points inside the arm textures, so auto-rotation turns
            // each arm about that point rather than about a corner.
            m_Arms = new Sprite[] { new Sprite(this, Content.Load<Texture2D>("EndSequence/MillBigWinds"), new Vector2(0.46825f, 0.35344f)),
                                       new Sprite(this, Content.Load<Texture2D>("EndSequence/MillSmallWinds"), new Vector2(0.46808f, 0.35227f))};
            m_Arms[0].SetAutoRotation(6, 1);
            m_Arms[1].SetAutoRotation(6.75, 1);
            AddSceneItem(m_Arms[0], 0.2f);
            AddSceneItem(m_Arms[1], 0.201f);
            AddSceneItem(m_Windmills[0], 0.202f);
            AddSceneItem(m_Windmills[1], 0.203f);

            m_Clouds = new Sprite[] { new Sprite(this, Content.Load<Texture2D>("Endsequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                                        new Sprite(this, Content.Load<Texture2D>("Endsequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                                        new Sprite(this, Content.Load<Texture2D>("Endsequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                                        new Sprite(this, Content.Load<Texture2D>("Endsequence/DarkCloud"), new Vector2(0.5f, 0.5f)),
                                        new Sprite(this, Content.Load<Texture2D>("Endsequence/DarkCloud"), new Vector2(0.5f, 0.5f))};
            for (int i = 0; i < m_Clouds.Length; ++i)
            {
                // Clouds get layer values 0.203, 0.204, 0.205, 0.206 and 0.207.
                AddSceneItem(m_Clouds[i], 0.203f + i * 0.001f);
            }

            // Start points are in scenery space; Update subtracts the landscape's DrawRegion.Top
            // from Y after interpolating.
            m_CloudStartPositions = new Vector2[] 
            { 
                new Vector2(236, 100),
                new Vector2(233, 241),
                new Vector2(584, 113),
                new Vector2(560, 308),
                new Vector2(550, 145),
            };
            // The first two targets lie beyond the left edge and the last three beyond the right
            // edge, so every cloud ends off screen.
            m_CloudTargetPositions = new Vector2[] 
            {
                new Vector2(-256, 0),
                new Vector2(-500, 0),
                new Vector2(Global.Resolution.X + 256, 0),
                new Vector2(Global.Resolution.X + 500, 0),
                new Vector2(Global.Resolution.X + 128, -256),
            };

            // The credit column is three quarters of the screen width and centred: with a width of
            // 800 it is 600 wide starting at x = 100.
            int creditTextWidth = (int)(Global.Resolution.X * 0.75f);
            int creditTextStartX = (Global.Resolution.X - creditTextWidth) / 2;
            // The sequence starts at Y = Resolution.Y, the bottom edge of the screen.
            m_Credits = new TextSequence(new Vector2(0, Global.Resolution.Y), 58, new Rectangle(creditTextStartX, 0, creditTextWidth, Global.Resolution.Y));
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "The harsh grip of the mechanoids has been broken and the land is once again at peace...", Vector2.Zero, false, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "CREDITS", new Vector2(0, 200), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Programming", new Vector2(0, 55), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Alan Brooks", new Vector2(0, -25), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Artwork", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Viktor Lenski", new Vector2(0, -25), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Design", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Alan Brooks", new Vector2(0, -25), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Viktor Lenski", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Martin Hale", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Simon Drew", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Lewis Brooks", new Vector2(0, -10), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Playtesting", new Vector2(0, 35), true, true);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Simon Drew", new Vector2(0, -25), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Martin Hale", new Vector2(0, -10), true, false);
            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "Ben and Harry Hale", new Vector2(0, -10), true, false);

            m_Credits.AddText(Manager.Fonts[SceneFont.EndSequence], "(c)2010 - TelvaRia Studios Ltd", new Vector2(0, 210), true, false);
        }

        /// <summary>
        ///  Update the layers, sun, windmills, clouds and credits
        /// </summary>
        /// <param name="gameTime">Timing values for this update</param>
        /// <param name="coveredByOtherScene">Whether another scene covers this one</param>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < m_Layers.Length; ++i)
            {
                if (m_Layers[i] != null)
                {
                    m_Layers[i].Update(gameTime.ElapsedGameTime.TotalSeconds);
                    // Layers fade with the scene transition by using transitionPosition as their
                    // alpha.
                    m_Layers[i].Alpha = transitionPosition;
                }
            }

            //Sun
            m_Sun.Position = new Vector2(0, 233 - m_Layers[0].DrawRegion.Top);
            // The sun brightens as the landscape scrolls: NormalY 0.4 gives 0.6, and it is fully
            // bright from NormalY of about 0.667.
            float sunAlpha = Math.Min(1.0f, m_Layers[0].NormalY * 1.5f);
            if (State == SceneState.TransitionOff)
            {
                // During TransitionOff the sun is hidden at once instead of fading like the
                // layers.
                sunAlpha = 0.0f;
            }
            m_Sun.Alpha = sunAlpha;
            // ComponentColor takes the same value as alpha, so the sun darkens as well as turning
            // transparent.
            m_Sun.ComponentColor = new Vector3(sunAlpha);
            //Sun

            //Mills
            m_Windmills[0].Position = new Vector2(414, 536 - m_Layers[0].DrawRegion.Top);
            // Windmill origins are at their top-left corner, so these offsets place each arm's
            // pivot on its body.
            m_Arms[0].Position = m_Windmills[0].Position + new Vector2(66, 5);

            m_Windmills[1].Position = new Vector2(588, 544 - m_Layers[0].DrawRegion.Top);
            m_Arms[1].Position = m_Windmills[1].Position + new Vector2(48, 3);
            //Mills

            //Clouds
            if (m_CloudMoveTimer < CloudMoveTime)
            {
                // This block stops once the timer reaches CloudMoveTime, leaving the clouds at
                // their last positions.
                m_CloudMoveTimer += elapsed;

                // Clamping makes the last step land exactly on the target; at 14 seconds amount is
                // 0.5 and cloud 0 sits at (-10, 50) before the landscape offset.
                float amount = (float)Math.Min(1.0, m_CloudMoveTimer / CloudMoveTime);

                for (int i = 0; i < m_Clouds.Length; ++i )
                {
                    Vector2 pos = Vector2.Lerp(m_CloudStartPositions[i], m_CloudTargetPositions[i], amount);
                    pos.Y -= m_Layers[0].DrawRegion.Top;
                    m_Clouds[i].Position = pos;
                }
            }
            //Clouds

            m_Credits.Update(elapsed);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!hasUpdated)
            {
                // Nothing is drawn until the first Update has set positions.
                return;
            }

            Batch.Begin();
            // Only the landscape is drawn before base.Draw, so the sun, windmills and clouds
            // appear over it.
            for (int i = 0; i < 1; ++i)
            {
                if (m_Layers[i] != null)
                {
                    // Every channel carries the alpha, so layers fade toward transparent black.
                    Color col = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha);
                    // Static layers draw the whole texture; scrolling layers draw only their
                    // DrawRegion.
                    if (m_Layers[i].StaticImage)
                    {
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, col);
                    }
                    else
                    {
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, col);
                    }
                }
            }
            Batch.End();

            base.Draw(gameTime);

            Batch.Begin();
            // Layers from slot 1 up are drawn after the scene items, so the buildings cover the
            // windmills and clouds where they overlap.
            for (int i = 1; i < m_Layers.Length; ++i)
            {
                if (m_Layers[i] != null)
                {
                    Color col = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha);
                    if (m_Layers[i].StaticImage)
                    {
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, col);
                    }
                    else
                    {
                        Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, col);
                    }
                }
            }

            // Credits are drawn last in the same batch and fade with transitionPosition.
            m_Credits.Draw(gameTime.ElapsedGameTime.TotalSeconds, Batch, transitionPosition);
            Batch.End();
        }
    }
}
