/*
 * Abstract base for placed towers: it holds an upgrade list with a 1-based level, a grid tile, and
 * a state machine of Building, Upgrading, Selling, Active and Sold driven by countdown timers.
 * Create takes a pooled tower and runs Initialize, which clears all prior state, places the shape
 * on the tile and starts a build. Update counts the timers down; an expiring timer returns the
 * tower to Active (calling BuildMe after a build) or marks it Sold and frees the tile, and
 * collisions are handled only while Active. Upgrade and Sell start timed transitions and call the
 * subclass hooks. Render draws the tower, a progress bar during transitions and, on request, the
 * range circle.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public abstract class Tower : HierarchicalSceneItem, ISupportColor
    {
        #region Fields
        // This is static so all the towers can share it
        protected static Random _random = new Random();
        /// <summary>
        /// Progress bar colors: black for the start-to-progress segment, orange for
        /// progress-to-end.
        /// </summary>
        private static Color _updateColor1 = Color.Black;
        private static Color _updateColor2 = Color.Orange;

        /// <summary>
        /// A 24-segment polygon that RenderRangeCircle rebuilds in place rather than allocating
        /// each frame.
        /// </summary>
        protected VectorPolygon _rangeCircle = new VectorPolygon(24);
        /// <summary>
        /// Device fill mode used while drawing this tower; set to WireFrame while a timed build,
        /// upgrade or sale is running.
        /// </summary>
        private FillMode _fillMode = FillMode.Solid;

        protected bool _isSelected;
        protected TowerState _state = TowerState.Active;
        protected TowerType _type;
        // Towers can be multi-leveled
        protected List<IUpgrade> _upgrades = new List<IUpgrade>();
        /// <summary>
        /// Level n uses _upgrades[n - 1]; _upgrades[_upgradeLevel] is therefore the next upgrade.
        /// </summary>
        protected int _upgradeLevel = 1;

        // These are used for the various states for a tower
        protected TimeSpan _upgradeTimer = TimeSpan.Zero;
        /// <summary>
        /// Each _original* value keeps the full duration of its transition so the progress bar can
        /// compare it with the matching countdown timer.
        /// </summary>
        protected TimeSpan _originalUpgradeTime = TimeSpan.Zero;

        protected TimeSpan _sellTimer = TimeSpan.Zero;
        protected TimeSpan _originalSellTime = TimeSpan.Zero;

        /// <summary>
        /// Base build time of 2500 ms, shortened by the caller's reduction in Build.
        /// </summary>
        protected TimeSpan _initialBuildTime = TimeSpan.FromMilliseconds(2500);
        protected TimeSpan _originalBuildTime = TimeSpan.Zero;
        protected TimeSpan _buildTimer = TimeSpan.Zero;

        private GridTile _gridTile;
        #endregion

        #region Methods
        /// <summary>
        /// The shape is always a TowerShape built from towerInfo; many members cast _shape back to
        /// TowerShape.
        /// </summary>
        public Tower(TowerInfo towerInfo) : base(TDGame.Instance.Camera, new TowerShape(towerInfo))
        {
            // If you change this, you can screw things up so don't
            _type = towerInfo.TowerType;
        }

        public virtual void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            // Pooled towers are reused, so every timer, the level, state, selection and fill mode
            // are cleared before placement.
            _sellTimer = _originalSellTime = TimeSpan.Zero;
            _buildTimer = _originalBuildTime = TimeSpan.Zero;

            _upgradeTimer = _originalUpgradeTime = TimeSpan.Zero;
            _upgradeLevel = 1;

            _state = TowerState.Active;
            _isSelected = false;
            _fillMode = FillMode.Solid;

            _gridTile = tile;

            Rotation = Vector3.Zero;
            // The tile's world position is copied before the shape's world transform is rebuilt,
            // so the model lands on the tile.
            Position.X = tile._worldPosition.X;
            Position.Y = tile._worldPosition.Y;
            Position.Z = tile._worldPosition.Z;

            (_shape as TowerShape)._position = Position;
            (_shape as TowerShape).UpdateWorld(ref Scale, ref Rotation, ref Position, ref Center);

            // Rebinds the model's bones after reuse.
            if ((_shape as TowerShape).ModelWrapper != null)
            {
                (_shape as TowerShape).ModelWrapper.Initialize();
            }

            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;

            // Weapon upgrades receive the tower's new position by reference.
            foreach (IUpgrade upgrade in _upgrades)
            {
                if (upgrade is Weapon)
                {
                    (upgrade as Weapon).Initialize(ref Position);
                }
            }

            // Build only acts on an Active tower, so the state reset above must come first.
            Build(ref buildTimeReduction);
        }

        #region Static Methods
        public static Tower Create(TowerType towerType, CreepSpawn creepSpawn, GridTile gridTile, Grid grid, ref TimeSpan buildTimeReduction)
        {
            // The pooled instance may carry state from earlier use; Initialize resets it.
            Tower tower = TowerPool.GetTower(towerType);
            tower.Initialize(gridTile, grid, creepSpawn, ref buildTimeReduction);

            return tower;
        }
        #endregion

        #region Properties
        public TowerState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public TowerType TowerType
        {
            get { return _type; }
        }

        public ModelType ModelType
        {
            get
            {
                ModelType modelType = (_shape as TowerShape).ModelType;

                // A shape with no model type reports the three-legged base instead.
                if (modelType == ModelType.Nothing)
                {
                    modelType = ModelType.Base3Leg;
                }

                return modelType;
            }
        }

        public GridTile GridTile
        {
            get { return _gridTile; }
        }

        public int Boost
        {
            get
            {
                // Without a tile the boost is 0.
                if (_gridTile == null)
                {
                    return 0;
                }

                return _gridTile.Boost;
            }
        }

        public Boolean HasDetector
        {
            get
            {
                // A positive detector count on the tile means this tower has a detector.
                return _gridTile.Detector > 0;
            }
        }

        public Color Color
        {
            get
            {
                TowerShape towerShape = _shape as TowerShape;

                // Color lives on the shape's effect; without an ISupportColor effect the getter
                // returns White and the setter does nothing.
                if (towerShape != null && towerShape.Effect is ISupportColor)
                {
                    return (towerShape.Effect as ISupportColor).Color;
                }

                return Color.White;
            }
            set
            {
                TowerShape towerShape = _shape as TowerShape;

                if (towerShape != null && towerShape.Effect is ISupportColor)
                {
                    (towerShape.Effect as ISupportColor).Color = value;
                }
            }
        }
        #endregion

        #region Upgrade Stuff
        internal List<IUpgrade> Upgrades
        {
            get { return _upgrades; }
        }

        public int MaxLevel
        {
            // The number of upgrades is the highest level, since levels run from 1 to Count.
            get { return _upgrades.Count; }
        }

        public Boolean IsMaxLevel
        {
            get { return _upgradeLevel == MaxLevel; }
        }

        public TimeSpan UpgradeTimeRemaining
        {
            get { return _upgradeTimer; }
        }

        public TimeSpan TotalUpgradeTime
        {
            get { return _originalUpgradeTime; }
        }

        public int TotalCost
        {
            get
            {
                int cost = 0;

                // Sums the costs of every upgrade bought so far, capped at the list length; with
                // costs 10, 20, 40 at level 2 the result is 30.
                for (int i = 0; i < Math.Min(_upgradeLevel, _upgrades.Count); ++i)
                {
                    cost += _upgrades[i].Cost.Value;
                }

                return cost;
            }
        }

        public int CostToUpgrade
        {
            get
            {
                // Returns the next upgrade's cost; at the top level Int32.MaxValue makes any
                // affordability comparison fail.
                if (_upgradeLevel < _upgrades.Count)
                {
                    return _upgrades[_upgradeLevel].Cost.Value;
                }

                return Int32.MaxValue;
            }
        }
        #endregion

        #region Sell Stuff
        public TimeSpan SellTimeRemaining
        {
            get { return _sellTimer; }
        }

        public TimeSpan TotalSellTime
        {
            get { return _originalSellTime; }
        }
        #endregion

        #region Creation Stuff
        public TimeSpan InitialBuildTime
        {
            get { return _initialBuildTime; }
        }

        public TimeSpan TotalBuildTime
        {
            get { return _originalBuildTime; }
        }

        public TimeSpan BuildTimeRemaining
        {
            get { return _buildTimer; }
        }
        #endregion
        #endregion

        #region Methods
        #region Abstract Methods
        /// <summary>
        /// Called by Update when the build timer expires, after the state is already Active.
        /// </summary>
        protected abstract void BuildMe();
        /// <summary>
        /// Called at the end of Upgrade, after the level has been incremented.
        /// </summary>
        protected abstract void UpgradeMe();
        /// <summary>
        /// Called at the end of Sell, after the tile has been marked clear.
        /// </summary>
        protected abstract void SellMe();
        #endregion

        #region Virtual Methods
        protected virtual void SetWeapon(IUpgrade weapon)
        { }

        public virtual void Activated()
        {
        }

        public virtual void Deactivated()
        {
        }
        #endregion

        #region Collision Stuff
        public override bool Collide(ISceneItem item)
        {
            // A tower that is not Active never collides, nor does a null item or one flagged for
            // deletion.
            if (_state != TowerState.Active || item == null || item.Delete)
            {
                return false;
            }

            Vector2 v1 = Vector2.Zero;
            v1.X = Position.X;
            v1.Y = Position.Y;

            Vector3 itemPosition = new Vector3();
            item.GetPosition(out itemPosition);

            Vector2 v2 = Vector2.Zero;
            v2.X = itemPosition.X;
            v2.Y = itemPosition.Y;

            float dist = 0.0f;
            // Distance is measured in the XY plane only; Z is ignored.
            Vector2.Distance(ref v1, ref v2, out dist);

            // A hit needs distance strictly below the sum of radii: radii 5 and 1 hit at 5.9 but
            // not at 6.0.
            if (dist < Radius + item.Radius)
            {
                return true;
            }

            return false;
        }

        protected virtual void HandleCollisions(ref TimeSpan time, ref TimeSpan elapsedTime) { }
        #endregion

        #region Select/Deselect Stuff
        public void Deselect()
        {
            _isSelected = false;
        }
        #endregion

        #region Upgrade Stuff
        // Get the info for the current and next upgrade
        public IUpgrade GetCurrentUpgrade()
        {
            // Level 1 maps to index 0; null comes back when the level exceeds the list, for
            // example an empty list at level 1.
            if (_upgrades != null && _upgradeLevel <= _upgrades.Count)
            {
                return _upgrades[_upgradeLevel - 1];
            }

            return null;
        }

        public IUpgrade GetNextUpgrade()
        {
            // Null at the top level, since no further upgrade exists.
            if (_upgrades != null && _upgradeLevel < _upgrades.Count)
            {
                return _upgrades[_upgradeLevel];
            }

            return null;
        }
        #endregion

        #region Refund Money
        public int Refund(Single progress)
        {
            // The refund falls linearly with progress but never below 10% of TotalCost, then is
            // truncated: TotalCost 100 gives 55 at progress 0.5 and 10 at progress 1 or above.
            Int32 amt = (int)Math.Max(TotalCost * (1.0 - (progress * 0.9)), TotalCost * (0.1));
            // At least 1 is returned, even when TotalCost is 0.
            return Math.Max(1, amt);
        }
        #endregion

        #region Rendering Stuff
        public override void Render()
        {
            // Change the effect depending on the detector
            if (_gridTile.Detector > 0 && !(this is BoostTower))
            {
                (_shape as TowerShape).ApplyBaseRingEffect("ring");
            }
            else
            {
                (_shape as TowerShape).ResetBaseRingEffect("ring");
            }

            if (this is BoostTower && (this as BoostTower).IsMaxLevel)
            {
                (_shape as TowerShape).ApplyBaseRingEffect("ring");
            }

            // After the base render the device fill mode is set to Solid, not to whatever it was
            // before.
            FillMode oldFillMode = FillMode.Solid;
            TDGame.Instance.GraphicsDevice.RenderState.FillMode = _fillMode;
            base.Render();
            TDGame.Instance.GraphicsDevice.RenderState.FillMode = oldFillMode;

            // Progress bars show only while the player setting is on; build and upgrade bars use
            // the remaining time, the sell bar the elapsed time.
            if (TDGame.Instance.Player.ShowTowerUpgrade)
            {
                switch (_state)
                {
                    case TowerState.Active: break;
                    case TowerState.Building: RenderStatusTime(ref _originalBuildTime, ref _buildTimer, true); break;
                    case TowerState.Upgrading: RenderStatusTime(ref _originalUpgradeTime, ref _upgradeTimer, true); break;
                    case TowerState.Selling: RenderStatusTime(ref _originalSellTime, ref _sellTimer, false); break;
                }
            }
        }

        private void RenderStatusTime(ref TimeSpan originalTime, ref TimeSpan remainingTime, bool forward)
        {
            // A zero total duration draws nothing and also avoids dividing by zero ticks.
            if (originalTime == TimeSpan.Zero)
            {
                return;
            }

            // The bar runs from x = -1 to x = 1 at a fixed offset in billboard space, below and in
            // front of the tower.
            float yOffset = -2.5f;
            float zOffset = -5.0f;

            Vector3 start = Vector3.Zero;
            start.X = -1;
            start.Y = yOffset;
            start.Z = zOffset;

            Vector3 progress = Vector3.Zero;
            progress.X = 0;
            progress.Y = yOffset;
            progress.Z = zOffset;

            Vector3 end = Vector3.Zero;
            end.X = 1;
            end.Y = yOffset;
            end.Z = zOffset;

            if (forward)
            {
                // Remaining
                progress.X = start.X + ((end.X - start.X) / originalTime.Ticks) * remainingTime.Ticks;
            }
            else
            {
                // Uses elapsed time, so with 2000 ms total and 500 ms remaining x = -1 + 2 * 0.75
                // = 0.5.
                progress.X = start.X + ((end.X - start.X) / originalTime.Ticks) * ((float)originalTime.Ticks - (float)remainingTime.Ticks);
            }

            // Each point is rotated by the camera's billboard matrix so the bar faces the viewer,
            // then offset by the tower position.
            Vector3.Transform(ref start, ref TDGame.Instance.Camera.Billboard, out start);
            Vector3.Add(ref Position, ref start, out start);

            Vector3.Transform(ref end, ref TDGame.Instance.Camera.Billboard, out end);
            Vector3.Add(ref Position, ref end, out end);

            Vector3.Transform(ref progress, ref TDGame.Instance.Camera.Billboard, out progress);
            Vector3.Add(ref Position, ref progress, out progress);

            float lineWidth = 0.1f;
            GraphicsManager.Instance.TriangleBatchDepthEnabled.DrawLine(ref start, ref progress, lineWidth, ref _updateColor1);
            GraphicsManager.Instance.TriangleBatchDepthEnabled.DrawLine(ref progress, ref end, lineWidth, ref _updateColor2);
        }

        public void RenderRangeCircle()
        {
            // Range is shown only for an Active tower that is selected or while the gamepad's left
            // trigger is pressed.
            if (_state != TowerState.Active)
            {
                return;
            }

            if (!_isSelected && XInputHelper.ActiveGamePad.LeftTrigger == 0.0f)
            {
                return;
            }

            Vector3 center = Vector3.Zero;
            center.X = Position.X;
            center.Y = Position.Y;
            // Z is forced to 0 so the circle lies on the ground plane rather than at the tower's
            // height.
            center.Z = 0.0f;

            // The range comes from the current level's upgrade, _upgrades[_upgradeLevel - 1].
            if (_upgrades.Count > 0 && _upgradeLevel - 1 >= 0)
            {
                VectorPolygon.CreateCircle(ref center, _upgrades[_upgradeLevel - 1].Range, 24, ref _rangeCircle);
            }

            Color color = Color;

            GraphicsManager.Instance.TriangleBatchDepthDisabled.DrawPolygonOutline(ref _rangeCircle, 0.1f, ref color);

            // The outline batch is flushed before the alpha changes, so the outline keeps full
            // opacity while the fill draws at 0.25.
            GraphicsManager.Instance.TriangleBatchDepthDisabled.End();

            float oldAlpha = GraphicsManager.Instance.TriangleBatchDepthDisabled.Alpha;
            GraphicsManager.Instance.TriangleBatchDepthDisabled.Alpha = 0.25f;

            GraphicsManager.Instance.TriangleBatchDepthDisabled.Begin();
            GraphicsManager.Instance.TriangleBatchDepthDisabled.DrawCircle(ref _rangeCircle, ref center, _upgrades[_upgradeLevel - 1].Range, ref color);

            GraphicsManager.Instance.TriangleBatchDepthDisabled.End();

            // Restores the shared batch's alpha for other callers.
            GraphicsManager.Instance.TriangleBatchDepthDisabled.Alpha = oldAlpha;
        }
        #endregion

        #region Selection Stuff
        public void Select()
        {
            _isSelected = true;
        }
        #endregion

        #region Facing and Angle Stuff
        protected static float TurnToFace(ref Vector3 position, ref Vector3 faceThis, float currentAngle, float turnSpeed)
        {
            float x = faceThis.X - position.X;
            float y = faceThis.Y - position.Y;
            // ((3 * Pi) / 2) Converts the angle to be from (0 to 2 * Pi) instead of (-Pi to Pi)
            float desiredAngle = WrapAngle((float)Math.Atan2(y, x) + (float)(Math.PI / 2.0f) + (float)Math.PI);

            // Get the angle difference between the current and desired angle
            float difference = WrapAngle(desiredAngle - currentAngle);

            // Clamp the value
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            return WrapAngle(currentAngle + difference);
        }

        /// <summary>
        /// Same angle offset as TurnToFace but in the Z-Y plane and with no turn-speed limit.
        /// </summary>
        protected static float ElevateToFace(ref Vector3 position, ref Vector3 faceThis)
        {
            float x = faceThis.Z - position.Z;
            float y = faceThis.Y - position.Y;
            // ((3 * Pi) / 2) Converts the angle to be from (0 to 2 * Pi) instead of (-Pi to Pi)
            float desiredAngle = WrapAngle((float)Math.Atan2(y, x) + (float)(Math.PI / 2.0f) + (float)Math.PI);

            return desiredAngle;
        }

        /// <summary>
        /// Z gets a yaw limited by turnSpeed, as in TurnToFace; X gets a pitch from the arccosine
        /// of -dZ over the full distance, offset and wrapped the same way; Y is always 0.
        /// </summary>
        protected static void RotateToFace(ref Vector3 position, ref Vector3 faceThis, float currentAngle, float turnSpeed, out Vector3 angle)
        {
            float dX = faceThis.X - position.X;
            float dY = faceThis.Y - position.Y;
            float dZ = faceThis.Z - position.Z;

            float distance;
            Vector3.Distance(ref faceThis, ref position, out distance);

            // ((3 * Pi) / 2) Converts the angle to be from (0 to 2 * Pi) instead of (-Pi to Pi)
            float desiredAngle = WrapAngle((float)Math.Atan2(dY, dX) + (float)(Math.PI / 2.0f) + (float)Math.PI);

            // Get the angle difference between the current and desired angle
            float difference = WrapAngle(desiredAngle - currentAngle);

            // Clamp the value
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            angle = Vector3.Zero;
            angle.Z = WrapAngle(currentAngle + difference);

            angle.X = WrapAngle((float)Math.Acos(-dZ / distance) + (float)(Math.PI / 2.0f) + (float)Math.PI);

            angle.Y = 0.0f;
        }
        #endregion

        #region Wrap the Angle
        /// <summary>
        /// Adds or subtracts 2π until the angle lies in [-π, π]; 4.712 becomes -1.571.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }

            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }

            return radians;
        }
        #endregion

        #region Update Functions
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);

            // Update the upgrade timer
            if (_upgradeTimer > TimeSpan.Zero || _state == TowerState.Upgrading)
            {
                _upgradeTimer -= elapsedTime;

                if (_upgradeTimer <= TimeSpan.Zero)
                {
                    _upgradeTimer = _originalUpgradeTime = TimeSpan.Zero;
                    _state = TowerState.Active;
                    _fillMode = FillMode.Solid;
                }
            }

            // Update the sell timer
            if (_sellTimer > TimeSpan.Zero || _state == TowerState.Selling)
            {
                _sellTimer -= elapsedTime;

                if (_sellTimer <= TimeSpan.Zero)
                {
                    _sellTimer = _originalSellTime = TimeSpan.Zero;
                    _state = TowerState.Sold;
                    _fillMode = FillMode.Solid;

                    // The tile's tower reference is cleared only if it still points at this tower.
                    if (_gridTile.Tower == this)
                    {
                        _gridTile.Tower = null;
                    }
                }
            }

            // Update the build timer
            if (_buildTimer > TimeSpan.Zero || _state == TowerState.Building)
            {
                _buildTimer -= elapsedTime;

                // On expiry the state becomes Active before BuildMe runs, so the subclass sees a
                // finished tower.
                if (_buildTimer <= TimeSpan.Zero)
                {
                    _buildTimer = _originalBuildTime = TimeSpan.Zero;
                    _state = TowerState.Active;
                    _fillMode = FillMode.Solid;

                    // Finally build the tower out
                    BuildMe();
                }
            }

            // Checked after the timers, so a transition that finishes this frame already allows
            // collisions.
            if (_state == TowerState.Active)
            {
                HandleCollisions(ref time, ref elapsedTime);
            }
        }

        private void Build(ref TimeSpan buildTimeReduction)
        {
            if (_state == TowerState.Active)
            {
                // While creeps wait to spawn, builds take 500 ms; otherwise 2500 ms minus the
                // reduction, which can go negative.
                _buildTimer = _originalBuildTime = CreepSpawn.IsWaitingToSpawn ? new TimeSpan(0, 0, 0, 0, 500) : _initialBuildTime - buildTimeReduction;

                // Exactly zero still takes this branch, switching the fill mode to WireFrame.
                if (_buildTimer >= TimeSpan.Zero)
                {
                    _state = TowerState.Building;
                    _fillMode = FillMode.WireFrame;
                }
                else
                {
                    // built at once: the next update builds the tower out
                    _buildTimer = _originalBuildTime = TimeSpan.Zero;
                    _state = TowerState.Building;
                }
            }
        }

        public virtual Boolean Upgrade()
        {
            // Only an Active tower below its top level can upgrade; otherwise false is returned
            // and nothing changes.
            if (_state == TowerState.Active && _upgradeLevel < _upgrades.Count)
            {
                _state = TowerState.Upgrading;

                // Use a short time while the creeps are waiting to spawn
                _upgradeTimer = _originalUpgradeTime = CreepSpawn.IsWaitingToSpawn ? new TimeSpan(0, 0, 0, 0, 250) : _upgrades[_upgradeLevel].TimeToUpgrade;

                _fillMode = FillMode.WireFrame;

                // Set the new upgrade range
                Radius = _upgrades[_upgradeLevel].Range;

                _upgradeLevel++;

                // The base model grows with level: 2 uses four legs, 3 five, 4 six; later levels
                // keep six legs.
                if (_upgradeLevel == 2)
                {
                    (_shape as TowerShape).BaseModelType = ModelType.Base4Leg;
                }

                if (_upgradeLevel == 3)
                {
                    (_shape as TowerShape).BaseModelType = ModelType.Base5Leg;
                }

                if (_upgradeLevel == 4)
                {
                    (_shape as TowerShape).BaseModelType = ModelType.Base6Leg;
                }

                UpgradeMe();

                return true;
            }

            return false;
        }

        public virtual void Sell()
        {
            // A sale can interrupt a build or upgrade, but a tower already selling or sold is
            // ignored.
            if (_state == TowerState.Active || _state == TowerState.Building || _state == TowerState.Upgrading)
            {
                _state = TowerState.Selling;

                // Use a short time while the creeps are waiting to spawn
                _sellTimer = _originalSellTime = CreepSpawn.IsWaitingToSpawn ? new TimeSpan(0, 0, 0, 0, 500) : new TimeSpan(0, 0, 0, 3, 0);
                _fillMode = FillMode.WireFrame;

                // Clearing these timers, with the state now Selling, stops Update from finishing
                // the interrupted build or upgrade, so BuildMe is not called.
                _upgradeTimer = _originalUpgradeTime = TimeSpan.Zero;
                _buildTimer = _originalBuildTime = TimeSpan.Zero;

                // The tile becomes clear at once, while its tower reference is dropped only when
                // the sell timer expires.
                _gridTile.IsClear = true;
                Sound.Play("Sell Tower");

                SellMe();
            }
        }
        #endregion

        #region Sound Stuff
        public virtual void PlaySound() { }
        #endregion
        #endregion

        #region Disposing
        protected override void Dispose(Boolean all)
        {
            if (!_isDisposed)
            {
                if (_gridTile != null)
                {
                    _gridTile = null;
                }

                if (_upgrades != null)
                {
                    // Upgrades that are Towers or Weapons are disposed along with this tower, and
                    // the list is then dropped.
                    foreach (IUpgrade upgrade in _upgrades)
                    {
                        if (upgrade is Tower)
                        {
                            (upgrade as Tower).Dispose();
                        }

                        if (upgrade is Weapon)
                        {
                            (upgrade as Weapon).Dispose();
                        }
                    }

                    _upgrades = null;
                }
            }

            // The base dispose runs on every call, even after this tower was already disposed.
            base.Dispose(all);
            _isDisposed = true;
        }
        #endregion
    }
}
