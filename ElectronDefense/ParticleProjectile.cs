/*
 * Wraps a Projectile with a particle trail and an explosion burst. Update advances the inner
 * projectile, then moves the trail emitter to its new position. Once the projectile is flagged for
 * deletion, Update sprays explosion particles unless the burst is suppressed or no explosion
 * system is set. Both particle systems start null and are assigned through properties after
 * construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    public struct ParticleProjectile
    {
        public Projectile _baseProjectile;
        private bool _suppressExplosion;
        private float _trailParticlesPerSecond;
        private int _numExplosionParticles;

        // Particle effects. These things take a relatively long time to construct and initialize, so we keep them beyond the lifetime of any individual projectile.
        private ParticleSystem _projectileTrailParticles;
        private ParticleSystem _explosionParticles;
        private ParticleEmitter _trailEmitter;

        const float DefaultTrailParticlesPerSecond = 100;
        const int DefaultNumExplosionParticles = 30;

        public bool SuppressExplosion
        {
            get { return _suppressExplosion; }
            set { _suppressExplosion = value; }
        }

        public float TrailParticlesPerSecond
        {
            get { return _trailParticlesPerSecond; }
            // Keeps the emitter's rate in step with the stored value; the constructor starts both
            // at 100 per second.
            set { _trailParticlesPerSecond = value; _trailEmitter.ParticlesPerSecond = value; }
        }

        public int NumExplosionParticles
        {
            get { return _numExplosionParticles; }
            set { _numExplosionParticles = value; }
        }

        public ParticleSystem ProjectileTrailParticles
        {
            get { return _projectileTrailParticles; }
            // The emitter is created without a particle system, so this setter is where it gets
            // one.
            set { _projectileTrailParticles = value; _trailEmitter.ParticleSystem = value; }
        }

        public ParticleSystem ExplosionParticles
        {
            get { return _explosionParticles; }
            set { _explosionParticles = value; }
        }
        public ParticleProjectile(ref Vector3 position, ref Vector3 velocity, ref Vector3 acceleration, float damage)
        {
            _trailParticlesPerSecond = DefaultTrailParticlesPerSecond;
            _numExplosionParticles = DefaultNumExplosionParticles;
            _explosionParticles = null;
            _projectileTrailParticles = null;
            _suppressExplosion = false;
            _baseProjectile = new Projectile(ref position, ref velocity, ref acceleration, damage);
            _trailEmitter = new ParticleEmitter() { Position = position, ParticlesPerSecond = _trailParticlesPerSecond };
        }

        public void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            _baseProjectile.Update(ref time, ref elapsedTime);
            // Runs after the projectile moves, so the emitter follows this frame's position.
            _trailEmitter.Update(ref elapsedTime, ref _baseProjectile.Position);
            // The burst runs on every Update in which Delete is true and the other two conditions
            // hold.
            if (_baseProjectile.Delete && !SuppressExplosion && _explosionParticles != null)
            {
                for (int i = 0; i < _numExplosionParticles; i++)
                {
                    Vector3 velocity;
                    // Each particle gets half the projectile's velocity, reversed. For example,
                    // (4, 0, 0) gives (-2, 0, 0), so the burst kicks back along the incoming path,
                    // and every particle starts at the same point with that same velocity.
                    Vector3.Negate(ref _baseProjectile.Velocity, out velocity);
                    Vector3.Multiply(ref velocity, 0.5f, out velocity);
                    _explosionParticles.AddParticle(ref _baseProjectile.Position, ref velocity);
                }
            }
        }
    }
}
