/*
 * Transition phases of a screen; ScreenManager skips drawing Hidden ones.
 */
namespace NortaZo.Graphics
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
