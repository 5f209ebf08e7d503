// Stands in for XNA 3.1 device settings MonoGame lacks: ShaderProfile and GraphicsDeviceManager.Minimum*ShaderProfile,
// MultiSampleType/MultiSampleQuality, GammaRamp and GraphicsDeviceCapabilities (no full-screen gamma here),
// and Color.TransparentBlack.
namespace Microsoft.Xna.Framework.Graphics
{
    public enum ShaderProfile
    {
        PS_2_0,
        VS_1_1,
    }

    public enum MultiSampleType
    {
        EightSamples = 8,
    }

    public sealed class GraphicsDeviceCapabilities
    {
        public DriverCaps DriverCapabilities { get; } = new DriverCaps();

        public sealed class DriverCaps
        {
            /// <summary>MonoGame cannot set a full-screen gamma ramp.</summary>
            public bool SupportsFullScreenGamma
            {
                get { return false; }
            }
        }
    }

    public sealed class GammaRamp
    {
        short[] _red = new short[256];
        short[] _green = new short[256];
        short[] _blue = new short[256];

        public short[] GetRed() { return _red; }
        public short[] GetGreen() { return _green; }
        public short[] GetBlue() { return _blue; }
        public void SetRed(short[] value) { _red = value; }
        public void SetGreen(short[] value) { _green = value; }
        public void SetBlue(short[] value) { _blue = value; }
    }

    public static class DeviceSettingsExtensions
    {
        extension(GraphicsDeviceManager manager)
        {
            /// <summary>MonoGame's Reach profile already covers these shader models; the value is not used.</summary>
            public ShaderProfile MinimumVertexShaderProfile
            {
                set { }
            }

            public ShaderProfile MinimumPixelShaderProfile
            {
                set { }
            }
        }

        extension(PresentationParameters parameters)
        {
            public MultiSampleType MultiSampleType
            {
                set { parameters.MultiSampleCount = (int)value; }
            }

            /// <summary>MonoGame has no multisample quality level; the value is not used.</summary>
            public int MultiSampleQuality
            {
                set { }
            }
        }

        extension(GraphicsDevice device)
        {
            public GraphicsDeviceCapabilities GraphicsDeviceCapabilities
            {
                get { return new GraphicsDeviceCapabilities(); }
            }

            public GammaRamp GetGammaRamp()
            {
                return new GammaRamp();
            }

            /// <summary>Never reached: SupportsFullScreenGamma is false.</summary>
            public void SetGammaRamp(bool calibrate, GammaRamp ramp)
            {
            }
        }
    }

    /// <summary>XNA 3.1 kept Color in this namespace, so its callers import this one.</summary>
    public static class ColorExtensions
    {
        extension(Color)
        {
            public static Color TransparentBlack
            {
                get { return Color.Transparent; }
            }
        }
    }
}
