/*
 * Runs every generated effect wrapper once on the booted game's device, to check that each public
 * setting takes a value and that the effect then draws, and checks the render paths and disposals
 * around those effects. The theory gets one EffectType per enum value and fills the wrapper's
 * settable properties by reflection. It then feeds the wrapper a camera or a scene clock,
 * according to the interfaces it implements, and draws either a SpriteBatch quad or the Quad
 * triangle strip. All tests share the fixture's game through the "Game" collection, so
 * GraphicsManager's device and content are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using TD;
using Xunit;

namespace Tests
{
    // The generated effects (content/effects.py) as the game drives them: each wrapper gets its effect, sets every
    // parameter through its own properties and Update, and draws; BloomSceneItem and ParticleSystem set theirs as they render.
    [Collection("Game")]
    public class EffectTests
    {
        readonly Game _game;

        public EffectTests(GameFixture fixture)
        {
            _game = fixture.Game;
        }

        /// <summary>
        /// One theory case per EffectType value, so each new enum member becomes a case that
        /// EffectFactory.Create has to handle.
        /// </summary>
        public static IEnumerable<object[]> EffectTypes => Enum.GetValues<EffectType>().Select(type => new object[] { type });

        /// <summary>
        /// Four vertices spanning -1..1 in x and y, ordered top-left, top-right, bottom-left,
        /// bottom-right. As a strip, vertices 0-1-2 and 1-2-3 make the two triangles, and the UVs
        /// run from (0,0) at top-left to (1,1) at bottom-right.
        /// </summary>
        static readonly VertexPositionColorTexture[] Quad =
        {
            new VertexPositionColorTexture(new Vector3(-1, 1, 0), Color.White, Vector2.Zero),
            new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, Vector2.UnitX),
            new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, Vector2.UnitY),
            new VertexPositionColorTexture(new Vector3(1, -1, 0), Color.White, Vector2.One),
        };

        [Theory]
        [MemberData(nameof(EffectTypes))]
        public void WrapperSetsEveryParameterOfItsEffectAndDraws(EffectType type)
        {
            GraphicsDevice device = GraphicsManager.Instance.GraphicsDevice;
            Texture2D blank = GraphicsManager.Instance.Content.Load<Texture2D>("Textures/blank");
            IEffectWrapper wrapper = EffectFactory.Create(type);
            Effect effect = wrapper.Effect;

            // Each property is set to its current value, so its setter runs without changing
            // anything. String properties instead get a texture asset name, and Texture2D
            // properties get the loaded blank texture.
            foreach (var property in wrapper.GetType().GetProperties().Where(p => p.CanRead && p.SetMethod?.IsPublic == true))
            {
                object value = property.PropertyType == typeof(string) ? "Textures/blank"
                    : property.PropertyType == typeof(Texture2D) ? blank : property.GetValue(wrapper);
                property.SetValue(wrapper, value);
            }
            Matrix world = Matrix.Identity;
            TimeSpan total = TimeSpan.FromSeconds(1), elapsed = TimeSpan.FromMilliseconds(16);
            (wrapper as ISupportWorldViewProjection)?.Update(ref world, new Camera());
            if (wrapper is ISupportFullScene scene)
            {
                // Activate is called before the first Update, at one second of total time and one
                // 16 ms frame.
                scene.Activate();
                scene.Update(ref total, ref elapsed);
            }

            if (wrapper is ISupportFullScene)
            {
                // As SceneShader draws it: the scene through the effect on a SpriteBatch quad.
                SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
                spriteBatch.Draw(blank, new Rectangle(0, 0, 64, 64), Color.White);
                spriteBatch.End();
                // Full-scene effects end here; the textured strip below is for the others.
                return;
            }
            // Slot 0 is bound by hand because pass.Apply sets only the effect's own parameters.
            // CullNone keeps both strip triangles, whichever winding they end up with.
            device.Textures[0] = blank;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Two triangles from the four strip vertices, starting at vertex 0.
                device.DrawUserPrimitives(PrimitiveType.TriangleStrip, Quad, 0, 2);
            }
        }

        [Fact]
        public void BloomAndParticlesSetTheirEffectsAsTheyRender()
        {
            BloomSceneItem bloom = new BloomSceneItem { Settings = BloomSettings.PresetSettings[2] };
            bloom.Render();

            var settings = new ParticleSettings { TextureName = "Textures/Particles/fire", MaxParticles = 1, Duration = TimeSpan.FromSeconds(1) };
            // Room for a single particle, so Render has exactly the one added below to draw.
            var particles = new ParticleSystem(_game, null, GraphicsManager.Instance.Content, settings);
            Vector3 position = Vector3.Zero, velocity = Vector3.Zero;
            particles.AddParticle(ref position, ref velocity);
            particles.Render();
        }

        [Fact]
        public void ABatchDisposedLeavesTheSharedVertexDeclarations()
        {
            // All three batches are created and disposed before the asserts, so any one of them
            // disposing a declaration that every vertex of that type shares shows up as a failure.
            new CustomEffectTriangleBatch(_game).Dispose();
            new LineBatch(_game, new Camera()).Dispose();
            new TriangleBatch(_game, new Camera()).Dispose();

            Assert.False(VertexPositionColorTexture.VertexDeclaration.IsDisposed);
            Assert.False(VertexPositionColor.VertexDeclaration.IsDisposed);
        }

        [Fact]
        public void NoiseReleasesTheTextureItReplaces()
        {
            var noise = new NoiseEffectWrapper();
            Matrix world = Matrix.Identity;
            // ElapsedGameTime is static, so both Update calls below see this 100 ms.
            NoiseEffectWrapper.ElapsedGameTime = TimeSpan.FromMilliseconds(100); // past the 55 ms between textures
            noise.Update(ref world, new Camera());
            Texture2D first = noise.Effect.Parameters["NoiseTexture"].GetValueTexture2D();

            noise.Update(ref world, new Camera());

            // The second update replaces the texture, and the replaced one has to be disposed, not
            // just dropped.
            Assert.NotSame(first, noise.Effect.Parameters["NoiseTexture"].GetValueTexture2D());
            Assert.True(first.IsDisposed);
            noise.Dispose();
        }
    }
}
