/*
 * Defines a weapon whose shot is a flag rather than a projectile: each time the base firing timer
 * triggers, Fire sets JustPulsed instead of playing the tower sound. A particle emitter, built
 * from the given particle system, rides 7 units below the weapon on the Z axis.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class PulseWeapon : Weapon
    {
        protected ParticleSystem _particleSystem;
        protected ParticleEmitter _particleEmitter;

        private bool _justPulsed = false;

        public ParticleSystem ParticleSystem
        {
            get { return _particleSystem; }
        }

        public ParticleEmitter ParticleEmitter
        {
            get { return _particleEmitter; }
        }

        public bool JustPulsed
        {
            get { return _justPulsed; }
            set { _justPulsed = value; }
        }

        public PulseWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, ParticleSystem particleSystem)
            : this(tower, name, level, cost, damage, rateOfFire, range, particleSystem, string.Empty, string.Empty)
        {
        }

        public PulseWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, ParticleSystem particleSystem, string special, string specialValue)
            : base(tower, name, level, cost, damage, rateOfFire, range, special, specialValue)
        {
            Scale.X = 10f;
            Scale.Y = 10f;
            Scale.Z = 10f;
            _particleSystem = particleSystem;
            // Without a particle system no emitter is created, and Initialize would then throw
            // when it moves the emitter.
            if (_particleSystem != null)
            {
                Vector3 pos = Vector3.Zero;
                pos.X = Position.X;
                pos.Y = Position.Y;
                pos.Z = Position.Z - 7f;

                _particleEmitter = new ParticleEmitter(particleSystem)
                {
                    Position = pos,
                    ParticlesPerSecond = 20f,                
                };
            }
        }

        public override void Initialize(ref Vector3 position)
        {
            base.Initialize(ref position);
            // Keeps the 7-unit offset when the weapon is moved; for a position of (4, 2, 0) the
            // emitter sits at (4, 2, -7).
            _particleEmitter.Position = new Vector3() { X = position.X, Y = position.Y, Z = position.Z - 7f };
        }

        protected override void Fire()
        {
            // Nothing here clears the flag; it stays true until it is set through JustPulsed.
            _justPulsed = true;
        }
    }
}
