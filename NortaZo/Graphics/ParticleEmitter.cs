/*
 * Emits particles along the path of a moving point at a fixed rate. Update takes the point's new
 * position and derives a velocity from how far it moved since the last call, divided by the
 * elapsed seconds. It spends the elapsed time plus any carried-over remainder in intervals of 1 /
 * ParticlesPerSecond, placing one particle per interval at the matching point between the old and
 * new positions. The remainder is kept for the next call, and Position becomes the new position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NortaZo.Graphics
{
    public struct ParticleEmitter
    {
        public ParticleEmitter(ParticleSystem particleSystem)
        {
            Position = Vector3.Zero;
            _timeBetweenParticles = 0.0F;
            _timeLeftOver = 0.0F;

            _particleSystem = particleSystem;
        }

        /// <summary>
        /// Takes the elapsed time from the GameTime and forwards it to the TimeSpan overload.
        /// </summary>
        public void Update(GameTime gameTime, ref Vector3 newPosition)
        {
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;
            Update(ref elapsedTime, ref newPosition);
        }

        public void Update(ref TimeSpan elapsedTime, ref Vector3 newPosition)
        {
            float seconds = (float)elapsedTime.TotalSeconds;
            if (seconds > 0 && _timeBetweenParticles > 0)
            {
                Vector3 velocity;
                // Velocity in units per second; unless Position was set beforehand, the first call
                // measures the move from the origin.
                Vector3.Subtract(ref newPosition, ref this.Position, out velocity);
                Vector3.Divide(ref velocity, seconds, out velocity);

                float timeToSpend = _timeLeftOver + seconds;
                // Starts negative so the first particle lands where the carried-over time runs
                // out: with 0.02 s left over, 0.25 s elapsed and a 0.1 s interval, particles go at
                // 0.08 s and 0.18 s, fractions 0.32 and 0.72 of the way, and 0.07 s is carried
                // forward.
                float emitTime = -_timeLeftOver;
                while (timeToSpend > _timeBetweenParticles)
                {
                    emitTime += _timeBetweenParticles;
                    timeToSpend -= _timeBetweenParticles;
                    Vector3 pos;
                    Vector3.Lerp(ref this.Position, ref newPosition, emitTime / seconds, out pos);
                    // Without a particle system the timing still advances, so no backlog of
                    // particles builds up.
                    if (_particleSystem != null)
                        _particleSystem.AddParticle(ref pos, ref velocity);
                }
                _timeLeftOver = timeToSpend;
            }
            // Updated even when nothing was emitted, so the next velocity is measured from this
            // point.
            this.Position.X = newPosition.X;
            this.Position.Y = newPosition.Y;
            this.Position.Z = newPosition.Z;
        }

        public ParticleSystem ParticleSystem
        {
            get
            {
                return _particleSystem;
            }
            set
            {
                _particleSystem = value;
            }
        }

        public float ParticlesPerSecond
        {
            set
            {
                // Zero gives an infinite interval, so nothing is emitted; a negative value fails
                // the check in Update.
                _timeBetweenParticles = 1.0F / value;
            }
        }

        /// <summary>
        /// Start point of the next interpolation; it is public, so callers can place the emitter
        /// before its first Update.
        /// </summary>
        public Vector3 Position;
        private float _timeBetweenParticles;
        private float _timeLeftOver;
        private ParticleSystem _particleSystem;
    }
}
