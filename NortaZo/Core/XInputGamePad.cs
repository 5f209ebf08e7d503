/*
 * Holds the current and previous merged pad states, which XInputHelper.Update feeds once per
 * frame. Each Pressed property compares the two states to find a button's down edge. Sticks and
 * triggers read only the current state. Vibration goes to the active player's pad and is dropped
 * while muted or when no player is active.
 */
using Microsoft.Xna.Framework.Input;

namespace NortaZo.Core
{
    // The active player's pad with the keyboard folded in (see XInputHelper). *Pressed members are true
    // on the update a button goes down.
    public class XInputGamePad
    {
        #region Fields

        private GamePadState _state;
        private GamePadState _previousState;
        private bool _muted;

        #endregion

        #region States

        public GamePadState State
        {
            get { return _state; }
        }

        public GamePadState PreviousState
        {
            get { return _previousState; }
        }

        internal void Update(GamePadState state)
        {
            // The old state must be saved before it is overwritten, or every down-edge test would
            // read false.
            _previousState = _state;
            _state = state;
        }

        private bool Pressed(Buttons button)
        {
            // A button down now and up on the last update gives true; a button held across both
            // gives false, so holding it fires only once.
            return _state.IsButtonDown(button) && !_previousState.IsButtonDown(button);
        }

        #endregion

        #region Buttons

        public bool APressed { get { return Pressed(Buttons.A); } }
        public bool BPressed { get { return Pressed(Buttons.B); } }
        public bool XPressed { get { return Pressed(Buttons.X); } }
        public bool YPressed { get { return Pressed(Buttons.Y); } }
        public bool StartPressed { get { return Pressed(Buttons.Start); } }
        public bool BackPressed { get { return Pressed(Buttons.Back); } }
        public bool LeftShoulderPressed { get { return Pressed(Buttons.LeftShoulder); } }
        public bool RightShoulderPressed { get { return Pressed(Buttons.RightShoulder); } }
        /// <summary>
        /// Triggers act as buttons here only because XInputHelper sets their bits once they pass
        /// its threshold.
        /// </summary>
        public bool LeftTriggerPressed { get { return Pressed(Buttons.LeftTrigger); } }
        public bool RightTriggerPressed { get { return Pressed(Buttons.RightTrigger); } }
        public bool LeftStickPressed { get { return Pressed(Buttons.LeftStick); } }
        public bool UpPressed { get { return Pressed(Buttons.DPadUp); } }
        public bool DownPressed { get { return Pressed(Buttons.DPadDown); } }
        public bool LeftPressed { get { return Pressed(Buttons.DPadLeft); } }
        public bool RightPressed { get { return Pressed(Buttons.DPadRight); } }

        public bool CheckPressed(Keys key)
        {
            // This uses the helper's raw keyboard states, not the key map, so any key can be
            // tested; it sees the edge on the same update as the pad buttons.
            return XInputHelper.CurrentKeyState.IsKeyDown(key) && XInputHelper.PreviousKeyState.IsKeyUp(key);
        }

        #endregion

        #region Sticks and Triggers

        public float ThumbStickLeftX { get { return _state.ThumbSticks.Left.X; } }
        public float ThumbStickLeftY { get { return _state.ThumbSticks.Left.Y; } }
        public float ThumbStickRightX { get { return _state.ThumbSticks.Right.X; } }
        public float ThumbStickRightY { get { return _state.ThumbSticks.Right.Y; } }
        public float LeftTrigger { get { return _state.Triggers.Left; } }
        public float RightTrigger { get { return _state.Triggers.Right; } }

        #endregion

        #region Vibration

        public void SetVibration(float leftMotor, float rightMotor)
        {
            // Without an active player there is no pad to drive, so the call does nothing.
            if (!_muted && XInputHelper.ActivePlayer.HasValue)
            {
                GamePad.SetVibration(XInputHelper.ActivePlayer.Value, leftMotor, rightMotor);
            }
        }

        // Suspends vibration until UnMute.
        public void Mute()
        {
            if (XInputHelper.ActivePlayer.HasValue)
            {
                // The motors are stopped at once, because the last level set would otherwise keep
                // running while later calls are blocked.
                GamePad.SetVibration(XInputHelper.ActivePlayer.Value, 0.0f, 0.0f);
            }
            _muted = true;
        }

        public void UnMute()
        {
            _muted = false;
        }

        #endregion
    }
}
