/*
 * Lists build tile kinds: grid, spawn, exit, no-build, teleport and empty.
 */
namespace TD
{
    public enum BuildTileType
    {
        Grid, Spawn, Exit, NoBuild, Teleport, Empty
    }
}
