/*
 * Contract for timed whole-scene effects: start with Activate, then advance each frame with
 * Update.
 */
using System;
using Microsoft.Xna.Framework;

namespace NortaZo.Graphics
{
    public interface ISupportFullScene
    {
        bool IsActive { get; }
        void Activate();
        void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime);
    }
}
