namespace NortaZo.Graphics
{
    public enum EffectType
    {
        Basic,
        EdgeFuzz,
        Velvety,
        Noise,
        Ripple,
        RadialTexture,
        GridTile,
        Flicker,
        Pulsate,
        Spin,
        PoissonDisc,
        Pixelate,
        DirectionalBlur,
        ZoomBlur,
        LightStreak,
        ShiftingBackdrop
    }
}
