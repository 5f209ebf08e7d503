/*
 * Per-frame update and render, a bounding radius and a removal flag for each scene item.
 */
using System;
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    public interface ISceneItem
    {
        bool Delete { get; set; }
        float Radius { get; set; }
        void GetPosition(out Vector3 position);
        void Update(ref TimeSpan time, ref TimeSpan elapsedTime);
        void Render();
    }
}
