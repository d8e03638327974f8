using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall.Engine
{
    // class for the bricks that make up the walls
    public class IBBrick : IBObject
    {
        // timer for the hover up and down
        private const double HoverTime = 0.7;
        // shield timings
        private const double ActivateShieldTime = 10.0;
        private const double FadeShieldTime = 1.0;
        private const float ShieldAlpha = 0.35f;
        // warp timings
        private const double WarpTimeMin = 4.5;
        private const double WarpTimeMax = 6.0;

        private const double SequenceTime = 0.5;

        private bool m_InUse; // whether the brick is part of the level or not
        /// <summary>
        /// The animation fields hold a random offset so that bricks do not animate in step.
        /// </summary>
        private float m_AnimCycleTimer; // timer for starting an anim (offset by a random amount)
        private float m_AnimCycleTime; // the time on the timer (offset by a random amount)
        private double m_StartDelay; // a random delay before the bricks fade in on a new level
        private int m_Index; // the index for this brick into the array

        private BrickType m_BrickType; // the type of brick - standard, shield, warp etc.
        private int m_Hits; // how many hits before destroyed
        private bool m_Smashed; // true when the brick has been completely destroyed

        private IBMutator m_Mutator; // the mutator that is holding this brick active

        // for the hovering animation
        private double m_HoverTimer;
        private int m_HoverDir;
        private Vector2 m_Offset;

        private int m_MapX; // the x position of the brick on the level map
        private int m_MapY; // the y position of the brick on the level map

        // for the shield bricks
        private double m_ShieldTimer;
        private bool m_ActivateShield;
        private double m_ReactivateTimer;
        
        // for warp bricks
        private double m_WarpTime;
        private double m_WarpTimer;
        private int m_WarpDirection; // 0 = none, 1 = warp in, -1 = warp out

        private bool m_SequencingIn;
        private double m_SequenceTimer;
        private double m_SequenceTime;
        
        internal IBBrick()
            :base("BrickBlue")
        {
            // constructor
        }
        #region Get Accessors
        internal bool InUse { 
            get { return m_InUse; }
            set { m_InUse = value; }
        }
        internal int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }
        internal BrickType BrickType
        {
            get { return m_BrickType; }
        }
        internal int Hits
        {
            get { return m_Hits; }
        }
        internal bool Smashed
        {
            get { return m_Smashed; }
        }
        internal IBMutator Mutator
        {
            get { return m_Mutator; }
            set { m_Mutator = value; }
        }
        public override Vector2 Position
        {
            get { return position + m_Offset; }
        }
        internal int MapX
        {
            get { return m_MapX; }
            set { m_MapX = value; }
        }
        internal int MapY
        {
            get { return m_MapY; }
            set { m_MapY = value; }
        }

        internal bool SequencingIn
        {
            get { return m_SequencingIn; }
        }
        #endregion

        internal void RunStartSequence(float timeMultiplier)
        {
            m_SequencingIn = true;
            m_SequenceTimer = 0.0;
            m_SequenceTime = SequenceTime * timeMultiplier;

            // Scale starts at 0 so that Update can grow the brick in over the sequence time.
            scale.X = 0.0f;
            scale.Y = 0.0f;

            Enabled = true;
        }

        internal void SetWarp(int index)
        {
            Active = true;
            Enabled = true;
            m_InUse = true;
            m_Smashed = false;
            TextureKey = "WarpBrickWarpingIn";

            m_WarpTime = RandomHelper.GetRandomDouble(WarpTimeMin, WarpTimeMax);
            m_WarpDirection = 1;
            
            m_BrickType = BrickType.Warp;
            m_Hits = 1;

            float x, y;
            // Warp slots sit on a grid 8 cells wide, e.g. index 11 is column 3, row 1.
            x = ObjectInfo.CellWidth * (index % IBGlobal.BrickGridWidth);
            y = ObjectInfo.CellHeight * (index / IBGlobal.BrickGridWidth);

            position = IBGlobal.BricksOffset + new Vector2(x, y);
            LastPosition = position;

            RunAnimation(false);
        }

        internal void SetupBrick(string textureKey, BrickType brickType)
        {
            TextureKey = textureKey;
            
            if (brickType == BrickType.Destructable ||
                brickType == BrickType.Key ||
                brickType == BrickType.Warp ||
                brickType == BrickType.DeathBlossom)
            {
                m_Hits = 1;
            }
            else
            {
                // set how many hits are needed to destory the brick
                m_Hits = (int)Enum.Parse(typeof(BrickOrder), textureKey, true);
            }
            m_BrickType = brickType;
        }

        protected override void AnimationComplete()
        {
            // ensure the brick is disabled once the animation has finished for good
            if (m_Hits == 0)
            {
                Enabled = false;
            }
        }

        internal void Hit()
        {
            // reduce number of hits for brick
            Hit(false);
        }

        internal void Hit(bool noSound)
        {
            // brick has been hit
            if (m_BrickType == BrickType.Shield)
            {
                // shield
                EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("MetallicHit"));
                m_ShieldTimer = FadeShieldTime;
                m_ActivateShield = false;
                Active = false;
                return;
            }
            if (m_Hits > 0)
            {                
                // reduce the hits by the power of the ball
                m_Hits -= (int)(IBEngine.ShopUpgrades[UpgradeType.Power].Modifier);

                // check for destroyed brick
                if (m_Hits <= 0)
                {
                    // Clamped to 0 so that an overshoot such as 1 - 2 cannot leave a negative
                    // count, which AnimationComplete and the eternal branch below would read
                    // wrongly.
                    m_Hits = 0;
                    Active = false;
                    m_Smashed = true;
                    if (m_BrickType == BrickType.Destructable ||
                        m_BrickType == BrickType.Key ||
                        m_BrickType == BrickType.Warp ||
                        m_BrickType == BrickType.DeathBlossom ||
                        m_BrickType == BrickType.Eternal)
                    {
                        TextureKey = m_BrickType.ToString() + "BrickExplode";
                    }
                    else
                    {
                        TextureKey = "BrickExplode";
                    }
                    EventManager.OnBrickHit(new EventManager.BrickHitEventArgs(true, noSound));
                    RunAnimation(false);
                    if (m_Mutator != null)
                    {
                        // mutator on this brick, so reset it. when the mutator is off it will check
                        // for the level to be complete
                        m_Mutator.Reset(true);
                    }
                }
                else
                {
                    // brick has been hit but not smashed
                    switch ((BrickOrder)m_Hits)
                    {
                        case BrickOrder.BrickGreen:
                            TextureKey = "BrickGreen";
                            break;
                        case BrickOrder.BrickAqua:
                            TextureKey = "BrickAqua";
                            break;
                        case BrickOrder.BrickBlue:
                            TextureKey = "BrickBlue";
                            break;
                        case BrickOrder.BrickYellow:
                            TextureKey = "BrickYellow";
                            break;
                        case BrickOrder.BrickOrange:
                            TextureKey = "BrickOrange";
                            break;
                        case BrickOrder.BrickRed:
                            TextureKey = "BrickRed";
                            break;
                        case BrickOrder.BrickPurple:
                            TextureKey = "BrickPurple";
                            break;
                        case BrickOrder.BrickViolet:
                            TextureKey = "BrickViolet";
                            break;
                        case BrickOrder.BrickBlack:
                            TextureKey = "BrickBlack";
                            break;
                    }
                    EventManager.OnBrickHit(new EventManager.BrickHitEventArgs(false));
                }
            }
            else
            {
                // brick has no hits so must be eternal
                EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs("MetallicHit"));
            }
        }

        internal void Destroy()
        {
            Destroy(false);
        }

        internal void Destroy(bool noSound)
        {
            // destroy the brick
            m_Hits = 1;
            Hit(noSound);
        }

        internal override void Reset(bool activated)
        {
            base.Reset(activated);

            if (activated)
            {
                // reset brick 
                scale.X = 1.0f;
                scale.Y = 1.0f;
                m_Smashed = false;
                m_HoverDir = 1;
                m_HoverTimer = 0;

                m_Offset = Vector2.Zero;

                if (m_BrickType == BrickType.Warp)
                {
                    m_WarpTime = RandomHelper.GetRandomDouble(WarpTimeMin, WarpTimeMax);
                }

                m_ShieldTimer = 0;
                m_ReactivateTimer = 0;
                Alpha = 1.0f;

                m_StartDelay = RandomHelper.GetRandomDouble(0.0, 1.5);
            }
            else
            {   // deactivated resets
                m_Mutator = null;
                m_BrickType = BrickType.Standard;
                m_ReactivateTimer = 0;
            }
        }

        internal override void Disable()
        {
            base.Disable();
            m_ReactivateTimer = 0;
            m_ShieldTimer = 0;
        }

        internal override void Update(double elapsed)
        {
            base.Update(elapsed);

            
            if (m_SequencingIn)
            {   // in the start sequence so just expand the brick
                m_SequenceTimer += elapsed;
                // t runs from 0 to 1 over m_SequenceTime, so with the default 0.5 s and a
                // multiplier of 2 the brick grows in over 1 s.
                float t = (float)Math.Min(1.0, m_SequenceTimer / m_SequenceTime);
                Alpha = t;
                this.Scale = new Vector2(t, t);
                if (t == 1.0f)
                {
                    // finished sequence
                    m_SequencingIn = false;
                    m_SequenceTimer = 0.0;
                    // Reset(true) restores scale and alpha to 1 and draws a fresh random start
                    // delay once the grow-in has finished.
                    Reset(true);
                }
                return;
            }

            float u;

            // check if this is a shield brick
            if (!Fade && m_BrickType == BrickType.Shield)
            {
                // if inactive then check for the reactive timer to run out
                if (!Active && m_ReactivateTimer > 0)
                {
                    m_ReactivateTimer -= elapsed;
                    if (m_ReactivateTimer <= 0)
                    {
                        // shield reactivate
                        m_ActivateShield = true;
                        m_ShieldTimer = FadeShieldTime;
                    }
                    
                }

                // if the fade timer is > 0 then fade
                if (m_ShieldTimer > 0)
                {
                    m_ShieldTimer -= elapsed;
                    // u falls from 1 to 0 over FadeShieldTime, so fading out lerps alpha from 1
                    // down to ShieldAlpha and fading in runs the reverse with 1 - u.
                    u = (float)Math.Max(0, m_ShieldTimer / FadeShieldTime);
                    if (!m_ActivateShield)
                    {
                        Alpha = MathHelper.Lerp(ShieldAlpha, 1.0f, u);
                        
                        // if fade timer ended then start the reactivate timer
                        if (u == 0)
                        {
                            m_ShieldTimer = 0;
                            m_ReactivateTimer = ActivateShieldTime;
                        }
                    }
                    else 
                    {
                        // activate
                        Alpha = MathHelper.Lerp(ShieldAlpha, 1.0f, 1.0f - u);
                        if (u == 0)
                        {
                            // The brick only becomes hittable again once the fade-in has fully
                            // ended.
                            Active = true;
                            m_ShieldTimer = 0;
                        }
                    }
                    
                }
            }

            // Inactive bricks (smashed, or shield bricks while their shield is down) skip warping
            // and hovering.
            if (!Active)
                return;

            // check for warp
            if (m_BrickType == BrickType.Warp && IBGlobal.AllowWarping)
            {
                if (m_WarpDirection == 0)
                {
                    // stationary
                    m_WarpTimer += elapsed;
                    if (m_WarpTimer >= m_WarpTime)
                    {
                        // animate the warp brick off
                        m_WarpDirection = -1;
                        TextureKey = "WarpBrickWarpingOut";
                        RunAnimation(false);
                        m_WarpTimer = 0;
                    }
                }
                else if (m_WarpDirection == 1)
                {
                    // warping in
                    if (AnimFrame == ObjectInfo.Frames - 1)
                    {
                        // end of the animation so back to standard
                        TextureKey = "WarpBrick";
                        m_WarpDirection = 0;
                    }
                }
                else if (m_WarpDirection == -1)
                {
                    // warping out
                    if (AnimFrame == ObjectInfo.Frames - 1)
                    {
                        // end of the animation so disable brick
                        m_InUse = false;
                        EventManager.OnBrickWarp(new EventManager.IBEventArgs(this));
                    }
                }

            }

            // move the brick up and down
            if (m_StartDelay > 0)
            {
                m_StartDelay -= elapsed;
                return;
            }

            m_HoverTimer += elapsed;
            double hoverT = Math.Min(1.0, m_HoverTimer / HoverTime);

            // The step grows with hoverT and flips direction every HoverTime, so the brick drifts
            // up and down about its start point.
            m_Offset.Y += (0.125f * (float)hoverT) * m_HoverDir;

            if (hoverT == 1.0)
            {
                m_HoverDir = -m_HoverDir;
                m_HoverTimer = 0.0;
            }
        }
        
    }
}
