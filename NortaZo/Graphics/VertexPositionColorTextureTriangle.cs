/*
 * Groups three position-color-texture vertices into one triangle value. The constructor only reads
 * its ref parameters and copies each vertex into its own field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public struct VertexPositionColorTextureTriangle
    {
        public VertexPositionColorTexture Point1;
        public VertexPositionColorTexture Point2;
        public VertexPositionColorTexture Point3;

        public VertexPositionColorTextureTriangle(ref VertexPositionColorTexture point1, ref VertexPositionColorTexture point2,
            ref VertexPositionColorTexture point3)
        {
            Point1 = point1;
            Point2 = point2;
            Point3 = point3;
        }
    }
}
