/*
 * Places coins on random grid tiles that have no tower, at random whole-second intervals, once
 * Start has been called. Each Update counts collected coins and removes finished ones from the
 * collection. It then counts the spawn timer down by the frame's elapsed time and calls Spawn when
 * the timer reaches zero. Spawn restarts the timer before it picks a tile. TimeSpan.MaxValue in
 * _timeToNextSpawn means stopped; Stop puts it back. The static _isWaiting flag holds the state
 * set by the last constructor, Start or Stop call across all instances.
 */
using System;

using System.Collections.Generic;


using NortaZo.Core;

namespace TD

{
    public class CoinSpawn : HierarchicalSceneItem

    {

        // constants

        private const int _minSecondsBetweenSpawns = 15;

        private const int _maxSecondsBetweenSpawns = 30;



        #region Members



        // static members

        private static bool _isWaiting;



        // member convenience references

        private Grid _grid;



        // members

        private Random _random = new Random();

        private CoinCollection _coins;

        private TimeSpan _duration;

        private int _value;

        private int _totalCoinCount;

        private int _collectedCoinCount;

        private Coin _coin;

        /// <summary>
        /// MaxValue is the stopped state: Update skips the countdown for it, and since it is never
        /// at or below zero, no spawn is triggered.
        /// </summary>
        private TimeSpan _timeToNextSpawn = TimeSpan.MaxValue;



        #endregion



        #region Properties



        public static bool IsWaitingToSpawn

        {

            get { return _isWaiting; }

        }



        public CoinCollection Coins

        {

            get { return _coins; }

        }



        public Grid Grid

        {

            get { return _grid; }

            set { _grid = value; }

        }



        public bool WaitingToSpawn

        {

            // This reads the instance timer, so it can differ from the static IsWaitingToSpawn
            // when several instances exist.
            get { return _timeToNextSpawn == TimeSpan.MaxValue; }

        }



        #endregion



        #region Constructor



        public CoinSpawn(int coinValue, TimeSpan coinDuration, Grid grid)

            : base(TDGame.Instance.Camera)

        {

            _coins = new CoinCollection();

            _value = coinValue;

            _duration = coinDuration;

            _grid = grid;

            _timeToNextSpawn = TimeSpan.MaxValue;



            Add(_coins);



            _isWaiting = _timeToNextSpawn == TimeSpan.MaxValue;

        }



        #endregion



        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)

        {

            // remove collected coins

            for (int i = 0; i < _coins.Count; i++)

            {

                if (_coins[i].Collected)

                    _collectedCoinCount++;



                // Stepping i back keeps the index on the coin that shifted into the removed slot.
                // For example, removing index 2 of 5 moves the old index 3 to 2; without i-- that
                // coin would be skipped this pass.
                if (_coins[i].IsFinished)

                {

                    _coins.Remove(_coins[i]);

                    i--;

                }

            }



            if (_timeToNextSpawn != TimeSpan.MaxValue)

            {

                // The timer can overshoot below zero in a long frame; the <= Zero test below still
                // catches it.
                _timeToNextSpawn -= elapsedTime;

            }

            if (_timeToNextSpawn <= TimeSpan.Zero)

            {

                Spawn();

            }



            base.Update(ref time, ref elapsedTime);

        }



        /// <summary>

        /// Force the creation of a coin

        /// </summary>

        public void Spawn()

        {

            // The timer is reset before the tile lookup. If no free tile exists, the next attempt
            // then waits a full new interval instead of retrying every frame.
            _timeToNextSpawn = GetTimeToNextSpawn();



            // get a suitable grid tile

            GridTile tile = GetSuitableGridTile();

            if (tile == null)

                return;



            // A single Coin instance is created lazily and re-initialized on each later spawn.
            if (_coin == null)

                _coin = new Coin();



            _coin.Initialize(_value, ref _duration, tile);



            _coins.Add(_coin);

            _totalCoinCount++;



            Sound.Play("Sell Tower");

        }



        public void Start()

        {

            _timeToNextSpawn = GetTimeToNextSpawn();

            _isWaiting = false;

        }



        public void Stop()

        {

            _timeToNextSpawn = TimeSpan.MaxValue;

            _isWaiting = true;

        }



        private GridTile GetSuitableGridTile()

        {

            /*

             * finds a pseudo-random place on the grid where there

             * is no tower to spawn a coin.

             */

            GridTile gridTile = null;



            // The Exists guard ends the loop when every valid tile holds a tower or the list is
            // empty; in those cases null is returned.
            while (gridTile == null && _grid.ValidCoinSpawnTiles.Exists(t => t.Tower == null))

            {

                int randomTileIndex = _random.Next(_grid.ValidCoinSpawnTiles.Count);

                GridTile tile = _grid.ValidCoinSpawnTiles[randomTileIndex];



                if (tile.Tower == null)

                {

                    return tile;

                }

            }

            return null;

        }



        private TimeSpan GetTimeToNextSpawn()

        {

            // Random.Next excludes its upper bound, so the delay is 15 to 29 seconds. For example,
            // Next returning 22 gives a 22-second TimeSpan.
            return new TimeSpan(0, 0, _random.Next(_minSecondsBetweenSpawns, _maxSecondsBetweenSpawns));

        }



        protected override void Dispose(bool all)

        {

            // The _isDisposed guard means a repeat call skips disposing the grid and the coins and
            // goes straight to base.Dispose.
            if (!_isDisposed)

            {

                if (_grid != null)

                {

                    _grid.Dispose();

                    _grid = null;

                }

                if (_coins != null)

                {

                    foreach (Coin coin in _coins)

                        coin.Dispose();



                    _coins = null;

                }

            }



            base.Dispose(all);

            _isDisposed = true;

        }

    }

}
