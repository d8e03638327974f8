using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall.Engine
{
    /// <summary>
    /// Abstract base class for any game object in the game
    /// </summary>
    public abstract class IBObject
    {
        #region fields
        // whether active
        private bool m_Active;
        // whether enabled (e.g. active and not fading)
        private bool m_Enabled;

        // position of object
        protected Vector2 position;
        // last position of object
        private Vector2 m_LastPosition;
        // scale of object to be rendered (from its inherent dimensions)
        protected Vector2 scale = Vector2.One;
        // rotation of object to be rendered
        protected float rotation;
        // alpha opacity of object
        private float m_Alpha;

        // the draw order
        private float m_DrawOrder;

        // animation frame
        private int m_AnimFrame;
        // animation elapsed time
        private double m_AnimElapsed;
        // whether animating
        private bool m_Animating;
        // whether to animate in a ping pong fashion
        private bool m_PingPong;
        // the direction of ping pong 'animation' (-1 or +1)
        private int m_AnimDir = 1;
        // whether to not reset animation to start after completion (and stop at the end)
        private bool m_NoResetAfterAnim;

        // amount of time taken for a scaling operation to take place
        private double m_ScaleTime = 0.05;
        // timer for how long a scaling operation will last for
        double m_ScaleTimer;

        // the diffuse component of the object
        private Vector3 m_DiffuseComponent = Vector3.One;
        // amount of time over which to 'fade' the object
        private double m_FadeTime = 1.0;
        // timer for the current 'fade'
        double m_FadeTimer;
        // whether fading in/out
        bool m_Fade;

        // the key to look up the texture to render
        private string m_TextureKey;
        // the previous key to look up the texture to render
        private string m_LastTextureKey;

        // whether this object has updated this frame
        bool m_HasUpdated;
        #endregion

        #region constructor
        protected IBObject(string textureKey)
        {
            m_TextureKey = textureKey;
        }
        #endregion

        #region properties
        /// <summary>
        /// Whether this object is active
        /// </summary>
        public bool Active
        {
            get { return m_Active; }
            internal set { m_Active = value; }
        }

        /// <summary>
        /// Whether this object is enabled (active, or inactive and still fading out)
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            internal set { m_Enabled = value; }
        }

        /// <summary>
        /// Gets or sets the position of the object
        /// </summary>
        public virtual Vector2 Position
        {
            get { return position; }
            internal set { position = value; }
        }

        /// <summary>
        /// Gets the last position of the object
        /// </summary>
        public Vector2 LastPosition
        {
            get { return m_LastPosition; }
            protected set { m_LastPosition = value; }
        }

        /// <summary>
        /// Gets or sets the scale of the object to be rendered
        /// </summary>
        public Vector2 Scale
        {
            get { return scale; }
            internal set { scale = value; }
        }

        /// <summary>
        /// Gets the rotation of the object (used for rendering purposes)
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
        }

        /// <summary>
        /// Sets the diffuse component of the object
        /// </summary>
        protected Vector3 DiffuseComponent
        {
            set { m_DiffuseComponent = value; }
        }

        /// <summary>
        /// Gets the component color of the object
        /// </summary>
        public Color ComponentColor
        {
            get
            {
                return new Color(m_DiffuseComponent.X, m_DiffuseComponent.Y, m_DiffuseComponent.Z, m_Alpha);
            }
        }

        /// <summary>
        /// Gets or sets the alpha component of the object
        /// </summary>
        public float Alpha
        {
            get { return m_Alpha; }
            protected set { m_Alpha = value; }
        }

        /// <summary>
        /// Gets or sets the draw order of the object
        /// </summary>
        public float DrawOrder
        {
            get { return m_DrawOrder; }
            protected internal set { m_DrawOrder = value; }
        }

        /// <summary>
        /// Gets or sets the animation frame of the object
        /// </summary>
        public int AnimFrame
        {
            get { return m_AnimFrame; }
            protected set { m_AnimFrame = value; }
        }

        /// <summary>
        /// Gets whether this object is animating
        /// </summary>
        protected bool Animating
        {
            get { return m_Animating; }
        }

        /// <summary>
        /// Sets how long a scaling operation will take place for
        /// </summary>
        protected double ScaleTime
        {
            set { m_ScaleTime = value; }
        }

        /// <summary>
        /// Gets whether this object is in the process of fading in or out
        /// </summary>
        internal bool Fade
        {
            get { return m_Fade; }
        }

        /// <summary>
        /// Gets or sets the texture key of the object
        /// </summary>
        public string TextureKey
        {
            get { return m_TextureKey; }
            protected set
            {
                // Only one previous key is kept, so two swaps in a row lose the original key.
                m_LastTextureKey = m_TextureKey;
                m_TextureKey = value;
            }
        }

        /// <summary>
        /// Gets the ObjectInfo that defines the object's texture
        /// </summary>
        internal ObjectInfo ObjectInfo
        {
            // Throws if the current texture key has no entry in the global table.
            get { return IBGlobal.ObjectInfos[TextureKey]; }
        }

        /// <summary>
        /// Gets whether this object has updated this frame
        /// </summary>
        public bool HasUpdated
        {
            get { return m_HasUpdated; }
        } 
        #endregion

        #region methods
        #region protected
        /// <summary>
        /// Called when animation (one run) has been completed
        /// </summary>
        protected virtual void AnimationComplete()
        {
        }

        /// <summary>
        /// Restores the texture to the last texture
        /// </summary>
        protected void RestoreTexture()
        {
            if (!string.IsNullOrEmpty(m_LastTextureKey))
            {
                // Writes the field directly so the previous key is kept, and restoring twice has
                // no further effect.
                m_TextureKey = m_LastTextureKey;
            }
        }
        #endregion

        #region internal
        /// <summary>
        /// Runs the animation
        /// </summary>
        /// <param name="pingPong">Whether to play the animation in a "ping pong" fashion - e.g. opening / closing</param>
        internal void RunAnimation(bool pingPong)
        {
            RunAnimation(pingPong, false);
        }

        /// <summary>
        /// Runs the animation
        /// </summary>
        /// <param name="pingPong">Whether to play the animation in a "ping pong" fashion - e.g. opening / closing</param>
        /// <param name="noResetAfterAnim">Whether to leave the AnimFrame at the end after animation complete</param>
        internal void RunAnimation(bool pingPong, bool noResetAfterAnim)
        {
            m_PingPong = pingPong;
            m_NoResetAfterAnim = noResetAfterAnim;
            // The frame, direction and elapsed time are reset before animating starts, so a run
            // started mid-animation begins again from frame 0.
            ResetAnimation();

            m_Animating = true;
        }

        /// <summary>
        /// Resets the animation data
        /// </summary>
        protected void ResetAnimation()
        {
            m_AnimFrame = 0;
            m_AnimDir = 1;
            m_AnimElapsed = 0;
        }

        /// <summary>
        /// Disables the object (inactive and fading)
        /// </summary>
        internal virtual void Disable()
        {
            m_Active = false;
            // Enabled is left unchanged here and is only cleared when the fade ends and the object
            // is reset.
            m_Fade = true;
            m_FadeTimer = 0;
        }

        /// <summary>
        /// Resets the element for reuse
        /// </summary>
        /// <param name="activated">Whether to reset the element to activated (or not - the element will be in a state of fade out)</param>
        internal virtual void Reset(bool activated)
        {
            m_Active = activated;
            m_Enabled = activated;
            m_Alpha = 1.0f;
            m_Fade = false;

            ResetAnimation();
        }

        /// <summary>
        /// Updates the animation
        /// </summary>
        /// <param name="elapsed">Amount of time elapsed</param>
        internal virtual void Update(double elapsed)
        {
            m_LastPosition = position;

            // animate
            if (m_Animating || ObjectInfo.LoopAnim)
            {
                m_AnimElapsed += elapsed;
                // With an Fps of 20 this is 0.05 seconds, so an elapsed time of 0.12 moves on two
                // frames and carries 0.02 over.
                double timePerFrame = 1.0 / ObjectInfo.Fps;
                while (m_AnimElapsed >= timePerFrame)
                {
                    m_AnimFrame += m_AnimDir;
                    // Frames runs from 0 to Frames - 1, so reaching Frames means the top frame has
                    // just been passed.
                    if (m_AnimFrame == ObjectInfo.Frames)
                    {
                        if (m_PingPong)
                        {
                            // reverse if ping pong animation
                            // step back onto the top frame as we actually want to repeat the top frame again before going down
                            m_AnimFrame = ObjectInfo.Frames - 1;
                            m_AnimDir = -1;
                        }
                        else
                        {
                            // if not, reset
                            if (!m_NoResetAfterAnim)
                                m_AnimFrame = 0;
                            else
                                m_AnimFrame = ObjectInfo.Frames - 1;

                            m_Animating = false;
                            break;
                        }
                    }
                    else if (m_AnimFrame < 0)
                    {
                        // reset to first frame
                        m_AnimFrame = 0;
                        m_Animating = false;
                        break;
                    }
                    // This is not reached on the breaks above, so the leftover time is kept until
                    // the next RunAnimation resets it.
                    m_AnimElapsed -= timePerFrame;
                }
                // For a one-shot animation this fires on every update after it stops, not only
                // once. Overrides must allow for repeated calls.
                if (!m_Animating && !ObjectInfo.LoopAnim)
                {
                    // notify that the animation has completed
                    AnimationComplete();
                }
            }

            // update fading
            if (m_Fade)
            {
                // increment timer
                m_FadeTimer += elapsed;
                // fade object away
                double timerLerp = Math.Min(1.0, m_FadeTimer / m_FadeTime);
                // Taking the minimum means a fade never raises alpha above where it already was.
                m_Alpha = (float)Math.Min(1.0 - timerLerp, m_Alpha);
                // done - reset to original state
                if (timerLerp == 1.0)
                {
                    // Resetting as inactive ends the fade and sets alpha back to 1, so the object
                    // must not be drawn once it is inactive.
                    Reset(false);
                }
            }

            m_HasUpdated = true;
        } 
        #endregion
        #endregion
    }
}
