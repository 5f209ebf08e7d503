/*
 * Holds one triangle as three untextured VertexPositionColor corners in public, directly writable
 * fields.
 */
namespace NortaZo.Graphics
{
    using Microsoft.Xna.Framework.Graphics;

    public struct VertexTriangle
    {
        public VertexPositionColor Point1;
        public VertexPositionColor Point2;
        public VertexPositionColor Point3;

        /// <summary>
        /// Corners are stored in argument order.
        /// </summary>
        public VertexTriangle(VertexPositionColor point1, VertexPositionColor point2, VertexPositionColor point3)
        {
            this.Point1 = point1;
            this.Point2 = point2;
            this.Point3 = point3;
        }
    }
}
