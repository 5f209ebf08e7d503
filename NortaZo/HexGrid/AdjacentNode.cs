/*
 * Column offset X, row offset Y and a move cost for one neighbouring hex cell.
 */
namespace NortaZo.HexGrid
{
    public struct AdjacentNode
    {
        public int X;
        public int Y;
        public int Cost;

        public AdjacentNode(int x, int y, int cost)
        {
            X = x;
            Y = y;
            Cost = cost;
        }
    }
}
