/*
 * Base for HUD elements that store their drawing point as a corner and convert between that corner
 * and an anchor mode. The Position setter takes a point relative to the current anchor and
 * subtracts part of Width and Height to get the stored corner. The PositionAnchor setter shifts
 * the stored corner when the anchor changes. Width, Height and Draw come from subclasses, so their
 * sizes must be ready before Position or PositionAnchor is set. EndPosition and AdjustPosition
 * work on the stored corner directly.
 */
using NortaZo.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public abstract class AbstractHUDComponent : IHUDComponent
    {
        private PositionAnchor _positionAnchor;
        /// <summary>
        /// The stored corner after anchor adjustment. Writing this public field directly skips the
        /// anchor offset that Position applies.
        /// </summary>
        public Vector2 _position;
        /// <summary>
        /// Starts at (1, 1).
        /// </summary>
        public Vector2 _scale = new Vector2(1, 1);
        public Color _color;

        public abstract float Width { get; }
        public abstract float Height { get; }

        public abstract void Draw(SpriteBatch spriteBatch);

        public PositionAnchor PositionAnchor
        {
            get
            {
                return _positionAnchor;
            }
            set
            {
                // Setting the same anchor again does nothing. Otherwise the outer switch picks the
                // old anchor and the inner switch picks the new one, and the stored corner shifts
                // by the current size. For example, going from Left to Right with Width 40 moves X
                // back by 40.
                if (_positionAnchor != value)
                {
                    switch (_positionAnchor)
                    {
                        case PositionAnchor.Left:
                            switch (value)
                            {
                                case PositionAnchor.Center:
                                    _position.X -= Width / 2f;
                                    _position.Y -= Height / 2f;
                                    break;
                                case PositionAnchor.Right:
                                    _position.X -= Width;
                                    break;
                            }
                            break;
                        case PositionAnchor.Center:
                            switch (value)
                            {
                                case PositionAnchor.Left:
                                    _position.X += Width / 2f;
                                    _position.Y += Height / 2f;
                                    break;
                                case PositionAnchor.Right:
                                    _position.X -= Width / 2f;
                                    _position.Y += Height / 2f;
                                    break;
                            }
                            break;
                        case PositionAnchor.Right:
                            switch (value)
                            {
                                case PositionAnchor.Center:
                                    _position.X += Width / 2f;
                                    _position.Y -= Height / 2f;
                                    break;
                                case PositionAnchor.Left:
                                    _position.X += Width;
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    // Saved after the shift so that later Position sets use the new anchor.
                    _positionAnchor = value;
                }
            }
        }

        public virtual Vector2 Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
                // For example, with a Center anchor, Width 40 and Height 20, setting (100, 50)
                // stores (80, 40). A Left anchor stores the value as given.
                switch (_positionAnchor)
                {
                    case PositionAnchor.Left:
                        break;
                    case PositionAnchor.Center:
                        _position.X -= Width / 2f;
                        _position.Y -= Height / 2f;
                        break;
                    case PositionAnchor.Right:
                        _position.X -= Width;
                        break;
                    default:
                        break;
                }
            }
        }

        public Vector2 EndPosition
        {
            get
            {
                // Bottom-right point: the stored corner plus the current Width and Height.
                Vector2 endPosition = new Vector2();
                endPosition.X = _position.X + Width;
                endPosition.Y = _position.Y + Height;
                return endPosition;
            }
        }

        public virtual Vector2 Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;
            }
        }

        public virtual Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public void AdjustPosition(int deltaX, int deltaY)
        {
            // Moves the stored corner by whole units without any anchor adjustment.
            _position.X += deltaX;
            _position.Y += deltaY;
        }
    }
}
