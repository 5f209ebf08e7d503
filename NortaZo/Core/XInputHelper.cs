/*
 * Reads the keyboard and the active player's pad once per frame and merges them. A mapped key sets
 * its button, stick keys push the axis to its end, and trigger keys pull the trigger fully. Update
 * must run each frame before input is read, because the keyboard edge states and the active pad's
 * previous state advance only there. Mouse clicks are caught through an SDL event watch, so short
 * clicks between frames still count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NortaZo.Core
{
    // All input goes through here. The keyboard stands in for the active player's pad through a key map
    // (SetKeyMap): a mapped key held counts as its pad button held.
    public static class XInputHelper
    {
        #region Fields

        /// <summary>
        /// This is the single wrapper handed out as ActiveGamePad; Update feeds it, so it follows
        /// whichever player ActivePlayer names.
        /// </summary>
        private static XInputGamePad _activeGamePad = new XInputGamePad();
        /// <summary>
        /// Stays empty until SetKeyMap runs; until then no key counts as any button.
        /// </summary>
        private static Dictionary<Buttons, Keys> _keyMap = new Dictionary<Buttons, Keys>();
        /// <summary>
        /// Trigger values run from 0 to 1, so this is 30 out of 255 scaled to that range, about
        /// 0.118.
        /// </summary>
        private const float TriggerThreshold = 30.0f / 255.0f;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SdlEventWatch(IntPtr userData, IntPtr sdlEvent);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void SdlAddEventWatch(SdlEventWatch watch, IntPtr userData);
        private const int SdlMouseButtonDown = 0x401;
        /// <summary>
        /// It is kept in a static field so the garbage collector does not collect the delegate that
        /// native SDL calls back into.
        /// </summary>
        private static SdlEventWatch _mouseWatch;
        /// <summary>
        /// Holds one bit per SDL button number; the watch sets bits and GetMouseState clears them.
        /// </summary>
        private static int _mouseButtonsDown;

        #endregion

        #region Properties

        public static XInputGamePad ActiveGamePad
        {
            get { return _activeGamePad; }
        }

        public static PlayerIndex? ActivePlayer { get; set; }

        public static KeyboardState CurrentKeyState { get; private set; }

        public static KeyboardState PreviousKeyState { get; private set; }

        #endregion

        #region Methods

        // The key for each pad button and stick direction, in the order of TD.Settings' Player1* keys.
        public static void SetKeyMap(Keys start, Keys back, Keys a, Keys b, Keys x, Keys y,
            Keys leftStick, Keys leftStickLeft, Keys leftStickRight, Keys leftStickDown, Keys leftStickUp,
            Keys rightStick, Keys rightStickLeft, Keys rightStickRight, Keys rightStickDown, Keys rightStickUp,
            Keys left, Keys right, Keys down, Keys up,
            Keys leftTrigger, Keys rightTrigger, Keys leftShoulder, Keys rightShoulder)
        {
            // Each button is assigned through the indexer, so a later call replaces earlier keys;
            // if two buttons share a key, both fire.
            _keyMap[Buttons.Start] = start;
            _keyMap[Buttons.Back] = back;
            _keyMap[Buttons.A] = a;
            _keyMap[Buttons.B] = b;
            _keyMap[Buttons.X] = x;
            _keyMap[Buttons.Y] = y;
            _keyMap[Buttons.LeftStick] = leftStick;
            _keyMap[Buttons.LeftThumbstickLeft] = leftStickLeft;
            _keyMap[Buttons.LeftThumbstickRight] = leftStickRight;
            _keyMap[Buttons.LeftThumbstickDown] = leftStickDown;
            _keyMap[Buttons.LeftThumbstickUp] = leftStickUp;
            _keyMap[Buttons.RightStick] = rightStick;
            _keyMap[Buttons.RightThumbstickLeft] = rightStickLeft;
            _keyMap[Buttons.RightThumbstickRight] = rightStickRight;
            _keyMap[Buttons.RightThumbstickDown] = rightStickDown;
            _keyMap[Buttons.RightThumbstickUp] = rightStickUp;
            _keyMap[Buttons.DPadLeft] = left;
            _keyMap[Buttons.DPadRight] = right;
            _keyMap[Buttons.DPadDown] = down;
            _keyMap[Buttons.DPadUp] = up;
            _keyMap[Buttons.LeftTrigger] = leftTrigger;
            _keyMap[Buttons.RightTrigger] = rightTrigger;
            _keyMap[Buttons.LeftShoulder] = leftShoulder;
            _keyMap[Buttons.RightShoulder] = rightShoulder;
        }

        // A pad's state, with the keyboard folded into player one's.
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state = GamePad.GetState(playerIndex);
            // Only player one gets the keyboard, whatever ActivePlayer is.
            return playerIndex == PlayerIndex.One ? Combine(ref state, CurrentKeyState) : state;
        }

        public static void Update(Game game)
        {
            // With no active player, the pad part is a default all-released state, so only the
            // keyboard drives input.
            Update(Keyboard.GetState(), ActivePlayer.HasValue ? GamePad.GetState(ActivePlayer.Value) : new GamePadState());
        }

        internal static void Update(KeyboardState keyState, GamePadState padState)
        {
            // Shifting the old key state before storing the new one is what lets CheckPressed see
            // a key's down edge.
            PreviousKeyState = CurrentKeyState;
            CurrentKeyState = keyState;
            _activeGamePad.Update(Combine(ref padState, keyState));
        }

        private static bool IsKeyDown(KeyboardState keys, Buttons button)
        {
            Keys key;
            return _keyMap.TryGetValue(button, out key) && keys.IsKeyDown(key);
        }

        private static float Axis(KeyboardState keys, float value, Buttons negative, Buttons positive)
        {
            // A stick at 0.6 with the positive key held gives 1.6, clamped to 1; with both keys
            // held they cancel, leaving 0.6.
            value -= IsKeyDown(keys, negative) ? 1.0f : 0.0f;
            value += IsKeyDown(keys, positive) ? 1.0f : 0.0f;
            return MathHelper.Clamp(value, -1.0f, 1.0f);
        }

        private static GamePadState Combine(ref GamePadState pad, KeyboardState keys)
        {
            Buttons buttons = 0;
            // Only the buttons listed in _buttons are merged here; the trigger bits are set below
            // from the trigger values.
            foreach (Buttons button in _buttons)
            {
                if (pad.IsButtonDown(button) || IsKeyDown(keys, button))
                {
                    buttons |= button;
                }
            }

            Vector2 left = pad.ThumbSticks.Left;
            left.X = Axis(keys, left.X, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight);
            left.Y = Axis(keys, left.Y, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickUp);
            Vector2 right = pad.ThumbSticks.Right;
            right.X = Axis(keys, right.X, Buttons.RightThumbstickLeft, Buttons.RightThumbstickRight);
            right.Y = Axis(keys, right.Y, Buttons.RightThumbstickDown, Buttons.RightThumbstickUp);

            // A trigger counts as pressed past XInput's trigger threshold.
            float leftTrigger = IsKeyDown(keys, Buttons.LeftTrigger) ? 1.0f : pad.Triggers.Left;
            float rightTrigger = IsKeyDown(keys, Buttons.RightTrigger) ? 1.0f : pad.Triggers.Right;
            // A pad trigger at 0.1 is below the threshold, so there is no LeftTrigger bit; a
            // mapped key forces the value to 1 and sets the bit.
            if (leftTrigger > TriggerThreshold)
            {
                buttons |= Buttons.LeftTrigger;
            }
            if (rightTrigger > TriggerThreshold)
            {
                buttons |= Buttons.RightTrigger;
            }

            // The D-pad is passed apart from the button bits, so it is rebuilt from the merged
            // bits to carry key presses as well.
            GamePadDPad dPad = new GamePadDPad(State(buttons, Buttons.DPadUp), State(buttons, Buttons.DPadDown),
                State(buttons, Buttons.DPadLeft), State(buttons, Buttons.DPadRight));

            return new GamePadState(new GamePadThumbSticks(left, right), new GamePadTriggers(leftTrigger, rightTrigger),
                new GamePadButtons(buttons), dPad);
        }

        // The mouse, with a button that went down since the last call counted as pressed, so that a click which begins
        // and ends between two frames is seen too (MonoGame reads only the buttons held at the moment it asks).
        public static MouseState GetMouseState()
        {
            // The watch is installed on the first call only; after that the static field stays
            // set.
            if (_mouseWatch == null)
            {
                // SDL_AddEventWatch, from the SDL library MonoGame has loaded: SDL calls the watch on each event it queues.
                _mouseWatch = WatchMouseButtons;
                // MonoGame's internal Sdl class is found by reflection to get the handle of the
                // loaded SDL library; this throws if that type or field is absent.
                IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
                Marshal.GetDelegateForFunctionPointer<SdlAddEventWatch>(NativeLibrary.GetExport(sdl, "SDL_AddEventWatch"))(_mouseWatch, IntPtr.Zero);
            }

            MouseState state = Mouse.GetState();
            // Exchange reads and clears the bits in one step, so a click that the watch records
            // during the read is not lost.
            int down = Interlocked.Exchange(ref _mouseButtonsDown, 0);
            return new MouseState(state.X, state.Y, state.ScrollWheelValue, Pressed(state.LeftButton, down, 1),
                Pressed(state.MiddleButton, down, 2), Pressed(state.RightButton, down, 3), state.XButton1, state.XButton2);
        }

        private static ButtonState Pressed(ButtonState held, int down, int sdlButton)
        {
            // A left click between frames sets bit 1 << 1, so the left button reads Pressed even
            // though Mouse.GetState saw it released.
            return (down & (1 << sdlButton)) != 0 ? ButtonState.Pressed : held;
        }

        // An SDL_MouseButtonEvent: its type first, its button (1 left, 2 middle, 3 right) at byte 16.
        private static int WatchMouseButtons(IntPtr userData, IntPtr sdlEvent)
        {
            // All other event types pass through unchanged.
            if (Marshal.ReadInt32(sdlEvent) == SdlMouseButtonDown)
            {
                _mouseButtonsDown |= 1 << Marshal.ReadByte(sdlEvent, 16);
            }
            return 1;
        }

        private static ButtonState State(Buttons buttons, Buttons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>
        /// The digital buttons merged from pad and keys; triggers are left out because Combine
        /// derives them from the analog values.
        /// </summary>
        private static readonly Buttons[] _buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        #endregion
    }
}
