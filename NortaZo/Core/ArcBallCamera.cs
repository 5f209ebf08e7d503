using System;
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    public enum ArcBallCameraMode
    {
        Standard
    }

    // Orbits a target point. An orbit is an arc on the ball: the quaternion [axis sin(a), cos(a)] of
    // an arc of angle a turns the view by 2a, so ResetCamera's OrbitRight(-Pi/2) swings the camera from
    // +Z to the -Z side of the board, the side the towers stand on (muzzles at -Z, coins fall to +Z).
    public class ArcBallCamera : Camera
    {
        #region Fields

        private Vector3 _target;
        private float _distance;
        private Quaternion _orientation;
        private Vector3 _rotation;
        private Quaternion _defaultOrientation;
        private Vector3 _defaultRotation;
        private bool _moved;
        private bool _hasMoved;

        #endregion

        #region Constructor

        public ArcBallCamera(ArcBallCameraMode mode)
        {
            HardReset();
        }

        #endregion

        #region Properties

        public float Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                UpdateView();
            }
        }

        // The turns made by the orbits since SetCamera: X up/down, Y right/left.
        public Vector3 Rotation
        {
            get { return _rotation; }
        }

        // True for the update after the view changed.
        public bool HasMoved
        {
            get { return _hasMoved; }
        }

        #endregion

        #region Methods

        public void SetCamera(Vector3 position, Vector3 target, Vector3 up)
        {
            _target = target;
            _distance = Vector3.Distance(position, target);
            _orientation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(Matrix.CreateLookAt(position, target, up)));
            _rotation = Vector3.Zero;
            UpdateView();
        }

        public void SetProjection(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
        {
            Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
        }

        public void OrbitRight(float angle)
        {
            Orbit(Vector3.Up, angle);
        }

        public void OrbitUp(float angle)
        {
            Orbit(Vector3.Right, -angle);
        }

        public void SetCurrentOrientationAsDefault()
        {
            _defaultOrientation = _orientation;
            _defaultRotation = _rotation;
        }

        // Back to the default orientation.
        public void Reset()
        {
            _orientation = _defaultOrientation;
            _rotation = _defaultRotation;
            UpdateView();
        }

        // Back to the state of a new camera.
        public void HardReset()
        {
            _target = Vector3.Zero;
            _distance = 0.0f;
            _orientation = _defaultOrientation = Quaternion.Identity;
            _rotation = _defaultRotation = Vector3.Zero;
            UpdateView();
        }

        public void Update(GameTime gameTime)
        {
            _hasMoved = _moved;
            _moved = false;
        }

        private void Orbit(Vector3 axis, float angle)
        {
            Quaternion arc = new Quaternion(axis * (float)Math.Sin(angle), (float)Math.Cos(angle));
            _orientation = Quaternion.Normalize(_orientation * arc);
            _rotation += axis * (2.0f * angle);
            UpdateView();
        }

        private void UpdateView()
        {
            // The camera sits _distance behind the target along its own backward axis.
            Billboard = Matrix.CreateFromQuaternion(_orientation);
            View = Matrix.CreateTranslation(-_target) * Matrix.Transpose(Billboard) * Matrix.CreateTranslation(0.0f, 0.0f, -_distance);
            _moved = true;
        }

        #endregion
    }
}
