// Stands in for XNA 3.1's ResolveTexture2D/ResolveBackBuffer, DepthStencilBuffer/GraphicsDevice.DepthStencilBuffer,
// SetRenderTarget(int, RenderTarget2D) and RenderTarget2D.GetTexture(). In MonoGame a render target is a texture and
// owns its own depth buffer.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A texture that receives a copy of the back buffer.</summary>
    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels != 1, format)
        {
        }

        /// <summary>MonoGame keeps a texture's contents, so they are never lost.</summary>
        public bool IsContentLost
        {
            get { return false; }
        }
    }

    /// <summary>Describes a depth buffer; MonoGame attaches depth buffers to render targets, so this holds no surface.</summary>
    public class DepthStencilBuffer : System.IDisposable
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
            Format = format;
        }

        public DepthFormat Format { get; }

        public bool IsContentLost
        {
            get { return false; }
        }

        public void Dispose()
        {
        }
    }

    public static class RenderTargetExtensions
    {
        static readonly ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer> _depthBuffers = new ConditionalWeakTable<GraphicsDevice, DepthStencilBuffer>();

        extension(GraphicsDevice device)
        {
            /// <summary>Copies the back buffer into the texture (a synchronous read back).</summary>
            public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
            {
                var data = new Color[resolveTarget.Width * resolveTarget.Height];
                device.GetBackBufferData(data);
                resolveTarget.SetData(data);
            }

            public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
            {
                device.SetRenderTarget(renderTarget);
            }

            public DepthStencilBuffer DepthStencilBuffer
            {
                get
                {
                    return _depthBuffers.GetValue(device, d => new DepthStencilBuffer(d,
                        d.PresentationParameters.BackBufferWidth, d.PresentationParameters.BackBufferHeight,
                        d.PresentationParameters.DepthStencilFormat));
                }
                set { _depthBuffers.AddOrUpdate(device, value); }
            }
        }

        extension(RenderTarget2D renderTarget)
        {
            public Texture2D GetTexture()
            {
                return renderTarget;
            }
        }
    }
}
