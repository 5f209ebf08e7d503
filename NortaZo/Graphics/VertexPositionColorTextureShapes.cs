using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public static class VertexPositionColorTextureShapes
    {
        /// <summary>
        /// Fans the polygon's points around its center into one triangle per edge.
        /// Wedge maps the whole texture onto each triangle (center at the top middle, the edge along the bottom);
        /// Round maps the texture once over the polygon's bounding circle.
        /// </summary>
        public static void CreatePolygon(ref Vector3 center, Vector2[] points, TextureCoordType type,
            ref VertexPositionColorTextureTriangle[] triangles)
        {
            int count = points.Length;
            // An array of the right length is reused and overwritten in place.
            if (triangles == null || triangles.Length != count)
            {
                triangles = new VertexPositionColorTextureTriangle[count];
            }

            float radius = 0.0F;
            for (int i = 0; i < count; i++)
            {
                // Uses the largest distance from center, so Round coordinates stay within 0–1. If
                // every point sits on the center, the radius is 0 and RoundCoord divides by zero.
                radius = Math.Max(radius, Vector2.Distance(points[i], new Vector2(center.X, center.Y)));
            }

            for (int i = 0; i < count; i++)
            {
                Vector2 p1 = points[i];
                Vector2 p2 = points[(i + 1) % count];
                triangles[i].Point1 = new VertexPositionColorTexture(center, Color.White,
                    type == TextureCoordType.Round ? new Vector2(0.5F, 0.5F) : new Vector2(0.5F, 0.0F));
                triangles[i].Point2 = new VertexPositionColorTexture(new Vector3(p1, center.Z), Color.White,
                    type == TextureCoordType.Round ? RoundCoord(ref center, ref p1, radius) : new Vector2(0.0F, 1.0F));
                triangles[i].Point3 = new VertexPositionColorTexture(new Vector3(p2, center.Z), Color.White,
                    type == TextureCoordType.Round ? RoundCoord(ref center, ref p2, radius) : new Vector2(1.0F, 1.0F));
            }
        }

        static Vector2 RoundCoord(ref Vector3 center, ref Vector2 point, float radius)
        {
            // V is flipped because it grows downward while world Y grows upward. A point at center
            // + (radius, 0) maps to (1, 0.5), and one at center + (0, radius) maps to (0.5, 0).
            return new Vector2(0.5F + (point.X - center.X) / (2.0F * radius), 0.5F - (point.Y - center.Y) / (2.0F * radius));
        }
    }
}
