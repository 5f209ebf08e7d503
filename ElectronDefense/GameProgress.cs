/*
 * Lists game progress steps: building, creep start, defending and creep end.
 */
namespace TD
{
    public enum GameProgress
    {
        Building,
        CreepStart,
        Defending,
        CreepEnd
    }
}
