/*
 * Holds the settings of one step in a composite sequence. The constructor sets the fields every
 * step shares: the command type, part key, time, start sound and end sound. Fields used only by
 * move, rotate, wait and script steps are filled in afterwards through their properties. The
 * position bound setters turn play-area fractions into absolute coordinates, and the rotation
 * bound setters turn degrees into radians. Active, the selected values, Offset, WaitTime,
 * MethodName and Timer are stored exactly as assigned, with no checks.
 */
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
    /// <summary>
    /// Composite sequence command data structure.
    /// </summary>
    internal class CompositeSequenceCommand
    {
        #region Fields

        /// <summary>
        /// Starts false, since the constructor doesn't set it, and changes only through the Active
        /// setter.
        /// </summary>
        private bool m_Active;

        /// <summary>
        /// These five are set once by the constructor and are read-only through their properties
        /// afterwards.
        /// </summary>
        private string m_CommandType;
        private string m_PartKey;
        private double m_Time;
        private string m_Sound;
        private string m_EndSound;

        // Move fields
        private float m_PositionX;
        /// <summary>
        /// Once assigned through their properties, these hold absolute play-area coordinates rather
        /// than the fractions the setters receive.
        /// </summary>
        private float m_PositionY;
        private Vector2 m_PositionMin;
        private Vector2 m_PositionMax;
        /// <summary>
        /// The selected position, offset and rotation are stored exactly as assigned, with none of
        /// the play-area mapping the bounds get.
        /// </summary>
        private Vector2 m_SelectedPosition;
        private Vector2 m_Offset;
        private float m_Rotation;

        // Rotate fields
        private float m_RotateMin;
        /// <summary>
        /// Both rotation bounds hold radians, because their setters convert from degrees.
        /// </summary>
        private float m_RotateMax;
        /// <summary>
        /// Stored as assigned, without the degree conversion that RotateMin and RotateMax apply.
        /// </summary>
        private float m_SelectedRotation;

        // Wait fields
        private double m_WaitTime;

        // Script fields
        private string m_MethodName;

        //Runtime
        private double m_Timer;
        #endregion

        #region Constructor

        /// <summary>
        /// Only the shared fields are set here, so type-specific fields stay at their defaults (0,
        /// Vector2.Zero or null) until their setters run.
        /// </summary>
        internal CompositeSequenceCommand(string commandType, string partKey, double time, string sound, string endSound)
        {
            m_CommandType = commandType;
            m_PartKey = partKey;
            m_Time = time;
            m_Sound = sound;
            m_EndSound = endSound;
        }
        #endregion

        #region Properties

        /// <summary>
        /// A plain flag whose setter has no side effects.
        /// </summary>
        internal bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        internal string CommandType
        {
            get
            {
                return m_CommandType;
            }
        }

        internal string PartKey
        {
            get
            {
                return m_PartKey;
            }
        }

        internal double Time
        {
            get
            {
                return m_Time;
            }
        }

        internal string Sound
        {
            get
            {
                return m_Sound;
            }
        }

        internal string EndSound
        {
            get
            {
                return m_EndSound;
            }
        }

        internal float PositionX
        {
            get
            {
                return m_PositionX;
            }

            // Takes a fraction of the play area width and stores an absolute X. With a value of
            // 0.5 that gives 65 + 924 * 0.5 = 527. NullPosition is passed through unchanged as an
            // "unset" marker.
            set
            {
                if (value != IBGlobal.NullPosition)
                {
                    m_PositionX = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width * value);
                }
                else
                {
                    m_PositionX = value;
                }
            }
        }

        internal float PositionY
        {
            get
            {
                return m_PositionY;
            }

            // Same mapping for Y: 0.5 gives 24 + 720 * 0.5 = 384. NullPosition is left as it is.
            set
            {
                if (value != IBGlobal.NullPosition)
                {
                    m_PositionY = IBGlobal.PlayArea.Top + (IBGlobal.PlayArea.Height * value);
                }
                else
                {
                    m_PositionY = value;
                }
            }
        }

        internal Vector2 PositionMin
        {
            get
            {
                return m_PositionMin;
            }

            // Each axis is mapped on its own, so one axis can stay NullPosition while the other
            // becomes absolute. The setter expects fractions; assigning a value already read from
            // the getter would map it a second time.
            set
            {
                // Because value is copied first, an axis left as NullPosition falls through with
                // no branch needed to keep it.
                Vector2 newPos = value;
                if (value.X != IBGlobal.NullPosition)
                {
                    newPos.X = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width * value.X);
                }

                if (value.Y != IBGlobal.NullPosition)
                {
                    newPos.Y = IBGlobal.PlayArea.Top + (IBGlobal.PlayArea.Height * value.Y);
                }

                m_PositionMin = newPos;
            }
        }

        internal Vector2 PositionMax
        {
            get
            {
                return m_PositionMax;
            }

            // Same per-axis mapping as PositionMin, so the min and max bounds are in the same
            // coordinate space.
            set
            {
                // Copied for the same reason as in PositionMin, so an axis left as NullPosition is
                // kept unchanged.
                Vector2 newPos = value;
                if (value.X != IBGlobal.NullPosition)
                {
                    newPos.X = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width * value.X);
                }

                if (value.Y != IBGlobal.NullPosition)
                {
                    newPos.Y = IBGlobal.PlayArea.Top + (IBGlobal.PlayArea.Height * value.Y);
                }

                m_PositionMax = newPos;
            }
        }

        internal Vector2 SelectedPosition
        {
            get
            {
                return m_SelectedPosition;
            }

            set
            {
                m_SelectedPosition = value;
            }
        }

        internal Vector2 Offset
        {
            get
            {
                return m_Offset;
            }

            set
            {
                m_Offset = value;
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

        internal float RotateMin
        {
            get
            {
                return m_RotateMin;
            }

            // Given in degrees, stored in radians.
            set
            {
                // MathHelper.ToRadians scales by pi / 180, so 90 is stored as about 1.5708.
                m_RotateMin = MathHelper.ToRadians(value);
            }
        }

        internal float RotateMax
        {
            get
            {
                return m_RotateMax;
            }

            set
            {
                // Uses the same conversion as RotateMin, so a value of 180 is stored as pi and
                // both bounds end up in radians.
                m_RotateMax = MathHelper.ToRadians(value);
            }
        }

        internal float SelectedRotation
        {
            get
            {
                return m_SelectedRotation;
            }

            set
            {
                // Whatever value is assigned is kept, so the caller is responsible for supplying
                // radians if it is compared with the bounds.
                m_SelectedRotation = value;
            }
        }

        internal double WaitTime
        {
            get
            {
                return m_WaitTime;
            }

            set
            {
                // No range check is made, so a negative or zero wait is stored as given.
                m_WaitTime = value;
            }
        }

        internal string MethodName
        {
            get
            {
                return m_MethodName;
            }

            set
            {
                // Stored as given; a null or empty name isn't rejected here.
                m_MethodName = value;
            }
        }

        internal double Timer
        {
            get
            {
                return m_Timer;
            }

            set
            {
                // Never reset or advanced by this class; any code that reuses an instance has to
                // clear the timer itself.
                m_Timer = value;
            }
        }
        #endregion
    }
}
