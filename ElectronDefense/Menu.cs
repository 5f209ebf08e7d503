/*
 * Keeps a list of MenuItems with an active index, lays them out in a row or column around Center,
 * and fades the whole menu through AlphaColor.W. Update first advances the fade and then updates
 * every item. Render draws each item at the current alpha and then the optional title. Selection
 * and highlight flags live on the items, and the menu's properties query them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    public class Menu : IDisposable
    {
        #region Fields
        protected bool _isDisposed;
        protected bool _scrollAround;
        protected Texture2D _title;
        protected Vector2 _titlePosition;
        protected int _activeIndex;

        private MenuOrientation _menuOrientation;
        private Fading _fading = Fading.None;

        public Vector3 Center;
        public Vector3 Position;
        public Vector4 AlphaColor = Vector4.One;
        public List<MenuItem> Items = new List<MenuItem>();
        public int SpaceBetweenItems;
        public bool CanMove = true;
        public bool Fade;
        public bool IsTopMenu;
        public bool GoBack;
        public bool Visible = true;
        public TimeSpan FadeTime = TimeSpan.FromSeconds(0.5);
        #endregion

        #region Properties
        public MenuOrientation MenuOrientation
        {
            get
            {
                return _menuOrientation;
            }
            set
            {
                _menuOrientation = value;
            }
        }

        public Fading Fading
        {
            get
            {
                return _fading;
            }
        }

        /// <summary>
        /// Index of the item the cursor is on; wraps around the ends of the list.
        /// </summary>
        public int ActiveIndex
        {
            get
            {
                return _activeIndex;
            }
            set
            {
                // Wraps any value, negative ones included: with 5 items, -1 gives (-1 % 5 + 5) % 5
                // = 4 and 7 gives 2. With no items it stays 0.
                _activeIndex = Items.Count > 0 ? (value % Items.Count + Items.Count) % Items.Count : 0;
            }
        }

        public int NextIndex
        {
            get
            {
                // Wraps to 0 after the last item.
                return (_activeIndex + 1) % Items.Count;
            }
        }

        public MenuItem ActiveItem
        {
            get
            {
                return Items[_activeIndex];
            }
        }

        public MenuItem HighlightedItem
        {
            get
            {
                // The first highlighted item, or null when none is highlighted.
                return Items.Find(item => item.Highlighted);
            }
        }

        public MenuItem SelectedItem
        {
            get
            {
                return Items.Find(item => item.Selected);
            }
        }
        #endregion

        #region Methods
        public void Title(Texture2D title, ref Vector2 position)
        {
            _title = title;
            _titlePosition = position;
        }

        /// <summary>
        /// Fades the menu in from transparent, highlighting the active item if asked to.
        /// </summary>
        public void FadeIn(bool highlightActiveItem)
        {
            // Starts fully transparent; Update raises alpha toward 1 while Fading is In.
            AlphaColor.W = 0f;
            _fading = Fading.In;
            if (highlightActiveItem)
            {
                Items[_activeIndex].Highlighted = true;
            }
        }

        public void FadeOut()
        {
            // Fades from the current alpha rather than resetting it.
            _fading = Fading.Out;
        }

        public void ClearSelection()
        {
            foreach (MenuItem item in Items)
            {
                item.Selected = false;
            }
            // Also clears GoBack, so all of the menu's pending choices are reset together.
            GoBack = false;
        }

        public void SilentHighlight(bool silent)
        {
            foreach (MenuItem item in Items)
            {
                item.Silent = silent;
            }
        }

        public void CenterItems(ref Vector2 center, int spacing, ref Vector2 textOffset)
        {
            // Only X and Y of Center are replaced; Z keeps its value.
            Center.X = center.X;
            Center.Y = center.Y;
            SpaceBetweenItems = spacing;

            CenterItems(ref textOffset);
        }

        /// <summary>
        /// Lines the items up along the menu's orientation, centred on Center.
        /// </summary>
        protected virtual void CenterItems(ref Vector2 textOffset)
        {
            bool horizontal = MenuOrientation == MenuOrientation.Horizontal;
            // Starting at minus one gap means n items add n - 1 gaps. Three items 40 high with
            // spacing 10 give -10 + 3 × 50 = 140, so around a Center.Y of 300 their tops land at
            // 230, 280 and 330.
            float length = -SpaceBetweenItems;
            foreach (MenuItem item in Items)
            {
                length += (horizontal ? item.Width : item.Height) + SpaceBetweenItems;
            }

            float offset = (horizontal ? Center.X : Center.Y) - length / 2f;
            foreach (MenuItem item in Items)
            {
                if (horizontal)
                {
                    item.Position = new Vector2(offset, Center.Y - item.Height / 2);
                    offset += item.Width + SpaceBetweenItems;
                }
                else
                {
                    item.Position = new Vector2(Center.X - item.Width / 2, offset);
                    offset += item.Height + SpaceBetweenItems;
                }
                item.CenterText(ref textOffset);
            }
        }

        /// <summary>
        /// Empty here and not called by this class's Update; SpinboxMenu overrides it and calls it
        /// from its own Update.
        /// </summary>
        protected virtual void HandleInput()
        {
        }

        public virtual void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            if (_fading != Fading.None)
            {
                // Each frame moves alpha by elapsed / FadeTime times the integer value of Fading,
                // so the enum's numbers set the direction. At 60 fps and 0.5 s that is 1/30 per
                // frame. Clamp makes alpha land exactly on 0 or 1, which ends the fade.
                AlphaColor.W = MathHelper.Clamp(AlphaColor.W + (int)_fading *
                    (float)(elapsedTime.TotalSeconds / FadeTime.TotalSeconds), 0f, 1f);
                if (AlphaColor.W == 0f || AlphaColor.W == 1f)
                {
                    _fading = Fading.None;
                }
            }

            foreach (MenuItem item in Items)
            {
                item.Update(ref time, ref elapsedTime);
            }
        }

        public virtual void Render()
        {
            if (!Visible)
            {
                return;
            }

            foreach (MenuItem item in Items)
            {
                // Items get the menu's alpha. Drawing uses the shared SpriteBatch, which must
                // already be between Begin and End.
                item.Render(AlphaColor.W);
            }

            if (_title != null)
            {
                GraphicsManager.Instance.SpriteBatch.Draw(_title, _titlePosition, new Color(AlphaColor));
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool all)
        {
            // The flag makes repeat calls do nothing; items are disposed before the list is
            // cleared.
            if (!_isDisposed)
            {
                foreach (MenuItem item in Items)
                {
                    item.Dispose();
                }
                Items.Clear();
                _title = null;
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
