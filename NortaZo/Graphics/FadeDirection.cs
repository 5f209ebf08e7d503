/*
 * Which way a timed fade runs; FadeIn is the enum default.
 */
namespace NortaZo.Graphics
{
    public enum FadeDirection
    {
        FadeIn,
        FadeOut
    }
}
