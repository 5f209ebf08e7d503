/*
 * Fade settings: which way it runs and how long it lasts.
 */
using System;

namespace NortaZo.Graphics
{
    public interface ISupportFade
    {
        FadeDirection Direction { get; set; }
        TimeSpan Duration { get; set; }
    }
}
