/*
 * Shows a fixed window of _visibleItems items from a row or column, fading items just beyond each
 * end and hiding those further out. The window starts at _firstVisibleIndex. Moving it shifts
 * every item by ItemStep through MoveItems, either at once (ScrollToIndex, CenterItems) or spread
 * over ScrollSpeed by Update using _scrollDistance and _scrollTimeLeft. Input moves the active
 * item one step at a time, and the window follows it. All items are taken to be the size of the
 * first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;

namespace TD
{
    /// <summary>
    /// A menu that shows a window of items and scrolls it along the list;
    /// items just outside the window fade out over NumberOfAlphaLevels steps.
    /// </summary>
    public class SpinboxMenu : Menu
    {
        #region Fields
        private int _visibleItems;
        private int _numberOfAlphaLevels;
        private int _firstVisibleIndex;

        private TimeSpan _scrollSpeed = TimeSpan.FromMilliseconds(100);
        private TimeSpan _scrollTimeLeft;
        /// <summary>
        /// The full shift of one scroll; Update applies it in slices as _scrollTimeLeft runs down.
        /// </summary>
        private Vector2 _scrollDistance;

        public MenuItem NextArrow;
        public MenuItem PreviousArrow;
        #endregion

        #region Properties
        public int NumberOfAlphaLevels
        {
            get
            {
                return _numberOfAlphaLevels;
            }
        }

        /// <summary>
        /// Time one item's scroll takes.
        /// </summary>
        public TimeSpan ScrollSpeed
        {
            get
            {
                return _scrollSpeed;
            }
            set
            {
                _scrollSpeed = value;
            }
        }

        public float Width
        {
            get
            {
                if (MenuOrientation == MenuOrientation.Vertical)
                {
                    return Items[0].Width;
                }
                // The horizontal width covers the window plus the faded items on both sides: width
                // 100, spacing 20, 3 visible and 1 level give 120 × 5 = 600.
                return ItemStep.X * (_visibleItems + _numberOfAlphaLevels * 2);
            }
        }

        /// <summary>
        /// Distance from one item to the next along the menu.
        /// </summary>
        private Vector2 ItemStep
        {
            get
            {
                if (MenuOrientation == MenuOrientation.Horizontal)
                {
                    return new Vector2(Items[0].Width + SpaceBetweenItems, 0f);
                }
                return new Vector2(0f, Items[0].Height + SpaceBetweenItems);
            }
        }
        #endregion

        #region Constructor
        public SpinboxMenu(ref Vector2 center, MenuOrientation orientation, int visibleItems, int numberOfAlphaLevels)
        {
            Center.X = center.X;
            Center.Y = center.Y;
            Center.Z = 0f;

            MenuOrientation = orientation;
            _visibleItems = visibleItems;
            _numberOfAlphaLevels = numberOfAlphaLevels;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fades the items outside the visible window by how far they are from it.
        /// </summary>
        public void SetAlphaLevels()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Distance is how many items lie outside the window, and is zero or less inside
                // it. With the window at 2–4 and 2 levels, items 1 and 5 are 1 away at alpha 1 -
                // 1/3 ≈ 0.67, items 0 and 6 are 2 away at 0.33, and item 7 is hidden.
                int distance = Math.Max(_firstVisibleIndex - i, i - (_firstVisibleIndex + _visibleItems - 1));
                Items[i].Visible = distance <= _numberOfAlphaLevels;
                Items[i].Alpha = distance <= 0 ? 1f : 1f - (float)distance / (_numberOfAlphaLevels + 1);
            }
        }

        /// <summary>
        /// Makes the item at index the active one and scrolls it into the window at once.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            // Completes any running slide first, so the shift below starts from settled positions.
            FinishScroll();
            Items[_activeIndex].Deselect();
            ActiveIndex = index;

            // Centres the window on index but keeps it inside the list: with 10 items and 3
            // visible, index 8 gives 7, within the clamp range 0 to 7. Moving the window forward
            // moves the items back by that many steps.
            int first = MathHelper.Clamp(index - _visibleItems / 2, 0, Math.Max(Items.Count - _visibleItems, 0));
            MoveItems(ItemStep * (_firstVisibleIndex - first));
            _firstVisibleIndex = first;
            SetAlphaLevels();
        }

        /// <summary>
        /// Places the previous arrow before the visible window and the next arrow after it.
        /// </summary>
        public void CenterArrows(int spacing)
        {
            Vector2 step = ItemStep;
            Vector2 start = Items[_firstVisibleIndex].Position;
            // End is the far edge of the last visible item: start 100, step 120, 3 visible and
            // spacing 20 give 100 + 360 - 20 = 440.
            Vector2 end = start + step * _visibleItems - new Vector2(Math.Sign(step.X), Math.Sign(step.Y)) * SpaceBetweenItems;

            if (MenuOrientation == MenuOrientation.Horizontal)
            {
                PreviousArrow.Position = new Vector2(start.X - spacing - PreviousArrow.Width, Center.Y - PreviousArrow.Height / 2);
                NextArrow.Position = new Vector2(end.X + spacing, Center.Y - NextArrow.Height / 2);
            }
            else
            {
                PreviousArrow.Position = new Vector2(Center.X - PreviousArrow.Width / 2, start.Y - spacing - PreviousArrow.Height);
                NextArrow.Position = new Vector2(Center.X - NextArrow.Width / 2, end.Y + spacing);
            }
        }

        protected override void CenterItems(ref Vector2 textOffset)
        {
            // The base method centres the whole list. Then, with 7 items, 3 visible and the window
            // at 0, the items shift 2 steps forward, so items 0–2 sit in the middle slots. The 2f
            // keeps a half step when the difference is odd.
            base.CenterItems(ref textOffset);

            // Centre the visible window rather than the whole list
            MoveItems(ItemStep * ((Items.Count - _visibleItems) / 2f - _firstVisibleIndex));
            SetAlphaLevels();
        }

        private void MoveItems(Vector2 distance)
        {
            foreach (MenuItem item in Items)
            {
                item.Position += distance;
                // Text positions move with the items so the labels stay on them.
                item.TextPosition += distance;
            }
        }

        private void FinishScroll()
        {
            // Jumps the remaining fraction of the slide at once; with no time left it moves
            // nothing.
            MoveItems(_scrollDistance * (float)(_scrollTimeLeft.TotalSeconds / _scrollSpeed.TotalSeconds));
            _scrollTimeLeft = TimeSpan.Zero;
        }

        /// <summary>
        /// Moves the window one item towards the active item, sliding the items over ScrollSpeed.
        /// </summary>
        private void ScrollToActiveItem()
        {
            // -1 when the active item is before the window, 1 when it is after, 0 when it is
            // inside. The window moves only one item, which matches the one-step moves from input.
            int direction = _activeIndex < _firstVisibleIndex ? -1 : (_activeIndex >= _firstVisibleIndex + _visibleItems ? 1 : 0);
            if (direction != 0)
            {
                FinishScroll();
                _firstVisibleIndex += direction;
                // Moving the window forward slides the items back by one step over ScrollSpeed.
                _scrollDistance = -direction * ItemStep;
                _scrollTimeLeft = _scrollSpeed;
                SetAlphaLevels();
            }
        }

        protected override void HandleInput()
        {
            // Escape counts only on the frame it goes down. A back request ends input handling for
            // the frame, and a top menu ignores it.
            if (!IsTopMenu && (XInputHelper.ActiveGamePad.BPressed ||
                (XInputHelper.CurrentKeyState.IsKeyDown(Keys.Escape)
                && XInputHelper.PreviousKeyState.IsKeyUp(Keys.Escape))))
            {
                GoBack = true;
                if (Fade)
                {
                    FadeOut();
                }
                return;
            }

            bool vertical = MenuOrientation == MenuOrientation.Vertical;
            bool next = vertical ?
                (XInputHelper.ActiveGamePad.DownPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY < 0) :
                (XInputHelper.ActiveGamePad.RightPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX > 0);
            bool previous = vertical ?
                (XInputHelper.ActiveGamePad.UpPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY > 0) :
                (XInputHelper.ActiveGamePad.LeftPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX < 0);

            if (XInputHelper.ActiveGamePad.APressed)
            {
                // A picks the highlighted item, not the active one; a disabled or missing
                // highlight does nothing.
                if (HighlightedItem != null && !HighlightedItem.IsDisabled)
                {
                    HighlightedItem.Selected = true;
                    if (Fade)
                    {
                        FadeOut();
                    }
                }
            }
            else if (next || previous)
            {
                int index = _activeIndex + (next ? 1 : -1);
                // There is no wrapping at the ends. After a move, CanMove stays false until a
                // frame with no direction and no A, so a held stick or pad moves one item per
                // push.
                if (CanMove && index >= 0 && index < Items.Count)
                {
                    Items[_activeIndex].Deselect();
                    ActiveIndex = index;
                    Items[_activeIndex].Highlighted = true;
                    ScrollToActiveItem();

                    CanMove = false;
                }
            }
            else
            {
                CanMove = true;
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);

            if (_scrollTimeLeft > TimeSpan.Zero)
            {
                // Taking the smaller of the two makes the slices add up to exactly
                // _scrollDistance: at 16 ms frames, a 100 ms scroll moves six slices of 16 and one
                // of 4.
                TimeSpan step = elapsedTime < _scrollTimeLeft ? elapsedTime : _scrollTimeLeft;
                MoveItems(_scrollDistance * (float)(step.TotalSeconds / _scrollSpeed.TotalSeconds));
                _scrollTimeLeft -= step;
            }

            // Input is ignored while fading or while fully transparent.
            if (Fading != Fading.None || AlphaColor.W <= 0f)
            {
                return;
            }

            HandleInput();
        }

        public override void Render()
        {
            base.Render();

            // Each arrow shows only while items lie beyond that end of the window.
            if (Visible && PreviousArrow != null && _firstVisibleIndex > 0)
            {
                PreviousArrow.Render(AlphaColor.W);
            }
            if (Visible && NextArrow != null && _firstVisibleIndex + _visibleItems < Items.Count)
            {
                NextArrow.Render(AlphaColor.W);
            }
        }
        #endregion
    }
}
