/*
 * Emits particles at random points around a centre at a steady rate that does not depend on frame
 * rate. Each Update adds the elapsed seconds to the time carried over from the previous call and
 * spends it in whole intervals of 1 / ParticlesPerSecond. For each interval it adds one motionless
 * particle near the origin to the attached particle system. The unspent remainder is kept, and
 * Position is then moved to the origin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NortaZo.Graphics
{
    public struct DiscParticleEmitter
    {
        public Vector3 Position;
        /// <summary>
        /// Set only through ParticlesPerSecond; while it is zero or negative, Update emits nothing.
        /// </summary>
        private float _timeBetweenParticles;
        /// <summary>
        /// Unspent seconds carried between calls; because this is a struct, the value survives only
        /// if the caller updates the stored emitter and not a copy of it.
        /// </summary>
        private float _timeLeftOver;
        private ParticleSystem _particleSystem;

        /// <summary>
        /// One generator shared by all emitters.
        /// </summary>
        private static Random _random = new Random();

        public DiscParticleEmitter(
                ParticleSystem particleSystem)
        {
            Position = Vector3.Zero;
            _timeBetweenParticles = 0.0F;
            _timeLeftOver = 0.0F;
            _particleSystem = particleSystem;
        }

        public void Update(ref TimeSpan elapsedTime, ref Vector3 origin, float radius)
        {
            float seconds = (float)elapsedTime.TotalSeconds;
            if (seconds > 0 && _timeBetweenParticles > 0)
            {
                // Example: at 10 particles per second the interval is 0.1 s; with 0.02 s left over
                // and 0.25 s elapsed, two particles are emitted and 0.07 s is carried forward.
                float timeToSpend = _timeLeftOver + seconds;
                float emitTime = -_timeLeftOver;
                // Strict comparison, so time exactly equal to one interval is kept as leftover and
                // emitted on the next call.
                while (timeToSpend > _timeBetweenParticles)
                {
                    emitTime += _timeBetweenParticles;
                    timeToSpend -= _timeBetweenParticles;

                    float angle = ((float)_random.NextDouble()) * ((float)Math.PI * 2.0f);
                    // Signed distance in [-radius, radius] along a random direction, so points
                    // cover the disc but are denser near the centre because the distance is not
                    // weighted by area; Z stays at the origin's value.
                    float distance = ((float)_random.NextDouble() * 2.0F - 1.0F) * radius;
                    float x = distance * ((float)Math.Cos(angle));
                    float y = distance * ((float)Math.Sin(angle));
                    Vector3 pos = origin;
                    pos.X += x;
                    pos.Y += y;
                    Vector3 velocity = Vector3.Zero;
                    // Particles are added with zero velocity.
                    ParticleSystem.AddParticle(ref pos, ref velocity);
                }
                _timeLeftOver = timeToSpend;
            }
            this.Position.X = origin.X;
            this.Position.Y = origin.Y;
            this.Position.Z = origin.Z;
        }

        public ParticleSystem ParticleSystem
        {
            get
            {
                return _particleSystem;
            }
        }

        public float ParticlesPerSecond
        {
            set
            {
                // Stored as 1 / value: zero gives infinity, so no interval is ever spent; a
                // negative rate fails the check in Update.
                _timeBetweenParticles = 1.0F / value;
            }
        }
    }
}
