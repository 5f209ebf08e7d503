/*
 * A struct that emits bursts of particles at one point into the given ParticleSystem. Each
 * particle has zero velocity, and the third argument rises from 0 in steps of 1/count. With count
 * 4 the values are 0, 0.25, 0.5 and 0.75. A count of 0 adds nothing but still moves Position.
 * Because this is a struct, Position changes only on the instance that Update is called on.
 */
namespace NortaZo.Graphics
{
    using Microsoft.Xna.Framework;
    using NortaZo.Core;

    public struct RadialPulseParticleEmitter
    {
        #region Fields (2)

        public Vector3 Position;
        ParticleSystem _particleSystem;

        #endregion Fields

        #region Properties (1)

        public ParticleSystem ParticleSystem
        {
            get { return _particleSystem; }
        }

        #endregion Properties

        #region Constructors (1)

        public RadialPulseParticleEmitter(ParticleSystem particleSystem)
        {
            Position = Vector3.Zero;
            _particleSystem = particleSystem;
        }

        #endregion Constructors

        #region Methods (1)

        public void Update(ref Vector3 newPosition, int count)
        {
            float speed = 0.0f;
            for (int i = 0; i < count; i++)
            {
                var velocity = Vector3.Zero;
                ParticleSystem.AddParticle(ref newPosition, ref velocity, speed);
                speed += (1.0f / count);
            }
            Position = newPosition;
        }

        #endregion
    }
}
