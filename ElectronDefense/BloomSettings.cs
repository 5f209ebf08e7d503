/*
 * Holds a named set of bloom effect parameters, all readonly once constructed, plus a static array
 * of ready-made presets.
 */
namespace TD
{
    public class BloomSettings
    {
        public readonly string Name;
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
            float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Each preset passes its values in constructor order: threshold, blur amount, bloom
        /// intensity, base intensity, bloom saturation, base saturation; TowerDefense is the entry
        /// at index 2.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            // Name,            Thresh, Blur,   bIntens, baseIntens, sat, baseSat
            new BloomSettings("NetRumble",      0.25f, 4,   1.25f,  1,   1, 1),
            new BloomSettings("VectorRumble",   0,     2,   3,      1,   2, 1),
            new BloomSettings("TowerDefense",    0.50f, 1.1f, 1.5f,  1,   0.8f, 1),
        };
    }
}
