namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using NortaZo.Core;

    public class TriangleBatch : IDisposable
    {
        private const int MaxVertexCount = 512;

        private bool _isDisposed;
        private Game _game;
        private Camera _camera;
        private GraphicsDevice _graphicsDevice;
        private BasicEffect _effect;
        private VertexDeclaration _vertexDeclaration;
        private VertexPositionColor[] _vertices;
        private int _currentIndex;
        private int _triangleCount;

        public bool DepthBufferEnabled;
        private float _alpha = 1f;

        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public TriangleBatch(Game game, Camera camera)
        {
            _game = game;
            _camera = camera;

            _graphicsDevice = GraphicsManager.Instance.GraphicsDevice;
            if (_graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            _vertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexDeclaration.GetVertexElements());
            _vertices = new VertexPositionColor[MaxVertexCount];

            _effect = new BasicEffect(_graphicsDevice);
            _effect.VertexColorEnabled = true;
            _effect.TextureEnabled = false;
            _effect.LightingEnabled = false;
            _effect.World = Matrix.Identity;
            _effect.View = _camera.View;
            _effect.Projection = _camera.Projection;
            // Overwritten by Alpha on every End() before drawing, so this value never reaches a
            // draw.
            _effect.Alpha = 0.5f;
        }

        public void Begin()
        {
            // Only valid with nothing pending. _triangleCount is cleared by End(), not by Begin().
            if (_triangleCount != 0) throw new Exception("Must End() before Begin() again.");

            _currentIndex = 0;
            _triangleCount = 0;
        }

        public void DrawTriangle(ref Vector3 point1, ref Vector3 point2, ref Vector3 point3, ref Color color)
        {
            VertexPositionColor vertex1;
            vertex1.Position = point1;
            vertex1.Color = color;
            VertexPositionColor vertex2;
            vertex2.Position = point2;
            vertex2.Color = color;
            VertexPositionColor vertex3;
            vertex3.Position = point3;
            vertex3.Color = color;
            DrawTriangle(ref vertex1, ref vertex2, ref vertex3);
        }

        public void DrawTriangle(ref Vector3 point1, ref Vector3 point2, ref Vector3 point3,
                                 ref Color point1Color, ref Color point2Color, ref Color point3Color)
        {
            VertexPositionColor vertex1;
            vertex1.Position = point1;
            vertex1.Color = point1Color;
            VertexPositionColor vertex2;
            vertex2.Position = point2;
            vertex2.Color = point2Color;
            VertexPositionColor vertex3;
            vertex3.Position = point3;
            vertex3.Color = point3Color;
            DrawTriangle(ref vertex1, ref vertex2, ref vertex3);
        }

        public void DrawTriangle(ref VertexPositionColor point1, ref VertexPositionColor point2, ref VertexPositionColor point3)
        {
            VertexTriangle triangle;
            triangle.Point1 = point1;
            triangle.Point2 = point2;
            triangle.Point3 = point3;
            DrawTriangle(ref triangle);
        }

        public void DrawTriangle(ref VertexTriangle triangle)
        {
            // Flushes once 509 or more of the 512 slots are in use. The index moves in steps of 3,
            // so each draw call holds at most 170 triangles (510 vertices), and the triangle that
            // triggered the flush starts the next batch.
            if (_currentIndex >= _vertices.Length - 3)
            {
                // End() clears both counters, so the Begin() that follows passes its must-End
                // check.
                End();
                Begin();
            }

            _vertices[_currentIndex++] = triangle.Point1;
            _vertices[_currentIndex++] = triangle.Point2;
            _vertices[_currentIndex++] = triangle.Point3;

            _triangleCount++;
        }

        public void DrawQuad(ref Vector3 topLeft, ref Vector3 topRight, ref Vector3 bottomLeft, ref Vector3 bottomRight, ref Color color)
        {
            VertexPositionColor topLeftVertex;
            topLeftVertex.Position = topLeft;
            topLeftVertex.Color = color;
            VertexPositionColor topRightVertex;
            topRightVertex.Position = topRight;
            topRightVertex.Color = color;
            VertexPositionColor bottomLeftVertex;
            bottomLeftVertex.Position = bottomLeft;
            bottomLeftVertex.Color = color;
            VertexPositionColor bottomRightVertex;
            bottomRightVertex.Position = bottomRight;
            bottomRightVertex.Color = color;
            DrawQuad(ref topLeftVertex, ref topRightVertex, ref bottomLeftVertex, ref bottomRightVertex);
        }

        public void DrawQuad(ref Vector3 topLeft, ref Vector3 topRight, ref Vector3 bottomLeft, ref Vector3 bottomRight,
                             ref Color topLeftColor, ref Color topRightColor, ref Color bottomLeftColor, ref Color bottomRightColor)
        {
            VertexPositionColor topLeftVertex;
            topLeftVertex.Position = topLeft;
            topLeftVertex.Color = topLeftColor;
            VertexPositionColor topRightVertex;
            topRightVertex.Position = topRight;
            topRightVertex.Color = topRightColor;
            VertexPositionColor bottomLeftVertex;
            bottomLeftVertex.Position = bottomLeft;
            bottomLeftVertex.Color = bottomLeftColor;
            VertexPositionColor bottomRightVertex;
            bottomRightVertex.Position = bottomRight;
            bottomRightVertex.Color = bottomRightColor;
            DrawQuad(ref topLeftVertex, ref topRightVertex, ref bottomLeftVertex, ref bottomRightVertex);
        }

        public void DrawQuad(ref VertexPositionColor topLeft, ref VertexPositionColor topRight, ref VertexPositionColor bottomLeft, ref VertexPositionColor bottomRight)
        {
            // Splits the quad along the topRight–bottomLeft diagonal: (TL, TR, BL) and (TR, BL,
            // BR).
            DrawTriangle(ref topLeft, ref topRight, ref bottomLeft);
            DrawTriangle(ref topRight, ref bottomLeft, ref bottomRight);
        }

        public void DrawLine(ref Vector3 startPoint, ref Vector3 endPoint, float thickness, ref Color color)
        {
            Vector3 direction;
            // Runs from end to start. The sign does not matter because the offset is applied to
            // both sides.
            Vector3.Subtract(ref startPoint, ref endPoint, out direction);
            direction.Normalize();

            Vector3 normalDirection;
            Vector3 zUnit = Vector3.UnitZ;
            // Crossing with +Z gives the perpendicular within the XY plane, so lines are meant to
            // lie in that plane. A segment parallel to Z has no perpendicular here.
            Vector3.Cross(ref direction, ref zUnit, out normalDirection);
            normalDirection.Normalize();
            // thickness is the offset to each side, so the band is 2 × thickness wide. For
            // example, thickness 1.5 gives 3 units.
            Vector3.Multiply(ref normalDirection, thickness, out normalDirection);

            Vector3 startTop;
            Vector3.Add(ref startPoint, ref normalDirection, out startTop);
            Vector3 startBottom;
            Vector3.Subtract(ref startPoint, ref normalDirection, out startBottom);
            Vector3 endTop;
            Vector3.Add(ref endPoint, ref normalDirection, out endTop);
            Vector3 endBottom;
            Vector3.Subtract(ref endPoint, ref normalDirection, out endBottom);

            // This argument order puts the split diagonal from startBottom to endTop, so the two
            // triangles cover the band.
            DrawQuad(ref startTop, ref startBottom, ref endTop, ref endBottom, ref color);
        }

        /// <summary>
        /// n points give n - 1 segments, and fewer than two points draw nothing. The polyline is
        /// left open.
        /// </summary>
        public void DrawLines(Vector3[] points, float thickness, ref Color color)
        {
            Vector3 prevPoint = Vector3.Zero;
            for (int i = 0; i < points.Length; i++)
            {
                if (i == 0)
                {
                    prevPoint = points[i];
                    continue;
                }
                DrawLine(ref prevPoint, ref points[i], thickness, ref color);
                prevPoint = points[i];
            }
        }

        public void DrawPolygonOutline(ref VectorPolygon polygon, float thickness, ref Color color)
        {
            // Overwrites WorldPoints with Points flattened to Z = 0. WorldPoints must be at least
            // as long as Points, as the VectorPolygon constructor makes them.
            for (int i = 0; i < polygon.Points.Length; i++)
            {
                polygon.WorldPoints[i].X = polygon.Points[i].X;
                polygon.WorldPoints[i].Y = polygon.Points[i].Y;
                polygon.WorldPoints[i].Z = 0f;
            }

            DrawPolygonOutline(polygon.WorldPoints, thickness, ref color);
        }

        public void DrawPolygonOutline(Vector3[] points, float thickness, ref Color color)
        {
            // Starting from the last point closes the outline, so n points give n segments
            // including last-to-first. An empty array throws here.
            Vector3 prevPoint = points[points.Length - 1];
            for (int i = 0; i < points.Length; i++)
            {
                DrawLine(ref prevPoint, ref points[i], thickness, ref color);
                prevPoint = points[i];
            }
        }

        //Draws a circle out of a precreated VectorPolygon.
        public void DrawCircle(ref VectorPolygon circle, ref Vector3 center, float radius, ref Color color)
        {
            // Reads and overwrites WorldPoints only; Points is ignored. X takes the sine, so
            // angles run from +Y toward +X.
            float segment = MathHelper.Pi * 2f / circle.WorldPoints.Length;
            for (int i = 0; i < circle.WorldPoints.Length; i++)
            {
                // Rounding to 4 decimals snaps tiny results such as Math.Sin(Math.PI) to 0, so
                // points on the axes land exactly on them.
                circle.WorldPoints[i].X = center.X + radius * (float)Math.Round(Math.Sin(segment * i), 4);
                circle.WorldPoints[i].Y = center.Y + radius * (float)Math.Round(Math.Cos(segment * i), 4);
                circle.WorldPoints[i].Z = 0f;
            }

            // Builds a triangle fan around center, and the last triangle wraps to point 0 to close
            // it. n segments queue n triangles.
            for (int i = 0; i < circle.WorldPoints.Length; i++)
            {
                if (i < circle.WorldPoints.Length - 1)
                {
                    DrawTriangle(ref center, ref circle.WorldPoints[i], ref circle.WorldPoints[i + 1], ref color);
                }
                else
                {
                    DrawTriangle(ref center, ref circle.WorldPoints[i], ref circle.WorldPoints[0], ref color);
                }
            }
        }

        /// <summary>
        /// Draws the same fan as the VectorPolygon overload but allocates a new vertex array on
        /// every call.
        /// </summary>
        public void DrawCircle(ref Vector3 center, float radius, int segments, ref Color color)
        {
            Vector3[] vertices = new Vector3[segments];
            float segment = MathHelper.Pi * 2f / vertices.Length;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].X = center.X + radius * (float)Math.Round(Math.Sin(segment * i), 4);
                vertices[i].Y = center.Y + radius * (float)Math.Round(Math.Cos(segment * i), 4);
                vertices[i].Z = 0f;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                if (i < vertices.Length - 1)
                {
                    DrawTriangle(ref center, ref vertices[i], ref vertices[i + 1], ref color);
                }
                else
                {
                    DrawTriangle(ref center, ref vertices[i], ref vertices[0], ref color);
                }
            }
        }

        public void DrawStar(ref Vector3 center, float outerRadius, float innerRadius, int segments, ref Color innerColor, ref Color outerColor)
        {
            // Rounded up to even so that outer and inner points alternate all the way round,
            // including across the wrap. For example, 5 becomes 6, a three-pointed star.
            if (segments % 2 != 0)
            {
                segments += 1;
            }
            Vector3[] vertices = new Vector3[segments];
            float outerSegment = MathHelper.Pi * 2f / vertices.Length;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Even indices sit on the outer radius, starting with the point along +Y.
                float radius = (i % 2 == 0) ? outerRadius : innerRadius;
                    
                vertices[i].X = center.X + radius * (float)Math.Round(Math.Sin(outerSegment * i), 4);
                vertices[i].Y = center.Y + radius * (float)Math.Round(Math.Cos(outerSegment * i), 4);
                vertices[i].Z = 0f;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                if (i < vertices.Length - 1)
                {
                    // The center takes innerColor and both rim points take outerColor, so the
                    // color blends from the middle outward.
                    DrawTriangle(ref center, ref vertices[i], ref vertices[i + 1], ref innerColor, ref outerColor, ref outerColor);
                }
                else
                {
                    DrawTriangle(ref center, ref vertices[i], ref vertices[0], ref innerColor, ref outerColor, ref outerColor);
                }
            }
        }

        //Draws a hexagon, starting at startingAngle, at specified radius.
        public void DrawHexagon(ref Vector3 center, float radius, float startingAngle, ref Color innerColor)
        {
            DrawHexagon(ref center, radius, startingAngle, ref innerColor, ref innerColor);
        }

        //Draws a hexagon, starting at startingAngle, at specified radius.
        public void DrawHexagon(ref Vector3 center, float radius, float startingAngle, ref Color innerColor, ref Color outerColor)
        {
            // startingAngle is given in degrees, so 30 becomes π/6.
            startingAngle = MathHelper.Pi * startingAngle / 180f;

            Vector3[] vertices = new Vector3[6];
            float segment = MathHelper.Pi * 2f / 6f;
            for (int i = 0; i < 6; i++)
            {
                // Measured from +Y toward +X, unlike VectorPolygon.CreateHexagon which starts at
                // +X, so the same startingAngle orients the two hexagons differently.
                vertices[i].X = center.X + radius * (float)Math.Round(Math.Sin(startingAngle + (segment * i)), 4);
                vertices[i].Y = center.Y + radius * (float)Math.Round(Math.Cos(startingAngle + (segment * i)), 4);
                vertices[i].Z = 0f;
            }

            for (int i = 0; i < 6; i++)
            {
                if (i < vertices.Length - 1)
                {
                    DrawTriangle(ref center, ref vertices[i], ref vertices[i + 1], ref innerColor, ref outerColor, ref outerColor);
                }
                else
                {
                    DrawTriangle(ref center, ref vertices[i], ref vertices[0], ref innerColor, ref outerColor, ref outerColor);
                }
            }
        }

        public void DrawHexagon(ref Vector3 center, Vector2[] points, ref Color innerColor)
        {
            DrawHexagon(ref center, points, ref innerColor, ref innerColor);
        }

        public void DrawHexagon(ref Vector3 center, Vector2[] points, ref Color innerColor, ref Color outerColor)
        {
            // Fewer than six points draw nothing, and points past the sixth are ignored. Points
            // are absolute XY positions, not offsets from center.
            if (points.Length >= 6)
            {
                Vector3[] vertices = new Vector3[6];
                for (int i = 0; i < 6; i++)
                {
                    vertices[i].X = points[i].X;
                    vertices[i].Y = points[i].Y;
                    vertices[i].Z = 0f;
                }

                for (int i = 0; i < 6; i++)
                {
                    if (i < vertices.Length - 1)
                    {
                        DrawTriangle(ref center, ref vertices[i], ref vertices[i + 1], ref innerColor, ref outerColor, ref outerColor);
                    }
                    else
                    {
                        DrawTriangle(ref center, ref vertices[i], ref vertices[0], ref innerColor, ref outerColor, ref outerColor);
                    }
                }
            }
        }

        public void End()
        {
            // With nothing queued, no render state is touched and no draw is issued.
            if (_currentIndex == 0) return;

            // Render state is set again on every flush because the device is shared. Blending is
            // source-alpha over inverse-source-alpha.
            var renderState = _graphicsDevice.RenderState;
            _graphicsDevice.VertexDeclaration = _vertexDeclaration;

            renderState.AlphaBlendEnable = true;
            renderState.DepthBufferEnable = DepthBufferEnabled;
            renderState.SourceBlend = Blend.SourceAlpha;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
            // Culling is off because DrawQuad emits its two triangles with opposite winding. With
            // culling on, half of every quad and line could vanish.
            renderState.CullMode = CullMode.None;
            renderState.PointSpriteEnable = false;
            renderState.PointSizeMax = 64f;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.AlphaTestEnable = false;
            renderState.AlphaFunction = CompareFunction.Always;
            renderState.DepthBufferWriteEnable = true;

            _effect.Begin();
            // Alpha and View are applied on every flush, so changes to Alpha or the camera view
            // show at the next End(). Projection is set only in the constructor.
            _effect.Alpha = _alpha;
            _effect.View = _camera.View;

            for (int i = 0; i < _effect.CurrentTechnique.Passes.Count; i++)
            {
                _effect.CurrentTechnique.Passes[i].Begin();
                    // The whole queue is drawn once per effect pass. _triangleCount is the
                    // TriangleList primitive count, a third of _currentIndex.
                    _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, _triangleCount);
                _effect.CurrentTechnique.Passes[i].End();
            }

            _effect.End();

            // The counters are reset only after every pass has drawn the queued vertices.
            _currentIndex = 0;
            _triangleCount = 0;
        }

        protected void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only the effect and declaration created here are released. The device comes from
                // GraphicsManager and is not disposed here.
                if (_effect != null)
                {
                    _effect.Dispose();
                    _effect = null;
                }
                if (_vertexDeclaration != null)
                {
                    _vertexDeclaration.Dispose();
                    _vertexDeclaration = null;
                }
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
