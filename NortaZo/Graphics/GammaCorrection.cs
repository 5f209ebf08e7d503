/*
 * Maps a 0–1 adjustment onto a display gamma between 0.8 and 2.0. When the driver supports
 * full-screen gamma, it also writes a matching ramp to the graphics device.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public class GammaCorrection
    {
        const float Min = 0.8f;
        const float Max = 2.0f;
        static float _currentGamma;

        public static float GammaAdjustment
        {
            // This reverses the setter's mapping: gamma 1.4 reads back as (1.4 - 0.8) / 1.2 = 0.5.
            get { return (_currentGamma - Min) / (Max - Min); }
            set
            {
                value = MathHelper.Clamp(value, 0.0f, 1.0f);
                // Inputs are clamped to 0–1 first. Then 0.5 maps to 0.8 + 0.5 × 1.2 = 1.4.
                value = Min + (value * (Max - Min));

                _currentGamma = value;


                GraphicsDevice device = GraphicsManager.Instance.GraphicsDevice;
                // Without this capability, only the stored gamma changes.
                if (device.GraphicsDeviceCapabilities.DriverCapabilities.SupportsFullScreenGamma)
                {
                    GammaRamp ramp = device.GetGammaRamp();
                    short[] red = ramp.GetRed();
                    short[] green = ramp.GetGreen();
                    short[] blue = ramp.GetBlue();

                    // Every entry of all three channels gets the curve 65535 × (i/255)^(1/gamma).
                    // With gamma 2, entry 16 becomes about 16416, brighter than the linear 4112.
                    for (uint i = 0; i < 256; i++)
                    {
                        short computedGammaValue = (short)(((double)UInt16.MaxValue * Math.Pow((float)i / 255f, 1f / _currentGamma)));
                        red[i] = computedGammaValue;
                        green[i] = computedGammaValue;
                        blue[i] = computedGammaValue;
                    }

                    ramp.SetGreen(green);
                    ramp.SetBlue(blue);
                    ramp.SetRed(red);

                    device.SetGammaRamp(true, ramp);
                }
            }
        }
    }
}
