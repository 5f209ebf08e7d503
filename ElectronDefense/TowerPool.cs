/*
 * Keeps one static pool of prebuilt towers for each tower type, so placing a tower takes an
 * existing object instead of constructing one. Each Initialize method clears its pool and refills
 * it with as many towers as twice the player's cash could buy, capped at the number of buildable
 * tiles. GetTower pops from the end of the matching list, and ReleaseTower pushes a tower back
 * onto it. The two switches must map each TowerType to the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TD
{
    public class TowerPool
    {
        /// <summary>
        /// Each type's TowerInfo, read once when the class is initialized. Its Cost sets how many
        /// towers the pool preallocates.
        /// </summary>
        private static TowerInfo _defaultTowerBase = TowerBase.TowerInfo;
        private static TowerInfo _defaultGun = GunTower.TowerInfo;
        private static TowerInfo _defaultFreeze = FreezeTower.TowerInfo;
        private static TowerInfo _defaultLaser = LaserTower.TowerInfo;
        private static TowerInfo _defaultBurn = BurnTower.TowerInfo;
        private static TowerInfo _defaultTeleport = TeleportTower.TowerInfo;
        private static TowerInfo _defaultBoost = BoostTower.TowerInfo;

        /// <summary>
        /// The initial capacity of 500 means up to 500 entries are added without the list resizing.
        /// </summary>
        private static List<Tower> _towerBases = new List<Tower>( 500 );
        private static List<Tower> _guns = new List<Tower>( 500 );
        private static List<Tower> _freezes = new List<Tower>( 500 );
        private static List<Tower> _lasers = new List<Tower>( 500 );
        private static List<Tower> _burns = new List<Tower>( 500 );
        private static List<Tower> _teleports = new List<Tower>( 500 );
        private static List<Tower> _boosts = new List<Tower>( 500 );

        /// <summary>
        /// Clearing first means towers pooled earlier are dropped, and towers already handed out
        /// are no longer tracked. Calling this again before a level rebuilds the pool from scratch.
        /// </summary>
        public static void InitializeTowerBases( int playerCash, int buildableGridTileCount )
        {
            // Doubling the cash sizes the pool for twice what the player can afford. Example: 300
            // cash and a cost of 50 gives 600 / 50 = 12 towers. With 8 buildable tiles, the count
            // is capped at 8.
            int maxCash = playerCash * 2;
            int cost = 1;

            _towerBases.Clear();

            cost = _defaultTowerBase.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _towerBases.Add( new TowerBase() );
        }

        public static void InitializeGunTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _guns.Clear();

            cost = _defaultGun.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _guns.Add( new GunTower() );
        }

        public static void InitializeFreezeTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _freezes.Clear();

            cost = _defaultFreeze.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _freezes.Add( new FreezeTower() );
        }

        public static void InitializeLaserTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _lasers.Clear();

            cost = _defaultLaser.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _lasers.Add( new LaserTower() );
        }

        public static void InitializeBurnTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _burns.Clear();

            cost = _defaultBurn.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _burns.Add( new BurnTower() );
        }

        public static void InitializeTeleportTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _teleports.Clear();

            cost = _defaultTeleport.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _teleports.Add( new TeleportTower() );
        }

        public static void InitializeBoostTowers( int playerCash, int buildableGridTileCount )
        {
            int maxCash = playerCash * 2;
            int cost = 1;

            _boosts.Clear();

            cost = _defaultBoost.Cost.Value;

            int count = Math.Min( maxCash / cost, buildableGridTileCount );

            for( int i = 0; i < count; i++ )
                _boosts.Add( new BoostTower() );
        }

        /// <summary>
        /// Returns and removes the last pooled tower of the requested type. The pool must hold at
        /// least one: at a count of 0 the index is −1, and List's indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Tower GetTower( TowerType towerType )
        {
            List<Tower> towers = null;

            switch (towerType)
            {
                case TowerType.Wall:
                    towers = _towerBases;
                    break;
                case TowerType.Gun:
                    towers = _guns;
                    break;
                case TowerType.Freeze:
                    towers = _freezes;
                    break;
                case TowerType.Laser:
                    towers = _lasers;
                    break;
                case TowerType.Boost:
                    towers = _boosts;
                    break;
                case TowerType.Burn:
                    towers = _burns;
                    break;
                case TowerType.Teleport:
                    towers = _teleports;
                    break;
            }

            // Taking from the end avoids shifting the list, and a tower released most recently is
            // handed out next.
            Tower tower = towers[towers.Count - 1];
            towers.RemoveAt( towers.Count - 1 );

            return tower;
        }

        /// <summary>
        /// Picks the pool from the tower's own TowerType, so a tower always returns to the list it
        /// would be taken from.
        /// </summary>
        public static void ReleaseTower( Tower tower )
        {
            List<Tower> towers = null;

            switch (tower.TowerType)
            {
                case TowerType.Wall:
                    towers = _towerBases;
                    break;
                case TowerType.Gun:
                    towers = _guns;
                    break;
                case TowerType.Freeze:
                    towers = _freezes;
                    break;
                case TowerType.Laser:
                    towers = _lasers;
                    break;
                case TowerType.Boost:
                    towers = _boosts;
                    break;
                case TowerType.Burn:
                    towers = _burns;
                    break;
                case TowerType.Teleport:
                    towers = _teleports;
                    break;
            }

            towers.Add( tower );
        }
    }
}
