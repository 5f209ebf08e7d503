/*
 * Lists fade states: off, fading in, on and fading out.
 */
namespace TD
{
    public enum FadeState
    {
        Off,
        FadingIn,
        On,
        FadingOut
    }
}
