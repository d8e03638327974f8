/*
 * Plays one layer of background audio from a pool of controllers, built either from songs, which
 * sets UsingMediaPlayer, or from sound effects. After Activate, Update accumulates time and, each
 * time the randomly chosen interval passes, PlayNextSound cross-fades from the current controller
 * to a different random one, or just starts the single controller if it has stopped. Setting
 * StoppingSounds halts this switching while controllers still receive updates so their fades can
 * finish.
 */
#region Using Statements

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

#endregion

namespace IonBall
{
    public class SoundLayer
    {
        private bool m_Active;
        private List<SoundEffectController> m_Controllers;
        private int m_ControllerIndex;

        private bool m_Looping;
        private double m_MinTime;
        private double m_MaxTime;
        private double m_StartTime;

        private double m_Time;
        private double m_Timer;

        private bool m_StoppingSounds;

        private bool m_UsingMediaPlayer;

        public SoundLayer( bool looping, double minTime, double maxTime, double startTime, params Song[] songs )
            : this( looping, minTime, maxTime, startTime )
        {
            m_Controllers = new List<SoundEffectController>( songs.Length );
            for ( int i = 0; i < songs.Length; i++ )
            {
                m_Controllers.Add( new SoundEffectController( songs[ i ], m_Looping ) );
            }

            m_UsingMediaPlayer = true;
        }

        public SoundLayer( bool looping, double minTime, double maxTime, double startTime, params SoundEffect[] effects )
            : this( looping, minTime, maxTime, startTime )
        {
            m_Controllers = new List<SoundEffectController>( effects.Length );
            for ( int i = 0; i < effects.Length; i++ )
            {
                m_Controllers.Add( new SoundEffectController( effects[ i ], m_Looping ) );
            }

            m_UsingMediaPlayer = false;
        }

        /// <summary>
        /// Stores the timing settings only; m_Controllers is created by the public constructors
        /// that chain to this one.
        /// </summary>
        internal SoundLayer( bool looping, double minTime, double maxTime, double startTime )
        {
            m_Looping = looping;
            m_MinTime = minTime;
            m_MaxTime = maxTime;
            m_StartTime = startTime;
        }

        public bool StoppingSounds
        {
            set { m_StoppingSounds = value; }
        }

        public bool UsingMediaPlayer
        {
            get { return m_UsingMediaPlayer; }
        }

        private void PlayNextSound()
        {
            if ( m_Controllers.Count > 1 )
            {
                // Shifts the random value up by one and counts only controllers other than the
                // current one until the count matches; e.g. with 3 controllers and current index
                // 1, a value of 1 maps to index 0 and 2 maps to index 2, so the current controller
                // is skipped.
                int rand = RandomHelper.GetRandomInt( m_Controllers.Count - 1 ) + 1;
                int offset = 0;
                for ( int i = 0; i < m_Controllers.Count; i++ )
                {
                    if ( m_ControllerIndex != i )
                    {
                        offset++;
                    }

                    if ( offset == rand )
                    {
                        rand = i;
                        break;
                    }
                }

                // Both fades use the same duration of 3.0, so the outgoing and incoming sounds
                // overlap.
                m_Controllers[ m_ControllerIndex ].Fade( FadeDirection.Out, 3.0 );
                m_Controllers[ rand ].Fade( FadeDirection.In, 3.0 );
                m_ControllerIndex = rand;
            }
            else
            {
                // With a single controller there is nothing to switch to; it is only restarted,
                // with no fade time, when it is not playing.
                if ( m_Controllers[ 0 ].IsPlaying == false )
                {
                    m_Controllers[ 0 ].Fade( FadeDirection.In, 0.0 );
                }
            }

            // The next switch time is drawn between the minimum and maximum, and the elapsed
            // counter restarts.
            m_Time = RandomHelper.GetRandomFloat( (float)m_MinTime, (float)m_MaxTime );
            m_Timer = 0.0;
        }

        public void SetVolume( float volume )
        {
            for ( int i = 0; i < m_Controllers.Count; i++ )
            {
                m_Controllers[ i ].SetVolume( volume );
            }
        }

        public void SetSongsMasterVolume()
        {
            for ( int i = 0; i < m_Controllers.Count; i++ )
            {
                m_Controllers[ i ].SetSongMasterVolume();
            }
        }

        public void Activate()
        {
            m_Active = true;
            PlayNextSound();
            // Replaces the random interval just set by PlayNextSound, so the first switch happens
            // after startTime instead.
            m_Time = m_StartTime;
        }

        public void Update( double elapsed )
        {
            if ( !m_Active )
            {
                return;
            }

            if ( !m_StoppingSounds )
            {
                m_Timer += elapsed;
                if ( m_Timer >= m_Time )
                {
                    PlayNextSound();
                }
            }

            for ( int i = 0; i < m_Controllers.Count; i++ )
            {
                m_Controllers[ i ].Update( elapsed );
            }
        }
    }
}
