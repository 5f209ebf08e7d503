/*
 * Checks pieces of the graphics library that run without a device or the game fixture.
 * ParticleSystem is built with nulls for everything but its settings, to trace particle ageing
 * through its queue. Emitters are run with no emission rate set, and a hexagon is built into an
 * empty VectorPolygon.
 */
using System;
using System.Threading.Tasks;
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
            // Trace: with three slots the queue takes two, and the third add is refused. At 1.0 s
            // the first particle is a full Duration old and retires. The next add wraps to the
            // queue's start, the second particle retires at 1.5 s, and the last retires at 2.0 s.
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

        [Fact]
        public void EmittersWithoutARateEmitNothingAndReturn()
        {
            var particles = new ParticleSystem(null, null, null, new ParticleSettings { MaxParticles = 3, Duration = TimeSpan.FromSeconds(1) });
            // Run on a worker task with a 5 s wait, so an emitter stuck in its loop fails the test
            // rather than hanging the run.
            Task update = Task.Run(() =>
            {
                TimeSpan elapsed = TimeSpan.FromSeconds(0.5);
                Vector3 position = Vector3.One, origin = Vector3.Zero;
                new ParticleEmitter(particles).Update(ref elapsed, ref position);
                new DiscParticleEmitter(particles).Update(ref elapsed, ref origin, 10f);
            });

            Assert.True(update.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal(0, particles.ActiveParticleCount);
        }

        [Fact]
        public void HexagonIsBuiltIntoADefaultPolygon()
        {
            Vector2 center = new Vector2(1, 2);
            VectorPolygon hex = default;

            // Points[3] lies halfway round the six corners, and its distance from the centre has
            // to equal the 10 radius to three decimal places.
            VectorPolygon.CreateHexagon(ref center, 10f, 30, ref hex);

            Assert.Equal(6, hex.Points.Length);
            Assert.Equal(10f, Vector2.Distance(center, hex.Points[3]), 3);
        }
    }
}
