/*
 * Lists the two pulse states, on and off, internal to the assembly.
 */
namespace TD
{
    internal enum PulseState
    {
        On, Off
    }
}
