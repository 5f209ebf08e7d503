/*
 * Three texture size classes; Small is the enum default.
 */
namespace NortaZo.Graphics
{
    public enum TextureSize
    {
        Small,
        Medium,
        Large
    }
}
