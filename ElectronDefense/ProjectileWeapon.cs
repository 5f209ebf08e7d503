using System;
using NortaZo.Core;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TD
{
    /// <summary>
    /// Weapon that fires projectiles into the shared projectile array and remembers the slot
    /// indices of its five most recent shots.
    /// </summary>
    public class ProjectileWeapon : Weapon
    {
        internal Projectile _projectile; // The projectile associated with this weapon, to be set by the tower during intialization of the weapon.
        static Ray _ray = new Ray();

        // The indices of projectiles associated with this weapon.
        int _index = 0;
        /// <summary>
        /// Ring of slot indices into ProjectileComponent.Projectiles. Unused entries start at 0 and
        /// a sixth shot overwrites the first, so every use must also check that the slot's Weapon
        /// is this weapon.
        /// </summary>
        public int[] Projectiles = new int[5];

        // These are used to refresh the projectile when firing.
        private float _projectileAccelleration;
        private float _projectileVelocity;
        public Projectile Projectile
        {
            get { return _projectile; }
            set { _projectile = value; }
        }

        public float ProjectileAccelleration
        {
            get { return _projectileAccelleration; }
        }

        public float ProjectileVelocity
        {
            get { return _projectileVelocity; }
        }

        public ProjectileWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, float projectileVelocity, float projectileAccelleration) : base(tower, name, level, cost, damage, rateOfFire, range)
        {
            _projectileVelocity = projectileVelocity;
            _projectileAccelleration = projectileAccelleration;
        }

        public void Clear()
        {
            Projectile[] projectiles = TDGame.Instance.ProjectileComponent.Projectiles;

            for (int i = 0; i < Projectiles.GetLength(0); i++)
            {
                // A recorded slot may since have been reused by another weapon's projectile, or
                // never filled, so only projectiles still owned by this weapon are flagged.
                if (projectiles[Projectiles[i]].Weapon == this)
                {
                    projectiles[Projectiles[i]].Delete = true;
                }
            }
        }

        public override void StopFiring()
        {
            Clear();
            base.StopFiring();
        }

        protected override void Fire()
        {
            base.Fire();
            int projectileIndex = TDGame.Instance.ProjectileComponent.AddProjectile(ref _projectile);
            Projectiles[_index] = projectileIndex;
            // Wraps 0..4 to match the array length of 5. If the array size changes, this modulus
            // must change with it.
            _index = (_index + 1) % 5;
        }

        /// <summary>
        /// Hits only when a ray along the weapon bone's up axis meets the creep's bounding sphere
        /// and the two are within their summed radii in the XY plane. The item must be a Creep.
        /// </summary>
        public override bool Collide(ISceneItem item)
        {
            if (item.Delete)
            {
                return false;
            }

            Matrix boneTransform;
            (((BasicSceneItem)Tower).ShapeItem as TowerShape).GetWeaponBoneTransform(out boneTransform);

            Vector3 normalizedVelocity = boneTransform.Up;
            normalizedVelocity.Normalize();

            Vector4 position = Vector4.Zero;
            position.X = this.Position.X;
            position.Y = this.Position.Y;
            position.Z = this.Position.Z;
            // With W = 0 the plane's D term drops out of Plane.Dot, leaving only the normal's dot
            // product with XYZ.
            position.W = 0;

            Vector4 direction = Vector4.Zero;
            direction.X = normalizedVelocity.X;
            direction.Y = normalizedVelocity.Y;
            direction.Z = normalizedVelocity.Z;
            direction.W = 0;

            float dotPositionPlane = 0;
            Grid.ZPlane.Dot(ref position, out dotPositionPlane);

            float dotDirectionPlane = 0;
            Grid.ZPlane.Dot(ref direction, out dotDirectionPlane);

            float planeRatio = dotPositionPlane / dotDirectionPlane;

            // A direction parallel to the plane gives a zero divisor. That yields infinity, or NaN
            // for 0/0, and counts as no hit.
            if (Single.IsInfinity(planeRatio) || Single.IsNaN(planeRatio))
            {
                return false;
            }

            _ray.Position.X = this.Position.X;
            _ray.Position.Y = this.Position.Y;
            _ray.Position.Z = this.Position.Z;

            _ray.Direction.X = normalizedVelocity.X;
            _ray.Direction.Y = normalizedVelocity.Y;
            _ray.Direction.Z = normalizedVelocity.Z;

            BoundingSphere shape;
            (item as Creep).GetBoundingSphere(out shape);

            float? hitDistance;
            _ray.Intersects(ref shape, out hitDistance);

            // Ray.Intersects reports a miss as null.
            if (hitDistance == null)
            {
                return false;
            }

            Vector2 weaponPosition2D = Vector2.Zero;
            weaponPosition2D.X = this.Position.X;
            weaponPosition2D.Y = this.Position.Y;

            Vector3 itemPosition;
            item.GetPosition(out itemPosition);

            Vector2 itemPosition2D = Vector2.Zero;
            itemPosition2D.X = itemPosition.X;
            itemPosition2D.Y = itemPosition.Y;

            float distance = 0;
            Vector2.Distance(ref weaponPosition2D, ref itemPosition2D, out distance);

            // Z is ignored here, so height differences never prevent a hit once the ray test has
            // passed.
            if (distance < this.Radius + item.Radius)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This is one of the uglier pieces of code. It would be better to manage the two differently, similar to how the other hierarchical scene objects following the Hierarchical Manager pattern.
        /// Unfortunately, the weapons are not Hierarchical Scene Objects because of the way the game was designed and the class hierarchy that had already been set up previously. Therefore, it was unclean
        /// to be placing them within the hierarchical scene object graph, but to also be attempting to interact with them there (as the interaction requires constant updates, it runs on a polling
        /// basis, much like game loop updates), but not actually receieve updates. This design will clean up some of the weirdness associated with full hierarchical scene object containers (generally
        /// Projectiles are the best use case for this methodology -- if they were managed there, it would also reduce the need to manually check if a Projectile has been cleaned up after a timeout),
        /// at the cost of having to do a little extra tinkering for weird things (such as collisions or logical interactions with Projectiles, which occur on a polling basis rather than an update
        /// basis).
        /// </summary>
        public void HandleProjectileCollisions(Creep currentTarget)
        {
            Projectile[] projectiles = TDGame.Instance.ProjectileComponent.Projectiles;
            for (int i = 0; i < Projectiles.GetLength(0); i++)
            {
                if (projectiles[Projectiles[i]].Weapon == this)
                {
                    Projectile projectile = projectiles[Projectiles[i]];
                    if (!projectile.Delete && projectile.Collide(currentTarget))
                    {
                        // Targets implementing IShielded take double damage.
                        currentTarget.TakeDamage(currentTarget is IShielded ? projectile.Damage * 2f : projectile.Damage);
                        projectiles[Projectiles[i]].Position = currentTarget.Position;
                        projectiles[Projectiles[i]].Delete = true;
                        // At most one projectile deals damage per call. The rest are checked on
                        // later calls.
                        return;
                    }
                }
            }
        }

        protected override void Dispose(bool all)
        {
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
