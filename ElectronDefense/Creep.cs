/*
 * Defines the abstract base for every enemy creep: it places a creep on the hex grid, moves it
 * toward an exit or teleport entrance, and runs its life-cycle state machine. The static Create
 * factory picks a random spawn tile and a reachable exit, then builds the subclass that matches
 * the CreepType. Each frame, Update first moves the creep by asking the path finder for a step
 * (UpdatePosition, then GetMovement), then advances the state through UpdateState. Most state
 * changes wait on the shared StateChangingTime countdown of 100 ms. Static state shared by all
 * creeps includes one Random, lazily built particle settings and systems, and a dying-creep
 * counter that sets gamepad rumble. Damage arrives through TakeDamage, and Explode marks a creep
 * so that, once destroyed, it damages the nearby creeps listed by its spawn.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

#endregion

namespace TD
{
    /// <summary>
    /// Subclasses choose the trail particle system, death particle system and target priority
    /// through the base constructor; Render draws only the health bar.
    /// </summary>
    public abstract class Creep : BasicSceneItem
    {
        #region Static Fields

        /// <summary>
        /// One generator shared by all creeps for picking spawn tiles, exits, teleport exits and
        /// fallback targets.
        /// </summary>
        protected static Random _random = new Random();
        protected static int _bossHealthMultiplier = 9;
        /// <summary>
        /// Global across instances: incremented when any creep enters Destroying and decremented
        /// when it leaves, so it counts creeps currently in their death delay.
        /// </summary>
        private static int _dyingCreepsCount = 0;
        /// <summary>
        /// Green marks remaining health on the bar, red marks health already lost.
        /// </summary>
        private static Color _healthColor1 = Color.LimeGreen;
        private static Color _healthColor2 = Color.Red;

        #endregion

        #region Particle System Settings and Particle System

        // Fields
        private static ParticleSettings _teleportParticleSettings;
        private static ParticleSettings _teleportSplitParticleSettings;
        private static ParticleSettings _explosionParticleSettings;
        /// <summary>
        /// Each system is created on first read of its property and then reused by every creep.
        /// </summary>
        private static ParticleSystem _teleportParticleSystem;
        private static ParticleSystem _teleportSplitParticleSystem;
        private static ParticleSystem _explosionParticleSystem;

        // Particle Settings
        public static ParticleSettings TeleportParticleSettings
        {
            get
            {
                // Built once on the first read; every later read returns the same cached instance.
                if (_teleportParticleSettings == null)
                {
                    _teleportParticleSettings = new ParticleSettings();
                    _teleportParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _teleportParticleSettings.MaxParticles = 3000;

                    // Explosion settings
                    _teleportParticleSettings.Duration = TimeSpan.FromSeconds(.35);
                    _teleportParticleSettings.DurationRandomness = 0;
                    _teleportParticleSettings.EmitterVelocitySensitivity = .1f;
                    _teleportParticleSettings.MinHorizontalVelocity = -3.25f;
                    _teleportParticleSettings.MaxHorizontalVelocity = 3.55f;
                    _teleportParticleSettings.MinVerticalVelocity = -3.25f;
                    _teleportParticleSettings.MaxVerticalVelocity = 3.55f;
                    _teleportParticleSettings.MinColor = Color.Cyan;
                    _teleportParticleSettings.MaxColor = Color.LightBlue;
                    _teleportParticleSettings.MinRotateSpeed = 0;
                    _teleportParticleSettings.MaxRotateSpeed = 0;

                    // Size settings
                    _teleportParticleSettings.MinStartSize = 0.35f;
                    _teleportParticleSettings.MaxStartSize = 0.45f;
                    _teleportParticleSettings.MinEndSize = 0.55f;
                    _teleportParticleSettings.MaxEndSize = 0.65f;
                    _teleportParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _teleportParticleSettings.DestinationBlend = Blend.One;
                }

                return _teleportParticleSettings;
            }
        }
        /// <summary>
        /// Identical to the teleport settings except the colour range, dark red to dark orange
        /// instead of cyan to light blue.
        /// </summary>
        public static ParticleSettings TeleportSplitParticleSettings
        {
            get
            {
                if (_teleportSplitParticleSettings == null)
                {
                    _teleportSplitParticleSettings = new ParticleSettings();
                    _teleportSplitParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _teleportSplitParticleSettings.MaxParticles = 3000;

                    // Explosion settings
                    _teleportSplitParticleSettings.Duration = TimeSpan.FromSeconds(.35);
                    _teleportSplitParticleSettings.DurationRandomness = 0;
                    _teleportSplitParticleSettings.EmitterVelocitySensitivity = .1f;
                    _teleportSplitParticleSettings.MinHorizontalVelocity = -3.25f;
                    _teleportSplitParticleSettings.MaxHorizontalVelocity = 3.55f;
                    _teleportSplitParticleSettings.MinVerticalVelocity = -3.25f;
                    _teleportSplitParticleSettings.MaxVerticalVelocity = 3.55f;
                    _teleportSplitParticleSettings.MinColor = Color.DarkRed;
                    _teleportSplitParticleSettings.MaxColor = Color.DarkOrange;
                    _teleportSplitParticleSettings.MinRotateSpeed = 0;
                    _teleportSplitParticleSettings.MaxRotateSpeed = 0;

                    // Size settings
                    _teleportSplitParticleSettings.MinStartSize = 0.35f;
                    _teleportSplitParticleSettings.MaxStartSize = 0.45f;
                    _teleportSplitParticleSettings.MinEndSize = 0.55f;
                    _teleportSplitParticleSettings.MaxEndSize = 0.65f;
                    _teleportSplitParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _teleportSplitParticleSettings.DestinationBlend = Blend.One;
                }

                return _teleportSplitParticleSettings;
            }
        }
        /// <summary>
        /// A short burst: up to 2000 particles living 0.25 s, velocities of ±26.5 on both axes, no
        /// gravity, no inheritance of emitter velocity, spin of ±5.25, and fixed sizes growing from
        /// 0.85 to 1.2.
        /// </summary>
        public static ParticleSettings ExplosionParticleSettings
        {
            get
            {
                if (_explosionParticleSettings == null)
                {
                    _explosionParticleSettings = new ParticleSettings();
                    _explosionParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _explosionParticleSettings.MaxParticles = 2000;

                    // Explosion settings
                    _explosionParticleSettings.Duration = TimeSpan.FromSeconds(.25);
                    _explosionParticleSettings.DurationRandomness = 0;
                    _explosionParticleSettings.EmitterVelocitySensitivity = 0.0f;
                    _explosionParticleSettings.Gravity = new Vector3(0, 0, 0);
                    _explosionParticleSettings.MinHorizontalVelocity = -26.5f;
                    _explosionParticleSettings.MaxHorizontalVelocity = 26.5f;
                    _explosionParticleSettings.MinVerticalVelocity = -26.5f;
                    _explosionParticleSettings.MaxVerticalVelocity = 26.5f;
                    _explosionParticleSettings.MinColor = Color.LightCyan;
                    _explosionParticleSettings.MaxColor = Color.White;
                    _explosionParticleSettings.MinRotateSpeed = -5.25f;
                    _explosionParticleSettings.MaxRotateSpeed = 5.25f;

                    // Size settings
                    _explosionParticleSettings.MinStartSize = .85f;
                    _explosionParticleSettings.MaxStartSize = .85f;
                    _explosionParticleSettings.MinEndSize = 1.2f;
                    _explosionParticleSettings.MaxEndSize = 1.2f;
                    _explosionParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _explosionParticleSettings.DestinationBlend = Blend.One;
                }
                return _explosionParticleSettings;
            }
        }
        public static ParticleSystem TeleportParticleSystem
        {
            get
            {
                // The first read uses TDGame.Instance for the game, camera and content manager, so
                // it must come after those exist.
                if (_teleportParticleSystem == null)
                {
                    TDGame tdGame = TDGame.Instance;
                    _teleportParticleSystem = new ParticleSystem(tdGame, tdGame.Camera, tdGame.GraphicsManager.Content, TeleportParticleSettings);
                }
                return _teleportParticleSystem;
            }
        }
        public static ParticleSystem TeleportSplitParticleSystem
        {
            get
            {
                if (_teleportSplitParticleSystem == null)
                {
                    TDGame tdGame = TDGame.Instance;
                    _teleportSplitParticleSystem = new ParticleSystem(tdGame, tdGame.Camera, tdGame.GraphicsManager.Content, TeleportSplitParticleSettings);
                }
                return _teleportSplitParticleSystem;
            }
        }
        public static ParticleSystem ExplosionParticleSystem
        {
            get
            {
                if (_explosionParticleSystem == null)
                {
                    TDGame tdGame = TDGame.Instance;
                    _explosionParticleSystem = new ParticleSystem(tdGame, tdGame.Camera, tdGame.GraphicsManager.Content, ExplosionParticleSettings);
                }
                return _explosionParticleSystem;
            }
        }
        #endregion

        #region Create/Replicate Creep
        /// <summary>
        /// Convenience overload: health 1, payout 0 and wave 0.
        /// </summary>
        public static Creep Create(CreepSpawn spawn, CreepType creepType, Grid grid)
        {
            return Create(spawn, creepType, grid, 1, 0, 0);
        }
        public static Creep Create(CreepSpawn spawn, CreepType creepType, Grid grid, float health, int payout, int waveNumber)
        {
            Creep creep = null;

            // Set start and target grid tiles (often the same)
            SpawnTile start = spawn.SpawnGridLocations[_random.Next(0, spawn.SpawnGridLocations.Count)];
            ExitTile target = null;
            // The target stays null when the start is null or when the grid reports no valid exit
            // from that start.
            if (start != null)
            {
                List<ExitTile> exits = grid.GetValidExitTiles(start).ToList();
                if (exits.Count > 0)
                {
                    target = exits[_random.Next(0, exits.Count)];
                }
            }
            // Each CreepType maps to one concrete class, with boss and non-boss variants kept
            // separate; all receive the same spawn, start, target, health and payout.
            switch (creepType)
            {
                case CreepType.BossNormal:
                    creep = new NormalBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Normal:
                    creep = new NormalCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossShielded:
                    creep = new ShieldedBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Shielded:
                    creep = new ShieldedCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossSpeedy:
                    creep = new SpeedyBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Speedy:
                    creep = new SpeedyCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossStealth:
                    creep = new StealthBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Stealth:
                    creep = new StealthCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossTough:
                    creep = new ToughBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Tough:
                    creep = new ToughCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossImmune:
                    creep = new ImmuneBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Immune:
                    creep = new ImmuneCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossRegen:
                    creep = new RegenBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Regen:
                    creep = new RegenCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossPhantom:
                    creep = new PhantomBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Phantom:
                    creep = new PhantomCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.BossQuantum:
                    creep = new QuantumBossCreep(spawn, start, target, grid, health, payout);
                    break;
                case CreepType.Quantum:
                    creep = new QuantumCreep(spawn, start, target, grid, health, payout);
                    break;
            }

            // The wave number is assigned after construction rather than passed to the
            // constructor.
            creep.WaveNumber = waveNumber;
            return creep;
        }
        public static Creep Replicate(Creep creep, CreepSpawn spawn, Grid grid)
        {
            // Replication is handed entirely to CreepReplicationPool.
            return CreepReplicationPool.Replicate(creep, spawn, grid);
        }

        #endregion

        #region Properties

        // Private/Protected Fields
        private TDGame _tdGame;
        private CreepSpawn _spawn;
        protected Grid _grid;
        private GridPathFinder _pathFinder;
        protected ParticleSystem _creepDeathParticleSystem;
        protected ParticleSystem _trailParticleSystem;
        protected ParticleEmitter _trailEmitter;
        protected float _trailParticlesPerSecond;
        private RadialPulseParticleEmitter _explosionParticleEmitter;
        /// <summary>
        /// Public countdown that gates both state transitions and movement; UpdatePosition reduces
        /// it each frame.
        /// </summary>
        public TimeSpan StateChangingTime;
        private CreepState _state;
        private float _initialHealth;           
        protected float _health;                
        private bool _exploding;
        private int _waveNumber;
        /// <summary>
        /// World position the creep walks toward; GetMovement treats Vector3.Zero as having no
        /// target.
        /// </summary>
        public Vector3 Target;              
        /// <summary>
        /// World units per second, since UpdatePosition multiplies it by elapsed seconds.
        /// </summary>
        protected float _speed = 5f;
        private TimeSpan _burningTime;
        private TimeSpan _frozenTime;
        /// <summary>
        /// Factor applied to speed while frozen; 1 means no slowdown.
        /// </summary>
        private float _speedModifier = 1f;
        private bool _hasBeenSplit;
        private int _payout;
        private CreepType _creepType;
        private int _priority;
        /// <summary>
        /// Refreshed in UpdatePosition and SetPosition; GetBoundingSphere returns this cached copy.
        /// </summary>
        private BoundingSphere _mySphere;
        public CreepState State
        {
            get { return _state; }
            internal set { _state = value; }
        }
        public float InitialHealth
        {
            get { return _initialHealth; }
            set { _initialHealth = value; }
        }
        public float Health
        {
            get { return _health; }
            set { _health = value; }
        }
        public int WaveNumber
        {
            get { return _waveNumber; }
            set { _waveNumber = value; }
        }
        public virtual float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }
        public TimeSpan BurningTime
        {
            get { return _burningTime; }
            set { _burningTime = value; }
        }
        public TimeSpan FrozenTime
        {
            get { return _frozenTime; }
            set { _frozenTime = value; }
        }
        public float SpeedModifier
        {
            get { return _speedModifier; }
            set { _speedModifier = value; }
        }
        public bool IsStunned
        {
            // True when the base speed field times the modifier is zero; it reads the field, not
            // the virtual Speed property, so an override of Speed does not change this result.
            get { return (_speed * _speedModifier) == 0; }
        }
        public bool IsFrozen
        {
            // Any modifier below 1 counts as frozen, whatever FrozenTime holds.
            get { return _speedModifier < 1; }
        }
        public bool IsBurning
        {
            get { return _burningTime > TimeSpan.Zero; }
        }
        public bool HasBeenSplit
        {
            get { return _hasBeenSplit; }
            set { _hasBeenSplit = value; }
        }
        public int Payout
        {
            get { return _payout; }
            set { _payout = value; }
        }
        public CreepType CreepType
        {
            get { return _creepType; }
            protected set { _creepType = value; }
        }
        public int Priority
        {
            get { return _priority; }
        }
        public bool PathIsDirty
        {
            // Write-only: true clears the path finder's HasPath flag and false sets it.
            set { _pathFinder.HasPath = !value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Health and initial health are both clamped to at least 1, so passing 0 or -5 starts the
        /// creep at 1. The creep begins in Spawning with a 100 ms countdown.
        /// </summary>
        public Creep(CreepSpawn spawn, GridTile start, GridTile target, Grid grid, float health, int payout, int targetPriority, ParticleSystem particleSystem, ParticleSystem deathParticleSystem)
            : base(TDGame.Instance.Camera)
        {
            _tdGame = TDGame.Instance;
            _spawn = spawn;
            _payout = payout;
            // The start tile must be non-null here, because its world position is read directly.
            this.Position = start._worldPosition;
            _health = _initialHealth = Math.Max(health, 1);
            _priority = targetPriority;
            _grid = grid;
            _pathFinder = new GridPathFinder(_grid);
            Radius = 0.75f;

            this._state = CreepState.Spawning;
            StateChangingTime = new TimeSpan(0, 0, 0, 0, 100);

            // Stretches the creep four times along Z.
            Scale.Z *= 4;

            this._creepDeathParticleSystem = deathParticleSystem;
            this._trailParticleSystem = particleSystem;
            // The rate set here is the field's value at this moment; Update recomputes the rate
            // every frame anyway.
            this._trailEmitter = new ParticleEmitter(_trailParticleSystem)
            {
                ParticlesPerSecond = _trailParticlesPerSecond
            };
            _trailEmitter.Position.X = this.Position.X;
            _trailEmitter.Position.Y = this.Position.Y;
            _trailEmitter.Position.Z = this.Position.Z;

            // Each creep has its own radial emitter, all feeding the one shared explosion system.
            _explosionParticleEmitter = new RadialPulseParticleEmitter(ExplosionParticleSystem);
            _explosionParticleEmitter.Position.X = Position.X;
            _explosionParticleEmitter.Position.Y = Position.Y;
            _explosionParticleEmitter.Position.Z = Position.Z;
        }
        #endregion

        #region Set Position Methods
        /// <summary>
        /// Moves the trail emitter and bounding sphere at once and clears the path flag, so the
        /// path finder does not keep a path planned from the old place.
        /// </summary>
        public void SetPosition(ref Vector3 position)
        {
            Position = position;
            _trailEmitter.Position.X = Position.X;
            _trailEmitter.Position.Y = Position.Y;
            _trailEmitter.Position.Z = Position.Z;
            _pathFinder.HasPath = false;
            _mySphere.Center = this.Position;
            _mySphere.Radius = this.Radius;
        }
        #endregion

        #region Update/Render

        // Update (not really that cool, just does a couple of things)
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Position is updated before state, so the state machine sees this frame's new
            // position and a countdown already reduced this frame.
            base.Update(ref time, ref elapsedTime);

            UpdatePosition(ref time, ref elapsedTime);
            UpdateState();

            // Rumble grows with the number of dying creeps: 1 gives 0.7 and 3 gives 0.9, while 4
            // or more are clamped to 1. With none it is 0.
            float vibration = 0;
            if (_dyingCreepsCount != 0)
            {
                vibration = 0.6f + (float)_dyingCreepsCount * 0.1f;
                vibration = vibration > 1 ? 1f : vibration;
            }

            // Every creep computes the same value from the shared counter and writes it to the
            // same pad; with rumble disabled, vibration is forced to zero.
            if (_tdGame.Player.RumbleEnabled)
            {
                XInputHelper.ActiveGamePad.SetVibration(0, vibration);
            }
            else
            {
                XInputHelper.ActiveGamePad.SetVibration(0, 0);
            }

            // The trail is suppressed in diagnostics mode and during TeleportingHold. Its rate
            // scales with the health fraction and never drops below 2: a rate of 40 at half health
            // gives 20, and at 1% health gives 0.4, which is raised to 2.
            if (_tdGame.ShowDiagnostics == false && _state != CreepState.TeleportingHold)
            {
                _trailEmitter.ParticlesPerSecond = Math.Max(2, _health / _initialHealth * _trailParticlesPerSecond);
                _trailEmitter.Update(ref elapsedTime, ref this.Position);
            }
        }
       
        private void UpdatePosition(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Starts as the unmodified base speed; only an active freeze lowers it.
            float speedMultiplier = _speed;

            // IImmune creeps skip this block entirely, so their freeze timer never counts down and
            // their modifier is not reset here.
            if (_frozenTime > TimeSpan.Zero && !(this is IImmune))
            {
                _frozenTime -= elapsedTime;
                // On the frame the timer runs out, the modifier returns to 1 and the creep moves
                // at full speed. Otherwise speed is scaled: 5 × 0.5 × 0.8 = 2 for a flying creep
                // at modifier 0.5.
                if (_frozenTime <= TimeSpan.Zero)
                {
                    _speedModifier = 1f;
                }
                else
                {
                    speedMultiplier = speedMultiplier * _speedModifier * (this is IFlying ? 0.8f : 1);
                }
            }
            if (_burningTime > TimeSpan.Zero)
            {
                _burningTime -= elapsedTime;
            }

            // While the countdown is positive it is reduced and nothing moves, so the frame on
            // which it crosses zero still has no movement. The next frame clamps it to zero and
            // movement resumes.
            if (StateChangingTime > TimeSpan.Zero)
            {
                StateChangingTime -= elapsedTime;
            }
            else
            {
                StateChangingTime = TimeSpan.Zero;

                if (_state == CreepState.Alive)
                {
                    // Distance for this frame is speed × seconds, for example 5 × 0.016 = 0.08. A
                    // zero distance, as when stunned, skips GetMovement.
                    float distance = speedMultiplier * (float)elapsedTime.TotalSeconds;
                    if (distance != 0)
                    {
                        Vector3 movement;
                        GetMovement(distance, ref elapsedTime, out movement);
                        Vector3.Add(ref Position, ref movement, out Position);
                    }
                }
            }
            // The sphere is refreshed every frame even without movement, so explosion hit tests
            // see the current position.
            _mySphere.Center = this.Position;
            _mySphere.Radius = this.Radius;
        }
 
        // Manages poor little creeps and makes sure that they react
        // properly based on their state and life status
        private void UpdateState()
        {
            // Escaped, Destroyed and the teleporting states have no case and are left unchanged
            // here.
            switch (_state)
            {
                case CreepState.Spawning:
                    HandleStateSpawning();
                    break;
                case CreepState.Alive:
                    HandleStateAlive();
                    break;
                case CreepState.Escaping:
                    HandleStateEscaping();
                    break;
                case CreepState.Destroying:
                    HandleStateDestroying();
                    break;
                case CreepState.Exploding:
                    HandleStateExploding();
                    break;
            }
        }
        private void HandleStateSpawning()
        {
            // Stays in Spawning until the constructor's 100 ms countdown has elapsed.
            if (StateChangingTime > TimeSpan.Zero)
            {
                return;
            }

            _state = CreepState.Alive;
        }
        private void HandleStateAlive()
        {
            // Arrival requires exact equality with Target and is checked before health. A creep
            // that reaches its target on the same frame its health hits zero therefore takes the
            // arrival branch.
            if (Position == Target)
            {
                // Check to see if we are on an entrance tile
                GridTile targetTile = (GridTile)_grid.WorldToGrid(ref Target);
                GridTile gridTile = (GridTile)_grid.GetGridTile(targetTile.Row, targetTile.Column);
                if (gridTile is TeleportEntranceTile)
                {
                    // Creep is on an entrance tile, pick a random exit tile and teleport to it
                    TeleportEntranceTile entranceTile = (TeleportEntranceTile)gridTile;
                    // The teleport exit is picked uniformly from the entrance's valid exits.
                    TeleportExitTile teleportTile = entranceTile.ValidTeleportExits[_random.Next(0, entranceTile.ValidTeleportExits.Count)];
                    // Both endpoints are passed at Z -50; the teleport sound plays only when the
                    // teleporter reports success.
                    Vector3 outPosition = entranceTile._worldPosition;
                    outPosition.Z = -50;
                    Vector3 inPosition = teleportTile._worldPosition;
                    inPosition.Z = -50;
                    if (CreepTeleporter.Teleport(this, _grid, teleportTile, ref outPosition, ref inPosition))
                    {
                        Sound.Play("Teleport_1");
                    }
                }
                else
                {
                    // Creep made it to an exit tile, THEY SUCK!!
                    _state = CreepState.Escaping;
                    StateChangingTime = new TimeSpan(0, 0, 0, 0, 100);
                }
            }
            else if (_health <= 0)
            {
                // HAA HAA you DIED!
                _health = 0;
                _state = CreepState.Destroying;
                StateChangingTime = new TimeSpan(0, 0, 0, 0, 100);
                _dyingCreepsCount++;
                // Creeps killed through Explode skip these eleven projectiles and show the radial
                // explosion later.
                if (!_exploding)
                {
                    // Create a bunch of particles shooting out in different directions
                    for (int i = 0; i < 11; i++)
                    {
                        // Each projectile starts at the creep's position with zero velocity and a
                        // zero third vector, trailing the death particle system;
                        // ProjectileSettings.DeathProjectileSettings is passed along with it.
                        Vector3 zero = Vector3.Zero;
                        Vector3 velocity = zero;
                        Projectile projectile = new Projectile(ref this.Position, ref velocity, ref zero, 0)
                        {
                            ProjectileTrailParticles = _creepDeathParticleSystem
                        };
                        _tdGame.ProjectileComponent.AddProjectile(ref projectile, ProjectileSettings.DeathProjectileSettings);
                    }
                }
                // Boss creeps, those implementing IBoss, get their own destruction sound.
                if (this is IBoss)
                {
                    Sound.Play("Boss Destroyed");
                }
                else
                {
                    Sound.Play("Creep Destroyed");
                }
            }
        }
        private void HandleStateEscaping()
        {
            if (StateChangingTime > TimeSpan.Zero)
            {
                return;
            }

            // Escaped has no handler in this class, so the exit sound plays once.
            _state = CreepState.Escaped;
            Sound.Play("Creep Exit");
        }
        private void HandleStateDestroying()
        {
            if (StateChangingTime > TimeSpan.Zero)
            {
                return;
            }

            // This decrement pairs with the increment made when entering Destroying; keeping the
            // two balanced stops the rumble counter from drifting.
            _dyingCreepsCount--;
            // An exploding creep goes through one Exploding step; any other creep ends as
            // Destroyed.
            if (_exploding)
            {
                _state = CreepState.Exploding;
            }
            else
            {
                _state = CreepState.Destroyed;
            }
        }
        private void HandleStateExploding()
        {
            // The countdown is already at zero after Destroying, so the explosion runs on the very
            // next frame.
            if (StateChangingTime > TimeSpan.Zero)
            {
                return;
            }

            // Fires one pulse of the radial emitter at the creep's position.
            _explosionParticleEmitter.Update(ref this.Position, 70);

            BoundingSphere explosionBoundingSphere;
            // The blast radius is 7 times the creep's Radius, scaled by Scale.X: 0.75 × 7 = 5.25
            // at scale 1.
            GetBoundingSphere(Radius * 7, out explosionBoundingSphere);

            // Update all the creeps enclosed in the explosion bounding sphere
            foreach (Creep creep in _spawn.SpawnedCreeps)
            {
                BoundingSphere creepBoundingSphere;
                creep.GetBoundingSphere(out creepBoundingSphere);
                bool intersects;
                explosionBoundingSphere.Intersects(ref creepBoundingSphere, out intersects);
                if (intersects == true)
                {
                    creep.TakeDamage((int)(InitialHealth * 0.2f));
                }
            }

            // The creep moves to Destroyed right after a single pass, so the blast damages only
            // once.
            _state = CreepState.Destroyed;
        }

        public override void Render()
        {
            RenderHealth();
        }
        private void RenderHealth()
        {
            // The bar is hidden when the player option is off, when the creep is dead, and while
            // teleporting out or on hold.
            if (_tdGame.Player.ShowCreepHealth == false || _health <= 0||
                State == CreepState.TeleportingOut || State == CreepState.TeleportingHold)
            {
                return;
            }

            // Local bar endpoints span x from -1 to 1 at y -2, for a width of 2 units.
            Vector3 start = Vector3.Zero;
            start.X = -1;
            start.Y = -2.0f;
            start.Z = 0;

            Vector3 end = Vector3.Zero;
            end.X = 1;
            end.Y = -2.0f;
            end.Z = 0;

            // The shared depth-enabled batch is ended and restarted before the bar lines are
            // queued.
            TriangleBatch lineBatch = GraphicsManager.Instance.TriangleBatchDepthEnabled;

            lineBatch.End();
            lineBatch.Begin();

            // At full health a single green line is drawn and the split is skipped.
            if (_health == _initialHealth)
            {
                Vector3.Transform(ref start, ref _tdGame.Camera.Billboard, out start);
                Vector3.Add(ref Position, ref start, out start);

                Vector3.Transform(ref end, ref _tdGame.Camera.Billboard, out end);
                Vector3.Add(ref Position, ref end, out end);

                lineBatch.DrawLine(ref start, ref end, 0.1f, ref _healthColor1);
                return;
            }

            Vector3 endHealth = Vector3.Zero;
            // Split point = 1 - 2 × health / initial. With initial 100 and health 25 that is 0.5,
            // so red covers 1.5 of the width and green covers 0.5.
            endHealth.X = end.X + ((start.X - end.X) / _initialHealth * _health);
            endHealth.Y = -2.0f;
            endHealth.Z = 0;

            // Each point is rotated by the camera billboard so the bar faces the camera, then
            // offset by the creep's position.
            Vector3.Transform(ref start, ref _tdGame.Camera.Billboard, out start);
            Vector3.Add(ref Position, ref start, out start);

            Vector3.Transform(ref end, ref _tdGame.Camera.Billboard, out end);
            Vector3.Add(ref Position, ref end, out end);

            Vector3.Transform(ref endHealth, ref _tdGame.Camera.Billboard, out endHealth);
            Vector3.Add(ref Position, ref endHealth, out endHealth);

            // Red runs from the left end to the split for health lost, and green from the split to
            // the right end for health remaining.
            lineBatch.DrawLine(ref start, ref endHealth, 0.1f, ref _healthColor2);
            lineBatch.DrawLine(ref endHealth, ref end, 0.1f, ref _healthColor1);
        }
        #endregion

        #region Movement
        /// <summary>
        /// Retargeting happens when there is no target, or when GetMove fails while the creep is
        /// not at its target. When Target is zero, GetMove is not called before retargeting. When
        /// GetMove succeeds, its movement is used as is.
        /// </summary>
        protected virtual void GetMovement(float distance, ref TimeSpan elapsedTime, out Vector3 movement)
        {
            if (this.Target == Vector3.Zero || _pathFinder.GetMove(distance, ref this.Position, ref this.Target, ref elapsedTime, out movement) == false && this.Position != this.Target)
            {
                // Creep has no usable path, look for a new target
                bool hasTarget = false;
                // Tried candidates are removed from the list as they fail, so each one is tested
                // at most once per retarget.
                List<ExitTile> exits = _grid.ActualExitTiles;

                // First try normal exit tiles
                GridTile currentGridTile = (GridTile)_grid.WorldToGrid(ref this.Position);
                // Exits are tried in random order, without repeats, until TryFindPath finds one
                // reachable from the current tile.
                while (hasTarget == false && exits.Count > 0)
                {
                    // Pick a random exit and see if we can get there from here?
                    ExitTile exit = exits[_random.Next(0, exits.Count)];
                    exits.Remove(exit);
                    Vector3 wayPoint = default(Vector3);
                    if (_grid.TryFindPath(currentGridTile, exit, out wayPoint))
                    {
                        this.Target = exit._worldPosition;
                        hasTarget = true;
                    }
                }

                // If the creep can't find an exit, try one of the teleport entrances
                List<TeleportEntranceTile> teleports = _grid.TeleportEntranceTiles;
                while (hasTarget == false && teleports.Count > 0)
                {
                    // Pick a random exit and see if we can get there from here?
                    TeleportEntranceTile entrance = teleports[_random.Next(0, teleports.Count)];
                    teleports.Remove(entrance);
                    Vector3 wayPoint = default(Vector3);
                    if (_grid.TryFindPath(currentGridTile, entrance, out wayPoint))
                    {
                        this.Target = entrance._worldPosition;
                        hasTarget = true;
                    }
                }

                // When neither search succeeds, Target is unchanged and GetMove is simply tried
                // again toward it.
                _pathFinder.GetMove(distance, ref this.Position, ref this.Target, ref elapsedTime, out movement);
            }
        }
        #endregion

        /// <summary>
        /// Clamps health at zero but leaves state alone; HandleStateAlive notices the death on the
        /// next Update.
        /// </summary>
        public virtual void TakeDamage(float damage)
        {
            _health -= damage;
            if (_health < 0)
            {
                _health = 0;
            }
        }
        public void Explode()
        {
            // Removes all remaining health through the virtual TakeDamage, then flags the
            // explosion so Destroying leads to Exploding.
            this.TakeDamage(_health);
            _exploding = true;
        }
        /// <summary>
        /// Returns the sphere cached at the last update or SetPosition, not a freshly computed one.
        /// </summary>
        public void GetBoundingSphere(out BoundingSphere sphere)
        {
            sphere = _mySphere;
        }
        /// <summary>
        /// Builds a new sphere at the current position with the given radius scaled by Scale.X; it
        /// is used only for the explosion test.
        /// </summary>
        private void GetBoundingSphere(float radius, out BoundingSphere sphere)
        {
            sphere = new BoundingSphere(this.Position, radius * Scale.X);
        }
        protected override void Dispose(bool all)
        {
            // References to the spawn and grid are released only on the first dispose; the base
            // dispose runs every time, and the flag is set afterward.
            if (!_isDisposed)
            {
                if (_spawn != null)
                {
                    _spawn = null;
                }
                if (_grid != null)
                {
                    _grid = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
