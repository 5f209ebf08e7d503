using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    // Every generated effect (content/effects.py, in Content/Shaders beside the tests) loads, takes each parameter
    // its wrapper sets with the wrapper's value type, and draws. Needs a display (xvfb-run).
    public class EffectTests
    {
        // Parameter:type, m Matrix, t Texture2D, f float, b bool, 2/3/4 Vector2/3/4, f15 float[15], v15 Vector2[15].
        static readonly string[][] Effects =
        {
            new[] { "Ripple", "WorldViewProjection:m Texture:t Color:4 Center:2 Timer:f Speed:f Frequency:f Amplitude:f Offset:f Outward:b UseX:b UseY:b" },
            new[] { "Spin", "WorldViewProjection:m BackgroundTexture:t SpinningTexture:t Color:4 Center:2 Timer:f" },
            new[] { "EdgeFuzz", "gWvpXf:m gWorldXf:m gViewIXf:m gWorldITXf:m gAmbiColor:3 gSurfaceColor:3 gEdgeColor:3 gKs:f gSpecExpon:f gEdgeExpon:f gEdgeFade:f gEdgeFadeL:f gAlpha:f" },
            new[] { "velvety", "gWvpXf:m gWorldXf:m gViewIXf:m gWorldITXf:m gFuzzySpecColor:3 gSurfaceColor:3 gSubColor:3 gRollOff:f" },
            new[] { "Noise", "WorldViewProjection:m Texture:t Color:3 NoiseTexture:t ClampLow:f ClampHigh:f EffectThreshold:f" },
            new[] { "Flicker", "WorldViewProjection:m FlickerTexture:t Alpha:f" },
            new[] { "TileTextureRadial", "WorldViewProjection:m Texture:t Color:4" },
            new[] { "ParticleEffect", "WorldViewProjection:m Texture:t" },
            new[] { "backdrop", "layer1:t layer2:t layer3:t layerFactor:f layer1Offset:4 layer2Offset:4" },
            new[] { "Pixelate", "HorizontalPixelCounts:f VerticalPixelCounts:f" },
            new[] { "GrowablePoissonDisc", "DiscRadius:f Width:f Height:f" },
            new[] { "DirectionalBlur", "Angle:f BlurAmount:f" },
            new[] { "LightStreak", "BrightThreshold:f Scale:f Attenuation:f" },
            new[] { "ZoomBlur", "Center:2 BlurAmount:f" },
            new[] { "BloomExtract", "BloomThreshold:f" },
            new[] { "GaussianBlur", "SampleWeights:f15 SampleOffsets:v15" },
            new[] { "BloomCombine", "BloomIntensity:f BaseIntensity:f BloomSaturation:f BaseSaturation:f BaseTexture:t" },
        };

        [Fact]
        public void EveryEffectTakesItsWrapperParametersAndDraws()
        {
            using var game = new Game();
            new GraphicsDeviceManager(game) { PreferredBackBufferWidth = 64, PreferredBackBufferHeight = 64 };
            game.Content.RootDirectory = "Content";
            game.RunOneFrame();
            var device = game.GraphicsDevice;
            var red = new Texture2D(device, 1, 1);
            red.SetData(new[] { Color.Red });
            var blue = new Texture2D(device, 1, 1);
            blue.SetData(new[] { Color.Blue });
            var quad = new[]
            {
                new VertexPositionColorTexture(new Vector3(-1, 1, 0), Color.White, Vector2.Zero),
                new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, Vector2.UnitX),
                new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, Vector2.UnitY),
                new VertexPositionColorTexture(new Vector3(1, -1, 0), Color.White, Vector2.One),
            };
            var pixelQuad = new[]
            {
                new VertexPositionColor(Vector3.Zero, Color.White), new VertexPositionColor(new Vector3(1280, 0, 0), Color.White),
                new VertexPositionColor(new Vector3(0, 720, 0), Color.White), new VertexPositionColor(new Vector3(1280, 720, 0), Color.White),
            };
            var spriteBatch = new SpriteBatch(device);
            var pixels = new Color[64 * 64];

            foreach (var entry in Effects)
            {
                var effect = game.Content.Load<Effect>("Shaders/" + entry[0]).Clone();
                if (entry[0] == "velvety")
                    effect.CurrentTechnique = effect.Techniques["VertexSimple"];
                foreach (var declaration in entry[1].Split(' '))
                {
                    var parts = declaration.Split(':');
                    var parameter = effect.Parameters[parts[0]];
                    Assert.True(parameter != null, entry[0] + " lacks " + parts[0]);
                    switch (parts[1])
                    {
                        case "m": parameter.SetValue(Matrix.Identity); break;
                        case "t": parameter.SetValue(red); break;
                        case "f": parameter.SetValue(1f); break;
                        case "b": parameter.SetValue(true); break;
                        case "2": parameter.SetValue(Vector2.One); break;
                        case "3": parameter.SetValue(new Vector3(1, 0, 0)); break;
                        case "4": parameter.SetValue(Vector4.One); break;
                        case "f15": parameter.SetValue(new float[15]); break;
                        case "v15": parameter.SetValue(new Vector2[15]); break;
                    }
                }

                device.Clear(Color.Black);
                device.BlendState = BlendState.Opaque;
                device.RasterizerState = RasterizerState.CullNone;
                if (entry[1].Contains(":m"))
                {
                    effect.CurrentTechnique.Passes[0].Apply();
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
                }
                else if (entry[0] == "backdrop")
                {
                    effect.CurrentTechnique.Passes[0].Apply();
                    device.DrawUserPrimitives(PrimitiveType.TriangleStrip, pixelQuad, 0, 2);
                }
                else
                {
                    // Full-scene effects pass the scene SpriteBatch draws through (BloomCombine passes BaseTexture).
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
                    spriteBatch.Draw(entry[0] == "BloomCombine" ? blue : red, new Rectangle(0, 0, 64, 64), Color.White);
                    spriteBatch.End();
                }
                device.GetBackBufferData(pixels);
                Assert.True(pixels[32 * 64 + 32] == Color.Red, entry[0] + " drew " + pixels[32 * 64 + 32]);
            }
        }
    }
}
