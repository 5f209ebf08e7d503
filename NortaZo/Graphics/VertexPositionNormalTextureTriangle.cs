/*
 * Groups three position-normal-texture vertices into one triangle value. The ref parameters are
 * only read, and each vertex is copied into its own field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public struct VertexPositionNormalTextureTriangle
    {
        public VertexPositionNormalTexture Point1;
        public VertexPositionNormalTexture Point2;
        public VertexPositionNormalTexture Point3;

        public VertexPositionNormalTextureTriangle(ref VertexPositionNormalTexture point1, ref VertexPositionNormalTexture point2,
            ref VertexPositionNormalTexture point3)
        {
            Point1 = point1;
            Point2 = point2;
            Point3 = point3;
        }
    }
}
