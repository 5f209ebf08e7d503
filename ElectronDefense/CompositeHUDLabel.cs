/*
 * Lays child labels out left to right as one label. Setting Position places the first child at the
 * composite's anchor-adjusted corner, and each later child after the summed widths of the children
 * before it. Scale, Color and Font are passed on to every child. Width sums the child widths and
 * Height takes the tallest child, so the base anchor math treats the row as one box. Children must
 * be in Components before Position is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TD
{
    public class CompositeHUDLabel : AbstractHUDLabel
    {
        private List<IHUDLabel> _components;

        public List<IHUDLabel> Components
        {
            get { return _components; }
        }

        public override Vector2 Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Runs the base anchor math, which uses this composite's total Width and Height.
                base.Position = value;
                // Needs at least one child, since index 0 is read. With child widths 30, 10 and 20
                // at corner (100, 50), the children land at X 100, 130 and 140, all at Y 50.
                _components[0].Position = base.Position;
                float offsetX = 0;
                for (int i = 1; i < _components.Count; i++)
                {
                    offsetX += _components[i - 1].Width;
                    _components[i].Position = new Vector2(base.Position.X + offsetX, base.Position.Y);
                }
            }
        }

        public override Vector2 Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                _scale = value;
                for (int i = 0; i < _components.Count; i++)
                {
                    _components[i].Scale = value;
                }
            }
        }

        public override Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                for (int i = 0; i < _components.Count; i++)
                {
                    _components[i].Color = value;
                }
            }
        }

        public override SpriteFont Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                for (int i = 0; i < _components.Count; i++)
                {
                    _components[i].Font = value;
                }
            }
        }

        public override float Width
        {
            get
            {
                // Sum of the child widths; zero with no children.
                float width = 0;
                for (int i = 0; i < _components.Count; i++)
                {
                    width += _components[i].Width;
                }
                return width;
            }
        }

        public override float Height
        {
            get
            {
                // Height of the tallest child; zero with no children.
                float height = 0;
                for (int i = 0; i < _components.Count; i++)
                {
                    height = Math.Max(height, _components[i].Height);
                }
                return height;
            }
        }

        public CompositeHUDLabel()
            : this(10)
        {
        }

        public CompositeHUDLabel(int componentCount)
        {
            // Sets only the list's starting capacity, so more children can still be added. The
            // default constructor uses 10.
            _components = new List<IHUDLabel>(componentCount);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Each child draws itself at the position the Position setter gave it.
            for (int i = 0; i < _components.Count; i++)
            {
                _components[i].Draw(spriteBatch);
            }
        }

        public override string ToString()
        {
            string result = string.Empty;
            foreach (IHUDLabel component in _components)
            {
                result += component.ToString();
            }
            return result;
        }
    }
}
