/*
 * Applies a full-screen effect to the rendered scene. The effect is built by type through
 * EffectFactory and must implement ISupportFullScene; otherwise the `as` casts yield null and
 * Update and Render fail. Update passes the timing on to the effect. When the effect is active,
 * Render renders the base, copies the back buffer into a resolve texture and draws it through the
 * effect into an off-screen target with its own depth buffer. It then returns to the back buffer
 * and draws that target's texture through the effect at viewport size, with the original scene
 * bound to texture slot 1. All three surfaces are created at back buffer size and rebuilt whenever
 * their content is lost.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using NortaZo.Core;

    public class SceneShader : HierarchicalSceneItem
    {
        Game _game;
        IEffectWrapper _effect;
        ResolveTexture2D _resolveTarget;
        RenderTarget2D _renderTarget;
        DepthStencilBuffer _depthBuffer;

        public IEffectWrapper Effect
        {
            get { return _effect; }
        }

        ResolveTexture2D ResolveTarget
        {
            get
            {
                // The surface is rebuilt after the device loses its content, at the current back
                // buffer size and format.
                if (_resolveTarget == null || _resolveTarget.IsContentLost)
                {
                    var presentation = GraphicsDevice.PresentationParameters;
                    var width = presentation.BackBufferWidth;
                    var height = presentation.BackBufferHeight;
                    var backBufferFormat = presentation.BackBufferFormat;
                    _resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, backBufferFormat);
                }
                return _resolveTarget;
            }
        }

        RenderTarget2D RenderTarget
        {
            get
            {
                if (_renderTarget == null || _renderTarget.IsContentLost)
                {
                    var presentation = GraphicsDevice.PresentationParameters;
                    var width = presentation.BackBufferWidth;
                    var height = presentation.BackBufferHeight;
                    var backBufferFormat = presentation.BackBufferFormat;
                    // The render target is rebuilt at back buffer size whenever it is missing or
                    // its content is lost.
                    _renderTarget = new RenderTarget2D(GraphicsDevice, width, height,
                        false, backBufferFormat, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
                }
                return _renderTarget;
            }
        }

        DepthStencilBuffer DepthBuffer
        {
            get
            {
                if (_depthBuffer == null || _depthBuffer.IsContentLost)
                {
                    var presentation = GraphicsDevice.PresentationParameters;
                    var width = presentation.BackBufferWidth;
                    var height = presentation.BackBufferHeight;
                    // The new buffer copies the format of the device's current depth buffer and
                    // takes the back buffer size, so it fits the off-screen target.
                    var depthBufferFormat = GraphicsDevice.DepthStencilBuffer.Format;
                    _depthBuffer = new DepthStencilBuffer(GraphicsDevice, width, height, depthBufferFormat);
                }
                return _depthBuffer;
            }
        }

        GraphicsDevice GraphicsDevice
        {
            get { return _game.GraphicsDevice; }
        }

        public SceneShader(Game game, Camera camera, EffectType effectType)
            : base(camera)
        {
            _game = game;
            _effect = EffectFactory.Create(effectType);
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
            (_effect as ISupportFullScene).Update(ref time, ref elapsedTime);
        }

        public override void Render()
        {
            // Returning before base.Render means nothing of this item is drawn while the effect is
            // idle.
            if (!(_effect as ISupportFullScene).IsActive) return;

            base.Render();

            // Reading each property once creates or rebuilds each surface before it is used.
            var resolveTarget = ResolveTarget;
            var renderTarget = RenderTarget;
            var depthBuffer = DepthBuffer;

            // Copies the finished frame into the resolve texture, which is the input for the first
            // pass.
            GraphicsDevice.ResolveBackBuffer(resolveTarget);
            DrawFullscreenQuad(resolveTarget, renderTarget, depthBuffer, _effect.Effect);

            // The back buffer must be the target again before GetTexture on the off-screen target
            // and before the final draw.
            GraphicsDevice.SetRenderTarget(0, null);

            // SpriteBatch binds the texture it draws to slot 0, so slot 1 carries the unprocessed
            // scene for the second pass to sample.
            GraphicsDevice.Textures[1] = resolveTarget;
            Viewport viewport = GraphicsDevice.Viewport;
            DrawFullscreenQuad(_renderTarget.GetTexture(), viewport.Width, viewport.Height, _effect.Effect);
        }

        /// <summary>
        /// This overload takes a render target as its source and draws that target's texture into
        /// another target.
        /// </summary>
        void DrawFullscreenQuad(RenderTarget2D texture, RenderTarget2D renderTarget, DepthStencilBuffer depthBuffer, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            // The depth buffer is swapped for one sized to the target and restored afterward, so
            // later drawing uses the device's own buffer again.
            var oldBuffer = GraphicsDevice.DepthStencilBuffer;
            GraphicsDevice.DepthStencilBuffer = depthBuffer;
            DrawFullscreenQuad(texture.GetTexture(), renderTarget.Width, renderTarget.Height, effect);
            GraphicsDevice.DepthStencilBuffer = oldBuffer;
        }

        /// <summary>
        /// This overload draws a plain texture into the given target, and Render uses it for the
        /// first pass.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, DepthStencilBuffer depthBuffer, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            var oldBuffer = GraphicsDevice.DepthStencilBuffer;
            GraphicsDevice.DepthStencilBuffer = depthBuffer;
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
            GraphicsDevice.DepthStencilBuffer = oldBuffer;
        }

        void DrawFullscreenQuad(Texture2D texture, int width,
            int height, Effect effect)
        {
            // With Deferred sorting the sprite reaches the device only at End, which runs while
            // the effect pass is active, so the effect's shader does the drawing.
            // SpriteBlendMode.None draws the quad opaque.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.None,
                SpriteSortMode.Deferred,
                SaveStateMode.None);

            // The pass must begin before SpriteBatch.End submits the quad and end only after it.
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();

            GraphicsManager.Instance.SpriteBatch.Draw(texture,
                new Rectangle(0, 0, width, height),
                Color.White);

            GraphicsManager.Instance.SpriteBatch.End();

            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the effect and all three surfaces and clears the fields, then lets the base
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_effect != null)
                {
                    _effect.Dispose();
                    _effect = null;
                }

                if (_resolveTarget != null)
                {
                    _resolveTarget.Dispose();
                    _resolveTarget = null;
                }

                if (_renderTarget != null)
                {
                    _renderTarget.Dispose();
                    _renderTarget = null;
                }

                if (_depthBuffer != null)
                {
                    _depthBuffer.Dispose();
                    _depthBuffer = null;
                }
            }
            
            base.Dispose(all);

            // The flag is set after base.Dispose, so a second call skips the release block.
            _isDisposed = true;
        }

        #endregion
    }
}
