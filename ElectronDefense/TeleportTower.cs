/*
 * Runs a tower that, once a creep enters its range, charges for a set time and then either
 * teleports one random creep in range back to a spawn tile or misfires and destroys it. Update
 * counts _stateChangingTime down each frame and dispatches on _teleportState. Each handler waits
 * for the timer to run out before moving on: Off, Charging, then Pulling, Holding and Pushing back
 * to Off, or Charging, Misfiring, Off. Upgrades are four RadialPulseWeapon levels, and the current
 * one supplies the range, charge time and collision test. The effect, particle systems and the
 * in-range list are static and shared by every tower of this type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class TeleportTower : Tower
    {
        /// <summary>
        /// Off waits for a creep, Charging counts down the charge, Pulling, Holding and Pushing are
        /// timed stages after a teleport, and Misfiring drains and then explodes the target.
        /// </summary>
        private enum TeleportState
        {
            Off,
            Charging,
            Pulling,
            Holding,
            Pushing,
            Misfiring
        }
        private static IEffectWrapper _effect;
        public static Color DefaultColor = Color.Purple;

        /// <summary>
        /// Scratch list rebuilt on each charging frame; being static, it is shared by all teleport
        /// towers and only meaningful within one call.
        /// </summary>
        private static List<Creep> _creepsInRange = new List<Creep>(100);

        private static ParticleSettings _misfireParticleSettings;
        private static ParticleSystem _misfireParticleSystem;

        private static IEffectWrapper Effect
        {
            get
            {
                if (_effect == null)
                {
                    // Created on first use and shared; the edge colour is set once here.
                    _effect = EffectFactory.Create(EffectType.EdgeFuzz);
                    EdgeFuzzEffectWrapper effect = _effect as EdgeFuzzEffectWrapper;
                    effect.EdgeColor = DefaultColor;
                }
                return _effect;
            }
        }

        public static ParticleSettings MisfireParticleSettings
        {
            get
            {
                if (_misfireParticleSettings == null)
                {
                    _misfireParticleSettings = new ParticleSettings();
                    _misfireParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _misfireParticleSettings.MaxParticles = 3000;
                    _misfireParticleSettings.Duration = TimeSpan.FromSeconds(0.25);
                    _misfireParticleSettings.DurationRandomness = 0;
                    _misfireParticleSettings.MinColor = Color.DarkCyan;
                    _misfireParticleSettings.MaxColor = Color.LightBlue;
                    _misfireParticleSettings.MinRotateSpeed = 0;
                    _misfireParticleSettings.MaxRotateSpeed = 0;
                    _misfireParticleSettings.MinStartSize = 0.25f;
                    _misfireParticleSettings.MaxStartSize = 0.35f;
                    _misfireParticleSettings.MinEndSize = 0.45f;
                    _misfireParticleSettings.MaxEndSize = 0.55f;
                    // SourceAlpha with One is additive blending, so overlapping misfire particles
                    // brighten each other.
                    _misfireParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _misfireParticleSettings.DestinationBlend = Blend.One;
                }
                return _misfireParticleSettings;
            }
        }

        public static ParticleSystem MisfireParticleSystem
        {
            get
            {
                if (_misfireParticleSystem == null)
                {
                    _misfireParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, MisfireParticleSettings);
                }
                return _misfireParticleSystem;
            }
        }


        private static TowerInfo _towerInfo;
        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    // Built once; each tower is constructed from TowerInfo.Clone() rather than
                    // from this shared object.
                    _towerInfo = new TowerInfo(TD.TowerType.Teleport, 100, 0, 0.0f, "Teleport Tower", TD.ModelType.Teleport, 8.0f, 1, 4, "Charge:", "4 sec");
                }
                return _towerInfo;
            }
        }

        protected static RadialPulseWeapon WeaponLevel1(Tower tower)
        {
            // The four levels differ in their numeric arguments and display strings; the misfire
            // chance used in play is computed from UpgradeLevel in HandleStateCharging.
            return new RadialPulseWeapon(tower, "Teleport Tower", 1, 100, 0, 4.0f, 8.0f, null, null, "Charge:", "4 sec") { Power = "Misfire: 20%" };
        }

        protected static RadialPulseWeapon WeaponLevel2(Tower tower)
        {
            return new RadialPulseWeapon(tower, "Goldblum", 2, 150, 0, 3.5f, 8.0f, null, null, "Charge:", "3.5 sec") { Power = "Misfire: 17%" };
        }

        protected static RadialPulseWeapon WeaponLevel3(Tower tower)
        {
            return new RadialPulseWeapon(tower, "O'Brien", 3, 200, 0, 3.0f, 8.5f, null, null, "Charge:", "3 sec") { Power = "Misfire: 14%" };
        }

        protected static RadialPulseWeapon WeaponLevel4(Tower tower)
        {
            return new RadialPulseWeapon(tower, "Scotty", 4, 300, 0, 2.0f, 9.0f, null, null, "Charge:", "2 sec") { Power = "Misfire: 10%" };
        }

        #region Fields
        private RadialPulseWeapon _weapon;
        private TeleportState _teleportState;

        private CreepSpawn _creepSpawn;
        private CreepCollection _creeps;
        private Grid _grid;
        private Creep _currentTarget;

        #endregion


        #region Properties
        public RadialPulseWeapon Weapon
        {
            get
            {
                return _weapon;
            }
        }
        #endregion

        TimeSpan _stateChangingTime = TimeSpan.Zero;
        TimeSpan _showPulse = new TimeSpan(0, 0, 0);

        /// <summary>
        /// The base call's argument runs the TowerInfo getter first, so the static _towerInfo field
        /// read in the body is already set.
        /// </summary>
        internal TeleportTower()
            : base(TowerInfo.Clone())
        {
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;

            _type = TowerType.Teleport;

            // Upgrade index 0 is level 1; Initialize equips it.
            _upgrades.Add(WeaponLevel1(this));
            _upgrades.Add(WeaponLevel2(this));
            _upgrades.Add(WeaponLevel3(this));
            _upgrades.Add(WeaponLevel4(this));
        }

        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            _grid = grid;

            _creepSpawn = creepSpawn;
            _creeps = _creepSpawn.SpawnedCreeps;

            foreach (IUpgrade upgrade in _upgrades)
            {
                RadialPulseWeapon weapon = upgrade as RadialPulseWeapon;
                // Every weapon level is placed at Z = -6, keeping its X and Y.
                weapon.Position = new Vector3(weapon.Position.X, weapon.Position.Y, -6);
            }
            SetWeapon(_upgrades[0]);
        }

        protected override void SetWeapon(IUpgrade weapon)
        {
            // Only the previous weapon is removed from the children before the new one is added,
            // and the tower's radius follows the new weapon's range.
            if (_children.Contains(_weapon))
            {
                _children.Remove(_weapon);
            }
            _weapon = weapon as RadialPulseWeapon;
            Add(_weapon);
            Radius = _weapon.Range;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
            // Any state but Active drops the tower back to Off with no pending time, so a charge
            // in progress starts over.
            if (_state != TowerState.Active)
            {
                _teleportState = TeleportState.Off;
                _stateChangingTime = TimeSpan.Zero;
                return;
            }

            // The timer is lowered while positive and set to zero once it is not, so it can dip
            // below zero for one frame; every handler only tests for greater than zero.
            if (_stateChangingTime > TimeSpan.Zero)
            {
                _stateChangingTime -= elapsedTime;
            }
            else
            {
                _stateChangingTime = TimeSpan.Zero;
            }

            switch (_teleportState)
            {
                case TeleportState.Off:
                    HandleStateOff();
                    break;
                case TeleportState.Charging:
                    HandleStateCharging();
                    break;
                case TeleportState.Pulling:
                    HandleStatePulling();
                    break;
                case TeleportState.Holding:
                    HandleStateHolding();
                    break;
                case TeleportState.Pushing:
                    HandleStatePushing();
                    break;
                case TeleportState.Misfiring:
                    HandleStateMisfiring();
                    break;
            }
        }

        private void HandleStateOff()
        {
            bool detectCreep = false;
            // Any colliding creep starts a charge, whatever its state or stealth; the stricter
            // filter is applied while charging.
            foreach (Creep creep in _creeps)
            {
                if (_weapon.Collide(creep))
                {
                    detectCreep = true;
                    break;
                }
            }

            if (detectCreep)
            {
                _teleportState = TeleportState.Charging;
                // Charge time in milliseconds from RateOfFire, for example 3.5 gives 3500 ms.
                _stateChangingTime = new TimeSpan(0, 0, 0, 0, (int)(_weapon.RateOfFire * 1000f));
            }
        }

        private void HandleStateCharging()
        {
            // Eligible targets are alive, visible (the tower has a detector or the creep is not
            // IStealth), not IQuantum and inside the weapon's range.
            _creepsInRange.Clear();
            foreach (Creep creep in _creeps)
            {
                if (creep.State == CreepState.Alive)
                {
                    if (HasDetector || !(creep is IStealth))
                    {
                        if (!(creep is IQuantum) && _weapon.Collide(creep))
                        {
                            _creepsInRange.Add(creep);
                        }
                    }
                }
            }

            // With no eligible creep the tower returns to Off and the charge is lost.
            if (_creepsInRange.Count == 0)
            {
                _teleportState = TeleportState.Off;
                _stateChangingTime = TimeSpan.Zero;
                return;
            }

            if (_stateChangingTime > TimeSpan.Zero)
                return;

            // The target is chosen uniformly from the eligible creeps only after the charge
            // completes.
            _currentTarget = _creepsInRange[_random.Next(_creepsInRange.Count)];
            
            // check for misfire
            if(_creepSpawn.PlayerIsStalling ? _random.NextDouble() * 100 <= 75 : (_currentTarget is IBoss ? (_random.NextDouble() * 100 <= 1 + _weapon.UpgradeLevel) : (_random.NextDouble() * 100 <= 10 + _weapon.UpgradeLevel * 5)))
            {
                // Misfire chance in percent: 75 while the player is stalling, otherwise 1 + level
                // for an IBoss target (2 at level 1) and 10 + 5 × level for others (15 at level 1,
                // 30 at level 4); a misfire lasts 500 ms.
                _teleportState = TeleportState.Misfiring;
                _stateChangingTime = new TimeSpan(0, 0, 0, 0, 500);
                Sound.Play("Teleport Discharge 2");
                return;
            }

            _teleportState = TeleportState.Pulling;
            // The pull stage lasts 1000 ms, but _stateChangingTime is passed by ref to the
            // teleporter below, which may change it.
            _stateChangingTime = new TimeSpan(0, 0, 0, 0, 1000);
            Vector3 destinationSource = _weapon.Position;
            TimeSpan castTimeSource = new TimeSpan(0, 0, 0, 0, 500);

            // Picks a random spawn tile as the teleport destination, then removes it from the list
            // taken from ActualSpawnTiles so a clone can be sent elsewhere.
            List<SpawnTile> spawnTiles = _grid.ActualSpawnTiles;
            int source = _random.Next(spawnTiles.Count);
            SpawnTile sourceTile = spawnTiles[source];
            spawnTiles.Remove(spawnTiles[source]);
            if (spawnTiles.Count != 0)
            {
                // A split needs a creep that was never split and a roll of at least 77 + 3 ×
                // level, plus 1 at level 4: 80 at level 1 (about a 20% chance) and 90 at level 4
                // (about 10%).
                if (!_currentTarget.HasBeenSplit && (_random.NextDouble() * 100 >= 77 + _weapon.UpgradeLevel * 3 + (_weapon.UpgradeLevel == 4 ? 1 : 0)))
                {
                    Creep clone = Creep.Replicate(_currentTarget, _creepSpawn, _grid);
                    if (clone != null)
                    {
                        // Both copies are marked so neither can be split again.
                        _currentTarget.HasBeenSplit = clone.HasBeenSplit = true;
                        int dest = _random.Next(spawnTiles.Count);
                        // If the drawn index equals the source index and more than one tile
                        // remains, the next index is used, wrapping: with 3 tiles and both at 2,
                        // dest becomes 0.
                        if (spawnTiles.Count != 1 && dest == source)
                        {
                            dest = (dest + 1) % spawnTiles.Count;
                        }
                        // The clone goes to the drawn tile and the original to the source tile.
                        if(CreepTeleporter.Teleport(clone, _grid, spawnTiles[dest], ref destinationSource, ref destinationSource, ref _stateChangingTime, ref castTimeSource, ref _stateChangingTime, true))
                        {
                            Sound.Play("Teleport_3");
                        }
                        CreepTeleporter.Teleport(_currentTarget, _grid , sourceTile, ref destinationSource, ref destinationSource, ref _stateChangingTime, ref castTimeSource, ref _stateChangingTime, true);
                        return;
                    }
                }
                else
                {
                    if (CreepTeleporter.Teleport(_currentTarget, _grid, sourceTile, ref destinationSource, ref destinationSource, ref _stateChangingTime, ref castTimeSource, ref _stateChangingTime, false))
                    {
                        Sound.Play("Teleport_1");
                        return;
                    }
                }
            }
            else
            {
                // With only one spawn tile there is nowhere to send a clone, so the target is
                // teleported without a split.
                if (CreepTeleporter.Teleport(_currentTarget, _grid, sourceTile, ref destinationSource, ref destinationSource, ref _stateChangingTime, ref castTimeSource, ref _stateChangingTime, false))
                {
                    Sound.Play("Teleport_1");
                }
            }
        }

        private void HandleStatePulling()
        {
            if (_stateChangingTime > TimeSpan.Zero)
                return;

            // Pulling hands over to a 500 ms hold, then a 1000 ms push, then Off.
            _teleportState = TeleportState.Holding;
            _stateChangingTime = new TimeSpan(0, 0, 0, 0, 500);
        }

        private void HandleStateHolding()
        {
            if (_stateChangingTime > TimeSpan.Zero)
                return;

            _teleportState = TeleportState.Pushing;
            _stateChangingTime = new TimeSpan(0, 0, 0, 0, 1000);
            Sound.Play("Teleport_2");
        }

        private void HandleStatePushing()
        {
            if (_stateChangingTime > TimeSpan.Zero)
                return;

            // Pushing ends straight in Off without setting the timer, which is at or below zero
            // here.
            _teleportState = TeleportState.Off;
        }

        private void HandleStateMisfiring()
        {
            if (_stateChangingTime > TimeSpan.Zero)
            {
                // Each frame of the 500 ms takes a tenth of current health, so health shrinks
                // geometrically: after three frames about 72.9% remains.
                _currentTarget.TakeDamage(_currentTarget.Health / 10);
            }
            else
            {
                _teleportState = TeleportState.Off;
                // When the time is up the target explodes and the tower is ready to detect again.
                _currentTarget.Explode();
            }
        }

        public override void Render()
        {
            base.Render();
            if (State == TowerState.Active && _teleportState != TeleportState.Off)
            {
                float radius = 0.6f;
                TimeSpan timer;
                if (_teleportState == TeleportState.Charging)
                {
                    timer = new TimeSpan(0, 0, 0, 0, (int)(_weapon.RateOfFire * 1000f));
                    // While charging, the glow radius grows from 0 to 0.6 as the charge runs down:
                    // with a 4000 ms charge and 1000 ms left it is 0.45.
                    radius *= (float)(((timer - _stateChangingTime).TotalMilliseconds / (timer.TotalMilliseconds)));
                }
                Vector3 offset = Vector3.Zero;
                // Each offset component is the cosine of a random angle, so it lies in [-1, 1];
                // one offset is drawn per frame, so every particle in the loop below starts at the
                // same point.
                offset.X = (float)Math.Cos(_random.NextDouble() * MathHelper.TwoPi);
                offset.Y = (float)Math.Cos(_random.NextDouble() * MathHelper.TwoPi);
                offset.Z = (float)Math.Cos(_random.NextDouble() * MathHelper.TwoPi);

                // About ten particles per unit of radius: a radius of 0.45 gives 5.
                for (int i = 0; i < radius * 10; i++)
                {
                    Vector3 position = _weapon.Position + radius * offset;
                    Vector3 velocity = Vector3.Zero;
                    Creep.TeleportParticleSystem.AddParticle(ref position, ref velocity);
                }

                if (_teleportState == TeleportState.Misfiring)
                {
                    Vector3 line = _weapon.Position - _currentTarget.Position;
                    float length = line.Length();
                    // Five particles per unit of distance are laid along the line from the target
                    // to the tower: at length 4 that is 20, at fractions 0, 1/20 and so on up to
                    // 19/20.
                    for (int i = 0; i < length * 5; i++)
                    {
                        float x = line.X * (i / (length * 5));
                        float y = line.Y * (i / (length * 5));
                        float z = line.Z * (i / (length * 5));
                        Vector3 position = _currentTarget.Position + new Vector3(x, y, z);
                        Vector3 velocity = Vector3.Zero;
                        MisfireParticleSystem.AddParticle(ref position, ref velocity);
                    }
                }
            }
        }

        protected override void BuildMe()
        {
        }

        protected override void SellMe()
        {
        }

        protected override void UpgradeMe()
        {
            // Upgrading swaps to the current upgrade's weapon and starts it firing.
            SetWeapon(GetCurrentUpgrade());
            _weapon.StartFiring();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_weapon != null)
                {
                    // The weapon is disposed here; the creep collection is only dereferenced, as
                    // it comes from the spawn.
                    _weapon.Dispose();
                    _weapon = null;
                }
                if (_creeps != null)
                {
                    _creeps = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
