/*
 * Lists creep states, covering spawning, escaping, destroying, three teleport stages and
 * exploding.
 */
namespace TD
{
    public enum CreepState
    {
        Spawning,
        Alive,
        Escaping,
        Escaped,
        Destroying,
        Destroyed,
        TeleportingOut,
        TeleportingHold,
        TeleportingIn,
        Exploding,
        Exploded
    }
}
