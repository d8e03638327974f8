/*
 * Shows a window one draw-width wide and one screen tall into one or more stacked background
 * textures, or moves a whole static image across the screen. The window's place is kept as
 * normalized X and Y values from 0 to 1. X maps across the first texture's spare width. Y maps
 * across the combined spare height of all textures, which picks both the texture and the offset
 * inside it. The scroll setup methods store a start, a target and a duration, and Update
 * interpolates linearly each frame. When a vertical scroll finishes it can raise the scene
 * manager's BackgroundFinishedScrolling event.
 */
namespace IonBall
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class BGLayer
    {
        private float m_Alpha = 1f;
        private SceneManager m_Manager;
        private bool m_RaiseScrollFinishedEvent;
        private bool m_StaticImage;
        private Texture2D[] m_Textures;
        private Vector2 m_Position;
        private Vector2 m_StartPosition;
        private Vector2 m_EndPosition;

        private Rectangle m_DrawRegion;
        /// <summary>
        /// The unwrapped vertical offset across all textures, before it is split into a texture
        /// index and a local Y.
        /// </summary>
        private int m_YOffset;
        /// <summary>
        /// Width of the draw region. The texture height is written as m_TextureHeight.
        /// </summary>
        private int m_DrawWidth;
        /// <summary>
        /// Horizontal scroll range: the first texture's width minus the draw width.
        /// </summary>
        private int m_MaxWidth;
        private int m_ScreenHeight;

        /// <summary>
        /// Starts at 0.5, so the view is horizontally centred until it is moved.
        /// </summary>
        private float m_NormalX = 0.5f;
        private float m_NormalY;

        private bool m_Scroll;
        private Axis m_ScrollAxis;
        private float m_ScrollStartX;
        private float m_ScrollTargetX;
        private float m_ScrollStartY;
        private float m_ScrollTargetY;
        private double m_ScrollTime;
        private double m_ScrollTimeElapsed;

        /// <summary>
        /// Total vertical scroll range, the sum of each texture's height minus the screen height.
        /// </summary>
        private int m_TextureHeight;
        private int m_TextureIndex;

        /// <summary>
        /// When set, X scrolling moves m_Position.X between m_StartPosX and m_EndPosX and leaves
        /// the draw region fixed.
        /// </summary>
        private bool m_TextureScroll;
        private float m_StartPosX;
        private float m_EndPosX;
        private int m_TextureScrollWidth;
        private bool m_ReverseNormal;
        /// <summary>
        /// In texture-scroll mode this replaces the duration passed to ScrollLayer for X scrolls.
        /// </summary>
        private double m_ScrollTimeOverride;

        /// <summary>
        /// Chains to the full constructor with a starting normalized Y of 0, the top of the first
        /// texture.
        /// </summary>
        public BGLayer(SceneManager manager, Vector2 position, int drawWidth, int screenHeight, bool staticImage, bool raiseScrollFinishedEvent, params Texture2D[] textures) : this(manager, position, drawWidth, screenHeight, staticImage, raiseScrollFinishedEvent, 0f, textures)
        {
        }

        public BGLayer(SceneManager manager, Vector2 position, int drawWidth, int screenHeight, bool staticImage, bool raiseScrollFinishedEvent, float startYPosition, params Texture2D[] textures)
        {
            this.m_Manager = manager;
            this.m_Textures = textures;

            this.m_Position = position;
            this.m_StartPosition = position;
            this.m_DrawWidth = drawWidth;
            this.m_ScreenHeight = screenHeight;
            this.m_StaticImage = staticImage;
            this.m_RaiseScrollFinishedEvent = raiseScrollFinishedEvent;

            this.m_TextureHeight = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                // Adds only the part of each texture taller than the screen. For example, two
                // 1200-pixel textures on a 720-pixel screen give 480 + 480 = 960.
                this.m_TextureHeight += textures[i].Height - this.m_ScreenHeight;
            }

            this.m_NormalY = startYPosition;

            InitialiseLayer();
        }

        public bool StaticImage
        {
            get { return m_StaticImage; }
        }

        public Texture2D Texture
        {
            get { return this.m_Textures[this.m_TextureIndex]; }
        }

        public Vector2 Position
        {
            get { return this.m_Position; }
        }

        public Rectangle DrawRegion
        {
            get { return this.m_DrawRegion; }
        }

        public int YOffset
        {
            get { return this.m_YOffset; }
        }

        public float Alpha
        {
            get { return this.m_Alpha; }
            set { this.m_Alpha = value; }
        }

        public float NormalY
        {
            get { return this.m_NormalY; }
        }

        public int TextureHeight
        {
            get { return this.m_TextureHeight; }
        }

        private void InitialiseLayer()
        {
            // Horizontal range and vertical slicing are taken from the first texture, so all
            // textures are assumed to share its size.
            this.m_MaxWidth = this.m_Textures[0].Width - this.m_DrawWidth;
            this.m_DrawRegion = new Rectangle(0, 0, this.m_DrawWidth, this.m_ScreenHeight);
            SetDrawRegionX(this.m_NormalX);
            SetDrawRegionY(this.m_NormalY);
        }

        private void SetDrawRegionX(float normal)
        {
            // For example, a 1600-pixel texture with a 1280-pixel draw width gives a range of 320,
            // and a normal of 0.5 puts X at 160.
            int offset = (int)(this.m_MaxWidth * normal);
            this.m_DrawRegion.X = offset;
            this.m_NormalX = normal;
        }

        private void SetDrawRegionY(float normal)
        {
            int offset = (int)(this.m_TextureHeight * normal);
            this.m_NormalY = normal;

            int textureHeight = this.m_Textures[0].Height;
            // Each texture covers (height - screen height) pixels of the total offset. With two
            // 1200-pixel textures and a 720-pixel screen (total 960), a normal of 0.25 gives
            // offset 240, index 0 and Y 240. A normal of 0.75 gives offset 720, index 1 and Y 720
            // % 480 = 240.
            this.m_TextureIndex = offset / (textureHeight - this.m_ScreenHeight);
            int drawRegionYOffset = offset;
            // At a normal of 1 the offset equals the total, so the index runs one past the end. It
            // is clamped to the last texture, shown at its bottom edge (Y 480 in the example).
            if (this.m_TextureIndex >= this.m_Textures.Length)
            {
                this.m_TextureIndex = this.m_Textures.Length - 1;
                drawRegionYOffset = textureHeight - this.m_ScreenHeight;
            }
            else if (this.m_TextureIndex > 0)
            {
                drawRegionYOffset = offset % (this.m_TextureIndex * textureHeight - (this.m_TextureIndex * this.m_ScreenHeight));
            }

            this.m_DrawRegion.Y = drawRegionYOffset;
            this.m_YOffset = offset;
        }

        public void SetTextureScrollXParameters(int drawRegionXOffset, float startX, float endX, bool reverseNormal, double scrollTime)
        {
            this.m_StartPosX = startX;
            this.m_EndPosX = endX;
            // The distance in pixels that Position.X travels as the normal goes from 0 to 1. For
            // example, startX 100 and endX 300 give 200.
            this.m_TextureScrollWidth = (int)(this.m_EndPosX - this.m_StartPosX);
            this.m_ReverseNormal = reverseNormal;
            this.m_ScrollTimeOverride = scrollTime;

            this.m_TextureScroll = true;
            this.m_DrawRegion.X = drawRegionXOffset;
            this.m_DrawRegion.Width = this.m_DrawWidth;
        }

        /// <summary>
        /// Only Update's static-image branch uses this. It interpolates from the constructor
        /// position, not from the current one, and leaves the scroll axis unchanged.
        /// </summary>
        public void SetStaticScroll(Vector2 endPosition, double scrollTime)
        {
            this.m_Scroll = true;
            this.m_EndPosition = endPosition;
            this.m_ScrollTime = scrollTime;
            this.m_ScrollTimeElapsed = 0f;
        }

        public void ScrollLayer(Axis scrollAxis, float target, double scrollTime)
        {
            this.m_Scroll = true;
            if (scrollAxis == Axis.XAxis)
            {
                this.m_ScrollStartX = this.m_NormalX;
                this.m_ScrollTargetX = target;

                if (this.m_TextureScroll)
                {
                    // X scroll time is proportional to the normalized distance. For example, a
                    // base of 4 seconds moving from 0.5 to 1.0 takes 2 seconds. A zero distance
                    // gives a zero duration, which ends on the first Update with positive elapsed
                    // time.
                    this.m_ScrollTime = this.m_ScrollTimeOverride * Math.Abs(this.m_NormalX - target);
                }
                else
                {
                    this.m_ScrollTime = scrollTime * Math.Abs(this.m_NormalX - target);
                }
            }
            else
            {
                this.m_ScrollStartY = this.m_NormalY;
                this.m_ScrollTargetY = target;
                // A Y scroll takes the full scrollTime whatever the distance.
                this.m_ScrollTime = scrollTime;
            }

            this.m_ScrollAxis = scrollAxis;
            this.m_ScrollTimeElapsed = 0f;
        }

        public void Update(double elapsed)
        {
            if (this.m_Scroll)
            {
                this.m_ScrollTimeElapsed += elapsed;
                // Clamped to 1, so overshoot lands exactly on the target, and the equality test
                // below can end the scroll.
                float scrollTimeNormal = (float)Math.Min(1.0, (this.m_ScrollTimeElapsed / this.m_ScrollTime));

                if (this.m_StaticImage)
                {
                    this.m_Position = Vector2.Lerp(this.m_StartPosition, this.m_EndPosition, scrollTimeNormal);
                }
                else if (this.m_ScrollAxis == Axis.YAxis)
                {
                    float interpolatedTarget = MathHelper.Lerp(this.m_ScrollStartY, this.m_ScrollTargetY, scrollTimeNormal);
                    SetDrawRegionY(interpolatedTarget);
                }
                else
                {
                    float interpolatedTarget = MathHelper.Lerp(this.m_ScrollStartX, this.m_ScrollTargetX, scrollTimeNormal);
                    if (this.m_TextureScroll)
                    {
                        //just a texture scroll.
                        if (this.m_ReverseNormal) { interpolatedTarget = 1f - interpolatedTarget; }

                        this.m_Position.X = this.m_StartPosX + (interpolatedTarget * this.m_TextureScrollWidth);

                        if (this.m_ReverseNormal) { interpolatedTarget = 1f - interpolatedTarget; }
                        this.m_NormalX = interpolatedTarget;
                    }
                    else
                    {
                        SetDrawRegionX(interpolatedTarget);
                    }
                }

                if (scrollTimeNormal == 1f)
                {
                    this.m_Scroll = false;
                    // The event is raised only for Y-axis scrolls on layers created with
                    // raiseScrollFinishedEvent set.
                    if (this.m_RaiseScrollFinishedEvent && this.m_ScrollAxis == Axis.YAxis)
                    {
                        this.m_Manager.OnBackgroundFinishedScrolling(EventArgs.Empty);
                    }
                }
            }
        }
    }
}
