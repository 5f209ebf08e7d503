/*
 * Exposes a position to code that only needs where an object is.
 */
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    public interface ITargetable
    {
        void GetPosition(out Vector3 position);
    }
}
