/*
 * Queues coloured, textured triangles in a fixed vertex array and draws them as one triangle list
 * through a caller-supplied effect wrapper. Begin clears the queue. DrawTriangle and DrawTriangles
 * append three vertices per triangle, and when the array is nearly full they call End then Begin
 * to flush. End sets blend, depth and cull state, runs each pass of the current technique over the
 * queued vertices, then clears the queue.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class CustomEffectTriangleBatch : IDisposable
    {
        /// <summary>
        /// Because flushing starts once the index reaches 509, at most 510 vertices (170 triangles)
        /// are drawn per flush.
        /// </summary>
        private const int _maxVertexCount = 512;

        private bool _isDisposed;
        private IEffectWrapper _effect;
        private GraphicsDevice _graphicsDevice;
        private VertexDeclaration _vertexDeclaration;
        private VertexPositionColorTexture[] _vertices;
        /// <summary>
        /// Both counters are reset together and advance together, so _currentIndex stays three
        /// times _triangleCount.
        /// </summary>
        private int _triangleCount;
        private int _currentIndex;

        private bool _alphaBlendEnable = true;
        private Blend _sourceBlend = Blend.SourceAlpha;
        private Blend _destinationBlend = Blend.InverseSourceAlpha;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public IEffectWrapper Effect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        public bool AlphaBlendEnable
        {
            get { return _alphaBlendEnable; }
            set { _alphaBlendEnable = value; }
        }

        public Blend SourceBlend
        {
            get { return _sourceBlend; }
            set { _sourceBlend = value; }
        }

        public Blend DestinationBlend
        {
            get { return _destinationBlend; }
            set { _destinationBlend = value; }
        }

        public CustomEffectTriangleBatch(Game game)
        {
            _graphicsDevice = GraphicsManager.Instance.GraphicsDevice;
            _vertexDeclaration = new VertexDeclaration(VertexPositionColorTexture.VertexDeclaration.GetVertexElements());
            _vertices = new VertexPositionColorTexture[_maxVertexCount];
        }

        /// <summary>
        /// Discards any queued triangles without drawing them, so call End first to keep them.
        /// </summary>
        public void Begin()
        {
            _currentIndex = 0;
            _triangleCount = 0;
        }

        public void End()
        {
            // With nothing queued, End returns before touching the device or the effect.
            if (_currentIndex == 0) return;

            _graphicsDevice.VertexDeclaration = _vertexDeclaration;

            // Render state is rewritten on every flush, overriding whatever other drawing set
            // before. Depth testing and culling are off, so triangles of either winding draw over
            // existing content.
            var renderState = _graphicsDevice.RenderState;
            renderState.AlphaBlendEnable = _alphaBlendEnable;
            renderState.DepthBufferEnable = false;
            renderState.SourceBlend = _sourceBlend;
            renderState.DestinationBlend = _destinationBlend;
            renderState.CullMode = CullMode.None;
            renderState.PointSpriteEnable = false;
            renderState.PointSizeMax = 64f;
            renderState.AlphaBlendOperation = BlendFunction.Add;
            renderState.AlphaTestEnable = false;
            renderState.AlphaFunction = CompareFunction.Always;
            renderState.DepthBufferWriteEnable = true;

            // Effect must be assigned before End runs with queued triangles.
            var effect = _effect.Effect;
            effect.Begin();

            // Each pass draws the same range: _triangleCount triangles read from vertex 0.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Begin();
                _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, _triangleCount);
                effect.CurrentTechnique.Passes[i].End();
            }

            effect.End();

            _currentIndex = 0;
            _triangleCount = 0;
        }

        public void DrawTriangle(ref VertexPositionColorTexture point1, ref VertexPositionColorTexture point2, ref VertexPositionColorTexture point3)
        {
            // At index 507 the triangle still fits and ends at 510. At 510 the queue is drawn and
            // reset first.
            if (_currentIndex >= _vertices.Length - 3)
            {
                End();
                Begin();
            }

            _vertices[_currentIndex++] = point1;
            _vertices[_currentIndex++] = point2;
            _vertices[_currentIndex++] = point3;

            _triangleCount++;
        }

        /// <summary>
        /// Works like repeated DrawTriangle calls, but each triangle struct is copied out of the
        /// array. A long array is drawn in 170-triangle flushes as it goes.
        /// </summary>
        public void DrawTriangles(VertexPositionColorTextureTriangle[] triangles)
        {
            for (int i = 0; i < triangles.Length; i++)
            {
                if (_currentIndex >= _vertices.Length - 3)
                {
                    End();
                    Begin();
                }

                VertexPositionColorTextureTriangle triangle = triangles[i];
                _vertices[_currentIndex++] = triangle.Point1;
                _vertices[_currentIndex++] = triangle.Point2;
                _vertices[_currentIndex++] = triangle.Point3;

                _triangleCount++;
            }
        }

        protected void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // The effect reference is only dropped, not disposed, since the wrapper comes from
                // outside through the Effect property.
                if (_effect != null)
                {
                    _effect = null;
                }
                if (_vertexDeclaration != null)
                {
                    _vertexDeclaration.Dispose();
                    _vertexDeclaration = null;
                }
            }

            // The guard above means repeat calls never dispose the vertex declaration twice.
            _isDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
