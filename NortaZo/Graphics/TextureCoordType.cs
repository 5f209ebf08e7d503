/*
 * Two ways to lay out texture coordinates; Wedge is the enum default.
 */
namespace NortaZo.Graphics
{
    public enum TextureCoordType
    {
        Wedge,
        Round
    }
}
