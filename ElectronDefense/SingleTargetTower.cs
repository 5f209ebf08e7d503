/*
 * Base class for towers that hold one weapon and one creep target at a time. Initialize takes the
 * spawn's creep collection and equips the first upgrade. Each Update keeps the current target
 * while the weapon still reaches it, or else picks a new one with AcquireTarget. It then turns the
 * weapon toward the target and drops it when it leaves range or starts teleporting. Firing starts
 * and stops only through the CurrentTarget setter, and UpgradeMe swaps the weapon while carrying
 * over the target and the firing state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TD
{
    public class SingleTargetTower : Tower
    {
        protected Weapon _weapon;
        /// <summary>
        /// Turn rate passed to RotateToFace each update; subclasses may replace it.
        /// </summary>
        protected float _turnSpeed = 0.2f;

        public Weapon Weapon
        {
            get
            {
                return _weapon;
            }
        }
        protected CreepCollection _creeps;

        #region Properties
        
        private Creep _currentTarget;

        public Creep CurrentTarget
        {
            get
            {
                return _currentTarget;
            }
            set
            {
                // Setting a target starts the weapon firing at it, and setting null stops firing.
                // The setter needs _weapon, so it cannot be used before Initialize has equipped
                // one.
                _currentTarget = value;
                if (_currentTarget == null)
                {
                    _weapon.StopFiring();
                }
                else
                {
                    _weapon.StartFiring();
                    _weapon.CurrentTarget = _currentTarget;
                }
            }
        }
        #endregion


        internal SingleTargetTower(TowerInfo towerInfo) : 
            base(towerInfo)
        {
        }

        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            _creeps = creepSpawn.SpawnedCreeps;
            SetWeapon(_upgrades[0]);
        }

        protected override void SetWeapon(IUpgrade weapon)
        {
            // The old weapon is removed from the children first, so only the current weapon stays
            // attached.
            if (_children.Contains(_weapon))
            {
                _children.Remove(_weapon);
            }

            _weapon = weapon as Weapon;
            Add(_weapon);
            // The tower's radius follows the equipped weapon's range and changes with each
            // upgrade.
            Radius = _weapon.Range;
        }

        protected Creep AcquireTarget()
        {
            Creep target = null;
            foreach (Creep creep in _creeps)
            {
                // Skips creeps that are being destroyed, are teleporting out or have no health
                // left. Stealth creeps are considered only when the tower has a detector.
                if (creep.State != CreepState.Destroying && creep.State != CreepState.Destroyed &&
                    creep.State != CreepState.TeleportingOut && creep.State != CreepState.TeleportingHold &&
                    creep.Health > 0)
                {
                    if (!(creep is IStealth) || HasDetector)
                    {
                        if (Collide(creep))
                        {
                            if (target == null)
                            {
                                target = creep;
                            }
                            else if (creep.WaveNumber <= target.WaveNumber && creep.Priority < target.Priority)
                            {
                                target = creep;
                            }

                            // The scan stops as soon as the chosen creep has priority 1, leaving
                            // later creeps unchecked.
                            if (target.Priority == 1)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Null when no creep qualifies.
            return target;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            //don't do anything this turn, not built yet
            if (_state != TowerState.Active)
            {
                // While not active, clears the target (which stops firing) and resets the weapon's
                // fire timer.
                CurrentTarget = null;
                _weapon.ResetTimeUntilNextFire();
            }
            else
            {
                // An existing target is kept without rescanning, so the tower stays on one creep
                // until the checks below drop it.
                Creep newTarget = _currentTarget;
                if (newTarget == null)
                {
                    newTarget = AcquireTarget();
                }
                if (newTarget == null)
                {
                    CurrentTarget = null;
                    _weapon.ResetTimeUntilNextFire();
                }
                else
                {
                    Vector3 targetPosition;
                    // RotateToFace combines _turnSpeed with the weapon's current Z rotation to
                    // produce the point the weapon is then turned toward.
                    RotateToFace(ref _weapon.Position, ref newTarget.Position, _weapon.Rotation.Z, _turnSpeed, out targetPosition);
                    _weapon.Rotate(ref targetPosition);
                    // Here range is checked with the weapon's Collide, while AcquireTarget uses
                    // the tower's own Collide.
                    if (!_weapon.Collide(newTarget) || newTarget.State == CreepState.TeleportingOut || newTarget.State == CreepState.TeleportingHold)
                    {
                        CurrentTarget = null;
                    }
                    else if (CurrentTarget == null)
                    {
                        // Going through the setter starts firing. For a target that is already
                        // set, only the weapon's target is refreshed.
                        CurrentTarget = newTarget;
                    }
                    else
                    {
                        _weapon.CurrentTarget = _currentTarget;
                    }
                }
            }

            base.Update(ref time, ref elapsedTime);
        }

        protected override void UpgradeMe()
        {
            // Firing state and target are saved because SetWeapon replaces the weapon object. They
            // are restored on the new weapon, with the target set on it directly rather than
            // through the setter.
            bool isFiring = _weapon.IsFiring;
            if (isFiring)
            {
                _weapon.StopFiring();
            }

            ITargetable target = _weapon.CurrentTarget;
            SetWeapon(GetCurrentUpgrade());
            _weapon.CurrentTarget = target;

            if (isFiring)
            {
                _weapon.StartFiring();
            }
        }

        protected override void BuildMe()
        {
        }

        protected override void SellMe()
        {
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_creeps != null)
                {
                    _creeps = null;
                }
                // The target is cleared through the setter while _weapon still exists, because the
                // setter calls StopFiring on it. Reversing these steps would reach a null weapon.
                if (_currentTarget != null)
                {
                    CurrentTarget = null;
                }
                if (_weapon != null)
                {
                    _weapon.Dispose();
                    _weapon = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
