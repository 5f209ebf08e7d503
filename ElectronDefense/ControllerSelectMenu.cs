/*
 * Runs a menu whose input step polls gamepads One through Four through XInputHelper. On the first
 * pad found pressing Start or A, it stores that pad on the game instance, marks the item at
 * _activeIndex selected and, when Fade is set, begins a fade-out. Polling stops at that pad, so
 * when several pads press in the same frame the lowest-numbered one wins.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using NortaZo.Graphics;
using NortaZo.Core;
#endregion
namespace TD
{
    public class ControllerSelectMenu : StandardMenu
    {
        public ControllerSelectMenu(ref Vector2 center, MenuOrientation orientation, MenuBackgroundType backgroundType)
            : base(ref center, orientation, backgroundType)
        {
        }

        protected override void HandleInput()
        {
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
            {
                GamePadState gamePadState = XInputHelper.GetState(p);

                // The first controller pressing Start or A becomes the active player.
                if (gamePadState.Buttons.Start == ButtonState.Pressed || gamePadState.Buttons.A == ButtonState.Pressed)
                {
                    TDGame.Instance.ActivePlayer = p;

                    Items[_activeIndex].Selected = true;

                    if (Fade)
                    {
                        FadeOut();
                    }

                    break;
                }
            }
        }
    }
}
