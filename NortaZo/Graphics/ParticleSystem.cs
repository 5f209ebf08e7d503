/*
 * Keeps particles in a fixed ring of slots. AddParticle writes at the free end, Update advances a
 * clock in seconds and retires the oldest particles once their age reaches the duration, and
 * Render turns each live slot into a camera-facing quad. Render uses the matrices from the latest
 * SetCamera call and loads its content on the first draw that has live particles. Slots hold only
 * starting values, and motion is recomputed from the spawn time on every Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    /// <summary>
    /// The XNA "Particles 3D" sample's particle system: a circular queue of particles that retire after
    /// settings.Duration. MonoGame has no point sprites, so each frame every live particle's position, size,
    /// colour and rotation are computed on the CPU and drawn as a camera-facing textured quad.
    /// </summary>
    public class ParticleSystem
    {
        #region Fields

        const string EFFECT_PATH = "Shaders/ParticleEffect";

        static Random _random = new Random();

        Game _game;
        ContentManager _content;
        ParticleSettings _settings;

        ParticleVertex[] _particles;
        /// <summary>
        /// Live particles run from _firstActiveParticle up to, but not including,
        /// _firstFreeParticle, wrapping round; equal indices mean the ring is empty.
        /// </summary>
        int _firstActiveParticle;
        int _firstFreeParticle;
        /// <summary>
        /// Seconds on this system's own clock; each particle's Time is the clock value at the
        /// moment it was added.
        /// </summary>
        float _currentTime;

        Matrix _view = Matrix.Identity;
        Matrix _projection = Matrix.Identity;

        Effect _effect;
        Texture2D _texture;
        BlendState _blendState;
        VertexPositionColorTexture[] _vertices;
        int[] _indices;

        #endregion

        #region Properties

        public int ActiveParticleCount
        {
            // Adding Length before the modulo keeps the result non-negative after the free index
            // wraps: with 10 slots, active 8 and free 2 give (2 - 8 + 10) % 10 = 4.
            get { return (_firstFreeParticle - _firstActiveParticle + _particles.Length) % _particles.Length; }
        }

        #endregion

        public ParticleSystem(Game game, Camera camera, ContentManager content, ParticleSettings settings)
        {
            _game = game;
            _content = content;
            _settings = settings;
            _particles = new ParticleVertex[settings.MaxParticles];
        }

        #region Methods

        public void AddParticle(ref Vector3 position, ref Vector3 velocity)
        {
            AddParticle(ref position, ref velocity, _random.NextDouble());
        }

        /// <summary>
        /// Adds a particle whose horizontal speed is chosen by speed (0..1, between Min- and MaxHorizontalVelocity).
        /// </summary>
        public void AddParticle(ref Vector3 position, ref Vector3 velocity, double speed)
        {
            // One slot always stays empty so that a full ring cannot look like an empty one; when
            // the ring is full the new particle is dropped rather than written over an old one.
            int nextFreeParticle = (_firstFreeParticle + 1) % _particles.Length;
            if (nextFreeParticle == _firstActiveParticle)
            {
                return;
            }

            Vector3 particleVelocity;
            Vector3.Multiply(ref velocity, _settings.EmitterVelocitySensitivity, out particleVelocity);

            float horizontalVelocity = MathHelper.Lerp(_settings.MinHorizontalVelocity,
                _settings.MaxHorizontalVelocity, (float)speed);
            // A random heading in the XZ plane carries the chosen horizontal speed; the vertical
            // part is drawn separately between its own bounds.
            double horizontalAngle = _random.NextDouble() * MathHelper.TwoPi;
            particleVelocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            particleVelocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            particleVelocity.Y += MathHelper.Lerp(_settings.MinVerticalVelocity,
                _settings.MaxVerticalVelocity, (float)_random.NextDouble());

            _particles[_firstFreeParticle].Position = position;
            _particles[_firstFreeParticle].Velocity = particleVelocity;
            // Render reads these four random bytes back as values from 0 to 1: X stretches the
            // age, Y picks the size, Z the colour and W the rotation speed.
            _particles[_firstFreeParticle].Random = new Color(_random.Next(256), _random.Next(256),
                _random.Next(256), _random.Next(256));
            _particles[_firstFreeParticle].Time = _currentTime;
            _firstFreeParticle = nextFreeParticle;
        }

        public void SetCamera(ref Matrix view, ref Matrix projection)
        {
            _view = view;
            _projection = projection;
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _currentTime += (float)elapsedTime.TotalSeconds;

            float duration = (float)_settings.Duration.TotalSeconds;
            // Spawn times grow along the ring, so retiring from the oldest end stops at the first
            // particle that is still younger than the duration.
            while (_firstActiveParticle != _firstFreeParticle &&
                _currentTime - _particles[_firstActiveParticle].Time >= duration)
            {
                _firstActiveParticle = (_firstActiveParticle + 1) % _particles.Length;
            }

            // restart the clock while idle so the float time keeps its precision
            if (_firstActiveParticle == _firstFreeParticle)
            {
                _currentTime = 0.0F;
            }
        }

        public void Render()
        {
            int count = ActiveParticleCount;
            if (count == 0)
            {
                return;
            }

            // Loaded on the first draw that has live particles, and again whenever the effect has
            // been disposed.
            if (_effect == null || _effect.IsDisposed)
            {
                LoadContent();
            }

            // The first two columns of the view matrix are the camera's right and up axes in world
            // space.
            Vector3 right = new Vector3(_view.M11, _view.M21, _view.M31);
            Vector3 up = new Vector3(_view.M12, _view.M22, _view.M32);
            float duration = (float)_settings.Duration.TotalSeconds;
            Vector4 minColor = _settings.MinColor.ToVector4();
            Vector4 maxColor = _settings.MaxColor.ToVector4();

            for (int i = 0, p = _firstActiveParticle; i < count; i++, p = (p + 1) % _particles.Length)
            {
                Vector4 random = _particles[p].Random.ToVector4();
                // Random X makes the particle age faster: with DurationRandomness 1 and X 0.5, age
                // runs 1.5 times as fast. Normalized age then reaches 1 at two thirds of the
                // duration, and the particle stays invisible until Update retires it.
                float age = (_currentTime - _particles[p].Time) * (1.0F + random.X * _settings.DurationRandomness);
                float normalizedAge = MathHelper.Clamp(age / duration, 0.0F, 1.0F);

                // Until the clamp, normalizedAge * duration equals age, so the drift is velocity *
                // age plus gravity * age² / duration.
                Vector3 position = _particles[p].Position + _particles[p].Velocity * (normalizedAge * duration) +
                    _settings.Gravity * (age * normalizedAge);

                // The start and end sizes are each picked with the same random Y and blended over
                // the particle's life; halving gives the half-extent, because the corners add and
                // subtract the axes.
                float size = MathHelper.Lerp(
                    MathHelper.Lerp(_settings.MinStartSize, _settings.MaxStartSize, random.Y),
                    MathHelper.Lerp(_settings.MinEndSize, _settings.MaxEndSize, random.Y),
                    normalizedAge) * 0.5F;

                Vector4 colorValue = Vector4.Lerp(minColor, maxColor, random.Z);
                // Alpha follows n(1 - n)² scaled by 6.7: it is zero at birth and at the end, and
                // peaks at n = 1/3, where 1/3 * 4/9 * 6.7 ≈ 0.99.
                colorValue.W *= normalizedAge * (1.0F - normalizedAge) * (1.0F - normalizedAge) * 6.7F;
                Color color = new Color(colorValue);

                // Turning the right and up axes by this angle spins the quad in the screen plane;
                // the size is folded into the cosine and sine.
                float rotation = MathHelper.Lerp(_settings.MinRotateSpeed, _settings.MaxRotateSpeed, random.W) * age;
                float cos = (float)Math.Cos(rotation) * size;
                float sin = (float)Math.Sin(rotation) * size;
                Vector3 axisX = right * cos + up * sin;
                Vector3 axisY = up * cos - right * sin;

                // Quads are packed from the start of the vertex array in age order, whatever ring
                // slot a particle uses, so the first count * 4 vertices are the live ones.
                int v = i * 4;
                _vertices[v] = new VertexPositionColorTexture(position - axisX - axisY, color, new Vector2(0, 1));
                _vertices[v + 1] = new VertexPositionColorTexture(position + axisX - axisY, color, new Vector2(1, 1));
                _vertices[v + 2] = new VertexPositionColorTexture(position + axisX + axisY, color, new Vector2(1, 0));
                _vertices[v + 3] = new VertexPositionColorTexture(position - axisX + axisY, color, new Vector2(0, 0));
            }

            GraphicsDevice device = _game.GraphicsDevice;
            device.BlendState = _blendState;
            // Depth is tested but not written, so solid geometry hides particles but particles do
            // not hide each other.
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            Matrix viewProjection;
            Matrix.Multiply(ref _view, ref _projection, out viewProjection);
            _effect.Parameters["WorldViewProjection"].SetValue(viewProjection);
            _effect.Parameters["Texture"].SetValue(_texture);

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, count * 4,
                    _indices, 0, count * 2);
            }
        }

        void LoadContent()
        {
            _effect = _content.Load<Effect>(EFFECT_PATH);
            _texture = _content.Load<Texture2D>(_settings.TextureName);

            _blendState = new BlendState();
            _blendState.ColorSourceBlend = _blendState.AlphaSourceBlend = _settings.SourceBlend;
            _blendState.ColorDestinationBlend = _blendState.AlphaDestinationBlend = _settings.DestinationBlend;

            // Buffers are sized for the whole ring so that any live count fits; each quad's
            // indices form the triangles 0-1-2 and 0-2-3 over its four vertices.
            _vertices = new VertexPositionColorTexture[_particles.Length * 4];
            _indices = new int[_particles.Length * 6];
            for (int i = 0; i < _particles.Length; i++)
            {
                _indices[i * 6] = i * 4;
                _indices[i * 6 + 1] = i * 4 + 1;
                _indices[i * 6 + 2] = i * 4 + 2;
                _indices[i * 6 + 3] = i * 4;
                _indices[i * 6 + 4] = i * 4 + 2;
                _indices[i * 6 + 5] = i * 4 + 3;
            }
        }

        /// <summary>
        /// Render states shared by all particle systems: blended, depth tested but not written.
        /// (Point sprite states of XNA 3.1 have no MonoGame counterpart; Render sets each system's blend.)
        /// </summary>
        public static void SetParticleRenderStates(RenderState renderState)
        {
            renderState.AlphaBlendEnable = true;
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = false;
        }

        #endregion
    }
}
