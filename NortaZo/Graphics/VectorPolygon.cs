/*
 * A struct holding a polygon's 2D points together with a world-space array of the same length. The
 * static builders fill in a regular hexagon or circle. They reuse the existing arrays when the
 * length already fits and otherwise replace the whole polygon. Every trigonometric value is
 * rounded to four decimals, so for example cos 90° becomes exactly 0 instead of a tiny residue.
 * The builders here fill only Points; WorldPoints is only allocated.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;

    public struct VectorPolygon
    {
        #region Fields (2)

        Vector2[] _points;
        Vector3[] _worldPoints;

        #endregion Fields

        #region Properties (2)

        public Vector2[] Points
        {
            get { return _points; }
        }

        public Vector3[] WorldPoints
        {
            get { return _worldPoints; }
        }

        #endregion Properties

        public static void CreateHexagon(ref Vector2 center, float radius,
            float startingAngle, ref VectorPolygon hex)
        {
            // A default struct has null arrays, so it is replaced here, and so is a polygon of any
            // other length.
            if (hex.Points == null || hex.Points.GetLength(0) != 6)
            {
                hex = new VectorPolygon(6);
            }

            // Converts the starting angle from degrees to radians, so 30 becomes π/6.
            startingAngle = MathHelper.Pi*startingAngle/180f;

            // Six steps of π/3 (60°) each go once around the circle.
            var angleStep = MathHelper.Pi/3f;

            for (int i = 0; i < 6; i++)
            {
                // For center (0, 0), radius 10 and starting angle 0, the vertex at i = 1 lands at
                // (5, 8.66).
                hex.Points[i].X = center.X +
                    radius * (float)Math.Round(Math.Cos(startingAngle + (angleStep * i)), 4);
                hex.Points[i].Y = center.Y +
                    radius * (float)Math.Round(Math.Sin(startingAngle + (angleStep * i)), 4);
            }
        }

        public static void CreateCircle(ref Vector3 center, float radius,
            int segments, ref VectorPolygon circle)
        {
            // The Z coordinate is dropped, and the circle is built in the XY plane.
            Vector2 newCenter;
            newCenter.X = center.X;
            newCenter.Y = center.Y;

            CreateCircle(ref newCenter, radius, segments, ref circle);
        }

        public static void CreateCircle(ref Vector2 center, float radius,
            int segments, ref VectorPolygon circle)
        {
            // The arrays are reused only when their length equals the segment count; otherwise a
            // new polygon replaces the one passed in.
            if (circle.Points == null || circle.Points.GetLength(0) != segments)
            {
                circle = new VectorPolygon(segments);
            }

            // Four segments give a step of π/2.
            var angleStep = MathHelper.TwoPi / segments;

            for (int i = 0; i <= segments - 1; i++)
            {
                // Sine drives X and cosine drives Y, so the first point is at (center.X, center.Y
                // + radius). With radius 2 and four segments around the origin, the points are (0,
                // 2), (2, 0), (0, -2) and (-2, 0).
                circle.Points[i].X = center.X + 
                    radius * (float)Math.Round(Math.Sin(angleStep * i), 4);
                circle.Points[i].Y = center.Y + 
                    radius * (float)Math.Round(Math.Cos(angleStep * i), 4);
            }
        }

        /// <summary>
        /// Both arrays get the same length and start as zero vectors.
        /// </summary>
        public VectorPolygon(int numSegments)
        {
            _points = new Vector2[numSegments];
            _worldPoints = new Vector3[numSegments];
        }
    }
}
