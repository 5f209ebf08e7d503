/*
 * Per-cell A* bookkeeping for PathFinder: status, parent link, cost so far, estimated remaining
 * cost, their total, and a straight-line distance. CompareTo orders nodes by total cost and then
 * by that distance, so sorting the open list puts the best candidate first. Reset clears only the
 * status; the other fields stay stale until a MarkAsOpen call overwrites them.
 */
using System;

namespace NortaZo.HexGrid
{
    public class PathNode : IComparable<PathNode>, IEquatable<PathNode>
    {
        public int X;
        public int Y;
        public NodeStatus Status;
        private PathNode _parent;
        private int _totalCost;
        private int _costFromStart;
        private int _estimatedCostToDestination;
        /// <summary>
        /// Breaks ties between nodes with equal total cost, favouring the one closer to the target.
        /// </summary>
        private double _distanceToTarget;
        

        public PathNode Parent
        {
            get { return _parent; }
        }
        public int TotalCost
        {
            get { return _totalCost; }
        }
        public int CostFromStart
        {
            get { return _costFromStart; }
        }
        public int EstimatedCostToDestination
        {
            get { return _estimatedCostToDestination; }
        }
        public bool IsOpen
        {
            get { return Status == NodeStatus.Open; }
        }
        public bool IsClosed
        {
            get { return Status == NodeStatus.Closed; }
        }

        public PathNode(int x, int y)
        {
            X = x;
            Y = y;
            Reset();
        }
        /// <summary>
        /// Opens the start node with zero costs and no parent, which ends the parent walk when the
        /// path is rebuilt.
        /// </summary>
        public void MarkAsOpen()
        {
            Status = NodeStatus.Open;
            _parent = null;
            _totalCost = _costFromStart = _estimatedCostToDestination = 0;
            _distanceToTarget = 0.0;
        }
        public void MarkAsOpen(PathNode parent, int costFromStart, int costToDest, double distanceToTarget)
        {
            Status = NodeStatus.Open;
            _parent = parent;
            _costFromStart = costFromStart;
            _estimatedCostToDestination = costToDest;
            _totalCost = costFromStart + costToDest;
            _distanceToTarget = distanceToTarget;
        }
        /// <summary>
        /// Keeps the original estimate and recomputes only the total. For example, with an estimate
        /// of 20, a cost from start of 30 gives 50; a better route costing 20 gives 40.
        /// </summary>
        public void UpdateOpenNode(PathNode parent, int costFromStart, double distanceToTarget)
        {
            _parent = parent;
            _costFromStart = costFromStart;
            _totalCost = costFromStart + _estimatedCostToDestination;
            _distanceToTarget = distanceToTarget;
        }
        public void CloseNode()
        {
            Status = NodeStatus.Closed;
        }

        public void Reset()
        {
            Status = NodeStatus.Unknown;
        }

        #region IComparable<PathNode> Members

        /// <summary>
        /// Lower total cost sorts first, and on equal totals the smaller distance wins.
        /// </summary>
        public int CompareTo(PathNode that)
        {
            int c = this._totalCost.CompareTo(that._totalCost);
            if (c == 0)
                c = this._distanceToTarget.CompareTo(that._distanceToTarget);
            return c;
        }

        #endregion

        #region IEquatable<PathNode> Members

        /// <summary>
        /// Coordinates alone decide equality; status and costs are ignored.
        /// </summary>
        public bool Equals(PathNode that)
        {
            return this.X == that.X && this.Y == that.Y;
        }

        #endregion
    }
}
