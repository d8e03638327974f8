/*
 * Periodically fires a particle effect at a random point near a game object. Activate binds the
 * object, the spawn area and the first delay. Each Update counts the timer down, triggers the
 * effect on the shared ParticleSystem when it reaches zero, then rearms the timer with a random
 * interval between the minimum and maximum. Nothing fires until Activate has been called.
 */
using Microsoft.Xna.Framework;
using IonBall.Engine;

namespace IonBall
{
    public class EmitterSetTrigger
    {
        private bool m_Active;
        private ParticleSystem m_System;
        private ParticleEffect m_EffectType;
        private double m_MinTriggerTime;
        private double m_MaxTriggerTime;

        private IBObject m_GameObject;
        private Rectangle m_SpawnArea;
        private double m_Timer;

        public EmitterSetTrigger( ParticleSystem system, double minTriggerTime, double maxTriggerTime, ParticleEffect effectType )
        {
            m_System = system;
            m_MinTriggerTime = minTriggerTime;
            m_MaxTriggerTime = maxTriggerTime;
            m_EffectType = effectType;
        }

        public bool Active
        {
            get { return m_Active; }
        }

        public void Activate( IBObject gameObject, double initialDelay, Rectangle spawnArea )
        {
            m_GameObject = gameObject;
            m_Timer = initialDelay;
            m_SpawnArea = spawnArea;
            m_Active = true;
        }

        public void Deactivate()
        {
            m_Active = false;
        }

        public void Update( double elapsed )
        {
            if ( m_Active )
            {
                m_Timer -= elapsed;
                if ( m_Timer <= 0.0 )
                {
                    // The spawn area is an offset from the object's position, not a world
                    // rectangle; e.g. Rectangle(-10, -5, 20, 10) places the effect within 10 units
                    // horizontally and 5 vertically of the object.
                    Vector2 pos = m_GameObject.Position
                                    + new Vector2( RandomHelper.GetRandomFloat( m_SpawnArea.Left, m_SpawnArea.Right ),
                                                        RandomHelper.GetRandomFloat( m_SpawnArea.Top, m_SpawnArea.Bottom ) );
                    m_System.Trigger( m_EffectType, pos, m_GameObject );

                    m_Timer = RandomHelper.GetRandomDouble( m_MinTriggerTime, m_MaxTriggerTime );
                }
            }
        }
    }
}
