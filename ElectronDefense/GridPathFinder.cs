/*
 * Steers one moving object across a hex grid toward a target, one waypoint at a time. GetMove
 * copies the caller's position and target, asks MoveTowardsTarget for the vector to the current
 * waypoint and shortens it to the allowed distance. Paths come from the grid's TryFindPath with a
 * PathFinder held for the object's lifetime. They are searched again when no path exists or, every
 * 100 ms, when the straight line to the waypoint crosses a blocked tile. Render draws the current
 * waypoint and the rest of the path for inspection.
 */
using System;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;

namespace TD
{
    public class GridPathFinder
    {
        private bool _hasPath;
        private Grid _grid;
        private PathFinder _pathFinder;
        private Vector3 _position;
        private Vector3 _wayPoint;
        private Vector3 _target;

        /// <summary>
        /// Interval between blockage checks; _remainingDelay counts down from it.
        /// </summary>
        private TimeSpan _defaultDelay = new TimeSpan(0, 0, 0, 0, 100);
        private TimeSpan _remainingDelay = new TimeSpan(0, 0, 0, 0, 100);
        private bool _recalculated;

        public bool HasPath
        {
            get
            {
                return _hasPath;
            }
            set
            {
                _hasPath = value;
            }
        }

        public GridPathFinder(Grid grid)
        {
            _grid = grid;
            _pathFinder = new PathFinder(_grid);
        }

        public bool GetMove(float distance, ref Vector3 position, ref Vector3 target, ref TimeSpan elapsedTime, out Vector3 move)
        {
            _position = position;
            _target = target;

            MoveTowardsTarget(ref elapsedTime, out move);

            if (move != Vector3.Zero)
            {
                float length = move.Length();
                // Clamps the step so it never passes the waypoint: with distance 0.5 and a
                // waypoint 0.2 away the move is 0.2 long, and with the waypoint 3 away it is 0.5.
                distance = (distance < length) ? distance : length;
                move.Normalize();
                Vector3.Multiply(ref move, distance, out move);
            }

            return move != Vector3.Zero;
        }

        private void MoveTowardsTarget(ref TimeSpan elapsedTime, out Vector3 move)
        {
            move = Vector3.Zero;
            bool checkBlocked = false;
            // The countdown is only lowered while positive, so the blockage check runs on the
            // first frame after it reaches zero or below, then restarts at 100 ms.
            if (_remainingDelay > TimeSpan.Zero)
            {
                _remainingDelay -= elapsedTime;
            }
            else
            {
                checkBlocked = true;
                _remainingDelay = _defaultDelay;
            }

            int row, column;
            if (!_hasPath || (checkBlocked && PathBlocked(ref _position, ref _wayPoint)))
            {
                _recalculated = true;
                _hasPath = _grid.TryFindPath(_pathFinder, ref _position, ref _target, out _wayPoint);
                if (!_hasPath)
                {
                    move = Vector3.Zero;
                    return;
                }
            }
            else
            {
                _recalculated = false;
                // Uses exact equality, so the next waypoint is taken only once the position lands
                // on the current one, which the clamp in GetMove allows.
                if (_position == _wayPoint && !_pathFinder.Complete)
                {
                    _pathFinder.GetNextWaypoint(out row, out column);
                    GridTile tile = (GridTile)_grid.GetGridTile(column, row);
                    _wayPoint.X = tile._worldPosition.X;
                    _wayPoint.Y = tile._worldPosition.Y;
                    _wayPoint.Z = tile._worldPosition.Z;
                }
            }
            move = _wayPoint;
            move.X -= _position.X;
            move.Y -= _position.Y;
            move.Z -= _position.Z;
        }

        public void Render()
        {
            float thickness = 0.09f;
            Color color = Color.Yellow;
            GraphicsManager.Instance.TriangleBatchDepthEnabled.DrawLine(ref _position, ref _wayPoint, thickness, ref color);

            Vector3 start = _wayPoint;
            // The rest of the path is red on a frame where the path was just searched again, cyan
            // otherwise.
            if (_recalculated)
            {
                color = Color.Red;
            }
            else
            {
                color = Color.Cyan;
            }

            foreach (PathNode node in _pathFinder._path)
            {
                GridTile tile = (GridTile)_grid.GetGridTile(node.Y, node.X);
                Vector3 end = new Vector3();
                end.X = tile._worldPosition.X;
                end.Y = tile._worldPosition.Y;
                end.Z = tile._worldPosition.Z;
                GraphicsManager.Instance.TriangleBatchDepthEnabled.DrawLine(ref start, ref end, thickness, ref color);
                start = end;
            }
        }

        public bool PathBlocked(ref Vector3 startLocation, ref Vector3 endLocation)
        {
            GridTile startTile = (GridTile)_grid.WorldToGrid(ref startLocation);
            // A start tile that is not clear never counts as blocked, so an object standing on
            // such a tile is not sent to search again.
            if (!_grid.IsTileClear(startTile.Row, startTile.Column))
            {
                return false;
            }
            GridTile endTile = (GridTile)_grid.WorldToGrid(ref endLocation);

            Vector3 currentPosition = startTile._worldPosition;
            Vector3 direction = endTile._worldPosition;
            direction.X -= startTile._worldPosition.X;
            direction.Y -= startTile._worldPosition.Y;
            direction.Z -= startTile._worldPosition.Z;
            direction.Normalize();

            // Walks from the start tile's centre toward the end tile's centre in unit-length
            // steps, skipping steps that stay in the same tile, and stops at the end tile or the
            // first tile that is not clear.
            while (!startTile.Equals(endTile) && _grid.IsTileClear(startTile.Row, startTile.Column))
            {
                currentPosition.X += direction.X;
                currentPosition.Y += direction.Y;
                currentPosition.Z += direction.Z;
                GridTile gridTile = (GridTile)_grid.WorldToGrid(ref currentPosition);
                if (gridTile.Equals(startTile))
                    continue;
                startTile = (GridTile)_grid[gridTile.Y, gridTile.X];

                if (startTile.Equals(endTile))
                    break;
            }
            // True when the walk stopped on a tile that is not clear, which includes an end tile
            // that is itself blocked.
            if (!startTile.IsClear)
            {
                return true;
            }
            return false;
        }
    }
}
