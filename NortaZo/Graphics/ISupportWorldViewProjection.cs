using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    /// <summary>
    /// Effect supports WorldViewProjection property
    /// </summary>
    public interface ISupportWorldViewProjection
    {
        /// <summary>
        /// World is passed by reference, so the 64-byte Matrix struct is not copied.
        /// </summary>
        void Update(ref Microsoft.Xna.Framework.Matrix world, Camera camera);
    }
}
