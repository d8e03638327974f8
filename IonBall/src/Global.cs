/*
 * Keeps game-wide settings in one static class and holds the small types the scenes use for input,
 * particles, sprite sheets, sequenced animation and the shop list. Each frame, InputState.Update
 * rebuilds its touch, gamepad and keyboard flags, and consumers such as ShopWindow.HandleInput
 * then read them. ShopWindow expects HandleInput, Update and Draw to be called each frame. Update
 * moves its bounds with the scene and recomputes the clipping rectangle that both the touch hit
 * test and Draw depend on. Particle reads damping, gravity and its scale midpoint from its parent
 * Emitter on every Update, so changing the emitter changes all of its live particles.
 * UserMusicScene prompts on each Update until the player answers, then hands over to the loading
 * scene once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
    /// <summary>
    /// Settings and state shared by the scenes.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The screen's size, which holds the engine's play area (65,24 to 989,744).
        /// </summary>
        public static Point Resolution = new Point(1024, 768);

        /// <summary>
        /// Radii of the title menu wheel: how far the items stand from its centre.
        /// </summary>
        public static Vector2 MenuWheelProjection = new Vector2(150, 140);

        public static SystemData GameData;
        public static bool Continuing;
        public static bool Loading;
        /// <summary>
        /// Set by UserMusicScene: true when the player chose No and keeps their own music, false
        /// when they let the game stop it.
        /// </summary>
        public static bool NoBGSounds;
        public static float StoredMediaVolume;

        public static global::IonBall.Engine.Difficulty GameDifficulty;
        public static global::IonBall.Engine.PlatformPosition GamePlatformPosition;
        public static global::IonBall.Engine.AutoAssistLevel GameAssistLevel;
        public static ControlMethod GameControlMethod;
    }

    /// <summary>
    /// Per-frame input snapshot built by Update. ScreenTouched and ScreenTapped are cleared every
    /// frame, so they are true only in the frame where they are detected, while ScreenSweeping
    /// persists across frames until a release is seen.
    /// </summary>
    public class InputState
    {
        private const double TapTime = 0.2;
        private const double DoubleTapTime = 0.4;
        int m_TapIndex;
        DateTime[] m_TapTimer = new DateTime[2];

        bool m_ScreenTapped;
        bool m_ScreenTouched;
        /// <summary>
        /// Stays true across frames from the first move after a press until a Released state of the
        /// first touch arrives.
        /// </summary>
        bool m_ScreenSweeping;
        /// <summary>
        /// Elapsed time since the current sweep began; it restarts at zero whenever a new sweep
        /// starts.
        /// </summary>
        double m_SweepTimer;
        bool m_DoubleTap;

        /// <summary>
        /// Written only while sweeping, from the touch's previous location, so TouchPosition minus
        /// this is the movement during the latest frame.
        /// </summary>
        Vector2 m_LastTouchPosition;
        Vector2 m_TouchPosition;

        bool m_BackClicked;
        
        /// <summary>
        /// Both states change only in frames that report at least one touch, so m_LastTouchState is
        /// the state seen in the previous frame that had a touch, not necessarily the previous
        /// frame.
        /// </summary>
        TouchLocationState m_TouchState;
        TouchLocationState m_LastTouchState;

        /// <summary>
        /// Current and previous device states are kept in pairs so button and key changes can be
        /// detected between consecutive frames.
        /// </summary>
        GamePadState m_GamePadState;
        GamePadState m_LastGamePadState;
        KeyboardState m_KeyboardState;
        KeyboardState m_LastKeyboardState;

        public bool ScreenTapped
        {
            get
            {
                return m_ScreenTapped;
            }
        }

        public bool ScreenTouched
        {
            get
            {
                return m_ScreenTouched;
            }
        }

        public bool ScreenSweeping
        {
            get
            {
                return m_ScreenSweeping;
            }
        }

        public bool DoubleTap
        {
            get
            {
                return m_DoubleTap;
            }
        }

        public Vector2 LastTouchPosition
        {
            get
            {
                return m_LastTouchPosition;
            }
        }

        public Vector2 TouchPosition
        {
            get
            {
                return m_TouchPosition;
            }
        }

        public bool BackClicked
        {
            get
            {
                return m_BackClicked;
            }
        }

        /// <summary>
        /// Writes through the out parameter, so one helper can fill either position field.
        /// </summary>
        void SetTouchPosition(Vector2 touchPosition, out Vector2 position)
        {
            position = touchPosition;
        }

        /// <summary>
        /// Call once per frame. The per-frame flags are cleared before any touch is read, so a
        /// consumer that misses a frame also misses that tap or press.
        /// </summary>
        public void Update(double elapsed)
        {
            m_ScreenTouched = false;
            m_ScreenTapped = false;
            m_DoubleTap = false;

            TouchCollection tc = TouchPanel.GetState();

            // With no touch reported, the sweep flag, positions and stored touch states all keep
            // their earlier values; TouchPosition therefore still holds the last known point after
            // the finger lifts.
            if (tc.Count > 0)
            {
                // Only the first touch in the collection is examined; additional fingers are
                // ignored.
                TouchLocation tl = tc.First();

                m_LastTouchState = m_TouchState;
                m_TouchState = tl.State;

                TouchLocation prevLocation;
                // The return value is not checked; the only later use of prevLocation's state is
                // the Pressed test that starts a sweep.
                tl.TryGetPreviousLocation(out prevLocation);

                if (tl.State == TouchLocationState.Pressed)
                {                    
                    m_ScreenTouched = true;
                    SetTouchPosition(tl.Position, out m_TouchPosition);
                    
                    m_TapTimer[m_TapIndex] = DateTime.Now;

                    // A press counts as a tap only when the previous touch frame was Released or
                    // Moved. A press seen straight after another Pressed frame sets only
                    // ScreenTouched.
                    if (m_LastTouchState == TouchLocationState.Released || m_LastTouchState == TouchLocationState.Moved)
                    {
                        m_ScreenTapped = true;                        
                    }
                }
                
                // A sweep starts on the first Moved frame whose previous location was still
                // Pressed, which means the finger moved right after touching down.
                if (tl.State == TouchLocationState.Moved && prevLocation.State == TouchLocationState.Pressed)
                {
                    m_ScreenSweeping = true;
                    m_SweepTimer = 0;
                }

                if (m_ScreenSweeping)
                {
                    if (tl.State == TouchLocationState.Released)
                    {
                        m_ScreenSweeping = false;
                    }
                    else
                    {
                        // Both positions are refreshed together so that their difference is this
                        // frame's movement. ShopWindow adds that difference to its scroll offset.
                        SetTouchPosition(prevLocation.Position, out m_LastTouchPosition);
                        SetTouchPosition(tl.Position, out m_TouchPosition);
                        m_SweepTimer += elapsed;
                    }
                }
            }

            // The previous states are saved before new ones are read; the Back edge test below
            // compares these two frames.
            m_LastGamePadState = m_GamePadState;
            m_GamePadState = GamePad.GetState(PlayerIndex.One);
            m_LastKeyboardState = m_KeyboardState;
            m_KeyboardState = Keyboard.GetState();

            // Back, or the Escape key, is reported for one frame only, on its Released-to-Pressed
            // edge. Holding the button does not repeat.
            m_BackClicked = false;

            var buttons = m_GamePadState.Buttons;

            if (buttons.Back == ButtonState.Pressed || m_KeyboardState.IsKeyDown(Keys.Escape))
            {
                // Both inputs must have been up in the previous frame. For example, holding Escape
                // and then pressing Back produces no click until both have been released.
                if (m_LastGamePadState.Buttons.Back == ButtonState.Released && m_LastKeyboardState.IsKeyUp(Keys.Escape))
                {
                    m_BackClicked = true;
                }
            }
        }
    }

    /// <summary>
    /// Per-part draw parameters for a composite sprite. Position, scale, rotation and alpha can be
    /// animated, while OriginalPosition and OriginalScale keep the construction values, because
    /// they have no setters, for restoring or measuring against.
    /// </summary>
    public struct CompositeDrawInfo
    {
        Vector2 m_Position;
        bool m_MirrorX;
        bool m_MirrorY;
        Vector2 m_Scale;
        float m_Rotation;
        float m_Alpha;

        Vector2 m_OriginalPosition;
        Vector2 m_OriginalScale;

        internal CompositeDrawInfo(Vector2 position, bool mirrorx, bool mirrory, Vector2 scale, float rotation, float alpha)
        {
            m_Position = position;
            m_MirrorX = mirrorx;
            m_MirrorY = mirrory;
            m_Scale = scale;
            m_Rotation = rotation;
            m_Alpha = alpha;

            m_OriginalPosition = m_Position;
            m_OriginalScale = m_Scale;
        }

        internal Vector2 Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        internal bool MirrorX
        {
            get
            {
                return m_MirrorX;
            }
        }

        internal bool MirrorY
        {
            get
            {
                return m_MirrorY;
            }
        }

        internal Vector2 Scale
        {
            get
            {
                return m_Scale;
            }
            set
            {
                m_Scale = value;
            }
        }

        internal float Rotation
        {
            get
            {
                return m_Rotation;
            }
            set
            {
                m_Rotation = value;
            }
        }

        internal float Alpha
        {
            get
            {
                return m_Alpha;
            }
            set
            {
                m_Alpha = value;
            }
        }

        internal Vector2 OriginalPosition
        {
            get
            {
                return m_OriginalPosition;
            }
        }

        internal Vector2 OriginalScale
        {
            get
            {
                return m_OriginalScale;
            }
        }
    }

    /// <summary>
    /// A particle that is reused by Activate and advanced by Update, which returns false once it
    /// dies. Damping, gravity and the scale midpoint come from the parent Emitter on every call
    /// rather than being copied at activation.
    /// </summary>
    public class Particle
    {
        Emitter m_Parent;

        bool m_Active = false;
        /// <summary>
        /// m_Life is the elapsed time since activation, m_Lifespan its limit, and m_Age their ratio
        /// clamped to 1. Scale and colour are interpolated by m_Age.
        /// </summary>
        double m_Age;
        double m_Life;
        double m_Lifespan;

        Vector2 m_Position;

        float m_Rotation;
        /// <summary>
        /// m_RotationTime is the time for one full turn; m_RotationTimer counts within the current
        /// turn.
        /// </summary>
        float m_RotationTime;
        float m_RotationTimer;
        bool m_RotateCycle;

        float m_StartScale;
        float m_MiddleScale;
        float m_EndScale;
        float m_Scale;

        Vector4 m_StartColour;
        Vector4 m_EndColour;
        Vector4 m_Colour;

        Vector2 m_Velocity;

        public Particle(Emitter parent)
        {
            m_Parent = parent;
        }

        public bool Active
        {
            get
            {
                return m_Active;
            }
        }

        public Vector2 Position
        {
            set { m_Position = value; }
            get { return m_Position; }
        }

        public float Rotation
        {
            get
            {
                return m_Rotation;
            }
        }

        public float Scale
        {
            get
            {
                return m_Scale;
            }
        }

        public Vector4 Colour
        {
            get
            {
                return m_Colour;
            }
        }

        /// <summary>
        /// Turns off the spinning cycle so Update leaves the angle alone. Activate turns the cycle
        /// back on, so this must be called after Activate to take effect.
        /// </summary>
        public void SetStaticRotation(float absoluteRotation)
        {
            m_RotateCycle = false;
            m_Rotation = absoluteRotation;
        }

        /// <summary>
        /// Resets timers and rotation and starts scale at startScale. m_Age and m_Colour are not
        /// reset here: they keep the previous values until the first Update recomputes them.
        /// </summary>
        public void Activate(Vector2 position, Vector4 startColour, Vector4 endColour, Vector2 initialVelocity, float startScale, float middleScale, float endScale, float rotationTime, double lifeSpan)
        {
            m_Position = position;
            m_StartColour = startColour;
            m_EndColour = endColour;
            m_Velocity = initialVelocity;
            m_StartScale = startScale;
            m_MiddleScale = middleScale;
            m_EndScale = endScale;
            m_RotationTime = rotationTime;
            m_Lifespan = lifeSpan;

            m_Rotation = 0;
            m_Life = 0;
            m_RotationTimer = 0;
            m_RotateCycle = true;
            m_Scale = startScale;

            m_Active = true;
        }

        public bool Update(double elapsed)
        {
            m_Life += elapsed;

            // Lifespan 2 with life 0.5 gives an age of 0.25. A zero lifespan divides a positive
            // life to infinity, which the Min clamps to 1, so the particle dies on its first
            // Update.
            m_Age = Math.Min(1.0d, m_Life / m_Lifespan);

            // Damping subtracts a fixed amount per second from each axis independently, against
            // that axis's sign. It is not stopped at zero: with coefficient 10 and elapsed 0.1 the
            // amount is 1, so an X speed of 0.4 becomes -0.6.
            if (m_Parent.DampingCoefficient > 0)
            {
                float amount = m_Parent.DampingCoefficient * (float)elapsed;

                float dampX = amount * -Math.Sign(m_Velocity.X);
                float dampY = amount * -Math.Sign(m_Velocity.Y);

                m_Velocity.X += dampX;
                m_Velocity.Y += dampY;
            }

            // Position moves with the velocity from before gravity is added, so this frame's
            // gravity first affects position on the next Update.
            m_Position += m_Velocity * (float)elapsed;
            m_Velocity += m_Parent.GravityDirectionalForce * (float)elapsed;

            // Two-stage scale: start to middle over ages 0 to MiddlePosition, then middle to end
            // over the rest. With MiddlePosition 0.25 and scales 0, 2 and 1, age 0.125 gives 1 and
            // age 0.625 gives 2 + (-1 × 0.375/0.75) = 1.5.
            if (m_Parent.MiddlePosition > 0)
            {
                if (m_Age < m_Parent.MiddlePosition)
                {
                    m_Scale = m_StartScale + ((m_MiddleScale - m_StartScale) * ((float)m_Age / m_Parent.MiddlePosition));
                }
                else
                {
                    m_Scale = m_MiddleScale + ((m_EndScale - m_MiddleScale) * (((float)m_Age - m_Parent.MiddlePosition) / (1.0f - m_Parent.MiddlePosition)));
                }
            }
            else
            {
                m_Scale = MathHelper.Lerp(m_StartScale, m_EndScale, (float)m_Age);
            }

            m_Colour.X = MathHelper.Lerp(m_StartColour.X, m_EndColour.X, (float)m_Age);
            m_Colour.Y = MathHelper.Lerp(m_StartColour.Y, m_EndColour.Y, (float)m_Age);
            m_Colour.Z = MathHelper.Lerp(m_StartColour.Z, m_EndColour.Z, (float)m_Age);
            m_Colour.W = MathHelper.Lerp(m_StartColour.W, m_EndColour.W, (float)m_Age);

            // Spins one full turn per m_RotationTime. With a time of 2 and a timer of 1.5 the
            // angle is 270 degrees. At a full turn the timer is reset to zero, and the time past
            // the end of the turn is discarded rather than carried over.
            if (m_RotateCycle)
            {
                m_RotationTimer += (float)elapsed;

                float pc = Math.Min(1, m_RotationTimer / m_RotationTime);
                float degree = 360 * pc;
                m_Rotation = MathHelper.ToRadians(degree);

                if (pc == 1)
                {
                    m_RotationTimer = 0;
                }
            }

            // Age reaches exactly 1 only through the Min clamp, so the particle deactivates in the
            // same Update in which its life reaches the lifespan. That frame's position, scale and
            // colour have still been computed.
            if (m_Age == 1.0d)
            {
                m_Active = false;
            }

            return m_Active;
        }
    }

    /// <summary>
    /// A sprite sheet cut into equal cells laid out row by row, m_Cols to a row. It supplies the
    /// source rectangle for a frame and a per-frame mask of which pixels are opaque.
    /// </summary>
    public struct GameObjectTextureInfo
    {
        Texture2D m_Texture;
        int m_CellWidth;
        int m_CellHeight;
        int m_Frames;
        int m_Cols;
        Rectangle m_Bounds;
        bool m_MidHandle;
        Rectangle m_DrawRect;
        Vector2 m_Origin;
        Vector2 m_Offset;

        public GameObjectTextureInfo(Texture2D texture, int cellWidth, int cellHeight, int frames, int cols, Rectangle bounds, bool midHandle, Vector2 offset)
        {
            m_Texture = texture;
            m_CellWidth = cellWidth;
            m_CellHeight = cellHeight;
            m_Frames = frames;
            m_Cols = cols;
            m_Bounds = bounds;
            m_MidHandle = midHandle;
            m_Offset = offset;

            // Stays empty until SetDrawRect is called for a frame.
            m_DrawRect = new Rectangle();

            if (m_MidHandle)
            {
                // Integer division truncates, so a 33-pixel-wide cell gets an origin X of 16.
                m_Origin = new Vector2(m_CellWidth / 2, m_CellHeight / 2);
            }
            else
            {
                m_Origin = Vector2.Zero;
            }
        }

        public Texture2D Texture
        {
            get
            {
                return m_Texture;
            }
        }

        public Rectangle DrawRect
        {
            get
            {
                return m_DrawRect;
            }
        }

        public Vector2 Origin
        {
            get
            {
                return m_Origin;
            }
        }

        public Vector2 Offset
        {
            get
            {
                return m_Offset;
            }
        }

        /// <summary>
        /// Row-major lookup: with 32×32 cells and 4 columns, frame 6 is column 2, row 1, giving the
        /// rectangle at (64,32). The frame is not checked against m_Frames.
        /// </summary>
        public void SetDrawRect(int frame)
        {
            m_DrawRect.X = m_CellWidth * (frame % m_Cols);
            m_DrawRect.Y = m_CellHeight * (frame / m_Cols);
            m_DrawRect.Width = m_CellWidth;
            m_DrawRect.Height = m_CellHeight;
        }

        /// <summary>
        /// Reads the whole texture once and returns one bit mask per frame, with bit x + y ×
        /// cellWidth set where that pixel is opaque enough, for pixel-level overlap tests.
        /// </summary>
        public List<BitArray> GetPixelData()
        {
            List<BitArray> pixelData = new List<BitArray>();
            Color[] colorData = new Color[m_Texture.Width * m_Texture.Height];
            m_Texture.GetData<Color>(colorData);

            for (int i = 0; i < m_Frames; i++)
            {
                BitArray spriteData = new BitArray(m_CellWidth * m_CellHeight);
                int frameX = i % m_Cols;
                int frameY = i / m_Cols;

                for (int y = 0; y < m_CellHeight; y++)
                {
                    for (int x = 0; x < m_CellWidth; x++)
                    {
                        // Index of the frame's top-left pixel in the flat colour array. With a
                        // 128-wide texture, 32×32 cells and 4 columns, frame 5 starts at 1 × (128
                        // × 32) + 32 = 4128, and its pixel (3,2) is at 4128 + 256 + 3 = 4387.
                        int sourceFrameOffset = (frameY * (m_Texture.Width * m_CellHeight)) + (frameX * m_CellWidth);

                        int xyIndex = x + (y * m_CellWidth);
                        int pixelIndex = sourceFrameOffset + (y * m_Texture.Width) + x;

                        Color pixel = colorData[pixelIndex];

                        bool hasData;

                        // Alpha above 20 out of 255 counts as solid, so faint anti-aliased edges
                        // are left out of the mask.
                        if (pixel.A > 20)
                        {
                            hasData = true;
                        }
                        else
                        {
                            hasData = false;
                        }

                        spriteData[xyIndex] = hasData;
                    }
                }

                pixelData.Add(spriteData);
            }

            return pixelData;
        }
    }

    /// <summary>
    /// One step of an animation sequence for a named part. The first constructor describes a move
    /// to an offset, with scale and alpha left at 1; the second describes a scale and alpha change,
    /// with the offset left at zero.
    /// </summary>
    public struct SequencerInfo
    {
        SequenceCommandType m_CommandType;
        string m_PartKey;
        Vector2 m_TargetOffset;
        Vector2 m_StartScale;
        Vector2 m_TargetScale;
        float m_StartAlpha;
        float m_TargetAlpha;
        double m_BaseTime;
        double m_Time;
        int m_DrawInfoIndex;
        string m_Sound;
        bool m_LinkPosition;

        public SequencerInfo(SequenceCommandType commandType, string partKey, Vector2 targetOffset, double time, int drawInfoIndex, string sound, bool linkPosition)
        {
            m_CommandType = commandType;
            m_PartKey = partKey;
            m_TargetOffset = targetOffset;
            m_BaseTime = time;
            m_Time = time;
            m_DrawInfoIndex = drawInfoIndex;
            m_Sound = sound;
            m_LinkPosition = linkPosition;

            m_StartAlpha = 1.0f;
            m_TargetAlpha = 1.0f;
            m_StartScale = Vector2.One;
            m_TargetScale = Vector2.One;
        }

        public SequencerInfo(SequenceCommandType commandType, string partKey, Vector2 startScale, Vector2 targetScale, float startAlpha, float targetAlpha, double time, int drawInfoIndex, string sound, bool linkPosition)
        {
            m_CommandType = commandType;
            m_PartKey = partKey;
            m_StartAlpha = startAlpha;
            m_TargetAlpha = targetAlpha;
            m_StartScale = startScale;
            m_TargetScale = targetScale;
            m_BaseTime = time;
            m_Time = time;
            m_DrawInfoIndex = drawInfoIndex;
            m_Sound = sound;
            m_LinkPosition = linkPosition;

            m_TargetOffset = Vector2.Zero;
        }

        public SequenceCommandType CommandType
        {
            get
            {
                return m_CommandType;
            }
        }

        public string PartKey
        {
            get
            {
                return m_PartKey;
            }
        }

        public Vector2 TargetOffset
        {
            get
            {
                return m_TargetOffset;
            }
        }

        public Vector2 StartScale
        {
            get
            {
                return m_StartScale;
            }
        }

        public Vector2 TargetScale
        {
            get
            {
                return m_TargetScale;
            }
        }

        public float StartAlpha
        {
            get
            {
                return m_StartAlpha;
            }
            set
            {
                m_StartAlpha = value;
            }
        }

        public float TargetAlpha
        {
            get
            {
                return m_TargetAlpha;
            }
        }

        public double Time
        {
            get
            {
                return m_Time;
            }
            // The setter treats the value as a delay added to the constructed time rather than
            // replacing it. With a base of 2, setting 1.5 gives 3.5, and setting 0.5 later gives
            // 2.5, not 4.
            set
            {
                m_Time = m_BaseTime + value;
            }
        }

        public int DrawInfoIndex
        {
            get
            {
                return m_DrawInfoIndex;
            }
            set
            {
                m_DrawInfoIndex = value;
            }
        }

        public string Sound
        {
            get
            {
                return m_Sound;
            }
        }

        public bool LinkPosition
        {
            get
            {
                return m_LinkPosition;
            }
        }
    }

    /// <summary>
    /// A clipped, vertically scrolling list of shop items. Touching an item's button raises the
    /// scene manager's upgrade event, and the running cost total is redrawn in a red font when it
    /// exceeds the engine's XP.
    /// </summary>
    public class ShopWindow
    {
        List<ShopWindowItem> m_WindowItems = new List<ShopWindowItem>();

        ShopScene m_ShopScene;

        Rectangle m_BaseWindowBounds;
        Rectangle m_WindowBounds;
        Rectangle m_ScissorBounds;
        Texture2D m_Scroller;

        SpriteFont m_TitleFont;
        SpriteFont m_DescriptionFont;

        RasterizerState m_RState;

        /// <summary>
        /// Scroll offsets are 0 at the top and negative when scrolled down; m_ScrollMin is the
        /// lowest allowed value and stays 0 while all items fit.
        /// </summary>
        float m_ScrollMin;
        float m_ScrollOffsetY;
        float m_BaseScrollOffset;

        FontRenderer m_TotalFR;
        /// <summary>
        /// m_LastTotal lets the font and text be refreshed only when the total changes.
        /// </summary>
        int m_Total;
        int m_LastTotal;

        public ShopWindow(ShopScene shopScene, Rectangle windowBounds, Texture2D scroller, SpriteFont titleFont, SpriteFont descriptionFont)
        {
            m_ShopScene = shopScene;
            m_BaseWindowBounds = windowBounds;
            m_WindowBounds = windowBounds;
            m_Scroller = scroller;

            m_TitleFont = titleFont;
            // These set LineSpacing on the font objects passed in, so every other user of the same
            // fonts sees the new spacing.
            m_TitleFont.LineSpacing = 22;

            m_DescriptionFont = descriptionFont;
            m_DescriptionFont.LineSpacing = 15;

            // Scissor testing clips item drawing to m_ScissorBounds, which lets scrolled items
            // disappear at the window edges.
            m_RState = new RasterizerState()
                {
                    ScissorTestEnable = true,
                    CullMode = CullMode.None
                };

            m_TotalFR = new FontRenderer(m_ShopScene, m_ShopScene.Manager.Fonts[SceneFont.ShopDigits], new Vector2(489, 403) + m_ShopScene.ShopPosition, "00000", -20, -4, new Rectangle((int)m_ShopScene.ShopPosition.X + 441, (int)m_ShopScene.ShopPosition.Y + 390, 91, 20));
        }

        public Rectangle WindowBounds
        {
            get
            {
                return m_WindowBounds;
            }
        }

        public SpriteFont TitleFont
        {
            get
            {
                return m_TitleFont;
            }
        }

        public SpriteFont DescriptionFont
        {
            get
            {
                return m_DescriptionFont;
            }
        }

        public float ScrollOffsetY
        {
            get
            {
                return m_ScrollOffsetY;
            }
        }

        public int TotalCost
        {
            get
            {
                return m_Total;
            }
        }

        /// <summary>
        /// Recomputed from scratch over every item. Whatever PurchaseCost returns for an item that
        /// has not been selected is included as it is.
        /// </summary>
        int GetTotalCost()
        {
            int total = 0;

            for (int i = 0; i < m_WindowItems.Count; i++)
            {
                total += m_WindowItems[i].Upgrade.PurchaseCost;
            }

            return total;
        }

        public void PurchaseUpgrades()
        {
            for (int i = 0; i < m_WindowItems.Count; i++)
            {
                m_WindowItems[i].Upgrade.PurchaseUpgrade();
            }
        }

        public void ResetUpgrades()
        {
            for (int i = 0; i < m_WindowItems.Count; i++)
            {
                m_WindowItems[i].Upgrade.ResetUpgrade();
            }
        }

        /// <summary>
        /// Stacks items by count times the new item's height, so the offsets line up only when all
        /// items share one height. With height 100 and a 250-high window, the third item makes 300
        /// &gt; 250, which sets m_ScrollMin to -50.
        /// </summary>
        public void AddWindowItem(ShopWindowItem item)
        {
            item.OffsetY = item.Height * m_WindowItems.Count;
            m_WindowItems.Add(item);

            if (item.Height * m_WindowItems.Count > m_WindowBounds.Height)
            {
                m_ScrollMin = -(item.Height * m_WindowItems.Count - m_WindowBounds.Height);
            }
        }

        /// <summary>
        /// Works only when the last known touch point lies inside the clipped window. A new press
        /// is passed to the items in order, and the first one that reports a button, with an id
        /// other than -1, handles it.
        /// </summary>
        public void HandleInput(InputState input)
        {
            m_BaseScrollOffset = m_ScrollOffsetY;

            if (input.TouchPosition.X >= m_ScissorBounds.Left && input.TouchPosition.X <= m_ScissorBounds.Right && input.TouchPosition.Y >= m_ScissorBounds.Top && input.TouchPosition.Y <= m_ScissorBounds.Bottom)
            {
                if (input.ScreenTouched)
                {                    
                    for (int i = 0; i < m_WindowItems.Count; i++)
                    {
                        int id = m_WindowItems[i].ButtonPressed(input.TouchPosition);

                        if (id != -1)
                        {
                            AudioManager.PlaySound(SoundEffectType.SwitchClick);
                            
                            // The event is raised before the total is recomputed so that the
                            // handler's change to the upgrade is counted. An id of 0 is passed as
                            // true in the event arguments, and any other id as false.
                            m_ShopScene.Manager.OnShopUpgradeAction(new SceneManager.ShopUpgradeEventArgs(m_WindowItems[i].Upgrade, id == 0));
                            m_Total = GetTotalCost();

                            if (m_Total != m_LastTotal)
                            {
                                // A total equal to the XP still uses the normal font; only a total
                                // strictly greater switches it to red.
                                if (m_Total > m_ShopScene.Engine.XP)
                                {
                                    m_TotalFR.Font = m_ShopScene.Manager.Fonts[SceneFont.ShopDigitsRed];
                                }
                                else
                                {
                                    m_TotalFR.Font = m_ShopScene.Manager.Fonts[SceneFont.ShopDigits];
                                }
                                
                                m_TotalFR.SetText(m_Total.ToString("00000"));
                            }
                            m_LastTotal = m_Total;

                            break;
                        }
                    }
                }

                if (input.ScreenSweeping)
                {
                    // Adds this frame's finger movement to the offset and keeps it within
                    // [m_ScrollMin, 0]. From -30 with m_ScrollMin -50, two moves of -12 give -42
                    // and then -50 instead of -54.
                    m_ScrollOffsetY = MathHelper.Clamp(m_BaseScrollOffset + (input.TouchPosition.Y - input.LastTouchPosition.Y), m_ScrollMin, 0);
                }
            }
        }

        /// <summary>
        /// Keeps the window aligned with the scene's current position and derives the scissor
        /// rectangle from it. HandleInput tests touches against that rectangle and Draw clips to
        /// it.
        /// </summary>
        public void Update(double elapsed)
        {
            m_WindowBounds.X = m_BaseWindowBounds.Left + (int)m_ShopScene.Position.X;
            m_WindowBounds.Y = m_BaseWindowBounds.Top + (int)m_ShopScene.Position.Y;
            m_ScissorBounds = m_WindowBounds;
            // Keeps the rectangle's origin on screen and trims the width and height at the right
            // and bottom edges; a window at X 900 that is 300 wide gets a scissor width of 1024 -
            // 900 = 124.
            m_ScissorBounds.X = MathHelper.Clamp(m_ScissorBounds.X, 0, Global.Resolution.X);
            m_ScissorBounds.Width = Math.Min(m_ScissorBounds.Width, Global.Resolution.X - m_ScissorBounds.X);
            m_ScissorBounds.Y = MathHelper.Clamp(m_ScissorBounds.Y, 0, Global.Resolution.Y);
            m_ScissorBounds.Height = Math.Min(m_ScissorBounds.Height, Global.Resolution.Y - m_ScissorBounds.Y);
            
            m_TotalFR.Update(elapsed);
        }

        /// <summary>
        /// Items are drawn in their own clipped batch; a second, unclipped batch then draws the
        /// scroll thumb so it is never clipped by the list area.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            batch.GraphicsDevice.ScissorRectangle = m_ScissorBounds;

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, m_RState);

            int i;
            for (i = 0; i < m_WindowItems.Count; i++)
            {
                m_WindowItems[i].Draw(batch);
            }

            batch.End();
            batch.Begin();

            // Fraction of the scroll range covered, mapped onto a 294-pixel track. When the list
            // fits the window m_ScrollMin stays 0 and the scroller stays at the top.
            float scrollSlotOffset = m_ScrollMin == 0 ? 0 : 294 * (Math.Abs(ScrollOffsetY) / Math.Abs(m_ScrollMin));
            Vector2 scrollerPosition = new Vector2(565, 60 + scrollSlotOffset);
            // The thumb is centred on its texture and placed relative to both the scene's position
            // and the shop's position, so it moves with the sliding scene.
            batch.Draw(m_Scroller, m_ShopScene.Position + m_ShopScene.ShopPosition + scrollerPosition, null, Color.White, 0, new Vector2(m_Scroller.Width / 2, m_Scroller.Height / 2), 1.0f, SpriteEffects.None, 1.0f);

            batch.End();

            m_TotalFR.Draw(batch);
        }
    }

    /// <summary>
    /// Asks the player whether the game may stop their music and play its own sounds, records the
    /// answer in Global.NoBGSounds, and then loads the title scene.
    /// </summary>
    public class UserMusicScene : Scene
    {
        bool m_Done;

        public UserMusicScene(SceneManager manager) : base(manager, 0, 0, SceneTransitionStyle.None)
        {

        }

        public override void UnhookEvents()
        {

        }

        public override void Update(GameTime gameTime, bool coveredByOtherScene)
        {
            base.Update(gameTime, coveredByOtherScene);

            // m_Done makes the prompt and the scene change happen only once, even though Update
            // keeps being called afterwards.
            if (!m_Done)
            {
                bool done = false;
                int? result = MessageBox.ShowMessageBox("Play game sounds", "IonBall would like to play it's own music and sound effects, is it ok to stop playing your music?", new String[] { "Yes", "No" }, 0, MessageBoxIcon.Alert);

                // Button 0 is Yes: the player's music is stopped. If the result is null or matches
                // neither button, done stays false and the box is shown again on the next Update.
                if (result == 0 && result != null)
                {
                    MediaPlayer.Stop();
                    Global.NoBGSounds = false;
                    done = true;
                }
                else if (result == 1 && result != null)
                {
                    // Music is muted only when it is not muted already, which avoids muting it a
                    // second time.
                    if (!AudioManager.MasterAmbientMuted)
                    {
                        AudioManager.MuteMusic();
                    }
                    Global.NoBGSounds = true;
                    done = true;
                }

                if (done)
                {
                    LoadingScene.Load(Manager, true, new TitleScene(Manager));
                    m_Done = true;
                }
            }
        }
    }
}
