/*
 * Builds small menus in code and drives them one frame at a time, checking where the highlight
 * goes and when menus fade. Frame feeds the keys held in that frame to XInputHelper and then
 * updates the menu, so a key counts as a new press only after a frame without it. WithItems fills
 * a menu with 50-wide items and starts the highlight on the first one. Every test passes its menu
 * through the shared static _time and 20 ms _frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using TD;
using Xunit;

namespace Tests
{
    // Menu navigation as StandardMenu drives it and SpinboxMenu scrolling, with keys fed through XInputHelper
    // under the game's own key map (settings.xml: W/S up/down, A/D left/right, Enter = A, Escape = B).
    // In the Game collection: the booted game sets that map, and tests that drive XInputHelper run one at a time.
    [Collection("Game")]
    public class MenuTests
    {
        static TimeSpan _time = TimeSpan.Zero;
        /// <summary>
        /// Ten frames are 200 ms, twice the 100 ms fade time set below, so a fade has surely
        /// finished after them.
        /// </summary>
        static TimeSpan _frame = TimeSpan.FromMilliseconds(20);

        // One frame: the keys held now reach XInputHelper, then the menu updates.
        static void Frame(Menu menu, params Keys[] keys)
        {
            XInputHelper.Update(new KeyboardState(keys), new GamePadState());
            menu.Update(ref _time, ref _frame);
        }

        static T WithItems<T>(T menu, int count) where T : Menu
        {
            for (int i = 0; i < count; i++)
            {
                menu.Items.Add(new MenuItem(i.ToString(), new Vector2(i * 50, 0), 50, 40, null, Color.White, Color.White));
            }
            // Silenced before the highlight is moved by hand, so setting it plays no cue.
            menu.SilentHighlight(true); // a sounding highlight plays a cue
            menu.ActiveIndex = 0;
            menu.Items[0].Highlighted = true;
            return menu;
        }

        static StandardMenu NewStandardMenu()
        {
            var center = new Vector2(400, 300);
            return WithItems(new StandardMenu(ref center, MenuOrientation.Vertical, MenuBackgroundType.Individual), 3);
        }

        [Fact]
        public void KeysMoveTheHighlightOneItemPerPressAndWrapAround()
        {
            var menu = NewStandardMenu();

            // S held over two frames is one press, giving index 1; each later press comes after a
            // frame without keys.
            Frame(menu, Keys.S);
            Frame(menu, Keys.S);
            Assert.Equal(1, menu.ActiveIndex);
            Frame(menu);
            Frame(menu, Keys.S);
            Frame(menu);
            // From index 2, the last item, S wraps to 0; W from 0 then wraps back to 2.
            Frame(menu, Keys.S);
            Assert.Equal(0, menu.ActiveIndex);
            Frame(menu);
            Frame(menu, Keys.W);
            Assert.Equal(2, menu.ActiveIndex);
            Assert.Same(menu.Items[2], menu.HighlightedItem);
            Assert.False(menu.Items[0].Highlighted);
        }

        [Fact]
        public void LockedItemsStopTheCursorDisabledOnesCannotBeChosenAndAChoiceFadesTheMenuOut()
        {
            var menu = NewStandardMenu();
            menu.Fade = true;
            menu.FadeTime = TimeSpan.FromMilliseconds(100);
            menu.Items[1].Locked = true;
            menu.Items[2].IsDisabled = true;

            menu.FadeIn(true);
            // While the menu is fading in, W is ignored and the index stays at 0.
            Frame(menu, Keys.W);
            Assert.Equal(Fading.In, menu.Fading);
            Assert.Equal(0, menu.ActiveIndex);
            for (int i = 0; i < 10; i++)
            {
                Frame(menu);
            }
            Assert.Equal(Fading.None, menu.Fading);

            // Item 1 is locked, so S from 0 does not move past it.
            Frame(menu, Keys.S);
            Assert.Equal(0, menu.ActiveIndex);
            Frame(menu);
            // W from 0 wraps to the disabled item 2, which can be highlighted but not chosen.
            Frame(menu, Keys.W);
            Assert.Equal(2, menu.ActiveIndex);
            Frame(menu);
            // W from 2 would land on the locked item 1, so the cursor stays on 2.
            Frame(menu, Keys.W);
            Assert.Equal(2, menu.ActiveIndex);
            Frame(menu);
            Frame(menu, Keys.Enter);
            Assert.Null(menu.SelectedItem);

            Frame(menu);
            // S from 2 wraps to 0, and Enter there chooses item 0 and starts the fade out, which
            // ends at alpha 0.
            Frame(menu, Keys.S);
            Frame(menu);
            Frame(menu, Keys.Enter);
            Assert.Same(menu.Items[0], menu.SelectedItem);
            Assert.Equal(Fading.Out, menu.Fading);
            for (int i = 0; i < 10; i++)
            {
                Frame(menu);
            }
            Assert.Equal(Fading.None, menu.Fading);
            Assert.Equal(0f, menu.AlphaColor.W);

            // Clearing the choice and fading in again makes the menu take input once more, so
            // Escape sets GoBack.
            menu.ClearSelection();
            menu.FadeIn(true);
            for (int i = 0; i < 10; i++)
            {
                Frame(menu);
            }
            Frame(menu, Keys.Escape);
            Assert.True(menu.GoBack);
        }

        // The title's shifting background moves straight to each destination, a diagonal one too, then on to the next.
        [Fact]
        public void ShiftingBackgroundReachesADiagonalMoveAndGoesOn()
        {
            Vector2 position = Vector2.Zero, move = new Vector2(-4, 4);
            var background = new ShiftingBackground(ref position, 2, ref move, null);
            TimeSpan time = TimeSpan.Zero, step = TimeSpan.FromSeconds(0.1);
            // 40 steps of 0.1 s give 4 s: the background has passed (-4, 4) and kept moving.
            for (int i = 0; i < 40; i++)
            {
                background.Update(ref time, ref step);
            }

            Assert.True(background.Position.X < -4 && background.Position.Y > 4);
        }

        [Fact]
        public void SpinboxScrollsItsWindowToAnIndexAndAlongWithTheCursor()
        {
            var center = new Vector2(400, 300);
            var menu = WithItems(new SpinboxMenu(ref center, MenuOrientation.Horizontal, 11, 1), 30);
            menu.ScrollSpeed = TimeSpan.FromMilliseconds(80);

            // The window holds 11 items around index 20: items 15 to 25 at full alpha, with 15 at
            // x 0, and the edge items 14 and 26 still visible, 26 at half alpha.
            menu.ScrollToIndex(20);
            Assert.Equal(20, menu.ActiveIndex);
            Assert.Equal(0f, menu.Items[15].Position.X);
            Assert.Equal(1f, menu.Items[25].Alpha);
            Assert.Equal(0.5f, menu.Items[26].Alpha);
            Assert.True(menu.Items[14].Visible);
            Assert.False(menu.Items[13].Visible);
            Assert.False(menu.Items[27].Visible);

            menu.Items[20].Highlighted = true;
            for (int i = 0; i < 6; i++)
            {
                // Six presses move from 20 to 26, and the frames after them let the window scroll
                // one item at a time.
                Frame(menu, Keys.D);
                Frame(menu);
            }
            Assert.Equal(26, menu.ActiveIndex);
            for (int i = 0; i < 3; i++)
            {
                Frame(menu);
            }
            // 26 lies ten 50-unit steps right of 16, so the window is now items 16 to 26, with the
            // cursor on its right edge.
            Assert.Equal(500f, menu.Items[26].Position.X, 3);
            Assert.Equal(0f, menu.Items[16].Position.X, 3);
            Assert.False(menu.Items[14].Visible);
            Assert.Equal(0.5f, menu.Items[27].Alpha);

            for (int i = 0; i < 5; i++)
            {
                Frame(menu, Keys.D);
                Frame(menu);
            }
            // This is the sixth press from 26, and the index stops at 29, the last item; a
            // StandardMenu would wrap around instead.
            Frame(menu, Keys.D);
            Assert.Equal(29, menu.ActiveIndex);
        }
    }
}
