/*
 * Pools particle effects by kind: each ParticleEffect key maps to a list of EmitterSets registered
 * in advance with AddEmitterSet, and Trigger reuses the first inactive set in that list rather
 * than creating a new one. Update and Draw pass through to every set, active or not, so the owner
 * must call them each frame for effects to advance and appear. Registering the same effect several
 * times gives capacity for that many simultaneous instances.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using IonBall.Engine;
#endregion

namespace IonBall
{
    public class ParticleSystem
    {
        private Dictionary<ParticleEffect, List<EmitterSet>> m_EmitterSets;

        public ParticleSystem()
        {
            m_EmitterSets = new Dictionary<ParticleEffect, List<EmitterSet>>();
        }

        public void AddEmitterSet( ParticleEffect effect, SoundEffectType soundEffect, params Emitter[] emitters )
        {
            AddEmitterSet( effect, soundEffect, Vector2.One, emitters );
        }

        public void AddEmitterSet( ParticleEffect effect, SoundEffectType soundEffect, Vector2 moveTrail, params Emitter[] emitters )
        {
            EmitterSet set = new EmitterSet( effect, soundEffect, moveTrail );
            for ( int i = 0; i < emitters.Length; i++ )
            {
                set.AddEmitter( emitters[ i ] );
            }

            // Each call adds one more set under the effect, so three calls with the same effect
            // allow three of them to run at once.
            if ( m_EmitterSets.ContainsKey( effect ) )
            {
                m_EmitterSets[ effect ].Add( set );
            }
            else
            {
                List<EmitterSet> addList = new List<EmitterSet>();
                addList.Add( set );
                m_EmitterSets.Add( effect, addList );
            }
        }

        public void Trigger( ParticleEffect effect, Vector2 position )
        {
            Trigger( effect, position, null );
        }

        public void Trigger( ParticleEffect effect, Vector2 position, IBObject gameObject )
        {
            // An unregistered effect is ignored, and when every set for the effect is active the
            // trigger is dropped rather than restarting one.
            if ( m_EmitterSets.ContainsKey( effect ) )
            {
                for ( int i = 0; i < m_EmitterSets[ effect ].Count; i++ )
                {
                    if ( !m_EmitterSets[ effect ][ i ].Active )
                    {
                        m_EmitterSets[ effect ][ i ].Position = position;
                        m_EmitterSets[ effect ][ i ].Trigger( gameObject );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops every active set registered for the effect, not just the most recently triggered
        /// one.
        /// </summary>
        public void Stop( ParticleEffect effect )
        {
            if ( m_EmitterSets.ContainsKey( effect ) )
            {
                for ( int i = 0; i < m_EmitterSets[ effect ].Count; i++ )
                {
                    if ( m_EmitterSets[ effect ][ i ].Active )
                    {
                        m_EmitterSets[ effect ][ i ].Stop();
                    }
                }
            }
        }

        public void Update( double elapsed )
        {
            foreach ( KeyValuePair<ParticleEffect, List<EmitterSet>> kvp in m_EmitterSets )
            {
                for ( int i = 0; i < kvp.Value.Count; i++ )
                {
                    kvp.Value[ i ].Update( elapsed );
                }
            }
        }

        public void Draw( SpriteBatch batch )
        {
            foreach ( KeyValuePair<ParticleEffect, List<EmitterSet>> kvp in m_EmitterSets )
            {
                for ( int i = 0; i < kvp.Value.Count; i++ )
                {
                    kvp.Value[ i ].Draw( batch );
                }
            }
        }
    }
}
