/*
 * Extends the pulse weapon with a timed ring burst. While the pulse state is Off, each update
 * moves the base emitter under the weapon and counts down a timer; when the timer runs out, it
 * plays a sound and emits a ring of particles. Hits are decided by distance from a centre fixed in
 * Initialize, not by a projectile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class RadialPulseWeapon : PulseWeapon
    {
        Random _random = new Random();
        private ParticleSystem _ringParticleSystem;
        private RadialPulseParticleEmitter _ringParticleEmitter;
        private int _ringParticleCount = 20;
        private TimeSpan _ringBurst = TimeSpan.Zero;
        PulseState _pulseState = PulseState.Off;
        private float _zOffset;

        private string _pulseSoundName = "Freeze Tower Fire";
        private float _pulseFrequency = 0.5f;

        public RadialPulseParticleEmitter RingParticleEmitter
        {
            get { return _ringParticleEmitter; }
        }

        public int RingParticleCount
        {
            get { return _ringParticleCount; }
            set { _ringParticleCount = value; }
        }

        internal PulseState PulseState
        {
            get { return _pulseState; }
            set { _pulseState = value; }
        }

        public float ZOffset
        {
            get { return _zOffset; }
            set { _zOffset = value; }
        }

        public string PulseSoundName
        {
            get { return _pulseSoundName; }
            set { _pulseSoundName = value; }
        }

        public float PulseFrequency
        {
            get { return _pulseFrequency; }
            set { _pulseFrequency = value; }
        }

        public RadialPulseWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, ParticleSystem particleSystem, ParticleSystem ringParticleSystem)
            : this(tower, name, level, cost, damage, rateOfFire, range, particleSystem, ringParticleSystem, string.Empty, string.Empty)
        {
        }

        public RadialPulseWeapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, ParticleSystem particleSystem, ParticleSystem ringParticleSystem, string special, string specialValue)
            : base(tower, name, level, cost, damage, rateOfFire, range, particleSystem, special, specialValue)
        {
            _ringParticleSystem = ringParticleSystem;
            if (_ringParticleSystem != null)
                _ringParticleEmitter = new RadialPulseParticleEmitter(_ringParticleSystem)
                {
                    Position = Position,
                };
        }

        public override void Initialize(ref Vector3 position)
        {
            base.Initialize(ref position);
            // Requires a ring particle system to have been passed in, since the emitter exists
            // only then. The collision centre is flattened to Z 0 and is not updated when Position
            // later changes.
            _ringParticleEmitter.Position = position;
            _mySphere.Center.X = position.X;
            _mySphere.Center.Y = position.Y;
            _mySphere.Center.Z = 0f;
            _mySphere.Radius = Radius;
        }

        private BoundingSphere _mySphere = new BoundingSphere();
        public override bool Collide(ISceneItem item)
        {
            if (item.Delete)
                return false;

            float distance = 0f;
            // The item must be a Creep; any other type makes the cast null and the call throws.
            // With Radius 30 and a creep radius of 5, a distance of 34 hits and 35 misses.
            Vector3.Distance(ref _mySphere.Center, ref (item as Creep).Position, out distance);
            if (distance < Radius + item.Radius)
                return true;
            return false;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);

            if (_pulseState == PulseState.Off && _particleSystem != null)
            {
                Vector3 pos = Vector3.Zero;
                pos.X = Position.X;
                pos.Y = Position.Y;
                pos.Z = Position.Z - _zOffset;
                _particleEmitter.Update(ref elapsedTime, ref pos);

                // The timer starts at zero, so the first qualifying update bursts at once. A frame
                // that brings the timer to zero or below only subtracts and returns; the burst
                // comes on the next update.
                if (_ringBurst > TimeSpan.Zero)
                {
                    _ringBurst -= elapsedTime;
                    return;
                }

                // Any overshoot is discarded. With PulseFrequency 0.5 and RateOfFire 1.5 the timer
                // restarts at 2 seconds, so bursts come about 2 seconds plus one frame apart.
                _ringBurst = TimeSpan.FromSeconds(_pulseFrequency + RateOfFire); // add weapon's pulse rate

                Sound.Play(_pulseSoundName);

                if (_ringParticleSystem != null)
                    _ringParticleEmitter.Update(ref Position, _ringParticleCount);
            }
        }
    }
}
