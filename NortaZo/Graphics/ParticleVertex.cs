/*
 * Vertex layout for the particle shader: a position, a velocity, a random color value and a time,
 * packed into 32 bytes in field order.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NortaZo.Graphics
{
    [StructLayout(LayoutKind.Sequential)]
    /// <summary>
    /// Custom vertex structure for drawing particles.
    /// </summary>
    struct ParticleVertex
    {
        public Vector3 Position;
        /// <summary>
        /// The element table declares this field with the Normal usage. Time is declared as a
        /// texture coordinate, so the shader reads both under those semantics.
        /// </summary>
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Must equal the last element's offset plus its size: 12 + 12 + 4 + 4 = 32.
        /// </summary>
        public const int SizeInBytes = 32;


        // Describe the layout of this vertex structure.
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal,   0),
            new VertexElement(24, VertexElementFormat.Color,   VertexElementUsage.Color,    0),
            new VertexElement(28, VertexElementFormat.Single,  VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
