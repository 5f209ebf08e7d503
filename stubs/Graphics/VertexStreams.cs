// Stands in for XNA 3.1's GraphicsDevice.VertexDeclaration, GraphicsDevice.Vertices[i].SetSource and
// VertexPositionColor.SizeInBytes; MonoGame takes the declaration from the vertex type and binds with SetVertexBuffer.
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class VertexStreamCollection
    {
        readonly GraphicsDevice _device;

        internal VertexStreamCollection(GraphicsDevice device)
        {
            _device = device;
        }

        public VertexStream this[int index]
        {
            get { return new VertexStream(_device); }
        }
    }

    public sealed class VertexStream
    {
        readonly GraphicsDevice _device;

        internal VertexStream(GraphicsDevice device)
        {
            _device = device;
        }

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            _device.SetVertexBuffer(vertexBuffer, offsetInBytes / vertexStride);
        }
    }

    public static class VertexStreamExtensions
    {
        extension(GraphicsDevice device)
        {
            /// <summary>MonoGame reads the declaration from the vertex buffer or IVertexType, so setting it changes nothing.</summary>
            public VertexDeclaration VertexDeclaration
            {
                set { }
            }

            public VertexStreamCollection Vertices
            {
                get { return new VertexStreamCollection(device); }
            }
        }

        extension(VertexPositionColor)
        {
            public static int SizeInBytes
            {
                get { return VertexPositionColor.VertexDeclaration.VertexStride; }
            }
        }
    }
}
