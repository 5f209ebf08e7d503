/*
 * Support tower that deals no damage; instead it raises a Boost counter on each of the six hex
 * tiles around it, and at level 4 also a Detector counter. Any tile whose Boost is non-zero is
 * highlighted with a shared pulsing effect. Initialize stores the grid that ChangeBoost walks, so
 * it must run before the build, upgrade and sell hooks fire. Building adds one point, each upgrade
 * adds one (two plus a detector from level 4), and selling or EraseBoost takes back the total for
 * the current level. The effects and the level-one data are static and built on first use, so all
 * boost towers share them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
	public class BoostTower : Tower
	{
        public static Color DefaultColor = new Color(215, 210, 0);
        private static String BoostTexturePath = "Textures/Grid/grid_boosted";

        private static IEffectWrapper _defaultEffect = null;
        private static IEffectWrapper _boostEffect = null;

        private static TowerInfo _towerInfo = null;

        /// <summary>
        /// Created on the first read and shared by every boost tower. The edge colour is copied
        /// from DefaultColor only at creation, so later changes to DefaultColor do not reach it.
        /// </summary>
        private static IEffectWrapper Effect
        {
            get
            {
                if (_defaultEffect == null)
                {
                    _defaultEffect = EffectFactory.Create(EffectType.EdgeFuzz);
                    EdgeFuzzEffectWrapper effect = _defaultEffect as EdgeFuzzEffectWrapper;
                    effect.EdgeColor = DefaultColor;
                }
                return _defaultEffect;
            }
        }

        /// <summary>
        /// Pulse used to highlight every boosted tile. It is created once and shared, so a change
        /// to its settings shows on all boosted tiles at once. Alpha swings between 0.5 and 1.0 at
        /// speed 3.
        /// </summary>
        public static IEffectWrapper BoostEffect
        {
            get
            {
                if (_boostEffect == null)
                {
                    _boostEffect = EffectFactory.Create(EffectType.Pulsate);
                    PulsateEffectWrapper effect = _boostEffect as PulsateEffectWrapper;
                    effect.TexturePath = BoostTexturePath;
                    effect.AlphaLow = 0.5f;
                    effect.AlphaHigh = 1.0f;
                    effect.Speed = 3.0f;
                }
                return _boostEffect;
            }
        }

        /// <summary>
        /// Level-one data cached once. The constructor hands the base a clone of it, not this
        /// shared instance.
        /// </summary>
        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    _towerInfo = new TowerInfo(TowerType.Boost, 50, 0, 0, "Boost Tower", TD.ModelType.Boost, 6.5f, 1, 4, "Boost:", "10%");
                }
                return _towerInfo;

            }
        }

        /// <summary>
        /// Builds fresh data for one upgrade level. Levels 1 to 4 carry the labels 10%, 20%, 30%
        /// and 50%, and level 4 also carries the Detector power. Any other level gets the level-1
        /// values but keeps the number passed in, so BoostLevel(7) reports level 7 with a 10%
        /// label.
        /// </summary>
        protected static TowerInfo BoostLevel(int level)
        {
            switch(level)
            {
                case 1:
                    return new TowerInfo(TowerType.Boost, 50, 0, 0, "Boost Tower", ModelType.Boost, 6.5f, level, 4, "Boost:", "10%");
                case 2:
                    return new TowerInfo(TowerType.Boost, 75, 0, 0, "Boostier", ModelType.Boost, 6.5f, level, 4, "Boost:", "20%");
                case 3:
                    return new TowerInfo(TowerType.Boost, 100, 0, 0, "Booster Douglas", ModelType.Boost, 6.5f, level, 4, "Boost:", "30%");
                case 4:
                    return new TowerInfo(TowerType.Boost, 200, 0, 0, "Boost Master", ModelType.Boost, 6.5f, level, 4, "Boost:", "50%") { Power = "Detector" };
            }
            return new TowerInfo(TowerType.Boost, 50, 0, 0, "Boost Tower", ModelType.Boost, 6.5f, level, 4, "Boost:", "10%");
        }

        TimeSpan _stateChangingTime = TimeSpan.Zero;

        /// <summary>
        /// Uses the three-leg base model under the boost model from the cached data. It also sets a
        /// one-second initial build time and queues four upgrade entries, one per BoostLevel from 1
        /// to 4.
        /// </summary>
        internal BoostTower()
            : base(TowerInfo.Clone())
        {
            //Set the effect once we have a concrete example
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = TD.ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;

            _type = TowerType.Boost;
            _initialBuildTime = TimeSpan.FromMilliseconds(1000);
            _upgrades.Add(BoostLevel(1));
            _upgrades.Add(BoostLevel(2));
            _upgrades.Add(BoostLevel(3));
            _upgrades.Add(BoostLevel(4));
        }

        //called after tower is placed
        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            // The grid is kept after the base call. ChangeBoost reads it, so no boost can be
            // applied before the tower is placed here.
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            _grid = grid;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Spins the model about Z by the elapsed seconds (one radian per second of game time)
            // before the base update runs.
            Vector3 rotate = (_shape as TowerShape).PivotRotation;
            rotate.Z += ((float)elapsedTime.TotalSeconds);
            (_shape as TowerShape).PivotRotation = rotate;
            base.Update(ref time, ref elapsedTime);
        }

        //Called from building state
        protected override void BuildMe()
        {
            // A freshly built tower gives each neighbour one boost point.
            ChangeBoost(1);
        }
        
        //Called from upgrading state
        protected override void UpgradeMe()
        {
            // Below level 4 an upgrade adds one point. At level 4 or above it adds two points and
            // one detector.
            if (_upgradeLevel < 4)
                ChangeBoost(1);
            else
                ChangeBoost(2, 1);
        }
        
        //Called from sell state
        protected override void SellMe()
        {
            // Below level 4 this removes _upgradeLevel points. At level 4 or above it removes
            // _upgradeLevel + 1 points and one detector, so at level 4 it subtracts 5 points and 1
            // detector.
            if (_upgradeLevel < 4)
                ChangeBoost(-_upgradeLevel);
            else
                ChangeBoost(-(_upgradeLevel + 1), -1);
        }

        /// <summary>
        /// Runs the same neighbour removal that selling uses.
        /// </summary>
        public void EraseBoost()
        {
            SellMe();
        }

        private void ChangeBoost(int change)
        {
            ChangeBoost(change, 0);
        }

        private void ChangeBoost(int change, int detector)
        {
            // Handles the row offset of the hex grid: even rows use +1 and odd rows -1. For an
            // even-row tile at (4, 3) the neighbours visited are (3, 2), (3, 3), (4, 2), (4, 4),
            // (5, 2) and (5, 3). For an odd-row tile at (5, 3) they are (4, 4), (4, 3), (5, 4),
            // (5, 2), (6, 4) and (6, 3).
            int columnOffset = this.GridTile.Row % 2 == 0 ? 1 : -1;
            NortaZo.HexGrid.GridTile tile;

            // Only cells for which GetGridTile succeeds are touched.
            if (_grid.GetGridTile(this.GridTile.Row - 1, this.GridTile.Column - columnOffset, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
            if (_grid.GetGridTile(this.GridTile.Row - 1, this.GridTile.Column, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
            if (_grid.GetGridTile(this.GridTile.Row, this.GridTile.Column - columnOffset, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
            if (_grid.GetGridTile(this.GridTile.Row, this.GridTile.Column + columnOffset, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
            if (_grid.GetGridTile(this.GridTile.Row + 1, this.GridTile.Column - columnOffset, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
            if (_grid.GetGridTile(this.GridTile.Row + 1, this.GridTile.Column, out tile))
                ChangeBoostForTile(tile as GridTile, change, detector);
        }

        private void ChangeBoostForTile(GridTile tile, int change, int detector)
        {
            // NoBuildTile and missing tiles keep their counters unchanged, but their highlight is
            // still refreshed from whatever Boost they already hold.
            if (!(tile is NoBuildTile) && !tile.IsMissing)
            {
                tile.Boost += change;
                tile.Detector += detector;
            }
            // The highlight is cleared only when Boost is back to 0. A tile boosted by two towers
            // therefore stays lit when one of them is sold.
            if (tile.Boost == 0)
            {
                tile.Highlighted = false;
            }
            else
            {
                tile.Highlighted = true;
                tile.HighlightEffect = BoostEffect;
            }
        }


        /// <summary>
        /// Drops the grid reference on the first call, then lets the base dispose, and only then
        /// marks this tower as disposed.
        /// </summary>
        protected override void Dispose(Boolean all)
        {
            if (!_isDisposed)
            {
                if (_grid != null)
                    _grid = null;
            }

            base.Dispose(all);
            _isDisposed = true;
        }


        
        private Grid _grid = null;
	}
}
