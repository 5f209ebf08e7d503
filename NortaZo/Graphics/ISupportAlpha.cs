/*
 * Lets callers set an effect's transparency without knowing its concrete type.
 */
namespace NortaZo.Graphics
{
    public interface ISupportAlpha
    {
        float Alpha { get; set; }
    }
}
