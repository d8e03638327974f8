/*
 * Runs the title screen: a wheel of menu items, a tap-target ball, looping music, background
 * sprites and particle effects. Initialise builds one MenuItem per TitleMenu name, each placed
 * m_AngleSpacing degrees further round the wheel, then restores saved sub menu choices. Each
 * MenuItem reads MenuWheelRotation and AngleSpacing back from this scene on every update to
 * position, scale and fade itself. HandleInput turns vertical sweeps into a timed wheel rotation,
 * horizontal sweeps into sub menu changes, and a tap on the menu ball into applied settings plus
 * the action of the centred item. Update animates the rotation and commits the new m_MenuIndex
 * only once the rotation finishes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// Main title screen
    /// </summary>
    public class TitleScene : Scene
    {
        // Rotation time for sweeping through the main menu
        private const double RotationTime = 0.45;

        // Sweep filter to prevent switch sound on first touch
        private const int SweepFilter = 24;

        // Scene variables
        private Vector2 m_MenuCentre = new Vector2(435, 290);
        private Sprite m_Ball;
        /// <summary>
        /// In HandleInput a tap acts only when it lands inside this sprite, wherever the wheel is
        /// pointing.
        /// </summary>
        private Sprite m_MenuBall;
        /// <summary>
        /// Hover cycle: every m_HoverTime seconds Update flips m_HoverDir and restarts
        /// m_HoverTimer.
        /// </summary>
        private double m_HoverTime;
        private double m_HoverTimer;
        private int m_HoverDir;
        private Vector2 m_StartPosition;
        /// <summary>
        /// Wheel angle in degrees; item i sits at this plus i * m_AngleSpacing, and the item whose
        /// sum is zero is centred, so at rest this equals -m_MenuIndex * m_AngleSpacing.
        /// </summary>
        private float m_MenuWheelRotation;
        /// <summary>
        /// Progress of the current rotation from 0 to 1.
        /// </summary>
        private float m_MenuRotationUnit;
        private float m_AngleSpacing;
        private float m_StartWheelRotation;
        /// <summary>
        /// 0 when idle, 1 or -1 while a rotation runs; while non-zero, further vertical sweeps are
        /// ignored.
        /// </summary>
        private int m_RotateWheelDir;
        private double m_RotateWheelTimer;
        private MenuItem[] m_Menus;
        /// <summary>
        /// Index of the centred item; it changes only when a rotation completes, never partway
        /// through.
        /// </summary>
        private int m_MenuIndex;
        private ParticleSystem m_ParticleSystem;

        public TitleScene(SceneManager manager) : base(manager, 0, 2, SceneTransitionStyle.ItemFade)
        {
            SetSoundLayerSetTypes(SoundLayerSetType.Titles);
        }

        public float MenuWheelRotation { get { return m_MenuWheelRotation; } }
        public float MenuRotationUnit { get { return m_MenuRotationUnit; } }
        public float AngleSpacing { get { return m_AngleSpacing; } }

        /// <summary>
        /// Records the starting angle and restarts the timer; Update does the interpolation.
        /// HandleInput calls this only when no rotation is running.
        /// </summary>
        private void RotateWheel(int dir)
        {
            m_StartWheelRotation = m_MenuWheelRotation;
            m_RotateWheelDir = dir;
            m_RotateWheelTimer = 0;
        }

        private void LoadGame()
        {
            // Important to stop particles on non-game scenes as they will be 
            // preserved for the GameScene for this iteration only!
            m_ParticleSystem.Stop(ParticleEffect.TitleBallSparks);
            m_ParticleSystem.Stop(ParticleEffect.TitleMenuButton);

            LoadingScene.Load(Manager, true, new GameBackgroundScene(Manager), new GameScene(Manager));
        }

        private void LoadEndSequence()
        {
            // Important to stop particles on non-game scenes as they will be 
            // preserved for the GameScene for this iteration only!
            m_ParticleSystem.Stop(ParticleEffect.TitleBallSparks);
            m_ParticleSystem.Stop(ParticleEffect.TitleMenuButton);

            LoadingScene.Load(Manager, true, new EndSequenceScene(Manager));
        }

        /// <summary>
        /// Create the menu items
        /// </summary>
        private void CreateMenuItems()
        {
            // Degrees between neighbouring items; MenuItem also scales its alpha falloff by it,
            // reaching zero at 3.5 spacings, 98 degrees, from centre.
            m_AngleSpacing = 28;
            float offset = 0;

            // Get menu item names
            List<string> menuItems = FunctionHelper.GetNames(typeof(TitleMenu), true);
            // Array order follows the names list, so the later lookups m_Menus[(int)TitleMenu.X]
            // find the right item only if that list is in enum value order.
            m_Menus = new MenuItem[menuItems.Count];

            for (int i = 0; i < menuItems.Count; i++)
            {
                // Spaces are stripped and case is ignored, so a display name with spaces still
                // parses back to its enum member.
                TitleMenu current = (TitleMenu)Enum.Parse(typeof(TitleMenu), menuItems[i].Replace(" ", ""), true);
                string[] subMenus = null;
                switch (current)
                {
                    // Sub menu entries are the enum's own names, so HandleInput can cast a
                    // selected position straight back to that enum.
                    case TitleMenu.Difficulty: subMenus = FunctionHelper.GetNames(typeof(global::IonBall.Engine.Difficulty), true).ToArray(); break;
                    case TitleMenu.ControlMethod: subMenus = FunctionHelper.GetNames(typeof(ControlMethod), true).ToArray(); break;
                    case TitleMenu.PlatformPosition:subMenus = FunctionHelper.GetNames(typeof(global::IonBall.Engine.PlatformPosition), true).ToArray(); break;
                    case TitleMenu.AutoAssist:subMenus = FunctionHelper.GetNames(typeof(global::IonBall.Engine.AutoAssistLevel), true).ToArray(); break;
                    case TitleMenu.AmbienceVolume:
                    // Positions 0, 1 and 2 of this list are mapped by HandleInput to volume levels
                    // 1, 0.45 and 0.
                    case TitleMenu.EffectsVolume: subMenus = new string[] { "normal", "low", "off" }; break;
                }

                // offset grows by m_AngleSpacing per item, so the fourth item starts 84 degrees
                // round the wheel.
                m_Menus[i] = new MenuItem(this, Manager.Fonts[SceneFont.MenuFont_Main], menuItems[i], offset, m_MenuCentre, -16, subMenus);
                // Handle at the left edge and vertical middle of the measured text, so items line
                // up by their left ends.
                m_Menus[i].Origin = new Vector2(0, 0.5f);
                // Each item gets a slightly higher layer than the last, 0.940, 0.941 and so on,
                // fixing the order of overlapping text.
                AddSceneItem(m_Menus[i], 0.94f + i * 0.001f);
                offset += m_AngleSpacing;
            }

            // First item centred, matching a wheel rotation of zero.
            m_MenuIndex = 0;
        }
       
        public override void UnhookEvents()
        {
        }

        public override void Initialise()
        {
            base.Initialise();
            
            // Must come before the restore loop below, which indexes m_Menus.
            CreateMenuItems();

            // Set saved sub menu values
            for (int i = 2; i < 8; i++)
            {
                // Restores each choice from the same saved array that successful horizontal sweeps
                // write to; the fixed bounds need at least eight menu items.
                m_Menus[i].SubMenuIndex = Convert.ToInt32(Global.GameData.MenuSubIndexes[i]);
            }
            
            m_HoverTime = 0.7;
            m_HoverTimer = 0;
            m_HoverDir = 1;

            // Particles
            m_ParticleSystem = new ParticleSystem();
            // One particle texture shared by every emitter below.
            Texture2D ps = Content.Load<Texture2D>("Particles");

            // Menu ball particles
            Emitter mdbp = new Emitter(ps, 10, 50);
            mdbp.Projection = new Vector2(25, 25);
            mdbp.ImpulseForce = 20;
            mdbp.DampingCoefficient = 10;
            mdbp.StartColour = new Color(30, 220, 150, 100);
            mdbp.EndColour = new Color(10, 100, 70, 0);
            mdbp.ParticleLifespan = 1.0;
            mdbp.StartScale = 0.025f;
            mdbp.MiddleScale = 0.25f;
            mdbp.EndScale = 0.025f;
            mdbp.RotationTime = 1.5f;
            mdbp.StaticRotation = true;
            mdbp.SpawnRate = 50;
            mdbp.Continuous = true;

            // Ball glow effect
            Emitter bg = new Emitter(ps, 0, 20);
            bg.DampingCoefficient = 30;
            bg.StartColour = new Color(20, 250, 20, 155);
            bg.EndColour = new Color(25, 110, 25, 0);
            bg.ParticleLifespan = 2.75;
            bg.StartScale = 0.05f;
            bg.MiddleScale = 1.00f;
            bg.MiddlePosition = 0.35f;
            bg.EndScale = 1.75f;
            bg.RotationTime = 2.50f;
            bg.SpawnTime = 0.525;
            bg.SpawnRate = 1;
            bg.Continuous = true;

            // Two emitters fire together under the menu button effect, with no sound.
            m_ParticleSystem.AddEmitterSet(ParticleEffect.TitleMenuButton, SoundEffectType.None, mdbp, bg);

            // Two passes register two separate spark sets under the same effect; LoadContent
            // triggers that effect at two positions.
            for (int i = 0; i < 2; i++)
            {
                // Ball sparks
                Emitter bs = new Emitter(ps, 11, 50);
                bs.StartColour = new Color(200, 255, 200, 255);
                bs.EndColour = new Color(0, 60, 0, 70);
                bs.ImpulseForce = 30;
                bs.ParticleLifespan = 1.5;
                bs.StartScale = 0.1f;
                bs.MiddlePosition = 0.3f;
                bs.MiddleScale = 0.5f;
                bs.EndScale = 0.025f;
                bs.RotationTime = 0.75f;
                bs.GravityDirectionalForce = new Vector2(0, 120);
                bs.SpawnRate = 1;
                bs.SpawnTime = 0.05;
                bs.Continuous = true;
                m_ParticleSystem.AddEmitterSet(ParticleEffect.TitleBallSparks, SoundEffectType.None, bs);
            }
        }

        public override void LoadContent()
        {
            // Play audio for title scene
            Song titleTrack = Content.Load<Song>("Audio/TitleMusic");
            SoundLayer layer = new SoundLayer(true, 99, 99, 0, titleTrack);

            // Registered under the Titles type that the constructor passed to
            // SetSoundLayerSetTypes.
            AudioManager.AddLayerSet(SoundLayerSetType.Titles, layer);
            AudioManager.PlayLayerSet(SoundLayerSetType.Titles);

            // Background
            Sprite bg = new Sprite(this, Content.Load<Texture2D>(@"Titles\BG"), Vector2.Zero);
            bg.Position = Vector2.Zero;
            AddSceneItem(bg, 0.90f);

            // Center ball
            const int yOffset = 12;     // Ball and related items y offset            
            m_Ball = new Sprite(this, Content.Load<Texture2D>(@"Titles\Ball"), 256, 256, 32, 8, new Vector2(0.5f, 0.5f));
            m_Ball.Position = new Vector2(244, 275 + yOffset);
            m_Ball.SetAnimationProperties(16, false);
            m_StartPosition = m_Ball.Position;
            AddSceneItem(m_Ball, 0.91f);

            // Left lightning
            Sprite ls = new Sprite(this, Content.Load<Texture2D>(@"Titles\lightning_L"), 128, 100, 32, 8, new Vector2(0, 0.42f));
            ls.Position = new Vector2(72, 352 + yOffset);
            ls.SetAnimationProperties(48, false);
            AddSceneItem(ls, 0.92f);

            //Right lightning
            Sprite rs = new Sprite(this, Content.Load<Texture2D>(@"Titles\lightning_R"), 128, 100, 32, 8, new Vector2(1, 0.53f));
            rs.Position = new Vector2(412, 352 + yOffset);
            rs.SetAnimationProperties(48, false);
            AddSceneItem(rs, 0.92f);
       
            // Left glow
            Sprite lg = new Sprite(this, Content.Load<Texture2D>(@"Titles\Glow"), new Vector2(0.5f, 0.5f));
            lg.Position = new Vector2(74, 352 + yOffset);
            AddSceneItem(lg, 0.93f);

            // Right glow
            Sprite rg = new Sprite(this, Content.Load<Texture2D>(@"Titles\Glow"), new Vector2(0.5f, 0.5f));
            rg.Position = new Vector2(402, 352 + yOffset);
            AddSceneItem(rg, 0.93f);

            // Menu ball
            m_MenuBall = new Sprite(this, Content.Load<Texture2D>(@"Titles\MenuBall"), new Vector2(0.5f, 0.5f));
            // Tap target placed 10 right of and 8 above the wheel centre, kept at 0.7 alpha.
            m_MenuBall.Position = new Vector2(m_MenuCentre.X + 10, m_MenuCentre.Y - 8);
            m_MenuBall.MaxAlpha = 0.7f;
            m_MenuBall.Alpha = 0.7f;
            AddSceneItem(m_MenuBall, 0.935f);

            // Trigger particle effects on title
            m_ParticleSystem.Trigger(ParticleEffect.TitleMenuButton, m_MenuBall.Position);
            // m_ParticleSystem is assigned only in Initialise, so this must run after it or the
            // calls hit a null reference.
            m_ParticleSystem.Trigger(ParticleEffect.TitleBallSparks, new Vector2(184, 372));
            m_ParticleSystem.Trigger(ParticleEffect.TitleBallSparks, new Vector2(317, 372));

            // Check for trial mode
            if (Guide.IsTrialMode)
            {
                // Centred banner, since midHandle is true, scaled wider than tall.
                SpriteText trialText = new SpriteText(this, Manager.Fonts[SceneFont.MenuItem_HeaderFont], "Trial Game", true, new Vector2(Global.Resolution.X / 2, 135), 0, new Vector2(1.75f, 1.5f));
                // Traced through SpriteText.Update: the text stays on for 2 s, fades out over 0.5
                // s, fades back in over 0.5 s and repeats, advancing only while the scene is
                // Active.
                trialText.SetFlashValues(2, 0.5f);
                AddSceneItem(trialText, 0.936f);
            }
        }

        public override void UnloadContent()
        {
             base.UnloadContent();
        }


        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Exit game
            if (input.BackClicked)
            {
                // Saving before exit keeps the sub menu choices stored by horizontal sweeps.
                Global.GameData.SaveToFile();
                Manager.ExitGame();
            }

            // Screen touched over center ball?
            if (input.ScreenTouched && m_MenuBall.Touched(input.TouchPosition))
            {
                // Full volume unless the sub menu picks low (0.45) or off (0).
                float musicLevel = 1;
                float fxLevel = 1;
                
                if (m_Menus[(int)TitleMenu.AmbienceVolume].SubMenuIndex == 1)
                {
                    musicLevel = 0.45f;
                }
                else if (m_Menus[(int)TitleMenu.AmbienceVolume].SubMenuIndex == 2)
                {
                    musicLevel = 0;
                }

                if (m_Menus[(int)TitleMenu.EffectsVolume].SubMenuIndex == 1)
                {
                    fxLevel = 0.45f;
                }
                else if (m_Menus[(int)TitleMenu.EffectsVolume].SubMenuIndex == 2)
                {
                    fxLevel = 0;
                }

                // Each cast turns a list position n into the enum member whose underlying value is
                // n.
                Global.GameDifficulty = (global::IonBall.Engine.Difficulty)m_Menus[(int)TitleMenu.Difficulty].SubMenuIndex;
                Global.GameControlMethod = (ControlMethod)m_Menus[(int)TitleMenu.ControlMethod].SubMenuIndex;
                Global.GamePlatformPosition = (global::IonBall.Engine.PlatformPosition)m_Menus[(int)TitleMenu.PlatformPosition].SubMenuIndex;
                Global.GameAssistLevel = (global::IonBall.Engine.AutoAssistLevel)m_Menus[(int)TitleMenu.AutoAssist].SubMenuIndex;
                
                // Volumes and settings are applied on every ball tap, before the action switch,
                // even for the credits and quit choices.
                AudioManager.SetMasterVolumes(musicLevel, fxLevel);

                // A tap during a rotation acts on the item centred when the rotation began,
                // because m_MenuIndex has not moved yet.
                switch ((TitleMenu)m_MenuIndex)
                {
                    case TitleMenu.NewGame:
                        {
                            // The two game choices load the same scenes; only Global.Continuing
                            // differs.
                            Global.Continuing = false;
                            Global.GameData.SaveToFile();
                            AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.5f);

                            LoadGame();
                        }
                        break;

                    case TitleMenu.ContinueGame:
                        {
                            Global.Continuing = true;
                            Global.GameData.SaveToFile();
                            AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.5f);

                            LoadGame();
                        }
                        break;

                    case TitleMenu.CreditSequence:
                        {
                            // The greyed look set in Update reflects this same flag.
                            if (Global.GameData.GameHasBeenCompleted)
                            {
                                LoadEndSequence();
                            }
                            else
                            {
                                Manager.AddScene(new MessageBoxScene(Manager, "Complete game to unlock credit sequence", new string[] { "Ok" }));
                            }
                        }
                        break;

                    case TitleMenu.Quit:
                        {
                            Global.GameData.SaveToFile();
                            Manager.ExitGame();
                        }
                        break;
                }
            }

            // Check for shift right / left for menus            
            if (input.ScreenSweeping)
            {
                // Movement since the previous touch sample, not since the touch began, so a single
                // step must exceed SweepFilter to count.
                Vector2 move = input.TouchPosition - input.LastTouchPosition;
                int moveY = Math.Sign(move.Y);
                
                // Sweep up or down
                if (Math.Abs(move.Y) > SweepFilter && m_RotateWheelDir == 0 && m_MenuIndex + -moveY >= 0 && m_MenuIndex + -moveY < m_Menus.Length)
                {
                    // A vertical sweep is tried first and needs over 24 px of vertical movement,
                    // no running rotation, and an in-range target; at index 0 a downward sweep
                    // (moveY 1) targets -1 and is ignored.
                    AudioManager.PlaySound(SoundEffectType.SwitchClick, -0.5f, 0.7f);
                    // moveY 1 turns the wheel by +28 degrees and later lowers the index by one;
                    // moveY -1 does the reverse.
                    RotateWheel(moveY);
                }
                else if (Math.Abs(move.X) > SweepFilter && m_Menus[m_MenuIndex].ChangeSubMenu(Math.Sign(move.X)))
                {
                    // Sweep left or right
                    Global.GameData.MenuSubIndexes[m_MenuIndex] = m_Menus[m_MenuIndex].SubMenuIndex;
                    // Reached only when ChangeSubMenu accepted the change; it refuses items
                    // without sub menus, one already mid-transition, or one whose wheel angle is
                    // between stops.
                    AudioManager.PlaySound(SoundEffectType.SwitchClick, 0.7f);
                }
            }
        }

        /// <summary>
        /// Update cycle
        /// </summary>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            // Move the ball up and down 
            m_HoverTimer += elapsed;
            // Clamped so it reaches exactly 1.0 once the timer passes m_HoverTime, making the
            // equality test below dependable.
            double blend = Math.Min(1.0, m_HoverTimer / m_HoverTime);

            if (blend == 1.0f)
            {
                // Swap directions when hit the endpoint
                m_HoverDir = -m_HoverDir;
                // Restarting the timer begins the next half of the hover cycle.
                m_HoverTimer = 0;
                m_StartPosition = Vector2.Zero;
            }

            if (m_RotateWheelDir != 0)
            {
                m_RotateWheelTimer += elapsed;                
                // Example: 0.225 s into a rotation blend is 0.5, so a rotation from 0 with
                // direction -1 sits at -14 degrees.
                blend = Math.Min(1.0f, m_RotateWheelTimer / RotationTime);
                m_MenuRotationUnit = (float)blend;

                // Eases linearly from the start angle to one spacing further in the chosen
                // direction, ending exactly on a stop.
                m_MenuWheelRotation = MathHelper.Lerp(m_StartWheelRotation, m_StartWheelRotation + m_AngleSpacing * m_RotateWheelDir, (float)blend);
                
                if (blend == 1.0f)
                {
                    // Index moves opposite to the wheel direction, keeping rotation equal to
                    // -m_MenuIndex * m_AngleSpacing.
                    m_MenuIndex += -m_RotateWheelDir;
                    m_RotateWheelDir = 0;
                }
            }

            // Flag the 'Credit Sequence' title option as enabled or disabled
            if (m_MenuIndex == (int)TitleMenu.CreditSequence)
            {
                // Greyed at half brightness until the game is completed; the colour is refreshed
                // only while this item is centred.
                if (!Global.GameData.GameHasBeenCompleted)
                {
                    m_Menus[(int)TitleMenu.CreditSequence].ComponentColor = new Vector3(0.5f, 0.5f, 0.5f);
                }
                else
                {
                    m_Menus[(int)TitleMenu.CreditSequence].ComponentColor = new Vector3(1, 1, 1);
                }
            }

            // Particles advance by the same elapsed seconds as the scene animations.
            m_ParticleSystem.Update(elapsed);
        }

        /// <summary>
        /// Draw the screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Drawn after the base scene draw, in this batch.
            m_ParticleSystem.Draw(Batch);
        }
    }
}
