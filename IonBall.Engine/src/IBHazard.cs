/*
 * Drives a hazard that drifts over the upper play area along a chain of random cubic Bezier
 * curves. Activating it fixes the bounds and starts the first curve above the top edge. Each
 * finished curve starts a new one from the old end point, so the path never jumps. Destroy
 * switches to a single falling curve that ends below the play area while fading the sprite, then
 * resets the hazard once the fall completes.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Hazard class for the game.
    /// </summary>
    public class IBHazard : IBObject
    {
        #region Private Fields

        /// <summary>
        /// Region where the hazard roams, set when it is reset with activated set to true.
        /// </summary>
        private Rectangle m_Bounds;

        private Vector2 m_Point1Pos;
        private Vector2 m_Point2Pos;
        private Vector2 m_Tangent1Pos;
        private Vector2 m_Tangent2Pos;
        /// <summary>
        /// Length of the current curve and the time spent on it so far.
        /// </summary>
        private double m_BezierTime;
        private double m_BezierTimer;

        /// <summary>
        /// Set by Destroy; keeps Update moving the hazard along its falling curve after Active is
        /// cleared.
        /// </summary>
        private bool m_Destroy;
        #endregion

        #region Constructor

        public IBHazard() : base("Hazard1")
        {
        }
        #endregion

        #region Properties

        internal bool Destroying
        {
            get { return m_Destroy; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// With inbound set, it starts above the top edge (negative y) and picks the end point and
        /// both control points at random inside the bounds. Otherwise the old end point becomes the
        /// new start, and the end and control points are placed radius away at random angles,
        /// clamped into the bounds.
        /// </summary>
        private void ResetHazard(bool inbound)
        {
            // Distance used for outbound hops: 100 plus a random amount.
            int radius = RandomHelper.GetRandomInt(100) + 100;

            if (inbound)
            {
                m_Point1Pos = new Vector2(RandomHelper.GetRandomFloat(m_Bounds.Left, m_Bounds.Right), RandomHelper.GetRandomFloat(-70.0f, -50.0f));
                m_Point2Pos = new Vector2(RandomHelper.GetRandomFloat(m_Bounds.Left, m_Bounds.Right), RandomHelper.GetRandomFloat(m_Bounds.Top, m_Bounds.Bottom));
                m_Tangent1Pos = new Vector2(RandomHelper.GetRandomFloat(m_Bounds.Left, m_Bounds.Right), RandomHelper.GetRandomFloat(m_Bounds.Top, m_Bounds.Bottom));
                m_Tangent2Pos = new Vector2(RandomHelper.GetRandomFloat(m_Bounds.Left, m_Bounds.Right), RandomHelper.GetRandomFloat(m_Bounds.Top, m_Bounds.Bottom));
            }
            else
            {
                m_Point1Pos = m_Point2Pos;
                m_Point2Pos = GetPoint(m_Point1Pos, RandomHelper.GetRandomInt(360), radius);

                m_Tangent1Pos = GetPoint(m_Point1Pos, RandomHelper.GetRandomInt(360), radius);
                m_Tangent2Pos = GetPoint(m_Point1Pos, RandomHelper.GetRandomInt(360), radius);
            }

            m_BezierTime = RandomHelper.GetRandomFloat(IBGlobal.MinHazardMoveTime, IBGlobal.MaxHazardMoveTime);
            // Restarting the timer makes Update trace the new curve from its start.
            m_BezierTimer = 0.0f;
        }

        /// <summary>
        /// The angle is in degrees. Example: start (300, 100), angle 0 and radius 150 give (450,
        /// 100), which is then clamped into the bounds.
        /// </summary>
        private Vector2 GetPoint(Vector2 startPos, int angle, int radius)
        {
            Vector2 newPoint = (startPos + new Vector2(
                (float)Math.Cos(MathHelper.ToRadians(angle)) * radius,
                (float)Math.Sin(MathHelper.ToRadians(angle)) * radius));
            newPoint.X = MathHelper.Clamp(newPoint.X, m_Bounds.Left, m_Bounds.Right);
            newPoint.Y = MathHelper.Clamp(newPoint.Y, m_Bounds.Top, m_Bounds.Bottom);

            return newPoint;
        }
        #endregion

        #region Methods

        #region Internal

        /// <summary>
        /// Clears Active but sets the destroy flag, so Update still moves the hazard along a 1.5
        /// second curve. The curve runs from the current position down to a point 80 below the play
        /// area, at most 70 to either side and kept inside the bounds. Each control point sits on
        /// an end point, so the curve starts and ends along the straight line.
        /// </summary>
        internal void Destroy()
        {
            m_Destroy = true;
            Active = false;
            m_Point1Pos = position;
            m_Tangent1Pos = position;
            float xPos = RandomHelper.GetRandomFloat(Math.Max(m_Bounds.Left, position.X - 70.0f), Math.Min(m_Bounds.Right, position.X + 70.0f));
            m_Point2Pos = new Vector2(xPos, IBGlobal.PlayArea.Bottom + 80);
            m_Tangent2Pos = m_Point2Pos;
            m_BezierTime = 1.5f;
            m_BezierTimer = 0.0f;

            EventManager.OnHazardDestroyed(new EventManager.IBEventArgs(this));
        }

        /// <summary>
        /// Setting the texture first means Reset can use the new object info for its bounds.
        /// </summary>
        internal void Activate(string textureKey)
        {
            TextureKey = textureKey;

            Reset(true);
        }

        /// <summary>
        /// Parks the hazard at (-100, -100). Bounds and a new inbound curve are set up only when it
        /// is activated, and the destroy flag is always cleared.
        /// </summary>
        internal override void Reset(bool activated)
        {
            base.Reset(activated);

            position = new Vector2(-100.0f, -100.0f);
            if (activated)
            {
                // Rectangle takes x, y, width and height: the width keeps half a hazard clear of
                // each side wall, and HazardMaxYPos is the height.
                m_Bounds = new Rectangle(
                    IBGlobal.PlayArea.Left + ObjectInfo.CellWidth / 2,
                    IBGlobal.PlayArea.Top + ObjectInfo.CellHeight / 2,
                    IBGlobal.PlayArea.Width - ObjectInfo.CellWidth,
                    (int)IBGlobal.HazardMaxYPos);

                ResetHazard(true);
            }

            m_Destroy = false;
        }

        /// <summary>
        /// Each update adds elapsed time and evaluates the curve at the fraction done, clamped to
        /// 1. Once the timer passes the curve length, the next update starts a new curve instead of
        /// moving.
        /// </summary>
        internal override void Update(double elapsed)
        {
            base.Update(elapsed);

            if (Active || m_Destroy)
            {
                if (m_BezierTimer <= m_BezierTime)
                {
                    m_BezierTimer += elapsed;
                    double percent = Math.Min(1.0, (m_BezierTimer / m_BezierTime));
                    position = MathsHelper.GetBezier(m_Point1Pos, m_Tangent1Pos, m_Tangent2Pos, m_Point2Pos, (float)percent);

                    if (m_Destroy)
                    {
                        // Fades from 0.7 opacity at the start of the fall to 0 at the end; halfway
                        // through gives 0.35.
                        Alpha = (float)Math.Max(0.0, (1.0 - percent) * 0.7);
                        // The Math.Min clamp above yields exactly 1.0 once the timer reaches the
                        // curve length, so this equality is reached and the hazard resets.
                        if (percent == 1.0)
                        {
                            Reset(false);
                        }
                    }
                }
                else
                {
                    ResetHazard(false);
                }
            }
        }
        #endregion

        #endregion
    }
}
