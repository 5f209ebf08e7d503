/*
 * Maps an EffectType value to a new wrapper instance and keeps a static pool of 400 wrappers of a
 * single type, handed out by index. Create lets several enum values share a wrapper class.
 * CreatePool must run before GetFromPool: it fills every slot and marks every index free.
 * GetFromPool takes an index off the front of the free list, and ReleaseIndex puts it back at the
 * end, so a freed index is reused only after all others that are already free.
 */
namespace NortaZo.Graphics
{
    using System.Collections.Generic;
    using NortaZo.Core;

    public class EffectFactory
    {
        const int POOL_SIZE = 400;

        static IEffectWrapper[] _pool = new IEffectWrapper[POOL_SIZE];
        static List<int> _available = new List<int>(POOL_SIZE);

        public static IEffectWrapper Create(EffectType type)
        {
            IEffectWrapper effect = null;

            // There is no default branch, so any type not listed here returns null.
            switch (type)
            {
                case EffectType.Basic: effect = new BasicEffectWrapper(true); break;
                case EffectType.EdgeFuzz: effect = new EdgeFuzzEffectWrapper(); break;
                case EffectType.Velvety: effect = new VelvetyEffectWrapper(); break;
                case EffectType.Noise: effect = new NoiseEffectWrapper(); break;
                case EffectType.Ripple: effect = new RippleEffectWrapper(); break;
                case EffectType.RadialTexture: effect = new RadialTextureEffectWrapper(); break;
                case EffectType.GridTile: effect = new GridTileEffectWrapper(); break;
                case EffectType.Flicker: effect = new FlickerEffectWrapper(); break;
                case EffectType.Pulsate: effect = new PulsateEffectWrapper(); break;
                case EffectType.Spin: effect = new SpinEffectWrapper(); break;
                case EffectType.PoissonDisc: effect = new GrowablePoissonDiscSceneEffectWrapper(); break;
                case EffectType.Pixelate: effect = new PixelateSceneEffectWrapper(); break;
                case EffectType.DirectionalBlur: effect = new DirectionalBlurEffectWrapper(); break;
                case EffectType.ZoomBlur: effect = new ZoomBlurEffectWrapper(); break;
                case EffectType.LightStreak: effect = new LightStreak(); break;
                case EffectType.ShiftingBackdrop: effect = new ShiftingBackdropEffectWrapper(); break;
                case EffectType.Bloom: effect = new LightStreak(); break;
                case EffectType.Phong:
                case EffectType.FuzzyEdge:
                case EffectType.Mesh: effect = new EdgeFuzzEffectWrapper(); break;
                case EffectType.AlphaTestedGridTile:
                case EffectType.Diffuse: effect = new GridTileEffectWrapper(); break;
                case EffectType.RippleGridTile: effect = new RippleEffectWrapper(); break;
            }
            return effect;
        }

        public static void CreatePool(EffectType type)
        {
            // Clearing first keeps each index listed once when the pool is rebuilt, for example
            // with a different type.
            _available.Clear();

            for (int i = 0; i < POOL_SIZE; ++i)
            {
                // Every slot gets its own instance. For Basic, each one clones its own BasicEffect
                // on first use.
                _pool[i] = Create(type);
                _available.Add(i);
            }
        }

        public static IEffectWrapper GetFromPool(out int index)
        {
            // The pool does not grow: once all 400 indices are out, each further request throws.
            if (_available.Count == 0)
            {
                throw new System.Exception("All effects from pool are used.");
            }

            // The free list works as a queue. After CreatePool, two calls return 0 and then 1.
            // Releasing 0 leaves [2..399, 0], so 0 comes back only after index 399.
            index = _available[0];
            _available.RemoveAt(0);

            return _pool[index];
        }

        public static void ReleaseIndex(int index)
        {
            // The caller must pass an index it got from GetFromPool and release it once, since the
            // list accepts any value it is given.
            _available.Add(index);
        }
    }
}
