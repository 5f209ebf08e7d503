/*
 * Lets callers read and set one colour on any effect.
 */
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public interface ISupportColor
    {
        Color Color { get; set; }
    }
}
