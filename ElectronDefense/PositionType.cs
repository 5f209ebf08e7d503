/*
 * Lists position types: absolute or relative.
 */
namespace TD
{
    public enum PositionType
    {
        Absolute,
        Relative
    }
}
