using System;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework;

namespace TD
{
    /// <summary>
    /// A structure that represents a simple projectile with optional particle systems,
    /// e.g. for missiles, lasers, flak etc.
    /// </summary>
    public struct Projectile
    {
        /// <summary>
        /// Starting trail rate and explosion particle count for every new projectile; the setters
        /// below can change them.
        /// </summary>
        private const float DefaultTrailParticlesPerSecond = 100;
        private const int DefaultNumExplosionParticles = 30;

        private bool _active;
        private bool _delete;

        private Vector3 _initialPosition;
        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Acceleration;

        private Vector3 _gravity;
        public Vector3 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }
        private float _damage;
        public float Damage
        {
            get { return _damage; }
            set { _damage = value; }
        }
        private TimeSpan _lifetime;
        public TimeSpan Lifetime
        {
            get { return _lifetime; }
            set { _lifetime = value; }
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }
        public bool Delete
        {
            get { return _delete; }
            set { _delete = value; }
        }

        private bool _suppressExplosion;
        public bool SuppressExplosion
        {
            get { return _suppressExplosion; }
            set { _suppressExplosion = value; }
        }

        private float _trailParticlesPerSecond;
        private int _numExplosionParticles;
        private ParticleSystem _projectileTrailParticles;
        private ParticleSystem _explosionParticles;
        private ParticleEmitter _trailEmitter;
        private ProjectileWeapon _weapon;
        private ITargetable _target;

        public float TrailParticlesPerSecond
        {
            get { return _trailParticlesPerSecond; }
            set
            {
                _trailParticlesPerSecond = value;
                // Also passes the rate to the trail emitter, so the change reaches the running
                // trail and not just the stored value.
                _trailEmitter.ParticlesPerSecond = value;
            }
        }

        public int NumExplosionParticles
        {
            get { return _numExplosionParticles; }
            set
            {
                _numExplosionParticles = value;
            }
        }

        public ParticleSystem ProjectileTrailParticles
        {
            get { return _projectileTrailParticles; }
            set
            {
                _projectileTrailParticles = value;
                // The emitter receives the same system, so the trail draws into whichever system
                // was assigned last.
                _trailEmitter.ParticleSystem = value;
            }
        }

        public ParticleSystem ExplosionParticles
        {
            get { return _explosionParticles; }
            set { _explosionParticles = value; }
        }

        /// <summary>
        /// The weapon that created this projectile.
        /// </summary>
        public ProjectileWeapon Weapon
        {
            get { return _weapon; }
        }

        /// <summary>
        /// Initialize a new projectile.
        /// </summary>
        /// <param name="position">The initial position of the projectile.</param>
        /// <param name="velocity">The initial velocity of the projectile.</param>
        /// <param name="acceleration">The initial acceleration of the projectile.</param>
        /// <param name="damage">The amount of damage this projectile will do.</param>
        public Projectile(ref Vector3 position, ref Vector3 velocity, ref Vector3 acceleration,
                          float damage, ProjectileWeapon weapon)
            : this(ref position, ref velocity, ref acceleration, damage)
        {
            // With a weapon that has a target, the velocity argument is discarded and replaced by
            // a vector aimed at the target.
            _weapon = weapon;
            if (_weapon != null)
            {
                _target = _weapon.CurrentTarget;
                if (_target != null)
                {
                    Vector3 targetPos = Vector3.Zero;
                    _target.GetPosition(out targetPos);
                    // From (0,0,0) to a target at (3,0,4) with ProjectileVelocity 10, the
                    // direction is (0.6,0,0.8) and the velocity is (6,0,8).
                    Vector3.Subtract(ref targetPos, ref Position, out Velocity);
                    Velocity.Normalize();
                    Vector3.Multiply(ref Velocity, _weapon.ProjectileVelocity, out Velocity);
                }
            }
        }

        /// <summary>
        /// Initialize a new projectile with no effects.
        /// </summary>
        /// <param name="position">The initial position of the projectile.</param>
        /// <param name="velocity">The initial velocity of the projectile.</param>
        /// <param name="acceleration">The initial acceleration of the projectile.</param>
        /// <param name="damage">The amount of damage this projectile will do.</param>
        public Projectile(ref Vector3 position, ref Vector3 velocity, ref Vector3 acceleration,
                          float damage)
        {
            _active = false;
            _delete = false;
            // Two seconds unless Lifetime is set afterwards, as Copy and the settings overload of
            // AddProjectile do.
            _lifetime = TimeSpan.FromMilliseconds(2000);
            _gravity = new Vector3();
            _damage = damage;
            // The spawn point is fixed here and Collide measures the distance travelled from it.
            _initialPosition = new Vector3(position.X, position.Y, position.Z);
            Position = new Vector3(position.X, position.Y, position.Z);
            Velocity = new Vector3(velocity.X, velocity.Y, velocity.Z);
            Acceleration = new Vector3(acceleration.X, acceleration.Y, acceleration.Z);

            _trailParticlesPerSecond = DefaultTrailParticlesPerSecond;
            _numExplosionParticles = DefaultNumExplosionParticles;
            _explosionParticles = null;
            _projectileTrailParticles = null;
            _suppressExplosion = false;
            _trailEmitter = new ParticleEmitter();
            _trailEmitter.Position = position;
            _trailEmitter.ParticlesPerSecond = _trailParticlesPerSecond;

            _target = null;
            _weapon = null;
        }

        // A random number generator for the trailing particles.
        private static Random _random = new Random();

        /// <summary>
        /// Update the projectile and its particle effects.
        /// </summary>
        /// <param name="time">The current elapsed time in the game.</param>
        /// <param name="elapsedTime">The elapsed time between the last update and this update.</param>
        public void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Only active projectiles move. The component sets Active when it adds a copy, and the
            // projectile clears it once deleted.
            if (!_active)
            {
                // Particles are still fading out, but the projectile is removed from
                // the game.
                return;
            }

            // After Delete is set, motion stops, but the rest of this update still runs once to
            // move the trail and spawn the explosion.
            if (!Delete)
            {
                // Update the position and velocity of the projectile based on
                // its velocity and acceleration.
                Velocity.X += _gravity.X;
                Velocity.Y += _gravity.Y;
                Velocity.Z += _gravity.Z;

                // Velocity is updated before position, so the step uses the new velocity. With
                // acceleration (2,0,0), zero velocity and a 0.5 s frame, velocity becomes 1 and X
                // moves 0.5.
                Velocity.X += Acceleration.X * (float)elapsedTime.TotalSeconds;
                Velocity.Y += Acceleration.Y * (float)elapsedTime.TotalSeconds;
                Velocity.Z += Acceleration.Z * (float)elapsedTime.TotalSeconds;

                Position.X += Velocity.X * (float)elapsedTime.TotalSeconds;
                Position.Y += Velocity.Y * (float)elapsedTime.TotalSeconds;
                Position.Z += Velocity.Z * (float)elapsedTime.TotalSeconds;

                // Expiry sets Delete in the same update, so the explosion below fires this frame
                // and not the next.
                _lifetime -= elapsedTime;
                if (_lifetime <= TimeSpan.Zero)
                {
                    Delete = true;
                }
            }

            // trail
            _trailEmitter.Update(ref elapsedTime, ref Position);

            // Bye bye.
            if (Delete)
            {
                // Clearing Active here stops all later updates, so the explosion is spawned
                // exactly once.
                _active = false;

                // Add an explosion particle effect.
                if (!SuppressExplosion && _explosionParticles != null)
                {
                    // Every particle starts with the same velocity: half of the projectile's,
                    // reversed. A velocity of (10,0,0) gives (-5,0,0).
                    for (int i = 0; i < _numExplosionParticles; i++)
                    {
                        Vector3 initialVelocity = new Vector3();
                        // Give it some velocity away from the impact site.
                        initialVelocity.X = -Velocity.X * 0.5f;
                        initialVelocity.Y = -Velocity.Y * 0.5f;
                        initialVelocity.Z = -Velocity.Z * 0.5f;
                        _explosionParticles.AddParticle(ref Position, ref initialVelocity);
                    }
                }
            }
        }

        /// <summary>
        /// Determine if the projectile has collided with an obstacle.
        /// </summary>
        /// <param name="item">The item (object) to test.</param>
        /// <returns>True if the projectile has collided with the other item.</returns>
        public bool Collide(ISceneItem item)
        {
            // A hit counts once the projectile is closer to the item than to its own spawn point.
            // Spawned at the origin with an item at (10,0,0), a position of (6,0,0) gives 6 > 4
            // and counts as a hit.
            Vector3 deltaInitial;
            Vector3.Subtract(ref Position, ref _initialPosition, out deltaInitial);

            Vector3 targetPosition = Vector3.Zero;
            item.GetPosition(out targetPosition);
            Vector3 deltaTarget;
            Vector3.Subtract(ref Position, ref targetPosition, out deltaTarget);
            if (deltaInitial.Length() > deltaTarget.Length())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a copy of the current projectile.
        /// </summary>
        public void Copy(out Projectile copy)
        {
            // Damage comes from the constructor. The other values are set in the initializer so
            // the setters reach the new emitter. Active, Delete and SuppressExplosion start false,
            // and the current Position becomes the copy's spawn point.
            if (_weapon == null)
            {
                // default copy constructor
                copy = new Projectile(ref Position, ref Velocity, ref Acceleration, _damage)
                {
                    TrailParticlesPerSecond = TrailParticlesPerSecond,
                    NumExplosionParticles = NumExplosionParticles,
                    ProjectileTrailParticles = ProjectileTrailParticles,
                    ExplosionParticles = ExplosionParticles,
                    Lifetime = Lifetime,
                    Gravity = Gravity
                };
            }
            else
            {
                // A weapon-owned copy spawns again at the weapon with the weapon's damage. If the
                // weapon has no current target, its velocity stays zero.
                Vector3 weaponPos = _weapon.Position;
                Vector3 velocity = Vector3.Zero;
                // The single-float constructor puts ProjectileAccelleration into X, Y and Z alike.
                Vector3 accel = new Vector3(_weapon.ProjectileAccelleration);
                copy = new Projectile(ref weaponPos, ref velocity, ref accel,
                                      _weapon.Damage, _weapon)
                {
                    TrailParticlesPerSecond = TrailParticlesPerSecond,
                    NumExplosionParticles = NumExplosionParticles,
                    ProjectileTrailParticles = ProjectileTrailParticles,
                    ExplosionParticles = ExplosionParticles,
                    Lifetime = Lifetime,
                    Gravity = Gravity
                };
            }
        }
    }
}
