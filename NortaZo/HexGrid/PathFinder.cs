using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NortaZo.HexGrid
{
	/// <summary>
	/// A* search over a hex map whose odd rows are shifted right. The node map and open list are
	/// static, so every PathFinder shares them. Initialize must run first with at least the map's
	/// width and height.
	/// </summary>
	public class PathFinder
	{
        /// <summary>
        /// Neighbour offsets (column, row, cost) for even rows, whose rows above and below touch
        /// columns x-1 and x. Odd rows use x and x+1. Every step costs 10.
        /// </summary>
        private static readonly AdjacentNode[] EvenToOddAdjacentNodes = new AdjacentNode[]
        {
           new AdjacentNode(1, 0, 10),     //right
           new AdjacentNode(0, 1, 10),//bottom right
           new AdjacentNode(-1, 1, 10),//bottom left
           new AdjacentNode(-1, 0, 10),   //left
           new AdjacentNode(-1, -1, 10),//top left
           new AdjacentNode(0, -1, 10)//top right
        };
        private static readonly AdjacentNode[] OddToEvenAdjacentNodes = new AdjacentNode[]
        {
           new AdjacentNode(1, 0, 10),     //right
           new AdjacentNode(1, 1, 10), //bottom right
           new AdjacentNode(0, 1, 10), //bottom left
           new AdjacentNode(-1, 0, 10),   //left
           new AdjacentNode(0, -1, 10), //top left
           new AdjacentNode(1, -1, 10)//top right
        };
        private static PathNode[,] _pathMap;
        private static List<PathNode> _openList;
        
        private IMap _gameMap;
        public Stack<PathNode> _path;

        public static AdjacentNode[] AdjacentNodes(int row)
        {
            return (row % 2 == 0) ? EvenToOddAdjacentNodes : OddToEvenAdjacentNodes;
        }
        /// <summary>
        /// Nodes are indexed [column, row]. Calling this again replaces every node.
        /// </summary>
        public static void Initialize(int width, int height)
        {
            _openList = new List<PathNode>(width * height);
            _pathMap = new PathNode[width, height];
            for (int col = 0; col < width; col++)
            {
                for (int row = 0; row < height; row++)
                {
                    _pathMap[col, row] = new PathNode(col, row);
                }
            }
        }
        /// <summary>
        /// Sorts the whole open list on every call. The lowest TotalCost wins, and ties go to the
        /// node nearer the target in world space. The removed node is closed, so it is never
        /// expanded twice.
        /// </summary>
        public static PathNode GetBestOpenNode()
        {
            if (_openList.Count == 0)
                return null;  //no open nodes


            //sort ascending and pop the first one off
            _openList.Sort();
            PathNode node = _openList[0];
            _openList.RemoveAt(0);
            node.Status = NodeStatus.Closed; //Close the node so we can't select it again
            return node;
        }

        public PathFinder(IMap gameMap)
        {
            _path = new Stack<PathNode>(gameMap.Width * gameMap.Height);
            _gameMap = gameMap;
        }
        /// <summary>
        /// X is the column and Y the row. On success the stack holds the steps from the first move
        /// to the destination, excluding the start. When start equals destination, it holds just
        /// the start.
        /// </summary>
        public bool FindPath(IMapLocation start, IMapLocation destination)
        {
            // Only node status is reset. Costs and parents are rewritten when a node is opened.
            Reset();

            PathNode currentNode = _pathMap[start.X, start.Y];
            currentNode.MarkAsOpen();
            _openList.Add(currentNode);

            //first we get the end tile's Path Node aka _pathMap slot from the map grid
            PathNode targetNode = _pathMap[destination.X, destination.Y];

            Vector3 targetPoint;
            // Map methods take (row, column), the reverse of _pathMap's [column, row].
            _gameMap.GetTilePosition(destination.Y, destination.X, out targetPoint);
            //we keep evaluating nodes until we find a path or until we manage to select the goal
            do
            {
                //first let's get the Open PathNode to evaluate
                currentNode = GetBestOpenNode();
                //no Open nodes to evaluate, thus exit
                if (currentNode == null)
                {
                    //so the player can reset the cursor to the first valid position
                    currentNode = _pathMap[start.X, start.Y];
                    currentNode.MarkAsOpen();
                    _openList.Add(currentNode);
                    currentNode = GetBestOpenNode();
                    // Leaves the start as the only waypoint, so Complete stays false until it is
                    // popped.
                    _path.Push(currentNode);
                    //we couldn't find a path, so return empty map
                    return false;
                }

                //if we need to evaluate this node..
                if (currentNode != targetNode)
                {
                    //for all adjacent tiles do
                    for (int i = 0; i < AdjacentNodes(currentNode.Y).Length; i++)
                    {
                        //retrieve and evaluate this node
                        AdjacentNode adjacentNode = AdjacentNodes(currentNode.Y)[i];

                        //translate the adjacent tile into map coordinates, i.e. grid coordinates
                        int newFromX = currentNode.X + adjacentNode.X;
                        int newFromY = currentNode.Y + adjacentNode.Y;

                        //make sure the tiles are valid
                        if ((newFromX >= 0) && (newFromX < _gameMap.Width) && (newFromY >= 0) && (newFromY < _gameMap.Height))
                        {
                            //retrieve the pathnode version of the tile
                            PathNode newFromNode = _pathMap[newFromX, newFromY];
                            //if the tile isn't closed, and is valid ...
                            if (!newFromNode.IsClosed && _gameMap.IsTileClear(newFromY, newFromX))
                            {
                                //calculate the costs
                                int costFromStart = currentNode.CostFromStart + adjacentNode.Cost;
                                Vector3 newPoint;
                                _gameMap.GetTilePosition(newFromY, newFromX, out newPoint);
                                // World distance only breaks ties between equal costs.
                                float distanceToTarget = 0f;
                                Vector3.Distance(ref newPoint, ref targetPoint, out distanceToTarget);
                                distanceToTarget = Math.Abs(distanceToTarget);

                                //if the tile is not yet open, open it...
                                if (!newFromNode.IsOpen)
                                {
                                    //calculate the remaining cost to guess how far away it is (estimate it: the hex steps, odd rows shifted right)
                                    int dq = (destination.X - destination.Y / 2) - (newFromX - newFromY / 2), dr = destination.Y - newFromY;
                                    // From column 0, row 0 to column 2, row 2: dq = 1 and dr = 2,
                                    // so 10 × (1 + 2 + 3) / 2 = 30, which is three steps.
                                    int costToDest = 10 * (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
                                    //add it to the list of open nodes
                                    _openList.Add(newFromNode);
                                    //mark it as an open node
                                    newFromNode.MarkAsOpen(currentNode, costFromStart, costToDest, distanceToTarget);
                                }   
                                //otherwise the node is already open...
                                else if (costFromStart < newFromNode.CostFromStart)
                                {
                                    //update the pathnode to reflect a better cost from the start, and it's parent
                                    newFromNode.UpdateOpenNode(currentNode, costFromStart, distanceToTarget);
                                }
                            }
                        } //end check for valid tile
                    } //end foreach adjacent tile
                } //end check for goal node evaluation                    
            }
            while (currentNode != targetNode);
            // Walks parents back from the destination. The loop stops before pushing the node with
            // no parent, which is the start.
            do
            {
                _path.Push(currentNode);
                currentNode = currentNode.Parent;
            } while (currentNode != null && currentNode.Parent != null);
            
            return true;
        }
        private void Reset()
        {
            _openList.Clear();
            _path.Clear();
            foreach (PathNode node in _pathMap)
                node.Reset();
        }

        /// <summary>
        /// True once every waypoint has been popped.
        /// </summary>
        public bool Complete
        {
            get { return _path.Count == 0; }
        }
        /// <summary>
        /// Pop throws InvalidOperationException on an empty stack, so check Complete first.
        /// </summary>
        public void GetNextWaypoint(out int x, out int y)
        {
            PathNode node = _path.Pop();
            x = node.X;
            y = node.Y;
        }
    }
}
