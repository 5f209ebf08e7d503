using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    // Port of the XNA "Bloom Postprocess" sample: extracts the bright parts of the scene,
    // blurs them and adds them back over the scene. Render it after the scene is drawn.
    public class BloomSceneItem
    {
        private Effect _bloomExtractEffect;
        private Effect _bloomCombineEffect;
        private Effect _gaussianBlurEffect;

        /// <summary>
        /// The scene copy and its pixel array are sized once, in LoadContent, to the backbuffer
        /// size seen on the first Render.
        /// </summary>
        private Texture2D _sceneTexture;
        private Color[] _sceneData;
        private RenderTarget2D _renderTarget1;
        private RenderTarget2D _renderTarget2;

        private BloomSettings _settings = BloomSettings.PresetSettings[0];

        public BloomSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        private GraphicsDevice GraphicsDevice
        {
            get { return GraphicsManager.Instance.GraphicsDevice; }
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
        }

        // Made on the first Render, on the drawing thread
        private void LoadContent()
        {
            _bloomExtractEffect = GraphicsManager.Instance.Content.Load<Effect>("Shaders/BloomExtract");
            _bloomCombineEffect = GraphicsManager.Instance.Content.Load<Effect>("Shaders/BloomCombine");
            _gaussianBlurEffect = GraphicsManager.Instance.Content.Load<Effect>("Shaders/GaussianBlur");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            _sceneTexture = new Texture2D(GraphicsDevice, width, height, false, SurfaceFormat.Color);
            _sceneData = new Color[width * height];

            // Create two rendertargets for the bloom processing. These are half the
            // size of the backbuffer, in order to minimize fillrate costs.
            width /= 2;
            // Integer halving drops a pixel on odd sizes: a 1281 x 721 backbuffer gives 640 x 360
            // targets.
            height /= 2;

            _renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            _renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.None);
        }

        public void Render()
        {
            // All three effects and both targets are created together, so this one null check
            // stands for all of them.
            if (_bloomExtractEffect == null)
            {
                LoadContent();
            }

            // Resolve the scene drawn so far into a texture
            GraphicsDevice.GetBackBufferData(_sceneData);
            // The scene must be a texture for two reasons. Pass 1 reads it as its source. Pass 4
            // reads it as BaseTexture while drawing over the backbuffer it came from.
            _sceneTexture.SetData(_sceneData);

            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            _bloomExtractEffect.Parameters["BloomThreshold"].SetValue(_settings.BloomThreshold);
            DrawFullscreenQuad(_sceneTexture, _renderTarget1, _bloomExtractEffect);

            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            SetBlurEffectParameters(1.0f / (float)_renderTarget1.Width, 0);
            DrawFullscreenQuad(_renderTarget1, _renderTarget2, _gaussianBlurEffect);

            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to apply a vertical gaussian blur filter.
            SetBlurEffectParameters(0, 1.0f / (float)_renderTarget1.Height);
            DrawFullscreenQuad(_renderTarget2, _renderTarget1, _gaussianBlurEffect);

            // Pass 4: draw both rendertarget 1 and the original scene
            // image back into the main backbuffer, using a shader that
            // combines them to produce the final bloomed result.
            GraphicsDevice.SetRenderTarget(null);

            EffectParameterCollection parameters = _bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(_settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(_settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(_settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(_settings.BaseSaturation);
            // The full-size scene copy is combined with the half-size blurred target, which the
            // last draw stretches over the whole viewport.
            parameters["BaseTexture"].SetValue(_sceneTexture);

            Viewport viewport = GraphicsDevice.Viewport;
            DrawFullscreenQuad(_renderTarget1, viewport.Width, viewport.Height, _bloomCombineEffect);
        }

        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }

        private void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;
            // Immediate sorting applies the effect to this single draw. Opaque makes each pass
            // overwrite its target instead of blending with what was there.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }

        // Computes sample weightings and texture coordinate offsets
        // for one pass of a separable gaussian blur filter.
        private void SetBlurEffectParameters(float dx, float dy)
        {
            EffectParameter weightsParameter = _gaussianBlurEffect.Parameters["SampleWeights"];
            EffectParameter offsetsParameter = _gaussianBlurEffect.Parameters["SampleOffsets"];

            // The tap count comes from the shader's array length and must be odd. Slot 0 is the
            // centre tap, and the pairs fill slots 1 and 2, 3 and 4, and so on; 15 taps give 7
            // pairs.
            int sampleCount = weightsParameter.Elements.Count;

            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                // Each weight is used by two taps, so it counts twice toward the total.
                totalWeights += weight * 2;

                // Sampling between two texels at once gives a blur of twice the size.
                float sampleOffset = i * 2 + 1.5f;

                // Pair i sits 1.5, 3.5, 5.5 ... texels out. In texture coordinates one texel is 1
                // / width, so on a 640-wide target the first pair is ±0.00234 away. Both blur
                // passes use rendertarget 1's size, which is the same as rendertarget 2's.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        private float ComputeGaussian(float n)
        {
            // BlurAmount must be nonzero: zero divides by zero and the centre weight becomes NaN.
            // The leading constant cancels out when the weights are normalized, so only the
            // exponential shapes the blur.
            float theta = _settings.BlurAmount;

            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
