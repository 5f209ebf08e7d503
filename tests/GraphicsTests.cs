using System;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;
using Xunit;

namespace Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void ParticlesRetireAfterTheirDuration()
        {
            var settings = new ParticleSettings { MaxParticles = 3, Duration = TimeSpan.FromSeconds(1) };
            var particles = new ParticleSystem(null, null, null, settings);
            Vector3 position = Vector3.Zero, velocity = Vector3.One;
            TimeSpan total = TimeSpan.Zero, halfSecond = TimeSpan.FromSeconds(0.5);

            particles.AddParticle(ref position, ref velocity);
            particles.Update(ref total, ref halfSecond);
            particles.AddParticle(ref position, ref velocity);
            particles.AddParticle(ref position, ref velocity);
            Assert.Equal(2, particles.ActiveParticleCount); // the queue is full: the third is dropped

            particles.Update(ref total, ref halfSecond);
            Assert.Equal(1, particles.ActiveParticleCount); // the first is one second old

            particles.AddParticle(ref position, ref velocity); // wraps around the queue
            particles.Update(ref total, ref halfSecond);
            Assert.Equal(1, particles.ActiveParticleCount);

            particles.Update(ref total, ref halfSecond);
            Assert.Equal(0, particles.ActiveParticleCount);
        }
    }
}
