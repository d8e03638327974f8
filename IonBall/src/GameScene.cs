/*
 * Runs the in-game screen: it builds an IBEngine, feeds it sprite, animation and collision data
 * read from an XML file, and then turns the engine's static EventManager events into HUD changes,
 * sounds, particle bursts and mode switches. Shared state lives in m_Mode, which gates engine
 * updates and input, and in four bulb indexes that Update walks one step at a time toward targets
 * set by brick, boss and XP events. SceneManager events chain the flow between levels: the XP
 * stats scene leads to the shop, the shop's exit scrolls the background or starts a level, and the
 * end of a scroll starts the level or opens the shop. The handlers use the sequencers, composite
 * renderer and particle system built in LoadContent, so these must exist before the engine starts
 * raising events, and UnhookEvents detaches the static subscriptions again. Draw renders every
 * enabled engine object from the texture dictionaries, then the HUD composite, the mutator icon,
 * the digits and the particles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;

using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
    /// <summary>
    /// Scene that contains the actual core gameplay.
    /// </summary>
    public class GameScene : Scene
    {
        #region Fields

        /// <summary>
        /// Instance of the IonBall Engine.
        /// </summary>
        private IBEngine m_Engine;

        // Rendering
        private CompositeTextureRenderer m_CompositeRenderer;

        /// <summary>
        /// Loaded in LoadContent only when Guide.IsTrialMode is true; in a full game it stays null.
        /// </summary>
        private Texture2D m_EndOfDemo;

        /// <summary>
        /// HUD texture.
        /// </summary>
        private Texture2D m_HudTexture;

        /// <summary>
        /// Overlay drawn on the platform while IBPlatform.IsHit is true, fading out as the
        /// platform's hit time runs out.
        /// </summary>
        private Texture2D m_PlatformShield;
        /// <summary>
        /// Set in LoadContent to half the shield texture's width and height.
        /// </summary>
        private Vector2 m_PlatformShieldOrigin;

        /// <summary>
        /// Texture info for all game objects.
        /// </summary>
        private Dictionary<string, GameObjectTextureInfo> m_Textures;

        /// <summary>
        /// Composite texture info for all game objects with multi-textures.
        /// </summary>
        private Dictionary<string, GameObjectCompositeTextureInfo> m_CompositeTextures;

        // Gameplay mode.
        private const double LevelDigitSequenceTime = 2d;
        /// <summary>
        /// Seconds taken by each half of the level-name fade. The fade-in and the fade-out each
        /// take this long, so a level or boss name is on screen for four seconds in all.
        /// </summary>
        private const double LevelNameTime = 2d;

        /// <summary>
        /// Game mode.
        /// </summary>
        private GameMode m_Mode;

        // Fonts and Text
        private FontRenderer m_ScoreFR;
        /// <summary>
        /// Lives, level number and shield count readouts. Their text is set from m_Engine in the
        /// matching event handlers, while Update and Draw run them every frame.
        /// </summary>
        private FontRenderer m_LivesFR;
        private FontRenderer m_LevelFR;
        private FontRenderer m_ShieldFR;

        // Sequences
        private Sequencer m_GeneralSequencer;
        private Sequencer m_InfoPlateSequencer;
        /// <summary>
        /// True after BossLevelStart swaps in the boss info plate. LevelSequenceStarted swaps the
        /// plate back and clears the flag when the new level is not a boss level, so the swap back
        /// happens once.
        /// </summary>
        private bool m_BossPlateSequencerRun;

        /// <summary>
        /// Array of level bulb sequencers.
        /// </summary>
        private Sequencer[] m_BulbSequencer = new Sequencer[15];

        /// <summary>
        /// Wall and floor flashes. A hit starts a Light sequence, and Manager_SequenceFinished
        /// chains the matching Dim sequence when that one ends.
        /// </summary>
        private Sequencer m_LeftWallSequencer;
        private Sequencer m_RightWallSequencer;
        /// <summary>
        /// Scales the energy bar in when an EnergyBar mutator is caught, and out when it is lost or
        /// reset.
        /// </summary>
        private Sequencer m_EnergyBarSequencer;
        private Sequencer m_FloorSequencer;
        /// <summary>
        /// Runs the text sequence on the GameOver composite. HandleInput waits for it to stop
        /// executing before a tap returns to the title.
        /// </summary>
        private Sequencer m_GameTextSequencer;

        /// <summary>
        /// Animated web drawn over the platform. Draw makes it active only while the platform is
        /// both frozen and active.
        /// </summary>
        private Sprite m_SpiderWeb;

        // Level name
        private SpriteText m_LevelName;
        /// <summary>
        /// Seconds into the current half of the fade; reset to zero whenever m_LevelNameDir
        /// changes.
        /// </summary>
        private double m_LevelNameTimer;

        /// <summary>
        /// Direction fof the level name animation.
        /// </summary>
        private int m_LevelNameDir;
        /// <summary>
        /// Two anchor points computed in LoadContent: near the top of the play area for normal
        /// level names, and roughly at mid-height for a boss name.
        /// </summary>
        private Vector2 m_LevelNameStandardPos;
        private Vector2 m_LevelNameBossPos;

        // Particle effects.
        private ParticleSystem m_ParticleSystem;
        /// <summary>
        /// Fires BossExplosion sets over a boss's destruction area from BossDestructionSequence
        /// until BossLevelCompleted. It is updated every frame in Update.
        /// </summary>
        private EmitterSetTrigger m_BossEmitterTrigger;

        // Accelerometer.
        private Accelerometer m_Accelerometer;
        /// <summary>
        /// Platform step computed by Accelerometer_ReadingChanged and read by HandleInput. It is
        /// zero when the tilt is negligible or the game is not in Playing mode.
        /// </summary>
        private float m_AccelerometerMoveValue;
        /// <summary>
        /// True only when the sensor started without throwing AccelerometerFailedException;
        /// otherwise HandleInput skips the tilt branch.
        /// </summary>
        private bool m_AccelerometerEnabled;

        /// <summary>
        /// Current lit bulb (starting from index 0).
        /// </summary>
        private int m_BulbIndex;

        /// <summary>
        /// Target lit bulb index that will turn on the next off bulb and light every bulb prior to it.
        /// </summary>
        private int m_TargetBulbIndex;

        /// <summary>
        /// Current extinguishment bulb index.
        /// </summary>
        private int m_ExtBulbIndex;

        /// <summary>
        /// Target extinguishment bulb index.
        /// </summary>
        private int m_TargetExtBulbIndex;

        /// <summary>
        /// How many frames does the platform need to be in sky blue color after being hit.
        /// </summary>
        private int m_PlatformHitFrameCount;

        /// <summary>
        /// Temporary pause scene.
        /// </summary>
        private PauseScene m_TempPauseScene;

        #endregion

        #region Constructor

        /// <summary>
        /// General constructor.
        /// </summary>
        /// <param name="manager">SceneManager.</param>
        public GameScene(SceneManager manager)
            : base(manager, 0, 1.5, SceneTransitionStyle.None)
        {
            // Registers LevelAmbient and BossAmbient as this scene's sound layer set types, and
            // only LevelAmbient receives layers in SetupSoundLayers. ProgressTotal below is 7 to
            // match the increments: up to two in GenerateTextureInfos, one after engine
            // initialisation, two in LoadContent and two in SetupSoundLayers.
            SetSoundLayerSetTypes(new SoundLayerSetType[] { SoundLayerSetType.LevelAmbient, SoundLayerSetType.BossAmbient });

            // Set up progress bar values.
            ProgressTotal = 7;
        }

        #endregion

        #region Scene Event Handlers

        /// <summary>
        /// Event handler for SceneManager's BackgroundFinishedScrolling.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void Manager_BackgroundFinishedScrolling(object sender, EventArgs e)
        {
            // When a saved game is being continued, the shop opens first and its exit starts the
            // level (see Manager_SceneExited). Otherwise the level starts as soon as the scroll
            // ends.
            if (Global.Continuing)
            {
                Manager.AddScene(new ShopScene(Manager, m_Engine));
            }
            else
            {
                m_Engine.StartLevel();
            }
        }

        /// <summary>
        /// Event handler for SceneManager's SequenceFinished.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Manager_SequenceFinished(object sender, SceneManager.SequenceFinishedEventArgs e)
        {
            // EventManager_LifeStatusChange starts NewPlatform after a lost life. Only when its
            // animation finishes is the platform reset and play resumed, and until then Update
            // keeps the engine frozen. The two bulb keys need no follow-up here.
            if (e.SequenceKey == SequenceKey.NewPlatform)
            {
                m_Engine.ResetPlatform();
                m_Mode = GameMode.Playing;

            }
            else if (e.SequenceKey == SequenceKey.LightOrangeBulb)
            {
            }
            else if (e.SequenceKey == SequenceKey.LightBlueBulb)
            {

            }
            else if (e.SequenceKey == SequenceKey.LightLeftWall)
            {
                // Each light flash chains into its dim sequence, so a single wall hit gives a
                // flash that fades back without further calls.
                m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimLeftWall, true);
            }
            else if (e.SequenceKey == SequenceKey.LightRightWall)
            {
                m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimRightWall, true);
            }
            else if (e.SequenceKey == SequenceKey.LightEnergyBarrier)
            {
                m_FloorSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.DimEnergyBarrier);
            }
        }

        /// <summary>
        /// Triggered when gameplay readd or shop scene are removed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void Manager_SceneExited(object sender, SceneManager.SceneExitedEventArgs e)
        {
            // While Global.Loading is set, exits are ignored, and none of the shop or level flow
            // below starts.
            if (Global.Loading)
                return;

            // If the gameplay ready has been exited, begin a bunch of stuff.
            if (e.SceneType == typeof(XPStatScene))
            {
                // Flow after a completed level: Update adds XPStatScene, its exit opens the shop
                // here, and the shop's own exit is handled in the branch below.
                Manager.AddScene(new ShopScene(Manager, m_Engine));
            }
            else if (e.SceneType == typeof(ShopScene))
            {
                // A continued game reaches this point from the scroll at game start, so the
                // background is already in place. The flag is cleared so that later shop exits
                // take the else branch, and the level starts directly.
                if (Global.Continuing)
                {
                    Global.Continuing = false;
                    m_Engine.StartLevel();
                }
                else
                {
                    // Scrolls the background to the next level's position, passing false as the
                    // last argument; the first scroll in Update passes true.
                    // BackgroundFinishedScrolling then calls StartLevel, because Continuing is
                    // false by now.
                    Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.LevelUnitValue, Axis.YAxis, false));
                    m_Mode = GameMode.StartingSequence;
                }
            }
       }

        #endregion

        #region Event Manager Event Handlers

        /// <summary>
        /// Event handler for EventManager's HazardDestroyed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_HazardDestroyed(object sender, EventManager.IBEventArgs e)
        {
            // The destroyed hazard is passed as the third argument, along with its position.
            m_ParticleSystem.Trigger(ParticleEffect.HazardExplosion, e.Sender.Position, e.Sender);
        }

        /// <summary>
        /// Event handler for EventManager's LevelStarted.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_LevelStarted(object sender, EventArgs e)
        {
            // Switches to Playing, which enables movement in HandleInput. The level readout uses
            // format "00", so level 7 shows as "07".
            m_Mode = GameMode.Playing;
            m_LevelFR.SetText(m_Engine.Level.ToString("00"), true);
        }

        /// <summary>
        /// Event handler for EventManager's LevelSequenceStarted.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_LevelSequenceStarted(object sender, EventArgs e)
        {
            // Restores the normal info plate only when a boss level is being left. Consecutive
            // normal levels leave the plate alone.
            if (!m_Engine.IsBossLevel && m_BossPlateSequencerRun)
            {
                m_InfoPlateSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapBossLevelInfo, true);
                m_BossPlateSequencerRun = false;
            }

            // Replays all 15 small bulbs with staggered step times of 0.125 s plus 0.125 s per
            // index, so bulb 0 uses 0.125 and bulb 14 uses 1.875. Indexes 10 to 14 get the blue
            // sequence with argument 14 - i (4 down to 0), and indexes 0 to 9 get the orange one
            // with 9 - i (9 down to 0).
            for (int i = 0; i < 15; i++)
            {
                m_BulbSequencer[i].OverrideStepTime = 0.125 + (i * 0.125);
                if (i > 9)
                    m_BulbSequencer[i].ExecuteSequence(CompositeType.HUD, SequenceKey.LightBlueBulbSmall, 14 - i);
                else
                    m_BulbSequencer[i].ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulbSmall, 9 - i);
            }

            AudioManager.PlaySound(SoundEffectType.XPBonusUp, -0.5f);

            // Restart target and current extinguishment bulb indexes.
            m_ExtBulbIndex = 15;
            // With both values at 15, no bulb is waiting to go out. BrickHit later lowers the
            // target and Update puts bulbs out one by one. While m_ExtBulbIndex is above zero,
            // EventManager_XPGained ignores XP.
            m_TargetExtBulbIndex = 15;

            // Starts the level-name fade-in at the standard position; Update advances it using
            // m_LevelNameDir and m_LevelNameTimer.
            m_LevelName.Position = m_LevelNameStandardPos;
            m_LevelNameDir = 1;
            m_LevelNameTimer = 0;
            m_LevelName.Text = m_Engine.LevelName;
        }

        /// <summary>
        /// Event handler for EventManager's LevelFinished.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_LevelFinished(object sender, EventArgs e)
        {
            // The second-chance fountain uses continuous emitters, so it is stopped here. The
            // timer hand is reset, and the level just finished is stored as ResumeLevel.
            m_ParticleSystem.Stop(ParticleEffect.SecondChance);
            m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);
            Global.GameData.ResumeLevel = m_Engine.Level;

            // Update acts on LevelComplete only once the extinguish index has reached zero and no
            // bulb sequence is running.
            m_Mode = GameMode.LevelComplete;
        }

        /// <summary>
        /// Event handler for EventManager's LevelEndSequence.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_LevelEndSequence(object sender, EventArgs e)
        {
            // Drives every remaining bulb out. Every bulb gets an override step time of -0.1 and
            // the target becomes 0, so Update extinguishes bulbs down to index 0, which is what
            // the LevelComplete check in Update waits for. If the target is already 0, nothing
            // changes here.
            if (m_TargetExtBulbIndex > 0)
            {
                for (int i = 0; i < 15; i++)
                    m_BulbSequencer[i].OverrideStepTime = -0.1;

                m_TargetExtBulbIndex = 0;
            }

            m_Mode = GameMode.LevelEndSequence;
        }

        /// <summary>
        /// Event handler for EventManager's LifeStatusChange.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">LifeStatusEventArgs.</param>
        private void EventManager_LifeStatusChange(object sender, EventManager.LifeStatusChangeEventArgs e)
        {
            // Both a lost life and an extra life end with the lives readout refreshed at the
            // bottom of the method.
            if (e.LifeLost)
            {
                m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);

                m_ParticleSystem.Trigger(ParticleEffect.LostBall, e.PlatformPosition);

                // With lives left, the NewPlatform sequence runs and Update stops calling
                // m_Engine.Update until Manager_SequenceFinished resets the platform. With none
                // left, the mode becomes GameOver, which also freezes the engine and enables the
                // tap-to-title check in HandleInput.
                if (m_Engine.Lives > 0)
                {
                    m_GeneralSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.NewPlatform);
                    m_Mode = GameMode.NewPlatform;
                }
                else
                {
                    m_Mode = GameMode.GameOver;
                    m_GameTextSequencer.ExecuteSequence(CompositeType.GameOver, SequenceKey.GameOver);
                }
            }
            else
            {
                // Fixed HUD point next to the lives counter, which is drawn at (739, 415).
                m_ParticleSystem.Trigger(ParticleEffect.ExtraLife, new Vector2(740, 418));
            }

            m_LivesFR.SetText(m_Engine.Lives.ToString("0"));
        }

        /// <summary>
        /// Event handler for EventManager's BallCollided.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">BallCollisionEventArgs.</param>
        private void EventManager_BallCollided(object sender, EventManager.BallCollisionEventArgs e)
        {
            // A null CollidedWith means the ball hit a boundary. WallHit 0 lights the left wall
            // sequencer, 2 the right, and 3 the floor sequencer. WallHit 1 plays HitWall and
            // lights nothing, while every other value plays HitEnergyBarrier with a random value
            // between -0.3 and 0.3.
            if (e.CollidedWith == null)
            {
                if (e.WallHit == 1)
                    AudioManager.PlaySound(SoundEffectType.HitWall);
                else
                    AudioManager.PlaySound(SoundEffectType.HitEnergyBarrier, RandomHelper.GetRandomFloat(-0.3f, 0.3f));

                if (e.WallHit == 0)
                {
                    m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
                    // The left and right wall lights take the ball's height as Y, with X passed as
                    // -1. For the floor the roles swap: X is the ball's X and Y is -1.
                    m_LeftWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
                }
                else if (e.WallHit == 2)
                {
                    m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightRightWall, true);
                    m_RightWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
                }
                else if (e.WallHit == 3)
                {
                    m_FloorSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightEnergyBarrier);
                    m_FloorSequencer.LinkedPosition = new Vector2(e.Sender.Position.X, -1);
                }
            }
            else if (e.CollidedWith is IBPlatform)
            {
                // Debounces platform hits. The sound plays only while the counter is zero; the
                // counter is then set to 5 and Update lowers it once per frame, so repeated
                // contact within five frames stays silent.
                if (m_PlatformHitFrameCount == 0)
                {
                    AudioManager.PlaySound(SoundEffectType.HitPlatform);
                    m_PlatformHitFrameCount = 5;
                }
            }
        }

        /// <summary>
        /// Event handler for EventManager's ProjectileHitWall.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">ProjectileHitWallEventArgs.</param>
        private void EventManager_ProjectileHitWall(object sender, EventManager.ProjectileHitWallEventArgs e)
        {
            // Projectiles always play the energy barrier sound with a random value between -0.3
            // and 0.3. Only wall values 0 and 2 light a wall; any other value makes sound only.
            AudioManager.PlaySound(SoundEffectType.HitEnergyBarrier, RandomHelper.GetRandomFloat(-0.3f, 0.3f));

            if (e.WallHit == 0)
            {
                m_LeftWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightLeftWall, true);
                m_LeftWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
            }
            else if (e.WallHit == 2)
            {
                m_RightWallSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.LightRightWall, true);
                m_RightWallSequencer.LinkedPosition = new Vector2(-1, e.Sender.Position.Y);
            }
        }

        /// <summary>
        /// Event handler for EventManager's BrickHit.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">BrickHitEventArgs.</param>
        private void EventManager_BrickHit(object sender, EventManager.BrickHitEventArgs e)
        {
            // A smashed brick stops any bulb lighting (target 0) and sets the extinguish target
            // from level progress. With LevelProgressUnit 0.5 the target is (int)7.5 = 7, so
            // Update puts bulbs out from index 15 down to 7.
            if (e.Smashed)
            {
                if (!e.NoSound)
                    AudioManager.PlaySound(SoundEffectType.SmashBrick);

                m_TargetBulbIndex = 0;
                m_TargetExtBulbIndex = (int)(15 * m_Engine.LevelProgressUnit);

                // Truncation can reach 0 before the level is over; for example, 15 x 0.05 = 0.75
                // becomes 0. While more than one brick remains, the target is held at 1, so the
                // last bulb stays lit until LevelEndSequence lowers the target to 0.
                if (m_TargetExtBulbIndex == 0 && m_Engine.BricksLeft > 1)
                    m_TargetExtBulbIndex = 1;
            }
            else
            {
                AudioManager.PlaySound(SoundEffectType.HitBrick);
            }
        }

        /// <summary>
        /// Event handler for EventManager's ScoreAdded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">ScoreAddedEventArgs.</param>
        private void EventManager_ScoreAdded(object sender, EventManager.ScoreAddedEventArgs e)
        {
            // Score 1234 shows as "001234". The high score rises as soon as the running score
            // passes it, not at game end.
            m_ScoreFR.SetText(m_Engine.Score.ToString("000000"));

            if (m_Engine.Score > Global.GameData.HiScore)
            {
                Global.GameData.HiScore = m_Engine.Score;
            }
        }

        /// <summary>
        /// Event handler for EventManager's XPGained.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_XPGained(object sender, EventArgs e)
        {
            // XP moves the bulbs only once every extinguish bulb is out. LevelSequenceStarted and
            // BossLevelStart set m_ExtBulbIndex to 15, so XP gained before the bulbs run down
            // changes no target.
            if (m_ExtBulbIndex > 0)
                return;

            // Example: XPUnit 0.6 gives (int)9.0 = 9. A higher index raises the target, a lower
            // index sets it to 15 so that every bulb lights, and an equal index leaves it as it
            // is.
            int index = (int)(15 * m_Engine.XPUnit);

            if (index > m_TargetBulbIndex)
                m_TargetBulbIndex = index;
            else if (index < m_TargetBulbIndex)
                m_TargetBulbIndex = 15;
        }

        /// <summary>
        /// Event handler for EventManager's MutatorCaught.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_MutatorCaught(object sender, EventManager.IBEventArgs e)
        {
            AudioManager.PlaySound(SoundEffectType.MutatorOn);

            // The sender is expected to be an IBMutator. Any other sender makes mutator null, and
            // the next line then throws.
            IBMutator mutator = e.Sender as IBMutator;

            // EnergyBar brings in the energy bar. MutatorLost and MutatorReset scale it out again
            // when the platform's current mutator is EnergyBar.
            if (mutator.MutatorType == Mutator.EnergyBar)
            {
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleInEnergyBar, true);
            }
        }

        /// <summary>
        /// Event handler for EventManager's MutatorLost.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_MutatorLost(object sender, EventManager.IBEventArgs e)
        {
            AudioManager.PlaySound(SoundEffectType.MutatorOff);

            IBPlatform platform = e.Sender as IBPlatform;

            // Tested against the platform's current mutator at the moment the event is raised, so
            // the bar scales out only when EnergyBar is the mutator being lost.
            if (platform.CurrentMutator == Mutator.EnergyBar)
            {
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            }

            // The mutator timer hand goes back to zero rotation. Update rotates it again only
            // while m_Engine.MutatorActive is true.
            m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, 0);
        }

        /// <summary>
        /// Event handler for EventManager's MutatorReset.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_MutatorReset(object sender, EventManager.IBEventArgs e)
        {
            IBPlatform platform = e.Sender as IBPlatform;

            if (platform.CurrentMutator == Mutator.EnergyBar)
            {
                m_EnergyBarSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.ScaleOutEnergyBar, true);
            }
        }

        /// <summary>
        /// Event handler for EventManager's PlaySound.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">PlaySoundEventArgs.</param>
        private void EventManager_PlaySound(object sender, EventManager.PlaySoundEventArgs e)
        {
            AudioManager.PlaySound(e.Sound);
        }

        /// <summary>
        /// Event handler for EventManager's BossLevelStart.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_BossLevelStart(object sender, EventArgs e)
        {
            // Boss levels light all 15 bulbs with step time 0 and park both extinguish indexes at
            // 15. EventManager_BossHit then lowers the target as the boss loses hit points.
            for (int i = 0; i < 15; i++)
                m_BulbSequencer[i].OverrideStepTime = 0;

            m_TargetBulbIndex = 15;

            m_ExtBulbIndex = 15;
            m_TargetExtBulbIndex = 15;

            // Swaps the info plate to the boss layout and records the swap, so the next normal
            // level swaps it back.
            m_InfoPlateSequencer.ExecuteSequence(CompositeType.HUD, SequenceKey.SwapLevelBossInfo, true);
            m_BossPlateSequencerRun = true;

            // Boss names fade in at the mid-height position, using the same timer and direction
            // fields as level names.
            m_LevelName.Position = m_LevelNameBossPos;
            m_LevelNameDir = 1;
            m_LevelNameTimer = 0;
            m_LevelName.Text = m_Engine.BossName;
        }

        /// <summary>
        /// Event handler for EventManager's BossHit.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_BossHit(object sender, EventManager.BossHitEventArgs e)
        {
            m_ParticleSystem.Trigger(ParticleEffect.BossHit, e.HitPosition);

            IBBoss boss = e.Sender as IBBoss;

            // Stops bulb lighting, then maps the boss's remaining health onto the bulbs. Example:
            // UnitHitPoints 0.6 gives (int)9.0 = 9, so Update puts bulbs out until m_ExtBulbIndex
            // reaches 9.
            m_TargetBulbIndex = 0;
            m_TargetExtBulbIndex = (int)(15 * boss.UnitHitPoints);
        }

        /// <summary>
        /// Event handler for EventManager's BossDestructionSequence.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_BossDestructionSequence(object sender, EventManager.IBEventArgs e)
        {
            IBBoss boss = e.Sender as IBBoss;

            // Starts repeated boss explosions over the boss's DestructionArea.
            // EventManager_BossLevelCompleted deactivates the trigger again.
            m_BossEmitterTrigger.Activate(boss, 0, boss.DestructionArea);
        }

        /// <summary>
        /// Event handler for EventManager's BossLevelCompleted.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_BossLevelCompleted(object sender, EventManager.IBEventArgs e)
        {
            m_BossEmitterTrigger.Deactivate();

            // LastLevel only moves forward, and only while the current level is below
            // IBGlobal.TotalLevels; for example, finishing level 5 with LastLevel 4 stores 6.
            // ResumeLevel is set to the next level in every case.
            if (m_Engine.Level + 1 > Global.GameData.LastLevel && m_Engine.Level < IBGlobal.TotalLevels)
            {
                Global.GameData.LastLevel = m_Engine.Level + 1;
            }

            Global.GameData.ResumeLevel = m_Engine.Level + 1;
        }

        /// <summary>
        /// Event handler for EventManager's ProjectileHitPlatformShield.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_ProjectileHitPlatformShield(object sender, EventManager.IBEventArgs e)
        {
            m_ParticleSystem.Trigger(ParticleEffect.PlatformShield, e.Sender.Position, e.Sender);
            // Shield count shown with format "0", so 3 shields read "3".
            m_ShieldFR.SetText(m_Engine.Platform.Shields.ToString("0"), true);
        }

        /// <summary>
        /// Event handler for Accelerometer's ReadingChanged.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">AccelerometerReadingEventArgs.</param>
        private void Accelerometer_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            // Cleared first, so that any reading outside Playing, or any tilt within 0.01 of
            // level, leaves the platform still.
            m_AccelerometerMoveValue = 0;

            if (m_Mode == GameMode.Playing)
            {
                double tilt = Math.Abs(e.Y);

                if (tilt > 0.01f)
                {
                    // The tilt is doubled, clamped to 0.01..1 and scaled to at most 24 units. For
                    // e.Y of 0.2 this gives 0.4 x 24 = 9.6, and with direction -Sign(0.2) = -1 the
                    // move is -9.6. Any |e.Y| of 0.5 or more moves the full 24.
                    tilt = MathHelper.Clamp(((float)tilt) * 2.0f, 0.01f, 1.0f);
                    int direction = -Math.Sign(e.Y);

                    m_AccelerometerMoveValue = (float)(tilt * 24) * direction;
                }
            }
        }

        /// <summary>
        /// Event handler for EventManager's PlatformReset.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_PlatformReset(object sender, EventManager.IBEventArgs e)
        {
            // Refreshes the shield readout after the engine resets the platform.
            m_ShieldFR.SetText(m_Engine.Platform.Shields.ToString("0"), true);
        }

        /// <summary>
        /// Event handler for EventManager's PlatformStateChanged.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_PlatformStateChanged(object sender, EventManager.IBEventArgs e)
        {
        }

        /// <summary>
        /// Triggered when the player catches a ball.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_BallSmashed(object sender, EventManager.IBEventArgs e)
        {
            m_ParticleSystem.Trigger(ParticleEffect.BallSmashed, e.Sender.Position, e.Sender);
        }

        /// <summary>
        /// Triggered when voltage strikes an active ball.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_IonBall(object sender, EventManager.IBEventArgs e)
        {
            // Centres the effect on the ball by adding half the size of the draw rectangle.
            // DrawRect is shared by every object with this texture key and holds the frame last
            // set through SetDrawRect in Draw.
            Vector2 position = e.Sender.Position + new Vector2(m_Textures[e.Sender.TextureKey].DrawRect.Width / 2, m_Textures[e.Sender.TextureKey].DrawRect.Height / 2);
            m_ParticleSystem.Trigger(ParticleEffect.IonBall, position, e.Sender);
        }

        /// <summary>
        /// Event handler for EventManager's SecondChance.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">IBEventArgs.</param>
        private void EventManager_SecondChance(object sender, EventManager.IBEventArgs e)
        {
            // Starts the continuous SecondChance fountain, which EventManager_LevelFinished stops.
            m_ParticleSystem.Trigger(ParticleEffect.SecondChance, e.Sender.Position);
        }
        /// <summary>
        /// Event handler for EventManager's DemoFinished event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">EventArgs.</param>
        private void EventManager_DemoFinished(object sender, EventArgs e)
        {
            // Trial play ends by loading EndDemoScene through LoadingScene, with false as the
            // second argument where the game-over path passes true.
            LoadingScene.Load(Manager, false, new EndDemoScene(Manager));
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Generates texture for top layer of info plate and platform.
        /// </summary>
        private void GenerateTextureInfos()
        {
            // Both dictionaries are rebuilt on every call. A repeated key in the XML makes
            // Dictionary.Add throw.
            m_Textures = new Dictionary<string, GameObjectTextureInfo>();
            m_CompositeTextures = new Dictionary<string, GameObjectCompositeTextureInfo>();
            // Counts outer elements for the progress bar; ProgressValue rises once at the 24th
            // element and once at the 48th.
            int progressCount = 0;

            using System.Xml.XmlReader reader = System.Xml.XmlReader.Create(TitleContainer.OpenStream(@"Data\ObjectTexture_Info.xml"), new System.Xml.XmlReaderSettings { CloseInput = true });

            // Streams the file node by node and handles only texture and compositetexture
            // elements. Their children are read through ReadSubtree, and closing that sub-reader
            // leaves the outer reader on the element's end tag, so this loop never sees child
            // elements.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    string elementName = reader.Name;

                    if (elementName.ToLower() == "texture")
                    {
                        string folder = reader.GetAttribute("folder");

                        string key = reader.GetAttribute("key");

                        // cellwidth and cellheight are required; if either attribute is missing,
                        // Int32.Parse receives null and throws.
                        int cellWidth = Int32.Parse(reader.GetAttribute("cellwidth"));
                        int cellHeight = Int32.Parse(reader.GetAttribute("cellheight"));

                        // Defaults for optional attributes: frames 1, columns 1, bounds the whole
                        // cell, fps 0, loopanim false. loopanim and midhandle are true only for
                        // the exact text "1".
                        int frames = 1;
                        if (reader.GetAttribute("frames") != null)
                            frames = Int32.Parse(reader.GetAttribute("frames"));

                        int columns = 1;
                        if (reader.GetAttribute("columns") != null)
                            columns = Int32.Parse(reader.GetAttribute("columns"));

                        Rectangle bounds = new Rectangle(0, 0, cellWidth, cellHeight);

                        // bounds holds "x,y,width,height" as integers; for example, "2,4,28,24"
                        // gives Rectangle(2, 4, 28, 24).
                        if (reader.GetAttribute("bounds") != null)
                        {
                            string[] split = reader.GetAttribute("bounds").Split(',');

                            bounds = new Rectangle(Int32.Parse(split[0]), Int32.Parse(split[1]), Int32.Parse(split[2]), Int32.Parse(split[3]));
                        }

                        int frameRate = 0;
                        if (reader.GetAttribute("fps") != null)
                            frameRate = Int32.Parse(reader.GetAttribute("fps"));

                        bool loopAnim = false;
                        if (reader.GetAttribute("loopanim") != null)
                            loopAnim = reader.GetAttribute("loopanim") == "1";

                        bool middleHandle = reader.GetAttribute("midhandle") == "1";

                        // offset holds "x,y" and is added to the object's position when Draw
                        // renders it.
                        Vector2 offset = Vector2.Zero;
                        if (reader.GetAttribute("offset") != null)
                        {
                            string[] split = reader.GetAttribute("offset").Split(',');

                            offset.X = Int32.Parse(split[0]);
                            offset.Y = Int32.Parse(split[1]);
                        }

                        List<CollisionCircle> collCircles = new List<CollisionCircle>();

                        // Collects the collisioncircle children of this texture element. Their
                        // projection, rotationoffset and radius are parsed with the invariant
                        // culture, so a decimal point reads the same under any device locale.
                        System.Xml.XmlReader innerReader = reader.ReadSubtree();

                        while (innerReader.Read())
                        {
                            if (innerReader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                string innerElementName = innerReader.Name;

                                if (innerElementName.ToLower() == "collisioncircle")
                                {
                                    if (innerReader.GetAttribute("projection") != "")
                                    {
                                        float projection = float.Parse(innerReader.GetAttribute("projection"), CultureInfo.InvariantCulture.NumberFormat);
                                        float rotationOffest = float.Parse(innerReader.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture.NumberFormat);
                                        float radius = float.Parse(innerReader.GetAttribute("radius"), CultureInfo.InvariantCulture.NumberFormat);

                                        CollisionCircle collisionCircle = new CollisionCircle(projection, rotationOffest, radius);

                                        collCircles.Add(collisionCircle);
                                    }
                                }
                            }
                        }

                        innerReader.Close();

                        // The content path is Path.Combine(folder, key). The key is also the
                        // lookup name used by Draw and passed to the engine.
                        GameObjectTextureInfo textureInfo = new GameObjectTextureInfo(Content.Load<Texture2D>(Path.Combine(folder, key)), cellWidth,
                                                                                      cellHeight, frames, columns, bounds, middleHandle, offset);

                        m_Textures.Add(key, textureInfo);

                        // Per-frame pixel masks go to the engine together with the texture's
                        // origin. The overload that takes circles is used only when at least one
                        // collisioncircle was read; otherwise the engine receives the pixel data
                        // alone.
                        List<BitArray> pixelData = textureInfo.GetPixelData();

                        if (collCircles.Count > 0)
                            m_Engine.SetObjectInfo(key, pixelData, collCircles, cellWidth, cellHeight, bounds, textureInfo.Origin, frames, frameRate, loopAnim);
                        else
                            m_Engine.SetObjectInfo(key, pixelData, cellWidth, cellHeight, bounds, textureInfo.Origin, frames, frameRate, loopAnim);
                    }
                    else if (elementName.ToLower() == "compositetexture")
                    {
                        // A composite texture holds many parts on one sheet. Each part element
                        // supplies a region, a handle and weapon data, and the engine receives the
                        // list of parts in file order.
                        string folder = reader.GetAttribute("folder");

                        string key = reader.GetAttribute("key");

                        GameObjectCompositeTextureInfo compTextureInfo = new GameObjectCompositeTextureInfo(Content.Load<Texture2D>(Path.Combine(folder, key)));

                        List<CompositeObjectPartInfo> partInfos = new List<CompositeObjectPartInfo>();

                        System.Xml.XmlReader innerReader = reader.ReadSubtree();

                        while (innerReader.Read())
                        {
                            if (innerReader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                string innerElementName = innerReader.Name;

                                if (innerElementName.ToLower() == "part")
                                {
                                    string partKey = innerReader.GetAttribute("key");

                                    // drawregion ("x,y,w,h") and handle ("x,y") are required on
                                    // every part.
                                    string[] splitDrawRegion = innerReader.GetAttribute("drawregion").Split(',');
                                    Rectangle drawRegion = new Rectangle(Int32.Parse(splitDrawRegion[0]), Int32.Parse(splitDrawRegion[1]), Int32.Parse(splitDrawRegion[2]), Int32.Parse(splitDrawRegion[3]));

                                    string[] splitHandle = innerReader.GetAttribute("handle").Split(',');
                                    Vector2 handle = new Vector2(Int32.Parse(splitHandle[0]), Int32.Parse(splitHandle[1]));

                                    // parentindex defaults to -1 when the attribute is absent.
                                    int parentIndex = -1;
                                    if (innerReader.GetAttribute("parentindex") != null)
                                        parentIndex = Int32.Parse(innerReader.GetAttribute("parentindex"));

                                    Vector2 handleOffset = Vector2.Zero;
                                    if (innerReader.GetAttribute("handleoffset") != null)
                                    {
                                        string[] split = innerReader.GetAttribute("handleoffset").Split(',');

                                        handleOffset = new Vector2(Int32.Parse(split[0]), Int32.Parse(split[1]));
                                    }

                                    if (innerReader.GetAttribute("projection") != null)
                                        Int32.Parse(innerReader.GetAttribute("projection"));

                                    if (innerReader.GetAttribute("rotationoffset") != null)
                                        float.Parse(innerReader.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture.NumberFormat);

                                    // Weapon defaults when attributes are absent: projection 0,
                                    // rotation offset 90, an empty projectile texture name, speed
                                    // 14, firing angles 0 to 360, and not shielded.
                                    int weaponProjection = 0;
                                    if (innerReader.GetAttribute("weaponprojection") != null)
                                        weaponProjection = Int32.Parse(innerReader.GetAttribute("weaponprojection"));

                                    int weaponRotationOffset = 90;
                                    if (innerReader.GetAttribute("weaponrotationoffset") != null)
                                        weaponRotationOffset = Int32.Parse(innerReader.GetAttribute("weaponrotationoffset"));

                                    string projectileTexture = string.Empty;
                                    if (innerReader.GetAttribute("projectiletexture") != null)
                                        projectileTexture = innerReader.GetAttribute("projectiletexture");

                                    int projectileSpeed = 14;
                                    if (innerReader.GetAttribute("projectilevelocity") != null)
                                        projectileSpeed = Int32.Parse(innerReader.GetAttribute("projectilevelocity"));

                                    float minAngle = 0;
                                    if (innerReader.GetAttribute("minangle") != null)
                                        minAngle = float.Parse(innerReader.GetAttribute("minangle"), CultureInfo.InvariantCulture.NumberFormat);

                                    float maxAngle = 360;
                                    if (innerReader.GetAttribute("maxangle") != null)
                                        maxAngle = float.Parse(innerReader.GetAttribute("maxangle"), CultureInfo.InvariantCulture.NumberFormat);

                                    bool shielded = false;
                                    if (innerReader.GetAttribute("shielded") != null)
                                        shielded = reader.GetAttribute("shielded") == "1";

                                    // Registers the part on the composite texture and requests its
                                    // pixel data; the return value is not kept here.
                                    GameObjectCompositeTexturePartInfo part = new GameObjectCompositeTexturePartInfo(partKey, drawRegion, handle, handleOffset);
                                    compTextureInfo.AddPartInfo(partKey, part);
                                    compTextureInfo.GetPixelData(partKey);

                                    List<CollisionCircle> collCircles = new List<CollisionCircle>();

                                    // Reads the collisioncircle elements nested in this part
                                    // through a sub-reader of the part's own sub-reader.
                                    System.Xml.XmlReader collInnerReader = innerReader.ReadSubtree();

                                    while (collInnerReader.Read())
                                    {
                                        if (collInnerReader.NodeType == System.Xml.XmlNodeType.Element)
                                        {
                                            string innerElementName2 = collInnerReader.Name;

                                            if (innerElementName2.ToLower() == "collisioncircle")
                                            {
                                                if (collInnerReader.GetAttribute("projection") != "")
                                                {
                                                    float projection = float.Parse(collInnerReader.GetAttribute("projection"), CultureInfo.InvariantCulture.NumberFormat);
                                                    float rotationOffest = float.Parse(collInnerReader.GetAttribute("rotationoffset"), CultureInfo.InvariantCulture.NumberFormat);
                                                    float radius = float.Parse(collInnerReader.GetAttribute("radius"), CultureInfo.InvariantCulture.NumberFormat);

                                                    CollisionCircle collisionCircle = new CollisionCircle(projection, rotationOffest, radius);

                                                    collCircles.Add(collisionCircle);
                                                }
                                            }
                                        }
                                    }

                                    collInnerReader.Close();

                                    // Engine-side part description: the draw region's width and
                                    // height become the part's size, and 0 is passed as the fifth
                                    // argument.
                                    CompositeObjectPartInfo partInfo = new CompositeObjectPartInfo(partKey, parentIndex, collCircles, handleOffset, 0, new Vector2(drawRegion.Width, drawRegion.Height), handle, weaponProjection, weaponRotationOffset,
                                                                                                   projectileSpeed, projectileTexture, minAngle, maxAngle, shielded);

                                    partInfos.Add(partInfo);
                                }
                            }
                        }

                        innerReader.Close();

                        // The engine receives the parts under this key, and Draw later looks up
                        // the same key in m_CompositeTextures.
                        m_Engine.SetCompositeObjectInfo(key, partInfos);

                        m_CompositeTextures.Add(key, compTextureInfo);
                    }

                    progressCount++;

                    if (progressCount == 24 || progressCount == 48)
                        ProgressValue += 1;
                }
            }

            reader.Close();
        }

        /// <summary>
        /// Increases the index of the currently lit bulb by 1.
        /// </summary>
        private void IncreaseBulbIndex()
        {
            // Lights one bulb per call. m_BulbIndex 1 to 10 lights orange on sequencer 10 - index
            // (9 down to 0), and 11 to 15 lights blue on sequencer 15 - index (4 down to 0). A
            // value above 15 would give a negative array index, so m_TargetBulbIndex has to stay
            // at 15 or below.
            m_BulbIndex++;

            if (m_BulbIndex >= 1 && m_BulbIndex <= 10)
            {
                int index = 10 - m_BulbIndex;
                m_BulbSequencer[index].ExecuteSequence(CompositeType.HUD, SequenceKey.LightOrangeBulb, index);
            }
            else if (m_BulbIndex > 10)
            {
                int index = 15 - m_BulbIndex;
                m_BulbSequencer[index].ExecuteSequence(CompositeType.HUD, SequenceKey.LightBlueBulb, index);
            }
        }

        /// <summary>
        /// Decreases the index of the currently lit bulb by 1.
        /// </summary>
        private void DecreaseBulbIndex()
        {
            // Puts out one bulb per call and also lowers m_BulbIndex. When m_ExtBulbIndex goes
            // from 15 to 14, the blue sequence runs on sequencer 14 - 14 = 0; at 9 and below, the
            // orange sequence runs on sequencer 9 - index.
            int oldExtBulbIndex = m_ExtBulbIndex;

            m_ExtBulbIndex--;
            m_BulbIndex--;

            // Blue sparks fire once, on the step from 11 to 10, unless the level is ending or
            // already complete.
            if (oldExtBulbIndex > 10 && m_ExtBulbIndex <= 10 && m_Mode != GameMode.LevelEndSequence && m_Mode != GameMode.LevelComplete)
            {
                m_ParticleSystem.Trigger(ParticleEffect.BulbSparksBlue, new Vector2(20, 122));
            }

            if (m_ExtBulbIndex >= 0 && m_ExtBulbIndex <= 9)
            {
                int index = 9 - m_ExtBulbIndex;
                m_BulbSequencer[index].ExecuteSequence(CompositeType.HUD, SequenceKey.ExtinguishOrangeBulb, index);
            }
            else if (m_ExtBulbIndex > 9)
            {
                int index = 14 - m_ExtBulbIndex;
                m_BulbSequencer[index].ExecuteSequence(CompositeType.HUD, SequenceKey.ExtinguishBlueBulb, index);
            }
        }

        /// <summary>
        /// Sets up background SoundLayers.
        /// </summary>
        private void SetupSoundLayers()
        {
            // The first two layers each raise ProgressValue; the third does not.
            ProgressValue += 1;

            // Set up level ambience.
            SoundLayer tempLayer = new SoundLayer(false, 2, 7, 2,
                                                          new SoundEffect[] { Content.Load<SoundEffect>("Audio/Incidental1/Blower"), 
                                                          Content.Load<SoundEffect>("Audio/Incidental1/Machinery1"),
                                                          Content.Load<SoundEffect>("Audio/Incidental1/Machinery2"),
                                                          Content.Load<SoundEffect>("Audio/Incidental1/MachineWave"),
                                                          Content.Load<SoundEffect>("Audio/Incidental1/Thunder1"),
                                                          Content.Load<SoundEffect>("Audio/Incidental1/Thunder2"), 
                                                          Content.Load<SoundEffect>("Audio/Incidental1/Thunder3") });

            // All three layers join the LevelAmbient set, which LoadContent starts playing.
            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, tempLayer);

            ProgressValue += 1;

            // Set up level ambience.
            tempLayer = new SoundLayer(false, 2, 9, 0,
                                                  new SoundEffect[] { Content.Load<SoundEffect>("Audio/Incidental2/Buzz1"), 
                                                                      Content.Load<SoundEffect>("Audio/Incidental2/Buzz2"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental2/Machine"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental2/Train1"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental2/Train2"),});

            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, tempLayer);

            // Set up level ambience.
            tempLayer = new SoundLayer(false, 5, 12, 0,
                                                  new SoundEffect[] { Content.Load<SoundEffect>("Audio/Incidental3/Industrial1"), 
                                                                      Content.Load<SoundEffect>("Audio/Incidental3/Industrial2"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental3/Industrial3"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental3/Industrial4"),
                                                                      Content.Load<SoundEffect>("Audio/Incidental3/Industrial5"),});

            AudioManager.AddLayerSet(SoundLayerSetType.LevelAmbient, tempLayer);
        }

        /// <summary>
        /// Adds one explosion made of four new emitters (core flash, small sparks, gas, big sparks)
        /// to the particle system under the given effect and sound. Each call creates fresh emitter
        /// objects.
        /// </summary>
        private void CreateExplosionEmitterSet(Texture2D particles, ParticleEffect effect, SoundEffectType soundEffect)
        {
            #region Explosion Emitter Set

            Emitter redCoreEmitter = new Emitter(particles, 5, 1)
            {
                StartColour = new Color(255, 255, 0, 255),
                EndColour = new Color(255, 0, 0, 0),

                ParticleLifespan = 0.5d,

                StartScale = 2.0f,
                EndScale = 0.05f
            };

            Emitter fastSmallSparksEmitter = new Emitter(particles, 5, 10)
            {
                ImpulseForce = 25f,
                DampingCoefficient = 1f,

                StartColour = new Color(255, 255, 20, 180),
                EndColour = new Color(255, 0, 0, 0),

                ParticleLifespan = 1.95d,

                StartScale = 0.075f,
                MiddlePosition = 0.2f,
                MiddleScale = 0.7f,
                EndScale = 0.7f,
                RotationTime = 2.0f,
                SpawnRate = 10
            };

            Emitter gasEmitter = new Emitter(particles, 1, 7)
            {
                BlendMode = BlendState.NonPremultiplied,

                ImpulseForce = 60f,
                DampingCoefficient = 40f,

                Projection = new Vector2(10f, 10f),

                StartColour = new Color(200, 200, 200, 40),
                EndColour = new Color(50, 50, 50, 0),

                ParticleLifespan = 3.5d,

                StartScale = 0.75f,
                MiddleScale = 1.25f,
                EndScale = 1.75f,
                RotationTime = 0f,

                GravityDirectionalForce = new Vector2(0, -2.8f),

                SpawnRate = 10
            };

            Emitter fastBigSparksEmitter = new Emitter(particles, 6, 14)
            {
                ImpulseForce = 150f,
                DampingCoefficient = 62f,

                StartColour = new Color(255, 100, 0, 170),
                EndColour = new Color(100, 0, 0, 0),

                ParticleLifespan = 1.8d,

                StartScale = 0.010f,
                MiddleScale = 0.15f,
                EndScale = 0.005f,

                GravityDirectionalForce = new Vector2(0, 20.5f),

                SpawnRate = 14
            };

            // The Vector2 passed before the emitters appears only in this set; the other sets in
            // SetupParticleEffects are added without it.
            m_ParticleSystem.AddEmitterSet(effect, soundEffect, new Vector2(0.8f, 0.95f), redCoreEmitter, fastSmallSparksEmitter, gasEmitter, fastBigSparksEmitter);
            #endregion
        }

        /// <summary>
        /// Sets up particle effects. Needs to be called during initialisation.
        /// This method loads texture resources every time it's called.
        /// </summary>
        private void SetupParticleEffects()
        {
            // Replaces any previous particle system and loads the Particles texture again on each
            // call.
            m_ParticleSystem = new ParticleSystem();
            Texture2D particles = Content.Load<Texture2D>("Particles");

            #region Explosion Emitter Set

            // Registers four identical HazardExplosion sets here and twelve BossExplosion sets
            // below. Each call adds a separate set of new emitters under the same effect key.
            for (int i = 0; i < 4; i++)
            {
                CreateExplosionEmitterSet(particles, ParticleEffect.HazardExplosion, SoundEffectType.HitHazard);
            }
            #endregion

            #region Boss Explosion Emitter Set

            for (int i = 0; i < 12; i++)
            {
                CreateExplosionEmitterSet(particles, ParticleEffect.BossExplosion, SoundEffectType.BossExplosion);
            }

            // The trigger fires BossExplosion with 0.2 and 0.4 as its two timing values, and
            // EventManager_BossDestructionSequence starts it.
            m_BossEmitterTrigger = new EmitterSetTrigger(m_ParticleSystem, 0.2d, 0.4d, ParticleEffect.BossExplosion);

            #endregion

            #region Bulb Lit Emitter Set

            Emitter blueBallSmallSparks = new Emitter(particles, 11, 18)
            {
                ImpulseForce = 150f,
                DampingCoefficient = 30f,

                StartColour = Color.White,
                EndColour = new Color(0, 120, 255, 0),

                ParticleLifespan = 3.0d,

                StartScale = 0.125f,
                MiddleScale = 0.35f,
                EndScale = 0.1f,

                MinDegrees = 30,
                MaxDegrees = -30,

                GravityDirectionalForce = new Vector2(0, 120f),
                RotationTime = 1.5f,

                SpawnRate = 18
            };

            // DecreaseBulbIndex fires this at (20, 122) when the extinguish index drops from 11 to
            // 10.
            m_ParticleSystem.AddEmitterSet(ParticleEffect.BulbSparksBlue, SoundEffectType.None, blueBallSmallSparks);

            #endregion

            #region Bulb Lit Inner Emitter Set

            Emitter redBallSmallSparks = new Emitter(particles, 11, 60)
            {
                ImpulseForce = 150f,
                DampingCoefficient = 30f,

                StartColour = Color.White,
                EndColour = new Color(255, 85, 0, 0),

                ParticleLifespan = 3.0d,

                StartScale = 0.25f,
                MiddleScale = 0.5f,
                EndScale = 0.1f,

                MinDegrees = 30,
                MaxDegrees = -30,

                GravityDirectionalForce = new Vector2(0, 120f),
                RotationTime = 1.5f,

                SpawnRate = 60
            };

            m_ParticleSystem.AddEmitterSet(ParticleEffect.BulbSparksOrange, SoundEffectType.None, redBallSmallSparks);

            #endregion

            #region Boss Hit Emitter Set

            Emitter bossHitSparks = new Emitter(particles, 3, 40)
            {
                ImpulseForce = 100f,
                DampingCoefficient = 30f,

                EndColour = new Color(250, 246, 150, 200),
                StartColour = new Color(35, 175, 5, 0),

                ParticleLifespan = 2.8f,

                StartScale = 2.0f,
                MiddleScale = 0.5f,
                EndScale = 0.05f,

                MinDegrees = 200,
                MaxDegrees = 340,

                GravityDirectionalForce = new Vector2(0, -10f),
                RotationTime = 1.5f,

                SpawnRate = 40
            };

            Emitter purpleCoreEmitter = new Emitter(particles, 8, 1)
            {
                StartColour = new Color(255, 255, 0, 255),
                EndColour = new Color(50, 50, 50, 0),

                ParticleLifespan = 0.85d,

                StartScale = 5f,
                MiddlePosition = 0.0f,
                EndScale = 0.1f,

                SpawnRate = 1
            };

            Emitter gasEmitter = new Emitter(particles, 0, 1)
            {
                DampingCoefficient = 30f,

                StartColour = new Color(0, 250, 250, 255),
                EndColour = new Color(0, 0, 200, 0),

                ParticleLifespan = 2.5d,

                StartScale = 0.05f,
                MiddleScale = 3.25f,
                EndScale = 7f,

                MinDegrees = 210,
                MaxDegrees = 330,
                RotationTime = 2.5f,

                SpawnRate = 1
            };

            m_ParticleSystem.AddEmitterSet(ParticleEffect.BossHit, SoundEffectType.BossHit, bossHitSparks, purpleCoreEmitter, gasEmitter);

            #endregion

            #region Lost Ball Emitter Set

            for (int i = 0; i < 4; i++)
            {
                Emitter purpleCoreBrighterEmitter = new Emitter(particles, 8, 50)
                {
                    Projection = new Vector2(83f, 45f),

                    StartColour = new Color(222, 55, 14, 255),
                    EndColour = new Color(8, 58, 70, 30),

                    ParticleLifespan = 1.0d,

                    StartScale = 0.125f,
                    MiddleScale = 0.75f,
                    EndScale = 0.1f,

                    MinDegrees = 180,
                    MaxDegrees = 360,
                    RotationTime = 0.5f,

                    GravityDirectionalForce = new Vector2(0, 100f),

                    SpawnRate = 50
                };

                // Four LostBall sets, each with its own new emitter.
                m_ParticleSystem.AddEmitterSet(ParticleEffect.LostBall, SoundEffectType.LostBall, purpleCoreBrighterEmitter);
            }

            #endregion

            #region Extra Life Emitter Set

            Emitter blueBallSparks = new Emitter(particles, 5, 30)
            {
                StartColour = new Color(130, 230, 0, 255),
                EndColour = new Color(30, 80, 12, 50),

                ParticleLifespan = 2.5d,

                StartScale = 0.05f,
                MiddleScale = 0.62f,
                EndScale = 0.0125f,

                ImpulseForce = 150f,
                DampingCoefficient = 90f,

                GravityDirectionalForce = new Vector2(0, 120f),
                RotationTime = 1f,

                SpawnRate = 30
            };

            Emitter smallBlue = new Emitter(particles, 1, 15)
            {
                BlendMode = BlendState.NonPremultiplied,

                ImpulseForce = 60f,
                DampingCoefficient = 40f,

                Projection = new Vector2(10f, 10f),

                StartColour = new Color(250, 250, 250, 40),
                EndColour = new Color(50, 50, 50, 0),

                ParticleLifespan = 3.5d,

                StartScale = 0.75f,
                MiddleScale = 1.25f,
                EndScale = 1.75f,
                RotationTime = 0f,

                GravityDirectionalForce = new Vector2(0, -2.8f),

                SpawnRate = 10
            };

            m_ParticleSystem.AddEmitterSet(ParticleEffect.ExtraLife, SoundEffectType.ExtraLife, blueBallSparks, smallBlue);

            #endregion

            #region Brick Level Complete

            // The two Continuous emitters make up the second chance fountain, which runs until the
            // end of the level.
            Emitter sparkFountain = new Emitter(particles, 11, 40)
            {
                Continuous = true,

                Projection = new Vector2(50, 14f),

                StartColour = new Color(10, 90, 235, 255),
                EndColour = new Color(10, 25, 40, 40),

                ParticleLifespan = 1.0d,

                StartScale = 0.05f,
                MiddleScale = 0.5f,
                MiddlePosition = 0.35f,
                EndScale = 0.025f,

                RotationTime = 3f,

                GravityDirectionalForce = new Vector2(0, 5f),
                SpawnRate = 40
            };

            Emitter spreadSparkFountain = new Emitter(particles, 6, 20)
            {
                Continuous = true,

                Projection = new Vector2(40, 6f),

                StartColour = new Color(255, 255, 255, 255),
                EndColour = new Color(60, 195, 250, 0),

                ParticleLifespan = 0.75d,

                StartScale = 0.0125f,
                MiddleScale = 0.095f,
                EndScale = 0.0125f,

                RotationTime = 1f,

                GravityDirectionalForce = new Vector2(0, 100f),
                SpawnRate = 20
            };

            // Both emitters are Continuous, so this effect keeps running from
            // EventManager_SecondChance until EventManager_LevelFinished stops it.
            m_ParticleSystem.AddEmitterSet(ParticleEffect.SecondChance, SoundEffectType.SecondChance, sparkFountain, spreadSparkFountain);

            #endregion

            #region Brick Level Sparks

            for (int i = 0; i < 4; i++)
            {
                Emitter sparkCoreEmitter = new Emitter(particles, 8, 1)
                {
                    StartColour = new Color(40, 230, 250, 255),
                    EndColour = new Color(30, 75, 85, 0),

                    ParticleLifespan = 0.85d,

                    StartScale = 5f,
                    MiddlePosition = 0.0f,
                    EndScale = 0.1f,

                    SpawnRate = 1
                };

                Emitter smallRegParticles = new Emitter(particles, 10, 36)
                {
                    Projection = new Vector2(10, 10),

                    ImpulseForce = 100f,
                    DampingCoefficient = 50f,

                    StartColour = new Color(35, 255, 200, 255),
                    EndColour = new Color(75, 0, 0, 0),

                    ParticleLifespan = 1.5d,

                    StartScale = 0.0125f,
                    MiddleScale = 0.25f,
                    MiddlePosition = 0.075f,
                    EndScale = 0.1f,

                    StaticRotation = true,

                    SpawnRate = 36
                };

                // Four PlatformShield sets, triggered by EventManager_ProjectileHitPlatformShield
                // at the projectile's position.
                m_ParticleSystem.AddEmitterSet(ParticleEffect.PlatformShield, SoundEffectType.PlatformShieldHit, sparkCoreEmitter, smallRegParticles);
            }
            #endregion

            #region Brick Destroyed Effect

            Emitter purpleCoreEmitterDest = new Emitter(particles, 8, 1)
            {
                StartColour = new Color(150, 240, 0, 255),
                EndColour = new Color(0, 50, 0, 0),

                ParticleLifespan = 0.85d,

                StartScale = 5f,
                MiddlePosition = 0.0f,
                EndScale = 0.1f,

                SpawnRate = 1
            };

            Emitter smallRegParticlesDest = new Emitter(particles, 10, 36)
            {
                Projection = new Vector2(10, 10),

                ImpulseForce = 100f,
                DampingCoefficient = 50f,

                StartColour = new Color(255, 205, 40, 255),
                EndColour = new Color(110, 30, 25, 0),

                ParticleLifespan = 1.5d,

                StartScale = 0.0125f,
                MiddleScale = 0.25f,
                MiddlePosition = 0.075f,
                EndScale = 0.1f,

                StaticRotation = true,

                SpawnRate = 36
            };

            Emitter gasEmitterDest = new Emitter(particles, 0, 1)
            {
                DampingCoefficient = 30f,

                StartColour = new Color(20, 250, 120, 255),
                EndColour = new Color(25, 110, 45, 0),

                ParticleLifespan = 2.5d,

                StartScale = 0.05f,
                MiddleScale = 3.25f,
                EndScale = 7f,

                MinDegrees = 210,
                MaxDegrees = 330,
                RotationTime = 2.5f,

                SpawnRate = 1
            };

            // Played by EventManager_BallSmashed, with the SmashBrick sound.
            m_ParticleSystem.AddEmitterSet(ParticleEffect.BallSmashed, SoundEffectType.SmashBrick, purpleCoreEmitterDest, gasEmitterDest, smallRegParticlesDest);

            #endregion

            #region Brick Poison Particles

            Emitter redParticles = new Emitter(particles, 10, 36)
            {
                Projection = new Vector2(15, 15),

                ImpulseForce = 100f,
                DampingCoefficient = 25f,

                StartColour = new Color(255, 40, 20, 255),
                EndColour = new Color(240, 195, 100, 0),

                ParticleLifespan = 2.5d,

                StartScale = 0.0125f,
                MiddleScale = 0.25f,
                MiddlePosition = 0.175f,
                EndScale = 0.1f,

                StaticRotation = true,

                SpawnRate = 36
            };

            Emitter greenParticles = new Emitter(particles, 9, 36)
            {
                Projection = new Vector2(15, 15),

                ImpulseForce = 140f,
                DampingCoefficient = 35f,

                StartColour = new Color(40, 95, 240, 255),
                EndColour = new Color(10, 155, 25, 0),

                ParticleLifespan = 2.0d,

                StartScale = 0.0125f,
                MiddleScale = 0.345f,
                MiddlePosition = 0.175f,
                EndScale = 0.1f,

                StaticRotation = true,

                SpawnRate = 36
            };

            // Played by EventManager_IonBall at the ball's centre, with the Buzz sound.
            m_ParticleSystem.AddEmitterSet(ParticleEffect.IonBall, SoundEffectType.Buzz, redParticles, greenParticles);

            #endregion
        }

        #endregion

        #region Scene Implementation

        /// <summary>
        /// Initialises the scene.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // Hook up event handlers
            Manager.BackgroundFinishedScrolling += new EventHandler<EventArgs>(Manager_BackgroundFinishedScrolling);
            Manager.SequenceFinished += new EventHandler<SceneManager.SequenceFinishedEventArgs>(Manager_SequenceFinished);
            Manager.SceneExited += new EventHandler<SceneManager.SceneExitedEventArgs>(Manager_SceneExited);

            // Create IonBall Engine.
            m_Engine = new IBEngine(Guide.IsTrialMode, Global.GameDifficulty, Global.GamePlatformPosition, Global.GameAssistLevel);

            // GenerateTextureInfos runs first and passes each object's pixel, frame and collision
            // data to m_Engine before the levels file is read.
            GenerateTextureInfos();
            m_Engine.InitialiseEngine(@"Data\Levels.xml");
            ProgressValue += 1;

            if (Global.Continuing)
            {
                if (!Guide.IsTrialMode)
                {
                    // A continued game grants 120 bullion per level reached, so LastLevel 12
                    // starts with 1440. Below IBEngine.BaseBossLevel the bullion is zeroed and
                    // Continuing is cleared, so the scroll-end handler starts the level without
                    // the shop. In trial mode this block is skipped and Global.Continuing keeps
                    // its value.
                    int startingBullion = (Global.GameData.LastLevel * 120);

                    if (Global.GameData.LastLevel < IBEngine.BaseBossLevel)
                    {
                        startingBullion = 0;
                        Global.Continuing = false;
                    }

                    m_Engine.SetStartLevel(Global.GameData.LastLevel, startingBullion); 
                }
            }

            // HUD readouts at fixed screen positions, seeded with the engine's starting values: a
            // six-digit score, one-digit lives, a two-digit level and one-digit shields.
            m_ScoreFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigits], new Vector2(736, 338), m_Engine.Score.ToString("000000"), -22, -4f, new Rectangle(679, 326, 115, 23));
            m_LivesFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigitsLarge], new Vector2(739, 415), m_Engine.Lives.ToString("0"), -25, 0);
            m_LevelFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudTVDigits], new Vector2(736, 74), m_Engine.Level.ToString("00"), -15, -1f);
            m_ShieldFR = new FontRenderer(this, Manager.Fonts[SceneFont.Game_HudDigits], new Vector2(762, 405), m_Engine.Platform.Shields.ToString("0"), 0, 0);

            // Create sequences.
            Sequencer.Initialise(@"Data\Sequencer_Info.xml");

            // Hook up to EventManager's events.
            global::IonBall.Engine.EventManager.LevelStarted += new EventHandler<EventArgs>(EventManager_LevelStarted);
            // These are static events on EventManager, so the subscriptions outlive the scene
            // unless UnhookEvents removes them.
            global::IonBall.Engine.EventManager.LevelSequenceStarted += new EventHandler<EventArgs>(EventManager_LevelSequenceStarted);
            global::IonBall.Engine.EventManager.LevelFinished += new EventHandler<EventArgs>(EventManager_LevelFinished);
            global::IonBall.Engine.EventManager.LevelEndSequence += new EventHandler<EventArgs>(EventManager_LevelEndSequence);

            global::IonBall.Engine.EventManager.LifeStatusChange += new EventHandler<global::IonBall.Engine.EventManager.LifeStatusChangeEventArgs>(EventManager_LifeStatusChange);
            global::IonBall.Engine.EventManager.ScoreAdded += new EventHandler<global::IonBall.Engine.EventManager.ScoreAddedEventArgs>(EventManager_ScoreAdded);
            global::IonBall.Engine.EventManager.BallCollided += new EventHandler<global::IonBall.Engine.EventManager.BallCollisionEventArgs>(EventManager_BallCollided);
            global::IonBall.Engine.EventManager.BrickHit += new EventHandler<global::IonBall.Engine.EventManager.BrickHitEventArgs>(EventManager_BrickHit);

            global::IonBall.Engine.EventManager.XPGained += new EventHandler<EventArgs>(EventManager_XPGained);

            global::IonBall.Engine.EventManager.MutatorCaught += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorCaught);
            global::IonBall.Engine.EventManager.MutatorLost += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorLost);
            global::IonBall.Engine.EventManager.MutatorReset += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorReset);

            global::IonBall.Engine.EventManager.PlaySound += new EventHandler<global::IonBall.Engine.EventManager.PlaySoundEventArgs>(EventManager_PlaySound);

            global::IonBall.Engine.EventManager.BossLevelStart += new EventHandler<EventArgs>(EventManager_BossLevelStart);
            global::IonBall.Engine.EventManager.BossDestructionSequence += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BossDestructionSequence);
            global::IonBall.Engine.EventManager.BossHit += new EventHandler<global::IonBall.Engine.EventManager.BossHitEventArgs>(EventManager_BossHit);
            global::IonBall.Engine.EventManager.BossLevelCompleted += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BossLevelCompleted);

            global::IonBall.Engine.EventManager.ProjectileHitPlatformShield += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_ProjectileHitPlatformShield);
            global::IonBall.Engine.EventManager.ProjectileHitWall += new EventHandler<global::IonBall.Engine.EventManager.ProjectileHitWallEventArgs>(EventManager_ProjectileHitWall);

            global::IonBall.Engine.EventManager.PlatformReset += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_PlatformReset);

            global::IonBall.Engine.EventManager.BallSmashed += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BallSmashed);
            global::IonBall.Engine.EventManager.PlatformStateChanged += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_PlatformStateChanged);

            global::IonBall.Engine.EventManager.HazardDestroyed += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_HazardDestroyed);

            global::IonBall.Engine.EventManager.IonBall += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_IonBall);

            global::IonBall.Engine.EventManager.SecondChance += new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_SecondChance);

            global::IonBall.Engine.EventManager.DemoFinished += new EventHandler<EventArgs>(EventManager_DemoFinished);

            // Accelerometer.
            m_AccelerometerEnabled = false;

            // Only the tilt control method creates a sensor. If starting it throws
            // AccelerometerFailedException, the setting falls back to slide and
            // m_AccelerometerEnabled stays false.
            if (Global.GameControlMethod == ControlMethod.tilt)
            {
                try
                {
                    m_Accelerometer = new Accelerometer();
                    m_Accelerometer.Start();
                    m_Accelerometer.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(Accelerometer_ReadingChanged);

                    m_AccelerometerEnabled = true;
                }
                catch (AccelerometerFailedException)
                {
                    // Accelerometer not supported.
                    Global.GameControlMethod = ControlMethod.slide;
                }
            }
        }

        /// <summary>
        /// Unhooks the event handlers on the scene.
        /// </summary>
        public override void UnhookEvents()
        {
            // Remove event handlers.
            Manager.BackgroundFinishedScrolling -= new EventHandler<EventArgs>(Manager_BackgroundFinishedScrolling);
            // Each removal builds a new delegate. It matches the one added in Initialise because
            // delegates for the same method and instance compare equal.
            Manager.SequenceFinished -= new EventHandler<SceneManager.SequenceFinishedEventArgs>(Manager_SequenceFinished);
            Manager.SceneExited -= new EventHandler<SceneManager.SceneExitedEventArgs>(Manager_SceneExited);

            global::IonBall.Engine.EventManager.LevelStarted -= new EventHandler<EventArgs>(EventManager_LevelStarted);
            global::IonBall.Engine.EventManager.LevelSequenceStarted -= new EventHandler<EventArgs>(EventManager_LevelSequenceStarted);
            global::IonBall.Engine.EventManager.LevelFinished -= new EventHandler<EventArgs>(EventManager_LevelFinished);
            global::IonBall.Engine.EventManager.LevelEndSequence -= new EventHandler<EventArgs>(EventManager_LevelEndSequence);

            global::IonBall.Engine.EventManager.LifeStatusChange -= new EventHandler<global::IonBall.Engine.EventManager.LifeStatusChangeEventArgs>(EventManager_LifeStatusChange);
            global::IonBall.Engine.EventManager.ScoreAdded -= new EventHandler<global::IonBall.Engine.EventManager.ScoreAddedEventArgs>(EventManager_ScoreAdded);
            global::IonBall.Engine.EventManager.BallCollided -= new EventHandler<global::IonBall.Engine.EventManager.BallCollisionEventArgs>(EventManager_BallCollided);
            global::IonBall.Engine.EventManager.BrickHit -= new EventHandler<global::IonBall.Engine.EventManager.BrickHitEventArgs>(EventManager_BrickHit);

            global::IonBall.Engine.EventManager.XPGained -= new EventHandler<EventArgs>(EventManager_XPGained);

            global::IonBall.Engine.EventManager.MutatorCaught -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorCaught);
            global::IonBall.Engine.EventManager.MutatorLost -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorLost);
            global::IonBall.Engine.EventManager.MutatorReset -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_MutatorReset);

            global::IonBall.Engine.EventManager.PlaySound -= new EventHandler<global::IonBall.Engine.EventManager.PlaySoundEventArgs>(EventManager_PlaySound);

            global::IonBall.Engine.EventManager.BossHit -= new EventHandler<global::IonBall.Engine.EventManager.BossHitEventArgs>(EventManager_BossHit);

            global::IonBall.Engine.EventManager.BossLevelStart -= new EventHandler<EventArgs>(EventManager_BossLevelStart);
            global::IonBall.Engine.EventManager.BossDestructionSequence -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BossDestructionSequence);
            global::IonBall.Engine.EventManager.BossLevelCompleted -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BossLevelCompleted);

            global::IonBall.Engine.EventManager.ProjectileHitPlatformShield -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_ProjectileHitPlatformShield);
            global::IonBall.Engine.EventManager.ProjectileHitWall -= new EventHandler<global::IonBall.Engine.EventManager.ProjectileHitWallEventArgs>(EventManager_ProjectileHitWall);

            global::IonBall.Engine.EventManager.PlatformReset -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_PlatformReset);

            global::IonBall.Engine.EventManager.BallSmashed -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_BallSmashed);
            global::IonBall.Engine.EventManager.PlatformStateChanged -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_PlatformStateChanged);

            global::IonBall.Engine.EventManager.HazardDestroyed -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_HazardDestroyed);

            global::IonBall.Engine.EventManager.IonBall -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_IonBall);

            global::IonBall.Engine.EventManager.SecondChance -= new EventHandler<global::IonBall.Engine.EventManager.IBEventArgs>(EventManager_SecondChance);

            global::IonBall.Engine.EventManager.DemoFinished -= new EventHandler<EventArgs>(EventManager_DemoFinished);
        }

        /// <summary>
        /// Loads resources for the scene.
        /// </summary>
        public override void LoadContent()
        {
            if (Guide.IsTrialMode)
            {
                m_EndOfDemo = Content.Load<Texture2D>("EndOfDemo");
            }

            m_HudTexture = Content.Load<Texture2D>("HUD");
            m_HudTexture.Name = "HUD";

            // One composite renderer, built from the UI composite file, is shared by every
            // sequencer below and drawn in Draw for the HUD and game-over layers.
            m_CompositeRenderer = new CompositeTextureRenderer(this, @"Data\UICompositeTexture_Info.xml");

            m_GeneralSequencer = new Sequencer(Manager, m_CompositeRenderer);
            for (int i = 0; i < 15; i++)
                m_BulbSequencer[i] = new Sequencer(Manager, m_CompositeRenderer);
            m_InfoPlateSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_LeftWallSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_RightWallSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_EnergyBarSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_FloorSequencer = new Sequencer(Manager, m_CompositeRenderer);
            m_GameTextSequencer = new Sequencer(Manager, m_CompositeRenderer);

            // Level names are centred horizontally in the play area. The standard spot sits a
            // third of a MenuFont_Main line height below the top, and the boss spot one line
            // height above the vertical centre.
            m_LevelNameStandardPos = new Vector2(IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width / 2), IBGlobal.PlayArea.Top + (Manager.Fonts[SceneFont.MenuFont_Main].MeasureString("A").Y / 3));
            m_LevelNameBossPos = new Vector2(IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width / 2), IBGlobal.PlayArea.Top + (IBGlobal.PlayArea.Height / 2) - Manager.Fonts[SceneFont.MenuFont_Main].MeasureString("A").Y);

            // Starts fully transparent and black; the fade in Update raises alpha and colour
            // together.
            m_LevelName = new SpriteText(this, Manager.Fonts[SceneFont.MenuFont_Main], "", true, m_LevelNameStandardPos, -16)
            {
                MaxAlpha = 0f,
                Alpha = 0f,
                ComponentColor = Vector3.Zero
            };
            AddSceneItem(m_LevelName, drawOrder: 0.3f);

            // Platform
            m_PlatformShield = Content.Load<Texture2D>(@"Platform\PlatformShield");
            m_PlatformShieldOrigin = new Vector2(m_PlatformShield.Width / 2, m_PlatformShield.Height / 2);

            ProgressValue += 1;

            SetupParticleEffects();

            // The web sprite is added inactive; Draw moves it onto the platform and sets Active
            // every frame.
            m_SpiderWeb = new Sprite(this, Content.Load<Texture2D>(@"Projectiles\SpiderWeb"), 112, 40, 16, 4, new Vector2(0.5f, 0.5f));
            m_SpiderWeb.SetAnimationProperties(32, true);
            m_SpiderWeb.Active = false;
            AddSceneItem(m_SpiderWeb, drawOrder: 0.3f);

            ProgressValue += 1;

            SetupSoundLayers();

            // Ambience starts here unless Global.NoBGSounds is set.
            if (!Global.NoBGSounds)
            {
                AudioManager.PlayLayerSet(SoundLayerSetType.LevelAmbient);
            }

            // With the elevated platform setting, four HUD parts are moved relative to
            // IBGlobal.BasePlatformPos so that they line up with the higher platform.
            if (Global.GamePlatformPosition == PlatformPosition.elevated)
            {
                m_CompositeRenderer.SetPosition(CompositeType.HUD, "RayBlock", 0, new Vector2(0, IBGlobal.BasePlatformPos - 16));
                m_CompositeRenderer.SetPosition(CompositeType.HUD, "Green_Ray", 0, new Vector2(32, IBGlobal.BasePlatformPos + 7));
                m_CompositeRenderer.SetPosition(CompositeType.HUD, "Blue_Ray", 0, new Vector2(32, IBGlobal.BasePlatformPos + 7));
                m_CompositeRenderer.SetPosition(CompositeType.HUD, "BlueWallSpark", 2, new Vector2(0, IBGlobal.BasePlatformPos + 12));
            }
        }

        /// <summary>
        /// Unloads resources for the scene.
        /// </summary>
        public override void UnloadContent()
        {
            // Stops the sensor if one was created, clears and drops the engine, and clears the
            // static sequence data loaded by Sequencer.Initialise.
            base.UnloadContent();

            // Clean up accelerometer.
            if (m_Accelerometer != null)
            {
                m_Accelerometer.Stop();
            }

            m_Engine.ClearEngine();
            m_Engine = null;

            Sequencer.ClearSequences();
        }

        /// <summary>
        /// Handles input.
        /// </summary>
        /// <param name="input">InputState.</param>
        public override void HandleInput(InputState input)
        {
            // After game over, a tap is accepted only once the game-over text sequence has
            // finished, and it leaves for the title through the loading scene.
            if (m_Mode == GameMode.GameOver && !m_GameTextSequencer.Executing && input.ScreenTapped)
            {
                LoadingScene.Load(Manager, true, new TitleScene(Manager));
                return;
            }

            // Back opens the pause scene in any mode, because it is checked before the Playing
            // test below.
            if (input.BackClicked)
            {
                Manager.AddScene(new PauseScene(Manager));
            }

            // Platform movement and ball release are ignored outside Playing and while the
            // platform is frozen.
            if (m_Mode != GameMode.Playing || m_Engine.Platform.Frozen)
                return;

            // Move the platform based on the input..
            if (Global.GameControlMethod == ControlMethod.slide)
            {
                if (input.ScreenSweeping)
                {
                    // Touches in the lower 35% of the screen steer the platform, and touches above
                    // release balls; with a 480-pixel tall resolution, the split is at y = 312. In
                    // slide mode the platform moves by the finger's horizontal change since the
                    // last frame.
                    if (input.TouchPosition.Y >= Global.Resolution.Y * 0.65f)
                    {
                        EventManager.MovePlatformToTarget(input.TouchPosition.X - input.LastTouchPosition.X, PlatformMoveType.Slide);
                        // The background scrolls sideways to follow the platform's NormalPosition.
                        Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.Platform.NormalPosition, Axis.XAxis, false));
                    }
                    else
                    {
                        EventManager.ReleaseBallsFromPlatform(input.TouchPosition.X, m_Engine.Platform.Position.X);
                    }
                }
            }
            else if (Global.GameControlMethod == ControlMethod.tilt && m_AccelerometerEnabled)
            {
                // The tilt step is applied only while the sensor reports Ready, and a touch
                // anywhere on screen releases balls.
                if (m_Accelerometer.State == SensorState.Ready)
                {
                    if (m_AccelerometerMoveValue != 0)
                    {
                        EventManager.MovePlatformToTarget(m_AccelerometerMoveValue, PlatformMoveType.Accelerometer);
                        Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.Platform.NormalPosition, Axis.XAxis, false));
                    }
                }

                if (input.ScreenTouched)
                {
                    EventManager.ReleaseBallsFromPlatform(input.TouchPosition.X, m_Engine.Platform.Position.X);
                }
            }
            else if (Global.GameControlMethod == ControlMethod.touch && input.ScreenTouched)
            {
                if (input.TouchPosition.Y >= Global.Resolution.Y * 0.65f)
                {
                    // Touch mode moves toward the absolute touch X instead of by a relative
                    // change.
                    EventManager.MovePlatformToTarget(input.TouchPosition.X, PlatformMoveType.Touch);
                    Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.Platform.NormalPosition, Axis.XAxis, false));
                }
                else
                {
                    EventManager.ReleaseBallsFromPlatform(input.TouchPosition.X, m_Engine.Platform.Position.X);
                }
            }
        }

        /// <summary>
        /// Updates the scene.
        /// </summary>
        /// <param name="gameTime">GameTime.</param>
        /// <param name="coveredByOtherScene">Covered by other scene.</param>
        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // If covered by another scene, don't update.
            if (coveredByOtherScene)
            {
                // While another scene covers this one, only base.Update runs, so the engine,
                // sequencers and timers all pause.
                return;
            }

            // Kick off the level if it's our first Update.
            if (m_Mode == GameMode.StartGame)
            {
                // On the first update, scrolls to the level with true as the last argument.
                // BackgroundFinishedScrolling then opens the shop or starts the level.
                Manager.OnScrollGameBackground(new SceneManager.BGScrollEventArgs(m_Engine.LevelUnitValue, Axis.YAxis, true));
                m_Mode = GameMode.StartingSequence;
            }

            // Clamp the frame rate to something sane.
            double elapsedTime = Math.Min(gameTime.ElapsedGameTime.TotalSeconds, 0.075);

            // Update the game.
            if (m_Mode != GameMode.NewPlatform && m_Mode != GameMode.GameOver)
            {
                // elapsedTime is capped at 0.075 s, so a 0.2 s stall advances everything by only
                // 0.075 s. The engine is held still during the new-platform sequence and after
                // game over.
                m_Engine.Update(elapsedTime);
            }

            // Update platform mutator timer cover.
            if (m_Engine.MutatorActive)
            {
                // The hand turns by the mutator's elapsed fraction of a full circle; for example,
                // 0.25 gives 90 degrees.
                m_CompositeRenderer.SetRotation(CompositeType.HUD, "Mutator_TimerHand", 0, MathHelper.ToRadians(360 * (float)m_Engine.ActiveMutatorUnitTime));
            }

            // Update the sequencer
            m_GeneralSequencer.Update(elapsedTime);
            // These sequencers tick every frame. The bulb sequencers are updated in the loop below
            // so that their Executing state can be collected.
            m_InfoPlateSequencer.Update(elapsedTime);
            m_LeftWallSequencer.Update(elapsedTime);
            m_RightWallSequencer.Update(elapsedTime);
            m_EnergyBarSequencer.Update(elapsedTime);
            m_FloorSequencer.Update(elapsedTime);
            m_GameTextSequencer.Update(elapsedTime);

            // Level-name fade: direction 1 raises alpha from 0 to 1 over LevelNameTime, then flips
            // to -1 and lowers it back to 0, then stops at 0. At 0.5 s into the fade-in, alpha and
            // the grey level are both 0.25.
            if (m_LevelNameDir != 0)
            {
                m_LevelNameTimer += elapsedTime;

                float fadeUnit = (float)Math.Min(1.0d, m_LevelNameTimer / LevelNameTime);
                float levelNameAlpha = fadeUnit;

                if (m_LevelNameDir < 0)
                {
                    levelNameAlpha = 1f - fadeUnit;

                    if (fadeUnit == 1)
                    {
                        m_LevelNameDir = 0;
                        m_LevelNameTimer = 0;
                    }
                }
                else if (fadeUnit == 1)
                {
                    m_LevelNameDir = -1;
                    m_LevelNameTimer = 0;
                }

                m_LevelName.MaxAlpha = levelNameAlpha;
                m_LevelName.Alpha = levelNameAlpha;
                m_LevelName.ComponentColor = new Vector3(levelNameAlpha, levelNameAlpha, levelNameAlpha);
            }

            // Update components.
            m_ScoreFR.Update(elapsedTime);
            m_LivesFR.Update(elapsedTime);
            m_LevelFR.Update(elapsedTime);
            m_ShieldFR.Update(elapsedTime);

            // Bulbs change one at a time. A new step starts only when no bulb sequencer is
            // running, and lighting toward m_TargetBulbIndex takes priority over extinguishing
            // toward m_TargetExtBulbIndex.
            bool bulbSequencerRunning = false;

            // Update level bulb sequencers.
            for (int i = 0; i < m_BulbSequencer.Length; i++)
            {
                m_BulbSequencer[i].Update(elapsedTime);

                if (m_BulbSequencer[i].Executing)
                    bulbSequencerRunning = true;
            }

            // If not bulb is running a sequence, run chained sequences or increase/decrease bulb index.
            if (!bulbSequencerRunning)
            {
                // Turn on a bulb while advancing to the next level.
                if (m_BulbIndex < m_TargetBulbIndex)
                {
                    IncreaseBulbIndex();
                    bulbSequencerRunning = true;
                }
                // Turn off a bulb while a boss is damaged.
                else if (m_ExtBulbIndex > m_TargetExtBulbIndex)
                {
                    DecreaseBulbIndex();
                    bulbSequencerRunning = true;
                }
            }

            // Show Stat Scene if the level has been completed before.
            if (!bulbSequencerRunning)
            {
                // Leaves the level once every extinguish bulb is out, the mode is LevelComplete
                // and no bulb is animating. Levels past IBGlobal.TotalLevels mark the game
                // completed and load the end sequence; other levels show the XP stats scene, whose
                // exit leads to the shop.
                if (m_ExtBulbIndex == 0 && m_Mode == GameMode.LevelComplete)
                {
                    if (m_Engine.Level > IBGlobal.TotalLevels)
                    {
                        Global.GameData.GameHasBeenCompleted = true;
                        LoadingScene.Load(Manager, true, new EndSequenceScene(Manager));
                    }
                    else
                    {
                        XPStatScene tempScene = new XPStatScene(Manager);
                        tempScene.SetValues(m_Engine.LevelXP, m_Engine.PerfectRoundXP, m_Engine.SkillXP, IBEngine.ShopUpgrades[UpgradeType.XPMultiplier].Modifier);
                        Manager.AddScene(tempScene);
                    } 

                    // Switching to Transitioning stops this block from adding another scene on the
                    // next frame.
                    if (m_Mode == GameMode.LevelComplete)
                        m_Mode = GameMode.Transitioning;
                }
            }

            // The particles, the boss trigger and the platform-hit counter advance every uncovered
            // frame, whatever the mode.
            m_ParticleSystem.Update(elapsedTime);
            m_BossEmitterTrigger.Update(elapsedTime);

            if (m_PlatformHitFrameCount > 0)
                m_PlatformHitFrameCount--;
        }

        /// <summary>
        /// Draws the scene.
        /// </summary>
        /// <param name="gameTime">GameTime.</param>
        public override void Draw(GameTime gameTime)
        {
            Batch.Begin();

            // Draws every enabled engine object with its own draw order value. Composite objects
            // draw one textured region per part, and other objects draw their current animation
            // frame.
            foreach (KeyValuePair<GameObjectType, List<IBObject>> pair in m_Engine.GameObjects)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    IBObject gameObject = pair.Value[i];

                    if (gameObject.Enabled)
                    {
                        if (gameObject is IComposite)
                        {
                            // Each composite part takes its position and rotation from the
                            // object's part data, and its region and handle from the texture part
                            // info with the same key.
                            GameObjectCompositeTextureInfo comInfo = m_CompositeTextures[gameObject.TextureKey];

                            for (int j = 0; j < (gameObject as IComposite).PartDatasList.Count; j++)
                            {
                                CompositeObjectPartData partData = (gameObject as IComposite).PartDatasList[j];

                                GameObjectCompositeTexturePartInfo partInfo = comInfo.PartInfos[partData.PartKey];

                                Batch.Draw(comInfo.Texture, partData.Position, partInfo.DrawRegion, gameObject.ComponentColor, partData.Rotation, partInfo.Handle, gameObject.Scale, SpriteEffects.None, gameObject.DrawOrder);
                            }
                        }
                        else
                        {
                            GameObjectTextureInfo textureInfo = m_Textures[gameObject.TextureKey];
                            // SetDrawRect changes the texture info shared by every object with
                            // this key, so DrawRect holds the frame of the object drawn most
                            // recently.
                            textureInfo.SetDrawRect(gameObject.AnimFrame);

                            // Alpha goes into all four channels, so half alpha also halves the
                            // colour.
                            Color color = new Color(gameObject.Alpha, gameObject.Alpha, gameObject.Alpha, gameObject.Alpha);

                            Batch.Draw(textureInfo.Texture, gameObject.Position + textureInfo.Offset, textureInfo.DrawRect, color,
                                              gameObject.Rotation, textureInfo.Origin, gameObject.Scale,
                                              SpriteEffects.None, gameObject.DrawOrder);

                            if (gameObject is IBPlatform)
                            {
                                IBPlatform platform = gameObject as IBPlatform;

                                if (platform.IsHit)
                                {
                                    // The shield overlay starts fully opaque and fades as
                                    // UnitHitTime rises to 1. It is drawn on layer 1 with origin
                                    // (80, 45).
                                    float shieldAlpha = 1f - (gameObject as IBPlatform).UnitHitTime;

                                    Batch.Draw(m_PlatformShield, gameObject.Position, null, new Color(shieldAlpha, shieldAlpha, shieldAlpha, shieldAlpha),
                                                     0, new Vector2(80f, 45f), 1f, SpriteEffects.None, 1f);
                                }
                            }
                        }
                    }
                }
            }

            m_CompositeRenderer.DrawComposite(Batch, CompositeType.HUD);

            // The game-over layer is drawn only in GameOver mode.
            if (m_Mode == GameMode.GameOver)
                m_CompositeRenderer.DrawComposite(Batch, CompositeType.GameOver);

            if (m_Engine.Platform.CurrentMutator != Mutator.None)
            {
                // Icons are looked up by mutator name plus "Icon", so EnergyBar uses
                // "EnergyBarIcon". Each mutator other than None needs that key in
                // ObjectTexture_Info.xml, or the lookup throws.
                GameObjectTextureInfo mutatorIconTextureInfo = m_Textures[Enum.GetName(typeof(Mutator), m_Engine.Platform.CurrentMutator) + "Icon"];

                // The icon is drawn at the fixed HUD position (737, 206).
                Batch.Draw(mutatorIconTextureInfo.Texture, new Vector2(737, 206), null, Color.White, 0, mutatorIconTextureInfo.Origin, 1, SpriteEffects.None, 1f);
            }

            // The web follows the platform and is active only while the platform is frozen and
            // active. As a scene item, it is not drawn in this batch.
            m_SpiderWeb.Position = m_Engine.Platform.Position;
            m_SpiderWeb.Active = m_Engine.Platform.Frozen && m_Engine.Platform.Active;

            Batch.End();

            // After the batch ends, the base scene draws its items, and then the HUD digits and
            // particles are drawn with Batch.
            base.Draw(gameTime);
            m_ScoreFR.Draw(Batch);
            m_LivesFR.Draw(Batch);
            m_LevelFR.Draw(Batch);
            m_ShieldFR.Draw(Batch);
            m_ParticleSystem.Draw(Batch);
        }
        #endregion
    }
}
