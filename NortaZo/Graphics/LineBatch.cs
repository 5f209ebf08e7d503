/*
 * Collects coloured line segments and draws them with a BasicEffect; VertexLine pairs the two
 * endpoint vertices of one segment. Between Begin and End, the DrawLine overloads and DrawPolygon
 * copy endpoints into a fixed 512-entry vertex array and flush through End and Begin when it is
 * nearly full. End sets alpha-blended, depth-tested render state, refreshes the view from the
 * camera, draws all pending segments as one line list and resets the counters. The device comes
 * from the GraphicsManager singleton, which must already have one when a LineBatch is constructed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    public struct VertexLine
    {
        public VertexLine(VertexPositionColor start, VertexPositionColor end)
        {
            Start = start;
            End = end;
        }

        public VertexPositionColor Start;
        public VertexPositionColor End;
    }

    public class LineBatch
    {
        private bool _isDisposed;
        private Game _game;
        private Camera _camera;
        /// <summary>
        /// Capacity in vertices; because the flush check keeps two slots free, at most 510 vertices
        /// (255 lines) go into one draw call.
        /// </summary>
        const int maxVertexCount = 512;

        private GraphicsDevice graphicsDevice;
        private BasicEffect _effect;
        private VertexDeclaration _vertexDeclaration;
        private VertexPositionColor[] vertices;

        public BasicEffect Effect
        {
            get
            {
                return _effect;
            }
            set
            {
                _effect = value;
            }
        }

        /// <summary>
        /// Next free slot in vertices; always twice lineCount, because each segment adds exactly
        /// two vertices and both counters are reset together.
        /// </summary>
        int currentIndex = 0;
        int lineCount = 0;

        public LineBatch(Game game, Camera camera)
        {
            _game = game;
            _camera = camera;

            // The camera is passed in, but the device is read from the singleton; a null device
            // raises ArgumentNullException.
            GraphicsDevice graphicsDevice = GraphicsManager.Instance.GraphicsDevice;
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            // Vertex colours are on and texturing and lighting are off, so each line takes its
            // endpoint colours, blended along the segment.
            _effect = new BasicEffect(graphicsDevice);

            _effect.VertexColorEnabled = true;
            _effect.TextureEnabled = false;
            _effect.LightingEnabled = false;
            _effect.World = Matrix.Identity;
            // View is refreshed on every End, but Projection keeps this value until SetProjection
            // is called.
            _effect.View = _camera.View;
            _effect.Projection = camera.Projection;
            _vertexDeclaration = new VertexDeclaration(VertexPositionColor.VertexDeclaration.GetVertexElements());
            vertices = new VertexPositionColor[maxVertexCount];
        }

        /// <summary>
        /// Has no effect after Dispose has cleared the effect.
        /// </summary>
        public void SetProjection(ref Matrix projection)
        {
            if (_effect != null)
            {
                _effect.Projection = projection;
            }
        }

        /// <summary>
        /// Begins rendering lines.  You cannot call DrawLine before Begin.  This must be called before DrawLine.
        /// </summary>
        public void Begin()
        {
            // Throws if lines are still pending; calling Begin twice with nothing drawn in between
            // is allowed.
            if (lineCount != 0) throw new Exception("Must End() before Begin() again.");
            currentIndex = 0;
            lineCount = 0;
        }


        /// <summary>
        /// The Vector2 overloads place the line in the Z = 0 plane; every overload ends in the
        /// VertexPositionColor version, which does the buffering.
        /// </summary>
        public void DrawLine(ref Vector2 start, ref Vector2 end, ref Color color)
        {
            VertexPositionColor vpc1 = new VertexPositionColor();
            vpc1.Position.X = start.X;
            vpc1.Position.Y = start.Y;
            vpc1.Position.Z = 0.0F;
            vpc1.Color = color;
            VertexPositionColor vpc2 = new VertexPositionColor();
            vpc2.Position.X = end.X;
            vpc2.Position.Y = end.Y;
            vpc2.Position.Z = 0.0F;
            vpc2.Color = color;
            DrawLine(ref vpc1, ref vpc2);
        }

        public void DrawLine(ref Vector2 start, ref Vector2 end, ref Color startColor, ref Color endColor)
        {
            VertexPositionColor vpc1 = new VertexPositionColor();
            vpc1.Position.X = start.X;
            vpc1.Position.Y = start.Y;
            vpc1.Position.Z = 0.0F;
            vpc1.Color = startColor;
            VertexPositionColor vpc2 = new VertexPositionColor();
            vpc2.Position.X = end.X;
            vpc2.Position.Y = end.Y;
            vpc2.Position.Z = 0.0F;
            vpc2.Color = endColor;
            DrawLine(ref vpc1, ref vpc2);
        }

        public void DrawLine(ref Vector3 start, ref Vector3 end, ref Color color)
        {
            VertexPositionColor vpc1 = new VertexPositionColor();
            vpc1.Position.X = start.X;
            vpc1.Position.Y = start.Y;
            vpc1.Position.Z = start.Z;
            vpc1.Color = color;
            VertexPositionColor vpc2 = new VertexPositionColor();
            vpc2.Position.X = end.X;
            vpc2.Position.Y = end.Y;
            vpc2.Position.Z = end.Z;
            vpc2.Color = color;
            DrawLine(ref vpc1, ref vpc2);
        }

        public void DrawLine(ref Vector3 start, ref Vector3 end, ref Color startColor, ref Color endColor)
        {
            VertexPositionColor vpc1 = new VertexPositionColor();
            vpc1.Position.X = start.X;
            vpc1.Position.Y = start.Y;
            vpc1.Position.Z = start.Z;
            vpc1.Color = startColor;
            VertexPositionColor vpc2 = new VertexPositionColor();
            vpc2.Position.X = end.X;
            vpc2.Position.Y = end.Y;
            vpc2.Position.Z = end.Z;
            vpc2.Color = endColor;
            DrawLine(ref vpc1, ref vpc2);
        }

        public void DrawLine(ref VertexLine line)
        {
            // Passes the struct's fields by reference, so the vertices are read straight from the
            // caller's VertexLine.
            DrawLine(ref line.Start, ref line.End);
        }

        public void DrawLine(ref VertexPositionColor start, ref VertexPositionColor end)
        {
            // Flushes before writing when two or fewer slots remain, so the two writes below never
            // run past the array; a long batch is therefore drawn in several calls.
            if (currentIndex >= vertices.Length - 2)
            {
                // Ran out of space, flush & start over
                End();
                Begin();
            }
            vertices[currentIndex++] = start;
            vertices[currentIndex++] = end;
            lineCount++;
        }



        public void DrawPolygon(ref VectorPolygon polygon, ref Color color)
        {
            DrawPolygon(ref polygon, ref color, false);
        }
        /// <summary>
        /// Draws an edge from each visited point to the next one, wrapping the last point back to
        /// the first so the outline closes. Dashed visits every second point: with five points it
        /// draws edges 0-1, 2-3 and 4-0. An empty polygon draws nothing.
        /// </summary>
        public void DrawPolygon(ref VectorPolygon polygon, ref Color color, bool dashed)
        {
            int increment = dashed ? 2 : 1;
            for (int index = 0; index < polygon.Points.Length; index += increment)
            {
                if (currentIndex >= vertices.Length - 2)
                {
                    // Ran out of space, flush & start over
                    End();
                    Begin();
                }
                // Writes the vertices in place instead of calling DrawLine, using the same
                // capacity check.
                vertices[currentIndex].Position.X = polygon.Points[index % polygon.Points.Length].X;
                vertices[currentIndex].Position.Y = polygon.Points[index % polygon.Points.Length].Y;
                vertices[currentIndex].Position.Z = 0.0F;
                vertices[currentIndex++].Color = color;
                vertices[currentIndex].Position.X = polygon.Points[(index + 1) % polygon.Points.Length].X;
                vertices[currentIndex].Position.Y = polygon.Points[(index + 1) % polygon.Points.Length].Y;
                vertices[currentIndex].Position.Z = 0.0F;
                vertices[currentIndex++].Color = color;
                lineCount++;
            }
        }
        /// <summary>
        /// Ends the rendering of lines.  This must be called after you are done drawing lines and before any rendering is performed.
        /// </summary>
        public void End()
        {
            // With nothing pending, returns without touching render state or the effect.
            if (currentIndex == 0)
                return;

            // current device state
            RenderState rs = GraphicsManager.Instance.GraphicsDevice.RenderState;

            // setup line renderer state
            graphicsDevice.VertexDeclaration = _vertexDeclaration;

            // Standard alpha blending: the source colour weighted by its alpha, plus what is
            // already drawn weighted by the inverse alpha.
            rs.AlphaBlendEnable = true;
            rs.DepthBufferEnable = true; // depth tested against z-buffer
            rs.DestinationBlend = Blend.InverseSourceAlpha;
            rs.SourceBlend = Blend.SourceAlpha;
            rs.CullMode = CullMode.CullCounterClockwiseFace;
            rs.PointSpriteEnable = false;
            rs.PointSizeMax = 64.0f;
            rs.AlphaBlendOperation = BlendFunction.Add;
            rs.AlphaTestEnable = false;
            rs.AlphaFunction = CompareFunction.Always;
            // Lines both test against and write to the depth buffer, so they can hide other
            // geometry or be hidden by it.
            rs.DepthBufferWriteEnable = true; // update the z-buffer with the pixel depth

            _effect.Begin();

            // Picks up any camera movement since the last flush.
            _effect.View = _camera.View;

            for (int i = 0; i < _effect.CurrentTechnique.Passes.Count; ++i)
            {
                _effect.CurrentTechnique.Passes[i].Begin();

                // Draws lineCount primitives from the start of the array; a line list uses two
                // vertices per primitive.
                graphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, lineCount);

                _effect.CurrentTechnique.Passes[i].End();
            }
            _effect.End();

            // Resets the counters so the next DrawLine starts at slot zero and a following Begin
            // does not throw.
            currentIndex = 0;
            lineCount = 0;
        }

        #region IDispose Members

        /// <summary>
        /// Free all resources owned by object.
        /// </summary>
        protected void Dispose(bool all)
        {
            // The guard releases the effect and vertex declaration only once; after this,
            // SetProjection does nothing.
            if (!_isDisposed)
            {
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

        /// <summary>
        /// Object is being explicitly Disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // let finalizer know no cleanup required
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
