/*
 * Slides a background texture in a repeating cycle of offsets. Update moves the position in a
 * straight line from the start of the current leg toward its destination at a fixed speed, and
 * snaps to the destination on overshoot. It then picks the next leg: the next offset in Movements,
 * taken from the current spot, or first a trip back home when HomeBetweenMovements is set. Render
 * draws the texture at the current X and Y with the alpha tint.
 */
using System;
using System.Collections.Generic;
using NortaZo.Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;

namespace TD
{
    public class ShiftingBackground : HierarchicalSceneItem
    {
        // The position to which we want to return.
        private Vector2 _homePosition = Vector2.Zero;
        /// <summary>
        /// Index into Movements of the leg being travelled; it starts at 0, which is the first move
        /// given to the constructor.
        /// </summary>
        private int _moveIndex;
        // The set of desired movements. Each of these relates to the $x,y$-offset of the background corresponding to the
        // $n^{\text{th}}$ movement state.
        private List<Vector2> _movements = new List<Vector2>();
        // The integer speed (in pixels per second).
        private int _speed;
        /// <summary>
        /// Absolute target of the current leg.
        /// </summary>
        private Vector2 _destination = Vector2.Zero;
        /// <summary>
        /// Where the current leg began; together with the destination it fixes the leg's direction
        /// and length.
        /// </summary>
        private Vector2 _startPosition = Vector2.Zero;
        // Move the background home between individual movement states.
        private bool _homeBetweenMovements;
        /// <summary>
        /// True while the current leg is the trip home, so the next arrival moves on to the next
        /// offset instead of heading home again.
        /// </summary>
        private bool _movingHome;
        private bool _visible = true;
        private Texture2D _backgroundTexture;
        private float _alpha = 1f;
        private Color _alphaColor = Color.White;

        public List<Vector2> Movements
        {
            get { return _movements; }
            set { _movements = value; }
        }

        public int MovementSpeed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public bool HomeBetweenMovements
        {
            get { return _homeBetweenMovements; }
            set { _homeBetweenMovements = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public Texture2D BackgroundTexture
        {
            get { return _backgroundTexture; }
            set { _backgroundTexture = value; }
        }

        public float Alpha
        {
            get { return _alpha; }
            // Rebuilds the tint from the previous one with the new alpha; the colour channels stay
            // White.
            set { _alpha = value; _alphaColor = new Color(_alphaColor, _alpha); }
        }

        public ShiftingBackground(ref Vector2 position, int movementSpeed, ref Vector2 firstMove, Texture2D backgroundTexture) : base(TDGame.Instance.Camera)
        {
            _homePosition.X = position.X;
            _homePosition.Y = position.Y;

            _startPosition.X = position.X;
            _startPosition.Y = position.Y;

            this.Position.X = position.X;
            this.Position.Y = position.Y;
            this.Position.Z = position.Y;

            _speed = movementSpeed;
            this.BackgroundTexture = backgroundTexture;
            // The first leg runs from the given position by firstMove, and firstMove becomes
            // Movements[0].
            Vector2.Add(ref _startPosition, ref firstMove, out _destination);
            _movements.Add(firstMove);
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            float deltaX = _destination.X - _startPosition.X;
            float deltaY = _destination.Y - _startPosition.Y;
            float distance = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            // Speed is applied along the unit direction of the leg. For example, delta (30, 40)
            // has length 50, so at speed 100 and 0.1 s elapsed the step is (6, 8). A zero-length
            // leg skips the division and gives no movement.
            float moveX = (deltaX * _speed)*(float)elapsedTime.TotalSeconds;
            if (distance != 0)
            {
                moveX /= distance;
            }
            float moveY = (deltaY * _speed)*(float)elapsedTime.TotalSeconds;
            if (distance != 0)
            {
                moveY /= distance;
            }

            this.Position.X += moveX;
            // A step past the destination in the leg's direction is clamped to it, which lets the
            // exact equality check below succeed.
            if ((deltaX > 0 && this.Position.X > _destination.X) || (deltaX < 0 && this.Position.X < _destination.X))
            {
                this.Position.X = _destination.X;
            }
            
            this.Position.Y += moveY;
            if ((deltaY > 0 && this.Position.Y > _destination.Y) || (deltaY < 0 && this.Position.Y < _destination.Y))
            {
                this.Position.Y = _destination.Y;
            }

            Vector2 displacement = Vector2.Zero;
            displacement.X = this.Position.X;
            displacement.Y = this.Position.Y;

            // Next, if we're there, update the destination.
            if (displacement == _destination)
            {
                _startPosition.X = displacement.X;
                _startPosition.Y = displacement.Y;

                // Example with Movements (10,0),(0,10) starting at (0,0). Without homing the path
                // is (10,0), (10,10), (20,10), drifting on each cycle. With homing it is (10,0),
                // home, (0,10), home. Movements must not be empty here, since the index is taken
                // modulo its count.
                if (!_homeBetweenMovements || _movingHome)
                {
                    _moveIndex = ++_moveIndex % _movements.Count;
                    _destination.X = _startPosition.X + _movements[_moveIndex].X;
                    _destination.Y = _startPosition.Y + _movements[_moveIndex].Y;
                    _movingHome = false;
                }
                else // home it is!
                {
                    _destination = _homePosition;
                    _movingHome = true;
                }
            }
        }

        public override void Render()
        {
            if (!_visible)
            {
                return;
            }

            Vector2 displacement = Vector2.Zero;
            displacement.X = Position.X;
            displacement.Y = Position.Y;

            GraphicsManager.Instance.SpriteBatch.Draw(_backgroundTexture, displacement, _alphaColor);
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_backgroundTexture != null)
                {
                    // Only drops the reference; the texture itself is not disposed here.
                    _backgroundTexture = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
