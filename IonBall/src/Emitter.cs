/*
 * Runs one particle effect from a fixed pool of particles that are all created up front and
 * recycled through a queue of free ones. Trigger starts the effect, either as a single burst or by
 * arming a spawn timer. Update advances each live particle, returns finished ones to the queue
 * and, in continuous mode, spawns a batch whenever the timer reaches SpawnTime. Each spawned
 * particle takes its direction, colours, speed, scales, rotation time and lifespan from the
 * configured values, most of them varied by a random factor. After Stop, or outside continuous
 * mode, Active turns false once an Update finds no live particles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class Emitter
    {
        private bool m_Active;
        private bool m_Deactivating;
        private Texture2D m_Texture;
        private Rectangle m_DrawRegion;
        private Vector2 m_Origin;
        private bool m_Continuous;
        private List<Particle> m_Particles;
        /// <summary>
        /// Holds particles waiting to be spawned. SpawnParticle dequeues from it, and Update
        /// enqueues a particle whose update reports that it has finished.
        /// </summary>
        private Queue<Particle> m_InactiveParticles;
        private int m_MaxParticles;
        private int m_SpawnRate;
        private float m_MinDegrees;
        private float m_MaxDegrees = 359f;
        private float m_DampingCoefficient;
        private Vector2 m_Position;
        private Vector2 m_GravityDirectionalForce;
        private Vector2 m_Projection = Vector2.Zero;
        private double m_ParticleLifespan;
        private Color m_StartColour;
        private Color m_EndColour;
        private float m_StartScale;
        private float m_MiddleScale;
        private float m_MiddlePosition = 0.5f;
        private float m_EndScale;
        private Vector2 m_Direction;
        private float m_ImpulseForce;
        private float m_RotationTime;
        private bool m_StaticRotation;
        private double m_SpawnTime;
        private double m_SpawnTimer;
        private BlendState m_BlendMode = BlendState.Additive;
        /// <summary>
        /// Sets the random variation applied to speed, scales, rotation time, lifespan and colour.
        /// Each of these values is multiplied by a factor taken between 0.85 and 1.15.
        /// </summary>
        private float minVariant = 0.85f;
        private float maxVariant = 1.15f;

        public Emitter(Texture2D texture, int textureIndex, int budget)
        {
            m_Texture = texture;
            // The texture is read as a grid of 128-pixel squares, three cells wide. A textureIndex
            // of 4 gives column 1, row 1, so the source rectangle starts at (128, 128).
            int drawX = 128 * (textureIndex % 3);
            int drawY = 128 * (textureIndex / 3);
            m_DrawRegion = new Rectangle(drawX, drawY, 128, 128);
            m_Particles = new List<Particle>(budget);
            m_InactiveParticles = new Queue<Particle>(budget);
            for (int i = 0; i < budget; i++)
            {
                Particle particle = new Particle(this);
                m_Particles.Add(particle);
                m_InactiveParticles.Enqueue(particle);
            }
            m_MaxParticles = budget;
            // The origin is the cell centre, (64, 64), so particles rotate and scale about their
            // middle.
            m_Origin = new Vector2(m_DrawRegion.Width / 2, m_DrawRegion.Height / 2);
        }

        public bool Active
        {
            get
            {
                return m_Active;
            }
        }

        public BlendState BlendMode
        {
            get
            {
                return m_BlendMode;
            }
            set
            {
                m_BlendMode = value;
            }
        }

        public bool Continuous
        {
            get
            {
                return m_Continuous;
            }
            set
            {
                m_Continuous = value;
            }
        }

        public int SpawnRate
        {
            get
            {
                return m_SpawnRate;
            }
            set
            {
                m_SpawnRate = value;
            }
        }

        public float MinDegrees
        {
            get
            {
                return m_MinDegrees;
            }
            set
            {
                m_MinDegrees = value;
            }
        }

        public float MaxDegrees
        {
            get
            {
                return m_MaxDegrees;
            }
            set
            {
                m_MaxDegrees = value;
            }
        }

        public Vector2 Projection
        {
            get
            {
                return m_Projection;
            }
            set
            {
                m_Projection = value;
            }
        }

        public float DampingCoefficient
        {
            get
            {
                return m_DampingCoefficient;
            }
            set
            {
                m_DampingCoefficient = value;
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
            }
        }

        public Vector2 GravityDirectionalForce
        {
            get
            {
                return m_GravityDirectionalForce;
            }
            set
            {
                m_GravityDirectionalForce = value;
            }
        }

        public double ParticleLifespan
        {
            get
            {
                return m_ParticleLifespan;
            }
            set
            {
                m_ParticleLifespan = value;
            }
        }

        public Color StartColour
        {
            get
            {
                return m_StartColour;
            }
            set
            {
                m_StartColour = value;
            }
        }

        public Color EndColour
        {
            get
            {
                return m_EndColour;
            }
            set
            {
                m_EndColour = value;
            }
        }

        public float StartScale
        {
            get
            {
                return m_StartScale;
            }
            set
            {
                m_StartScale = value;
            }
        }

        public float MiddleScale
        {
            get
            {
                return m_MiddleScale;
            }
            set
            {
                m_MiddleScale = value;
            }
        }

        public float MiddlePosition
        {
            get
            {
                return m_MiddlePosition;
            }
            set
            {
                m_MiddlePosition = value;
            }
        }

        public float EndScale
        {
            get
            {
                return m_EndScale;
            }
            set
            {
                m_EndScale = value;
            }
        }

        public float ImpulseForce
        {
            get
            {
                return m_ImpulseForce;
            }
            set
            {
                m_ImpulseForce = value;
            }
        }

        public float RotationTime
        {
            get
            {
                return m_RotationTime;
            }
            set
            {
                m_RotationTime = value;
            }
        }

        public bool StaticRotation
        {
            get
            {
                return m_StaticRotation;
            }
            set
            {
                m_StaticRotation = value;
            }
        }

        public double SpawnTime
        {
            get
            {
                return m_SpawnTime;
            }
            set
            {
                m_SpawnTime = value;
            }
        }

        #region Instance Methods

        private float SetDirection()
        {
            m_Direction = Vector2.Zero;
            // A random angle between MinDegrees and MaxDegrees becomes a unit vector: 0 degrees
            // gives (1, 0) and 90 gives (0, 1). The angle is returned in radians for static
            // rotation, and m_Direction is left set for the caller.
            float angle = MathHelper.ToRadians(RandomHelper.GetRandomFloat(m_MinDegrees, m_MaxDegrees));
            m_Direction.X = (float)Math.Cos(angle);
            m_Direction.Y = (float)Math.Sin(angle);
            return angle;
        }

        private Vector4 GetColourSample(Color baseColor)
        {
            Vector4 sample = baseColor.ToVector4();
            float multiplier = RandomHelper.GetRandomFloat(minVariant, maxVariant);
            // One shared factor scales red, green and blue, and each result is clamped to 0..1, so
            // the channels keep their ratios unless clamping cuts one. Alpha is left unchanged.
            // For example, a red of 0.9 times 1.15 gives 1.035, which is clamped to 1.
            sample.X = MathHelper.Clamp(sample.X * multiplier, 0f, 1f);
            sample.Y = MathHelper.Clamp(sample.Y * multiplier, 0f, 1f);
            sample.Z = MathHelper.Clamp(sample.Z * multiplier, 0f, 1f);
            return sample;
        }

        private Vector2 GetStartPosition()
        {
            Vector2 startPos = m_Position;
            // Vector2 multiplication works per component, so Projection pushes the start point out
            // along the launch direction. A direction of (0, 1) with a Projection of (10, 10)
            // moves it 10 pixels along Y.
            startPos += m_Direction * m_Projection;
            return startPos;
        }

        private double GetLifespan()
        {
            return m_ParticleLifespan * RandomHelper.GetRandomFloat(minVariant, maxVariant);
        }

        private bool SpawnParticle()
        {
            // When the pool is empty nothing is spawned, and false tells the spawn loops in
            // Trigger and Update to stop early.
            if (m_InactiveParticles.Count == 0)
            {
                return false;
            }
            Particle particle = m_InactiveParticles.Dequeue();
            // SetDirection must run before GetStartPosition and the velocity argument, because
            // both read the m_Direction it sets.
            float angle = SetDirection();
            particle.Activate(GetStartPosition(), GetColourSample(m_StartColour), GetColourSample(m_EndColour), m_Direction * (m_ImpulseForce * RandomHelper.GetRandomFloat(minVariant, maxVariant)), m_StartScale * RandomHelper.GetRandomFloat(minVariant, maxVariant), m_MiddleScale * RandomHelper.GetRandomFloat(minVariant, maxVariant), m_EndScale * RandomHelper.GetRandomFloat(minVariant, maxVariant), m_RotationTime * RandomHelper.GetRandomFloat(minVariant, maxVariant), GetLifespan());
            if (m_StaticRotation)
            {
                // With StaticRotation on, the particle also receives its launch angle in radians,
                // set after Activate has run.
                particle.SetStaticRotation(angle);
            }
            return true;
        }

        public void AddOffset(Vector2 offset)
        {
            // Shifts only live particles. EmitterSet uses this to drag existing particles along
            // with a moving object.
            for (int i = 0; i < m_Particles.Count; i++)
            {
                if (m_Particles[i].Active)
                {
                    m_Particles[i].Position += offset;
                }
            }
        }

        public void Trigger()
        {
            // A SpawnTime of zero means a single burst. Up to m_MaxParticles are spawned at once,
            // or fewer if some are still live from an earlier trigger. Any other SpawnTime leaves
            // spawning to Update, which spawns only in continuous mode.
            if (m_SpawnTime == 0.0)
            {
                for (int i = 0; i < m_MaxParticles; i++)
                {
                    if (!SpawnParticle())
                    {
                        break;
                    }
                }
            }
            // Resetting the timer and clearing m_Deactivating restarts continuous spawning, even
            // after a Stop.
            m_SpawnTimer = 0.0;
            m_Active = true;
            m_Deactivating = false;
        }

        public void Stop()
        {
            // Stops only new spawning in Update. Live particles keep running until they finish.
            m_Deactivating = true;
        }

        public void Update(double elapsed)
        {
            int activeCount = 0;
            // activeCount includes particles that finish during this update, so the emitter stays
            // Active for one more update after its last particle ends.
            for (int i = 0; i < m_Particles.Count; i++)
            {
                if (m_Particles[i].Active)
                {
                    if (!m_Particles[i].Update(elapsed))
                    {
                        m_InactiveParticles.Enqueue(m_Particles[i]);
                    }
                    activeCount++;
                }
            }
            // While continuous and not stopping, this spawns SpawnRate particles each time the
            // accumulated time reaches SpawnTime, then resets the timer to zero. With a SpawnTime
            // of 0.5 and a SpawnRate of 3, roughly three particles start every half second. Active
            // is never cleared in this branch.
            if (m_Continuous && !m_Deactivating)
            {
                m_SpawnTimer += elapsed;
                if (m_SpawnTimer >= m_SpawnTime)
                {
                    for (int j = 0; j < m_SpawnRate; j++)
                    {
                        if (!SpawnParticle())
                        {
                            break;
                        }
                    }
                    m_SpawnTimer = 0.0;
                    return;
                }
            }
            else if (activeCount == 0)
            {
                // Outside continuous spawning, the emitter goes inactive only once a whole update
                // finds no live particles.
                m_Active = false;
            }
        }

        public void Draw(SpriteBatch batch)
        {
            // Each emitter begins and ends its own batch so that it can use its own blend state.
            // The batch passed in must therefore not already be begun.
            batch.Begin(SpriteSortMode.Deferred, m_BlendMode);
            for (int i = 0; i < m_Particles.Count; i++)
            {
                Particle particle = m_Particles[i];
                if (particle.Active)
                {
                    Color color = new Color(particle.Colour);
                    // With Deferred sorting, the layer depth of 1 has no effect on draw order, so
                    // particles are drawn in pool order.
                    batch.Draw(m_Texture, particle.Position, m_DrawRegion, color, particle.Rotation, m_Origin, particle.Scale, SpriteEffects.None, 1f);
                }
            }
            batch.End();
        }

        #endregion
    }
}
