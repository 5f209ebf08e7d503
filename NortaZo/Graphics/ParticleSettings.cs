/*
 * Public, mutable tuning fields for one ParticleSystem. They set the texture to load, the ring
 * size, the lifetime, and Min/Max ranges that each particle picks between with its own random
 * values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    /// <summary>
    /// Settings for a ParticleSystem (field set of the XNA "Particles 3D" sample).
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName = null;
        /// <summary>
        /// Sets the ParticleSystem ring size; one slot always stays free, so 100 allows at most 99
        /// live particles.
        /// </summary>
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Scales each particle's age by up to 1 + this value; 0 gives every particle the full
        /// Duration.
        /// </summary>
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;
        public float MinStartSize = 100;
        public float MaxStartSize = 100;
        public float MinEndSize = 100;
        public float MaxEndSize = 100;
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
