// Stands in for XNA 3.1's Effect.Begin/End/CommitChanges, EffectPass.Begin/End and Effect.Clone(GraphicsDevice);
// MonoGame (XNA 4.0 API) applies a pass with EffectPass.Apply() and clones with Effect.Clone().
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class EffectBeginEndExtensions
    {
        [ThreadStatic]
        static EffectPass _activePass;

        extension(Effect effect)
        {
            public void Begin()
            {
            }

            public void End()
            {
            }

            /// <summary>Re-applies the pass begun last, so parameters changed inside it reach the device.</summary>
            public void CommitChanges()
            {
                _activePass?.Apply();
            }

            public Effect Clone(GraphicsDevice device)
            {
                return effect.Clone();
            }
        }

        extension(EffectPass pass)
        {
            public void Begin()
            {
                _activePass = pass;
                pass.Apply();
            }

            public void End()
            {
                _activePass = null;
            }
        }
    }
}
