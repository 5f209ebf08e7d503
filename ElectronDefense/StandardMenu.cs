/*
 * Provides a menu that stacks its items centred on a point and moves a highlight between them from
 * gamepad or keyboard input. It can also draw a fixed background and text image around the items.
 * Each Update runs the base menu update and then, unless the menu is fading or fully transparent,
 * reads input. Input either sets GoBack, marks the highlighted item Selected, or steps ActiveIndex
 * with wrap-around. With the Fixed background type, items draw only their overlays and the menu
 * draws the background and text textures itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class StandardMenu : Menu
    {
        #region Fields
        private MenuBackgroundType _menuBackgroundType;
        private Texture2D _fixedBackground;
        private Texture2D _fixedText;
        #endregion

        #region Properties
        public MenuBackgroundType MenuBackgroundType
        {
            get
            {
                return _menuBackgroundType;
            }
            set
            {
                _menuBackgroundType = value;
                // Only items already in Items are updated; items added after this setter runs keep
                // their own setting until it is assigned again.
                RenderOverlaysOnly(_menuBackgroundType == MenuBackgroundType.Fixed);
            }
        }

        public Texture2D FixedBackground
        {
            get
            {
                return _fixedBackground;
            }
            set
            {
                _fixedBackground = value;
                // Centres the background on Center, e.g. Center (640, 360) with a 400 by 300
                // texture gives Position (440, 210). Setting null leaves Position unchanged.
                if (_fixedBackground != null)
                {
                    Position.X = Center.X - _fixedBackground.Width / 2;
                    Position.Y = Center.Y - _fixedBackground.Height / 2;
                    Position.Z = 0f;
                }
            }
        }
        public Texture2D FixedText
        {
            get
            {
                return _fixedText;
            }
            set
            {
                _fixedText = value;
            } 
        }
        #endregion

        #region Constructor
        public StandardMenu(ref Vector2 center, MenuOrientation orientation, MenuBackgroundType backgroundType)
        {
            Center.X = center.X;
            Center.Y = center.Y;
            Center.Z = 0f;

            // Wrap-around is always enabled for this menu, letting HandleInput move the highlight
            // past either end.
            _scrollAround = true;

            MenuOrientation = orientation;
            // Assigning through the property also pushes the overlay-only flag to the current
            // items.
            MenuBackgroundType = backgroundType;
        }
        #endregion

        public void RenderOverlaysOnly(bool overlaysOnly)
        {
            foreach (MenuItem item in Items)
            {
                item.RenderOverlaysOnly = overlaysOnly;  
            }
        }

        protected override void CenterItems(ref Vector2 textOffset)
        {
            int count = Items.Count;
            int y = 0;

            // Total height of the stack is each item's height plus the gap, minus the gap after
            // the last item. E.g. three items 40 high with a gap of 10 give 140, halved to 70, so
            // with Center.Y 360 the items start at 290, 340 and 390.
            foreach (var item in Items)
            {
                y += item.Height + SpaceBetweenItems;
            }

            y -= SpaceBetweenItems;
            y /= 2;
            y = (int)Center.Y - y;

            // Center on X screen
            // Center Y based on number of items
            for (int i = 0; i < count; i++)
            {
                Vector2 pos = Items[i].Position;
                pos.X = Center.X - Items[i].Width / 2;
                pos.Y = y;

                Items[i].Position = pos;

                // Text is centred inside the item only when drawn from a font rather than a
                // texture, by adding half the unused width and height plus textOffset to the
                // item's position.
                if (Items[i].TextTexture == null && Items[i].TextFont != null)
                {
                    // Center text
                    pos = Items[i].Position;
                    Vector2 textMeasurement = Items[i].TextFont.MeasureString(Items[i].Text);
                    pos.X = pos.X + ((Items[i].Width - textMeasurement.X) / 2f + textOffset.X);
                    pos.Y = pos.Y + ((Items[i].Height - textMeasurement.Y) / 2f + textOffset.Y);

                    Items[i].TextPosition = pos;
                }

                y += Items[i].Height + SpaceBetweenItems;
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);

            // Input is ignored during any fade and while the menu is fully transparent, so a menu
            // fading in or out cannot act on presses.
            if (Fading != Fading.None || AlphaColor.W <= 0f)
            {
                return;
            }

            HandleInput();
        }

        protected override void HandleInput()
        {
            // Going back requires a menu that is not the top one. Escape only counts on the frame
            // it goes down, since the previous key state must be up.
            if (!IsTopMenu && (XInputHelper.ActiveGamePad.BPressed || 
                (XInputHelper.CurrentKeyState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape)
                && XInputHelper.PreviousKeyState.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Escape))))
            {
                GoBack = true;
                if (Fade)
                {
                    FadeOut();
                }
                return;
            }

            // A press selects only an enabled highlighted item; while A is pressed, no movement is
            // read and CanMove keeps its value.
            if (XInputHelper.ActiveGamePad.APressed)
            {
                if (HighlightedItem != null && !HighlightedItem.IsDisabled)
                {
                    HighlightedItem.Selected = true;
                    if (Fade)
                    {
                        FadeOut();
                    }
                }
            }
            else
            {
                // The outer test picks the direction from the d-pad or left stick. The inner test
                // on CanMove limits movement to one step per press or tilt, because CanMove
                // returns to true only in the final else, when neither direction branch matches.
                if ((ActiveIndex < Items.Count - 1 || _scrollAround) &&
                    (
                    (MenuOrientation == MenuOrientation.Vertical && (XInputHelper.ActiveGamePad.DownPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY < 0)) ||
                    (MenuOrientation == MenuOrientation.Horizontal && (XInputHelper.ActiveGamePad.RightPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX > 0))
                    ))
                {
                    if (CanMove && (ActiveIndex < Items.Count - 1 || _scrollAround) && !Items[NextIndex].Locked)
                    {
                        Items[ActiveIndex].Deselect();
                        ActiveIndex++;
                        Items[ActiveIndex].Highlighted = true;

                        CanMove = false;
                    }
                }
                else if ((ActiveIndex > 0 || _scrollAround) &&
                    (
                    (MenuOrientation == MenuOrientation.Vertical && (XInputHelper.ActiveGamePad.UpPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY > 0)) ||
                    (MenuOrientation == MenuOrientation.Horizontal && (XInputHelper.ActiveGamePad.LeftPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX < 0))
                    ))
                {
                    // The lock check looks at the previous item with wrap-around, e.g. with 4
                    // items and ActiveIndex 0 it checks item 3.
                    if (CanMove && (ActiveIndex > 0 || _scrollAround) && !Items[(ActiveIndex + Items.Count - 1) % Items.Count].Locked)
                    {
                        Items[ActiveIndex].Deselect();
                        ActiveIndex--;
                        Items[ActiveIndex].Highlighted = true;

                        CanMove = false;
                    }
                }
                else
                    CanMove = true;
            }
        }

        public override void Render()
        {
            Vector2 pos = new Vector2(Position.X, Position.Y);

            if (MenuBackgroundType == MenuBackgroundType.Fixed && FixedBackground != null)
            {
                // Draw order is background, items, fixed text, then title, so the fixed text and
                // title appear over the items; all use AlphaColor so they fade together.
                GraphicsManager.Instance.SpriteBatch.Draw(FixedBackground, pos, new Color(AlphaColor));
            }

            foreach (MenuItem item in Items)
            {
                item.Render(AlphaColor.W);
            }

            if (MenuBackgroundType == MenuBackgroundType.Fixed && FixedText != null)
            {
                GraphicsManager.Instance.SpriteBatch.Draw(FixedText, pos, new Color(AlphaColor));
            }

            if (_title != null)
            {
                GraphicsManager.Instance.SpriteBatch.Draw(_title, _titlePosition, new Color(AlphaColor));
            }
        }

        protected override void Dispose(bool all)
        {
            // Only drops the texture references without disposing the textures; base.Dispose still
            // runs on every call.
            if (!_isDisposed)
            {
                if (_fixedBackground != null)
                {
                    _fixedBackground = null;
                }
                if (_fixedText != null)
                {
                    _fixedText = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
