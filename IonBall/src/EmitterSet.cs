/*
 * Groups the emitters of one particle effect so they share a position, start and stop together,
 * and can follow a moving game object. Trigger starts each emitter and plays the set's sound. Each
 * Update then shifts live particles by part of the object's latest movement and updates the active
 * emitters. Once no emitter is active, Update clears Active and releases the followed object.
 */
using System.Collections.Generic;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class EmitterSet
    {
        private bool m_Active;
        private IBObject m_GameObject;
        private SoundEffectType m_SoundEffect;
        private ParticleEffect m_Effect;
        private List<Emitter> m_Emitters;
        private Vector2 m_Position;
        private Vector2 m_MoveTrail;

        public EmitterSet(ParticleEffect effect, SoundEffectType soundEffect, Vector2 moveTrail)
        {
            m_Effect = effect;
            m_Emitters = new List<Emitter>();
            m_SoundEffect = soundEffect;
            m_MoveTrail = moveTrail;
        }

        public bool Active
        {
            get
            {
                return m_Active;
            }
        }

        public ParticleEffect Effect
        {
            get
            {
                return m_Effect;
            }
        }

        public Vector2 Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
                for (int i = 0; i < m_Emitters.Count; i++)
                {
                    // Setting Position moves every emitter added so far. Emitters added later keep
                    // their own position until Position is set again.
                    m_Emitters[i].Position = m_Position;
                }
            }
        }

        #region Methods

        public void AddEmitter(Emitter emitter)
        {
            m_Emitters.Add(emitter);
        }

        public void Trigger()
        {
            // With no game object, the particles do not follow any movement.
            Trigger(null);
        }

        public void Trigger(IBObject gameObject)
        {
            m_Active = true;
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                m_Emitters[i].Trigger();
            }
            m_GameObject = gameObject;

            // SoundEffectType.None skips the sound. Any other value plays the sound on every
            // trigger, even when the set has no emitters.
            if (m_SoundEffect != SoundEffectType.None)
            {
                AudioManager.PlaySound(m_SoundEffect);
            }
        }

        public void Stop()
        {
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                {
                    m_Emitters[i].Stop();
                }
            }
        }

        public void Update(double elapsed)
        {
            int active = 0;
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                {
                    if (m_GameObject != null)
                    {
                        // The object's movement since its last position is scaled by a random
                        // factor between m_MoveTrail.X and m_MoveTrail.Y, drawn separately for
                        // each emitter. A move of (4, 0) with m_MoveTrail of (0.5, 1) shifts
                        // particles by between (2, 0) and (4, 0).
                        Vector2 moveAmount = (m_GameObject.Position - m_GameObject.LastPosition) * RandomHelper.GetRandomFloat(m_MoveTrail.X, m_MoveTrail.Y);
                        m_Emitters[i].AddOffset(moveAmount);
                    }
                    m_Emitters[i].Update(elapsed);
                    active++;
                }
            }
            // Releasing the object here means the set no longer holds on to it after the effect
            // ends.
            if (active == 0)
            {
                m_GameObject = null;
                m_Active = false;
            }
        }

        public void Draw(SpriteBatch batch)
        {
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                {
                    m_Emitters[i].Draw(batch);
                }
            }
        }

        #endregion
    }
}
