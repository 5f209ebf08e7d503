using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Core
{
    public class Camera
    {
        #region Fields

        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;

        // Turns offsets given in screen axes (X right, Y up) to face the camera.
        public Matrix Billboard = Matrix.Identity;

        #endregion

        #region Projection Methods

        public void WorldToScreen(ref Vector3 world, ref Viewport viewport, ref Vector2 screen)
        {
            Vector3 projected = viewport.Project(world, Projection, View, Matrix.Identity);
            screen.X = projected.X;
            screen.Y = projected.Y;
        }

        // The picking ray from the near plane through the screen point.
        public void CalculateCursorRay(ref Vector2 screen, ref Viewport viewport, out Ray ray)
        {
            Vector3 near = viewport.Unproject(new Vector3(screen, 0.0f), Projection, View, Matrix.Identity);
            Vector3 far = viewport.Unproject(new Vector3(screen, 1.0f), Projection, View, Matrix.Identity);
            ray = new Ray(near, Vector3.Normalize(far - near));
        }

        #endregion
    }
}
