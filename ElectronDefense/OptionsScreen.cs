/*
 * Presents the options popup: four sliders (effects volume, music volume, cursor sensitivity,
 * brightness), four checkboxes and two buttons laid out around the screen centre, with a
 * back-button image in the safe-area corner. LoadContent computes every position once from the
 * viewport and reads the current values from TDGame.Instance.Player. Update runs the menu fade and
 * the repeat timer, and when this screen is active it calls HandleInput. HandleInput moves
 * _selectedOption and writes changes straight to the player and to the sound and gamma helpers.
 * Draw colours each row by whether it is selected. The two buttons push child screens whose event
 * handlers fade the rows back in, and leaving the screen saves the player data.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    /// <summary>
    /// Popup screen for the game options. Each instance keeps its own selection and repeat timer,
    /// and it reads and writes the shared player settings through TDGame.Instance.
    /// </summary>
    public class OptionsScreen : GameScreen
    {
        #region Constants

        /// <summary>
        /// Content paths loaded in LoadContent. The slider foreground is drawn through a source
        /// rectangle, so only its left part shows as the filled portion of the bar.
        /// </summary>
        private const string CONTENT_TITLE = @"textures\menu\menu_options_title";
        private const string CONTENT_SLIDER_BACK = @"textures\menu\menu_options_slider_bg";
        private const string CONTENT_SLIDER_FORE = @"textures\menu\menu_options_slider_hl";
        private const string CONTENT_CHECK_BACK = @"textures\menu\menu_options_checkbox_bg";
        private const string CONTENT_CHECK_FORE = @"textures\menu\menu_options_checkbox";
        private const string CONTENT_BUTTON_BACK = @"textures\menu\menu_options_button_bg";
        private const string CONTENT_BUTTON_HIGH = @"textures\menu\menu_options_button_hl";
        private const string CONTENT_BUTTON_LOCK = @"textures\menu\menu_options_button_locked";
        private const string CONTENT_BUTTON_FONT = @"fonts\hud_zorque_medium";

        /// <summary>
        /// Back-button image drawn at the lower right of the safe area, then the label font and the
        /// cue played on menu moves.
        /// </summary>
        private const string CONTENT_BUTTON_STD = @"textures\menu\menu_buttons";
        private const string CONTENT_FONT = @"fonts\agency_large";
        private const string CONTENT_CURSOR = @"textures\cursor2";
        private const string CONTENT_SOUND_MENU = @"Menu Select 1";

        /// <summary>
        /// Row labels. Each is measured with the label font so that its right edge lines up 50
        /// pixels left of the screen centre.
        /// </summary>
        private const string EFFECT_VOL = "Sound Effect Volume";
        private const string MUSIC_VOL = "Music Volume";
        private const string CURSOR = "Cursor Sensitivity";
        private const string AUTOSELECT = "Autoselect Tower";
        private const string SHOW_TIPS = "Show Tips";
        private const string SHOW_HEALTH = "Show Electron Health";
        private const string RUMBLE_CONTROLLER = "Controller Rumble";
        /// <summary>
        /// Text shown on the two buttons, which differs from their row labels.
        /// </summary>
        private const string CALIBRATE = "Calibrate";
        private const string CALIBRATE_LABEL = "Calibrate Display";
        private const string RESET = "Reset";
        private const string RESET_LABEL = "Reset Player Data";
        private const string ADJUST_BRIGHTNESS = "Adjust Brightness";

        /// <summary>
        /// Initial repeat delay for held pad input. While a direction stays held, Update shortens
        /// the delay starting from this value.
        /// </summary>
        private static TimeSpan _moveTime = TimeSpan.FromMilliseconds(200);

        //warning confirmation
        private const string MBOX_RESET = "This will reset all player data!  \nAre you sure you want to continue?";
        #endregion

        #region Variables

        /// <summary>
        /// Selectable rows in top-to-bottom screen order. HandleInput steps through them by integer
        /// value, so the order here is the navigation order. None marks that nothing is selected,
        /// and it is also the exclusive upper bound for downward wrapping.
        /// </summary>
        private enum Options
        {
            Sound = 0,
            Music,
            Cursor,
            AutoSelectTower,
            ShowTips,
            CreepHealthTowerUpgrade,
            ControllerRumble,
            Gamma,
            CalibrateScreen,
            ResetPlayerData,
            None
        };

        //content
        private Texture2D _title;
        private Texture2D _sliderBackground;
        private Texture2D _sliderForeground;
        private Texture2D _checkBoxBackground;
        private Texture2D _checkBoxForeground;
        private MenuItem _calibrateDisplayButton;
        private MenuItem _resetDataButton;
        private SpriteFont _textFont;
        private Texture2D _buttons;

        //colors
        private Vector3 _textColor = new Color(0x00, 0x9B, 0xFF).ToVector3();
        /// <summary>
        /// Label colour for unselected rows; _textColor above is used for the selected row.
        /// </summary>
        private Vector3 _darkColor = new Color(0, 102, 168).ToVector3();
        /// <summary>
        /// Label colour for the calibrate and reset rows when they are disabled.
        /// </summary>
        private Vector3 _unavailableColor = new Color(55, 55, 55).ToVector3();

        //positions
        private Vector2 _buttonPosition;
        /// <summary>
        /// Each row has a label position and a control position. Slider rows also have a source
        /// rectangle whose width is the filled part of the bar.
        /// </summary>
        private Vector2 _titlePosition;
        private Vector2 _soundTextPosition;
        private Vector2 _soundPosition;
        /// <summary>
        /// Only Width ever changes. X and Y stay 0, so the fill is always cut from the left edge of
        /// the foreground texture.
        /// </summary>
        private Rectangle _soundRect;
        private Vector2 _musicTextPosition;
        private Vector2 _musicPosition;
        private Rectangle _musicRect;
        private Vector2 _cursorTextPosition;
        private Vector2 _cursorPosition;
        private Rectangle _cursorRect;
        private Vector2 _gammaTextPosition;
        private Vector2 _gammaPosition;
        private Rectangle _gammaRect;
        private Vector2 _autoSelectTextPosition;
        private Vector2 _autoSelectPosition;
        private Vector2 _showTipsTextPosition;
        private Vector2 _showTipsPosition;
        private Vector2 _creepHealthTextPosition;
        private Vector2 _creepHealthPosition;
        private Vector2 _rumbleControllerTextPosition;
        private Vector2 _rumbleControllerPosition;
        private Vector2 _calibrateDisplayTextPosition;
        private Vector2 _resetDataTextPosition;

        //display calibration
        private SafeAreaScreen _safeAreaScreen;

        //message boxes
        private MessageBoxScreen _messageBoxReset;

        //options fading
        private Menu _menu;

        //misc
        private bool _fadeBackground;
        /// <summary>
        /// Both flags are set from the same constructor argument, so calibration and reset are
        /// always enabled or disabled together.
        /// </summary>
        private bool _disableScreenCalibation;
        private bool _disableDataReset;
        /// <summary>
        /// Row that receives pad input and is drawn highlighted.
        /// </summary>
        private Options _selectedOption;
        /// <summary>
        /// Repeat gate. HandleInput acts on a direction only while this is true and then clears it;
        /// Update reopens it when _currentMoveTime runs out.
        /// </summary>
        private bool _canMove = true;
        /// <summary>
        /// Time left before the next repeat is allowed.
        /// </summary>
        private TimeSpan _currentMoveTime = TimeSpan.Zero;
        /// <summary>
        /// Current repeat interval. It shrinks while a direction stays held and returns to
        /// _moveTime through the CanMove setter.
        /// </summary>
        private TimeSpan _decayingMoveTime = _moveTime;
        #endregion

        #region Events

        /// <summary>
        /// Raised when the player leaves the screen with B or Back.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        /// <summary>
        /// Raises Accepted with the given pad index, but only if there are subscribers.
        /// </summary>
        private void OnAccepted(PlayerIndex playerIndex)
        {
            if (Accepted != null)
            {
                Accepted(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        /// <summary>
        /// Raises Cancelled with the given pad index, but only if there are subscribers.
        /// </summary>
        private void OnCancelled(PlayerIndex playerIndex)
        {
            if ( Cancelled != null )
            {
                Cancelled(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        /// <summary>
        /// Raised after the player confirms the reset dialog and the player data has been reset.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> DataReset;

        public void OnDataReset(PlayerIndex playerIndex)
        {
            if( DataReset != null )
            {
                DataReset(this, new PlayerIndexEventArgs(playerIndex));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this to true restarts both the countdown and the repeat interval at 200 ms, so a
        /// fresh press waits the full delay. Setting it to false leaves the timers alone. Update
        /// reopens the gate through the field rather than this setter, so the shortened interval
        /// survives while input stays held.
        /// </summary>
        public bool CanMove
        {
            get { return _canMove; }
            set
            {
                _canMove = value;
                if ( _canMove )
                {
                    _currentMoveTime = _decayingMoveTime = _moveTime;
                }
            }
        }

        #endregion

        #region Screen Methods

        /// <summary>
        /// The disableScreenCalibration argument also disables the data reset button. The screen
        /// transition and the menu fade both last 200 ms.
        /// </summary>
        public OptionsScreen(bool fadeBackground, bool disableScreenCalibration) : base(TDGame.Instance.Camera)
        {
            _fadeBackground = fadeBackground;
            _disableScreenCalibation = _disableDataReset = disableScreenCalibration;

            // Marked as a popup. Draw can darken what lies beneath when fadeBackground is set.
            IsPopup = true;
            _menu = new Menu();
            _menu.Fade = true;
            _menu.FadeTime = TimeSpan.FromSeconds(0.200);
            TransitionOnTime = TimeSpan.FromSeconds(0.200);
            TransitionOffTime = TimeSpan.FromSeconds(0.200);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            
            //retreive viewport and calculate middle
            float width = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            float height = GraphicsManager.Instance.GraphicsDevice.Viewport.Height;


            // Layout example for a 1280x720 viewport: middle is 640, labels end at x 590, and
            // controls start at x 605. The top row sits at 360 - 200 = 160. Row offsets are
            // multiples of lineHeight, and extra half-line or full-line gaps separate the groups.
            float middle = width / 2.0f;
            float middleLeft = middle - 50;
            float middleRight = middle - 35;
            float lineHeight = 40f;
            float middleY = height / 2.0f;
            float top = middleY - lineHeight * 5;
            // Labels sit 5 pixels lower than their controls.
            float topText = top + 5;
            // Button colours, passed to both MenuItem buttons.
            Color backColor = new Color(8, 53, 83); //sets a back color
            Color foreColor = new Color(98, 194, 255);

            //load content
            _title = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_TITLE);
            _sliderBackground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_SLIDER_BACK);
            _sliderForeground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_SLIDER_FORE);
            _checkBoxBackground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_CHECK_BACK);
            _checkBoxForeground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_CHECK_FORE);
            Texture2D backButtons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_BACK);
            Texture2D foreButtons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_HIGH);
            Texture2D lockedButton = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_LOCK);
            _textFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT);
            SpriteFont buttonFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_BUTTON_FONT);

            // The title is centred horizontally, 50 pixels from the top.
            _titlePosition = new Vector2(middle - _title.Width / 2, 50);

            // Label x is middleLeft minus the text width, which right-aligns every label on the
            // same edge.
            _soundTextPosition = new Vector2(middleLeft - _textFont.MeasureString(EFFECT_VOL).X, topText);
            _soundPosition = new Vector2(middleRight, top);
            // The fill rectangle starts at zero width; SetSlider then sizes it from the stored
            // player volume.
            _soundRect = new Rectangle(0, 0, 0, _sliderForeground.Height);
            SetSlider(ref _soundRect, TDGame.Instance.Player.EffectsVolume);

            _musicTextPosition = new Vector2(middleLeft - _textFont.MeasureString(MUSIC_VOL).X, topText + lineHeight);
            _musicPosition = new Vector2(middleRight, top + lineHeight);
            _musicRect = new Rectangle(0, 0, 0, _sliderForeground.Height);
            SetSlider(ref _musicRect, TDGame.Instance.Player.MusicVolume);

            _cursorTextPosition = new Vector2(middleLeft - _textFont.MeasureString(CURSOR).X, topText + lineHeight * 2.5f);
            _cursorPosition = new Vector2(middleRight, top + lineHeight * 2.5f);
            // This starting width is replaced by SetSlider on the next line.
            _cursorRect = new Rectangle(0, 0, _sliderForeground.Width / 2, _sliderForeground.Height);
            SetSlider(ref _cursorRect, TDGame.Instance.Player.CursorSpeed);

            // Checkbox rows follow one line apart, starting four lines below the top.
            _autoSelectTextPosition = new Vector2(middleLeft - _textFont.MeasureString(AUTOSELECT).X, topText + lineHeight * 4);
            _autoSelectPosition = new Vector2(middleRight, top + lineHeight * 4);

            _showTipsTextPosition = new Vector2(middleLeft - _textFont.MeasureString(SHOW_TIPS).X, topText + lineHeight * 5);
            _showTipsPosition = new Vector2(middleRight, top + lineHeight * 5);

            _creepHealthTextPosition = new Vector2(middleLeft - _textFont.MeasureString(SHOW_HEALTH).X, topText + lineHeight * 6);
            _creepHealthPosition = new Vector2(middleRight, top + lineHeight * 6);

            _rumbleControllerTextPosition = new Vector2(middleLeft - _textFont.MeasureString(RUMBLE_CONTROLLER).X, topText + lineHeight * 7);
            _rumbleControllerPosition = new Vector2(middleRight, top + lineHeight * 7);

            // The brightness row follows after a half-line gap. The calibrate button sits one line
            // lower, and reset sits 1.5 lines below that, e.g. at y 600 in the 720-pixel example.
            _gammaTextPosition = new Vector2(middleLeft - _textFont.MeasureString(ADJUST_BRIGHTNESS).X, topText + lineHeight * 8.5f);
            _gammaPosition = new Vector2(middleRight, top + lineHeight * 8.5f);
            _gammaRect = new Rectangle(0, 0, _sliderForeground.Width / 2, _sliderForeground.Height);
            // The brightness bar starts from the player's stored GammaAdjustment.
            SetSlider(ref _gammaRect, TDGame.Instance.Player.GammaAdjustment);

            // Shared offset, passed by ref to CenterText for both buttons.
            Vector2 buttonTextOffset = new Vector2(0, 2);

            _calibrateDisplayTextPosition = new Vector2(middleLeft - _textFont.MeasureString(CALIBRATE_LABEL).X, topText + lineHeight * 9.5f);
            _calibrateDisplayButton = new MenuItem(CALIBRATE, new Vector2(middleRight, top + lineHeight * 9.5f), backButtons, foreButtons, lockedButton, buttonFont, backColor, foreColor);
            _calibrateDisplayButton.CenterText(ref buttonTextOffset);
            // Both buttons are set Silent; selection sounds on this screen come from the
            // Sound.Play calls in this class.
            _calibrateDisplayButton.Silent = true;
            // When the constructor disabled calibration, this button is locked.
            if ( _disableScreenCalibation )
            {
                _calibrateDisplayButton.Locked = true;
            }

            _resetDataTextPosition = new Vector2(middleLeft - _textFont.MeasureString(RESET_LABEL).X, topText + lineHeight * 11);
            _resetDataButton = new MenuItem(RESET, new Vector2(middleRight, top + lineHeight * 11), backButtons, foreButtons, lockedButton, buttonFont, backColor, foreColor);
            _resetDataButton.CenterText(ref buttonTextOffset);
            _resetDataButton.Silent = true;
            if (_disableDataReset)
            {
                _resetDataButton.Locked = true;
            }

            //set the back button
            _buttons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_STD);
            // The back-button image sits 10 pixels inside the lower-right corner of the safe area.
            _buttonPosition = new Vector2(TDGame.Instance.SafeArea.Right - _buttons.Width - 10, TDGame.Instance.SafeArea.Bottom - _buttons.Height - 10);

            // Selection starts on the first row every time content loads.
            _selectedOption = Options.Sound;

            //warning messages

            _messageBoxReset = new MessageBoxScreen(MBOX_RESET, null);
            // The handlers are attached once here, and the same dialog object is reused for every
            // reset request.
            _messageBoxReset.Accepted += new EventHandler<PlayerIndexEventArgs>(ResetPlayer_Accepted);
            _messageBoxReset.Cancelled += new EventHandler<PlayerIndexEventArgs>(ResetPlayer_Cancelled);

            // Starts the menu fade-in so the rows appear along with the screen's own transition.
            _menu.Fade = true;
            _menu.FadeIn(false);
        }

        /// <summary>
        /// Saves through PlayerWrapper on every exit, after the base exit handling has run.
        /// </summary>
        public override void ExitScreen(bool disposeWhenRemoving)
        {
            base.ExitScreen(disposeWhenRemoving);

            TDGame.Instance.PlayerWrapper.Save();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            //set all signed in gamers to play
            SignedInGamer.SignedInGamers.ForEach(gamer => gamer.Presence.PresenceMode = GamerPresenceMode.Playing);

            // Local copies are needed because Menu.Update takes the times by ref.
            TimeSpan totalGameTime = gameTime.TotalGameTime;
            TimeSpan elapsedGameTime = gameTime.ElapsedGameTime;
            _menu.Update(ref totalGameTime, ref elapsedGameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Repeat timer trace while a direction stays held: the first repeat waits 200 ms.
            // After that the interval drops by 35 ms each time, to 165, 130 and then 95. It stops
            // shrinking once it is below 100 ms, so held input repeats every 95 ms from then on.
            if ( !_canMove )
            {
                _currentMoveTime -= gameTime.ElapsedGameTime;
                if ( _currentMoveTime <= TimeSpan.Zero )
                {
                    // Sets the field rather than the property, so the shortened interval is not
                    // reset.
                    _canMove = true;
                    if ( _decayingMoveTime.TotalMilliseconds >= 100 )
                    {
                        _decayingMoveTime -= TimeSpan.FromMilliseconds(35);
                    }
                    _currentMoveTime = _decayingMoveTime;
                }
            }

            //allow input only if on top
            if( IsActive )
            {
                // Input is ignored while the reset dialog or the calibration screen is on top,
                // because this runs only when the screen is active.
                HandleInput();
            }

            // Both highlights are cleared and then set from the selection after input. As a result
            // at most one button is highlighted, and a disabled button never is.
            _calibrateDisplayButton.Highlighted = false;
            _resetDataButton.Highlighted = false;

            if (_selectedOption == Options.CalibrateScreen && !_disableScreenCalibation)
            {
                _calibrateDisplayButton.Highlighted = true;
            }

            if ( _selectedOption == Options.ResetPlayerData && !_disableDataReset)
            {
                _resetDataButton.Highlighted = true;
            }
        }

        /// <summary>
        /// Shifts the fill by the foreground width divided by percentDelta, so 10 adds a tenth and
        /// -10 removes one; e.g. a 300-pixel texture moves 30 pixels. Integer division drops any
        /// remainder. The result is clamped between 10 pixels and the texture width, so the bar
        /// never vanishes. This changes only the bar; callers change the underlying setting
        /// separately.
        /// </summary>
        private void MoveSlider(ref Rectangle rect, int percentDelta)
        {
            rect.Width += _sliderForeground.Width / percentDelta;

            rect.Width = Math.Max(10, Math.Min(_sliderForeground.Width, rect.Width));
        }

        /// <summary>
        /// Converts a 0-1 fraction into a fill width based on the background width, e.g. 0.5 of 300
        /// gives 150. It then applies the same clamp, between 10 pixels and the foreground width,
        /// so a fraction of 0 or less gives the 10-pixel minimum.
        /// </summary>
        private void SetSlider(ref Rectangle rect, float percent)
        {
            rect.Width = (int)((float)_sliderBackground.Width * percent);

            rect.Width = Math.Max(10, Math.Min(_sliderForeground.Width, rect.Width));
        }

        /// <summary>
        /// The test is inclusive on all four edges, so a point on the border counts as inside.
        /// </summary>
        private bool IsOverLocation(ref Vector2 upperLeft, ref Vector2 lowerRight, ref Vector2 mousePosition)
        {
            if( (mousePosition.X >= upperLeft.X && mousePosition.X <= lowerRight.X)
                && (mousePosition.Y >= upperLeft.Y && mousePosition.Y <= lowerRight.Y))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a pointer position to a row. Sliders are tested against the slider background size,
        /// checkboxes against the checkbox background, and buttons through MenuItem.IsOverItem. The
        /// first match in this order wins, and no match selects None. The menu sound plays only
        /// when the selection changes to a real row.
        /// </summary>
        private void HighlightItem(ref Vector2 mousePosition)
        {
            Options oldOption = _selectedOption;

            Vector2 soundLowRight = new Vector2(_soundPosition.X + _sliderBackground.Width, _soundPosition.Y + _sliderBackground.Height);
            Vector2 musicLowRight = new Vector2(_musicPosition.X + _sliderBackground.Width, _musicPosition.Y + _sliderBackground.Height);
            Vector2 cursorLowRight = new Vector2(_cursorPosition.X + _sliderBackground.Width, _cursorPosition.Y + _sliderBackground.Height);
            Vector2 gammaLowRight = new Vector2(_gammaPosition.X + _sliderBackground.Width, _gammaPosition.Y + _sliderBackground.Height);
            Vector2 showHealthLowRight = new Vector2(_creepHealthPosition.X + _checkBoxBackground.Width, _creepHealthPosition.Y + _checkBoxBackground.Height);
            Vector2 controllerRumbleLowRight = new Vector2(_rumbleControllerPosition.X + _checkBoxBackground.Width, _rumbleControllerPosition.Y + _checkBoxBackground.Height);
            Vector2 autoselectLowRight = new Vector2(_autoSelectPosition.X + _checkBoxBackground.Width, _autoSelectPosition.Y + _checkBoxBackground.Height);
            Vector2 showTipsLowRight = new Vector2(_showTipsPosition.X + _checkBoxBackground.Width, _showTipsPosition.Y + _checkBoxBackground.Height);
            

            if (IsOverLocation(ref _soundPosition, ref soundLowRight, ref mousePosition))
            {
                _selectedOption = Options.Sound;
            }
            else if (IsOverLocation(ref _musicPosition, ref musicLowRight, ref mousePosition))
            {
                _selectedOption = Options.Music;
            }
            else if (IsOverLocation(ref _cursorPosition, ref cursorLowRight, ref mousePosition))
            {
                _selectedOption = Options.Cursor;
            }
            else if (IsOverLocation(ref _gammaPosition, ref gammaLowRight, ref mousePosition))
            {
                _selectedOption = Options.Gamma;
            }
            else if (IsOverLocation(ref _creepHealthPosition, ref showHealthLowRight, ref mousePosition))
            {
                _selectedOption = Options.CreepHealthTowerUpgrade;
            }
            else if (IsOverLocation(ref _rumbleControllerPosition, ref controllerRumbleLowRight, ref mousePosition))
            {
                _selectedOption = Options.ControllerRumble;
            }
            else if (IsOverLocation(ref _autoSelectPosition, ref autoselectLowRight, ref mousePosition))
            {
                _selectedOption = Options.AutoSelectTower;
            }
            else if (IsOverLocation(ref _showTipsPosition, ref showTipsLowRight, ref mousePosition))
            {
                _selectedOption = Options.ShowTips;
            }
            else if (_calibrateDisplayButton.IsOverItem(ref mousePosition))
            {
                _selectedOption = Options.CalibrateScreen;
            }
            else if (_resetDataButton.IsOverItem(ref mousePosition))
            {
                _selectedOption = Options.ResetPlayerData;
            }
            else
            {
                _selectedOption = Options.None;
            }

            if ( _selectedOption != oldOption && _selectedOption != Options.None )
            {
                Sound.Play(CONTENT_SOUND_MENU);
            }
        }

        /// <summary>
        /// Sets a slider from where the pointer sits along it. The fraction is (pointer x - slider
        /// x) / background width, e.g. a pointer at 680 over a slider at 605 with a 300-pixel
        /// background gives 0.25. SetSlider clamps the fill, but the fraction goes to the player
        /// settings as computed. Rows other than the four sliders are ignored.
        /// </summary>
        private void ClickedItem(Options selectedOption, ref Vector2 mousePosition)
        {
            
            switch (selectedOption)
            {
                case Options.Sound:
                    float soundPercent = (mousePosition.X - _soundPosition.X) / (float)_sliderBackground.Width;
                    SetSlider(ref _soundRect, soundPercent);
                    TDGame.Instance.Player.EffectsVolume = soundPercent;
                    break;
                case Options.Music:
                    float musicPercent = (mousePosition.X - _musicPosition.X) / (float)_sliderBackground.Width;
                    SetSlider(ref _musicRect, musicPercent);
                    TDGame.Instance.Player.MusicVolume = musicPercent;
                    break;
                case Options.Cursor:
                    float cursorPercent = (mousePosition.X - _cursorPosition.X) / (float)_sliderBackground.Width;
                    SetSlider(ref _cursorRect, cursorPercent);
                    TDGame.Instance.Player.CursorSpeed = cursorPercent;
                    break;
                case Options.Gamma:
                    float gammaPercent = (mousePosition.X - _cursorPosition.X) / (float)_sliderBackground.Width;
                    SetSlider(ref _gammaRect, gammaPercent);
                    // Brightness is applied to GammaCorrection immediately and also stored on the
                    // player.
                    GammaCorrection.GammaAdjustment = gammaPercent;
                    TDGame.Instance.Player.GammaAdjustment = gammaPercent;
                    break;
            }
        }

        /// <summary>
        /// Handles one pad action per frame in priority order: up, down, left, right, A, then B or
        /// Back; the first condition that holds wins. CanMove throttles the directional actions.
        /// The final else reopens the gate when nothing is pressed, so releasing a direction resets
        /// the repeat delay.
        /// </summary>
        private void HandleInput()
        {
            // Any positive left-stick Y counts as up; this code applies no threshold.
            if (XInputHelper.ActiveGamePad.UpPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY > 0)
            {
                if (CanMove)
                {
                    Sound.Play(CONTENT_SOUND_MENU);

                    // Up wraps from the first row to the last row. That is row 9 (reset) normally,
                    // or row 7 (brightness) when calibration is disabled, so the two disabled rows
                    // are skipped.
                    int maxOption = _disableScreenCalibation ? (int)Options.ResetPlayerData - 2 : (int)Options.ResetPlayerData;

                    int option = (int)_selectedOption - 1;
                    // Example: from Sound (0), option becomes -1 and wraps to maxOption.
                    int newOption = option >= 0 ? option : maxOption;
                    _selectedOption = (Options)newOption;
                    CanMove = false;
                }
            }
            else if (XInputHelper.ActiveGamePad.DownPressed || XInputHelper.ActiveGamePad.ThumbStickLeftY < 0)
            {
                if (CanMove)
                {
                    Sound.Play(CONTENT_SOUND_MENU);

                    // Down wraps to row 0 once the next row would reach the bound. The bound is 10
                    // normally, so wrapping happens after Reset (9). When disabled it is 8, so
                    // wrapping happens after Brightness (7).
                    int maxOption = _disableScreenCalibation ? (int)Options.None - 2 : (int)Options.None;

                    int option = (int)_selectedOption + 1;
                    int newOption = option < maxOption ? option : 0;
                    _selectedOption = (Options)newOption;
                    CanMove = false;
                }
            }
            else if (XInputHelper.ActiveGamePad.LeftPressed || XInputHelper.ActiveGamePad.LeftShoulderPressed || XInputHelper.ActiveGamePad.LeftTriggerPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX < 0)
            {
                if (CanMove)
                {
                    // Left lowers the selected slider. Checkbox and button rows do nothing here,
                    // but they still close the gate.
                    switch (_selectedOption)
                    {
                        //decrease sound volume
                        case Options.Sound:
                            MoveSlider(ref _soundRect, -10);
                            // The bar and the actual volume are moved by separate calls, and Sound
                            // applies its own step size.
                            Sound.DecreaseEffectsVolume();
                            Sound.Play(CONTENT_SOUND_MENU);
                            break;
                        case Options.Music:
                            MoveSlider(ref _musicRect, -10);
                            Sound.DecreaseMusicVolume();
                            Sound.Play(CONTENT_SOUND_MENU);
                            break;
                        case Options.Cursor:
                            MoveSlider(ref _cursorRect, -10);
                            // Cursor speed steps by 0.1 per repeat; this code does not clamp it.
                            TDGame.Instance.Player.CursorSpeed -= .1f;
                            break;
                        case Options.Gamma:
                            // Brightness moves 0.05 per step. The bar is recomputed from
                            // GammaCorrection's value rather than stepped, so it follows whatever
                            // range GammaCorrection keeps. The player copy is stepped by the same
                            // amount in a separate statement.
                            GammaCorrection.GammaAdjustment -= 0.05f;
                            SetSlider(ref _gammaRect, GammaCorrection.GammaAdjustment);
                            TDGame.Instance.Player.GammaAdjustment -= 0.05f;
                            break;
                    }
                    CanMove = false;
                }
            }
            else if (XInputHelper.ActiveGamePad.RightPressed || XInputHelper.ActiveGamePad.RightShoulderPressed || XInputHelper.ActiveGamePad.RightTriggerPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX > 0)
                {
                if (CanMove)
                {
                    // Mirror of the left branch, with the opposite sign for every step.
                    switch (_selectedOption)
                    {
                        //increase sound volume
                        case Options.Sound:
                            MoveSlider(ref _soundRect, 10);
                            Sound.IncreaseEffectsVolume();
                            Sound.Play(CONTENT_SOUND_MENU);
                            break;
                        case Options.Music:
                            MoveSlider(ref _musicRect, 10);
                            Sound.IncreaseMusicVolume();
                            Sound.Play(CONTENT_SOUND_MENU);
                            break;
                        case Options.Cursor:
                            MoveSlider(ref _cursorRect, 10);
                            TDGame.Instance.Player.CursorSpeed += .1f;
                            break;
                        case Options.Gamma:
                            GammaCorrection.GammaAdjustment += 0.05f;
                            SetSlider(ref _gammaRect, GammaCorrection.GammaAdjustment);
                            TDGame.Instance.Player.GammaAdjustment += 0.05f;
                            break;
                    }
                    CanMove = false;
                }
            }
            else if (XInputHelper.ActiveGamePad.APressed)
            {
                // A toggles checkbox rows or opens the screens behind the button rows. It is not
                // throttled by CanMove.
                switch (_selectedOption)
                {
                    case Options.AutoSelectTower:
                        TDGame.Instance.Player.AutoSelectTower = !TDGame.Instance.Player.AutoSelectTower;
                        break;
                    case Options.ShowTips:
                        TDGame.Instance.Player.ShowTips = !TDGame.Instance.Player.ShowTips;
                        break;
                    // One checkbox drives two settings: both flags flip together, and Draw shows
                    // the tick from ShowCreepHealth.
                    case Options.CreepHealthTowerUpgrade:
                        TDGame.Instance.Player.ShowCreepHealth = !TDGame.Instance.Player.ShowCreepHealth;
                        TDGame.Instance.Player.ShowTowerUpgrade = !TDGame.Instance.Player.ShowTowerUpgrade;
                        break;
                    case Options.ControllerRumble:
                        TDGame.Instance.Player.RumbleEnabled = !TDGame.Instance.Player.RumbleEnabled;
                        break;
                    case Options.ResetPlayerData:
                        // Pushes the confirmation dialog and fades the rows out. The choice
                        // returns through ResetPlayer_Accepted or ResetPlayer_Cancelled, and both
                        // fade the rows back in.
                        ScreenManager.AddScreen(_messageBoxReset);
                        _menu.FadeOut();
                        break;
                    case Options.CalibrateScreen:
                        if (!_disableScreenCalibation)
                        {
                            _menu.FadeOut();
                            // A new calibration screen is created for each visit, and its handlers
                            // are attached before it is added.
                            _safeAreaScreen = new SafeAreaScreen();
                            _safeAreaScreen.Accepted += new EventHandler<PlayerIndexEventArgs>(SafeArea_Accepted);
                            _safeAreaScreen.Cancelled += new EventHandler<PlayerIndexEventArgs>(SafeArea_Cancelled);
                            ScreenManager.AddScreen(_safeAreaScreen);
                        }
                        break;
                }
            }
            else if(XInputHelper.ActiveGamePad.BPressed || XInputHelper.ActiveGamePad.BackPressed)
            {
                // Leaving counts as acceptance: Accepted is raised with the active player's index,
                // then the screen exits, and the exit saves player data.
                _menu.FadeOut();
                OnAccepted(TDGame.Instance.ActivePlayer.Value);
                ExitScreen(false);
            }
            else
            {
                // Nothing is pressed, so the setter reopens the gate and resets the repeat delay
                // to 200 ms.
                CanMove = true;
            }
        }

        /// <summary>
        /// Draws the title, each row's label and control, the two buttons and the back-button image
        /// in one deferred sprite batch. A selected row uses white for its control and _textColor
        /// for its label; other rows use grey and _darkColor.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //darken background if fading is on
            if(_fadeBackground)
            {
                // Darkens the screens beneath to three quarters of the transition alpha, e.g. 255
                // * 3 / 4 = 191 when fully on.
                ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3/4);
            }

            // While the screen transitions, alpha follows TransitionAlpha scaled to 0-1. Once the
            // screen is fully on (255), alpha follows the menu's own fade instead, so the rows can
            // fade out and back in behind child screens.
            float alpha = TransitionAlpha == 255 ? _menu.AlphaColor.W : ((float)TransitionAlpha/255);
            Color selectColor = new Color(Color.White, alpha);
            Color deselectColor = new Color(Color.Gray, alpha);
            Color textcolor = new Color(new Color(_textColor), alpha);
            Color darkcolor = new Color(new Color(_darkColor), alpha);
            Color greyColor = new Color(new Color(_unavailableColor), alpha);

            //create spritebatch object for drawing
            SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;

            //start drawing spritebatch
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            spriteBatch.Draw(_title, _titlePosition, selectColor);

            spriteBatch.DrawString(_textFont, EFFECT_VOL, _soundTextPosition, _selectedOption == Options.Sound ? textcolor : darkcolor);
            spriteBatch.Draw(_sliderBackground, _soundPosition, _selectedOption == Options.Sound ? selectColor : deselectColor);
            // The source rectangle cuts the fill to the current slider width; the background and
            // the fill share the same position.
            spriteBatch.Draw(_sliderForeground, _soundPosition, _soundRect, _selectedOption == Options.Sound ? selectColor : deselectColor);

            spriteBatch.DrawString(_textFont, MUSIC_VOL, _musicTextPosition, _selectedOption == Options.Music ? textcolor : darkcolor);
            spriteBatch.Draw(_sliderBackground, _musicPosition, _selectedOption == Options.Music ? selectColor : deselectColor);
            spriteBatch.Draw(_sliderForeground, _musicPosition, _musicRect, _selectedOption == Options.Music ? selectColor : deselectColor);

            spriteBatch.DrawString(_textFont, CURSOR, _cursorTextPosition, _selectedOption == Options.Cursor ? textcolor : darkcolor);
            spriteBatch.Draw(_sliderBackground, _cursorPosition, _selectedOption == Options.Cursor ? selectColor : deselectColor);
            spriteBatch.Draw(_sliderForeground, _cursorPosition, _cursorRect, _selectedOption == Options.Cursor ? selectColor : deselectColor);

            spriteBatch.DrawString(_textFont, ADJUST_BRIGHTNESS, _gammaTextPosition, _selectedOption == Options.Gamma ? textcolor : darkcolor);
            spriteBatch.Draw(_sliderBackground, _gammaPosition, _selectedOption == Options.Gamma ? selectColor: deselectColor);
            spriteBatch.Draw(_sliderForeground, _gammaPosition, _gammaRect, _selectedOption == Options.Gamma ? selectColor : deselectColor);

            spriteBatch.DrawString(_textFont, AUTOSELECT, _autoSelectTextPosition, _selectedOption == Options.AutoSelectTower ? textcolor : darkcolor);
            spriteBatch.Draw(_checkBoxBackground, _autoSelectPosition, _selectedOption == Options.AutoSelectTower ? selectColor : deselectColor);
            // The tick is drawn over the box only when the setting is on. Checkboxes read the
            // player live on every frame.
            if (TDGame.Instance.Player.AutoSelectTower)
            {
                spriteBatch.Draw(_checkBoxForeground, _autoSelectPosition, _selectedOption == Options.AutoSelectTower ? selectColor : deselectColor);
            }

            spriteBatch.DrawString(_textFont, SHOW_TIPS, _showTipsTextPosition, _selectedOption == Options.ShowTips ? textcolor : darkcolor);
            spriteBatch.Draw(_checkBoxBackground, _showTipsPosition, _selectedOption == Options.ShowTips ? selectColor : deselectColor);
            if (TDGame.Instance.Player.ShowTips)
            {
                spriteBatch.Draw(_checkBoxForeground, _showTipsPosition, _selectedOption == Options.ShowTips ? selectColor : deselectColor);
            }

            spriteBatch.DrawString(_textFont, SHOW_HEALTH, _creepHealthTextPosition, _selectedOption == Options.CreepHealthTowerUpgrade ? textcolor : darkcolor);
            spriteBatch.Draw(_checkBoxBackground, _creepHealthPosition, _selectedOption == Options.CreepHealthTowerUpgrade ? selectColor : deselectColor);
            if (TDGame.Instance.Player.ShowCreepHealth)
            {
                spriteBatch.Draw(_checkBoxForeground, _creepHealthPosition, _selectedOption == Options.CreepHealthTowerUpgrade ? selectColor : deselectColor);
            }

            spriteBatch.DrawString(_textFont, RUMBLE_CONTROLLER, _rumbleControllerTextPosition, _selectedOption == Options.ControllerRumble ? textcolor : darkcolor);
            spriteBatch.Draw(_checkBoxBackground, _rumbleControllerPosition, _selectedOption == Options.ControllerRumble ? selectColor : deselectColor);
            if (TDGame.Instance.Player.RumbleEnabled)
            {
                spriteBatch.Draw(_checkBoxForeground, _rumbleControllerPosition, _selectedOption == Options.ControllerRumble ? selectColor : deselectColor);
            }

            // A disabled row draws its label in the grey unavailable colour, whatever is selected.
            if (_disableScreenCalibation)
            {
                spriteBatch.DrawString(_textFont, CALIBRATE_LABEL, _calibrateDisplayTextPosition, greyColor);
            }
            else
            {
                spriteBatch.DrawString(_textFont, CALIBRATE_LABEL, _calibrateDisplayTextPosition, _selectedOption == Options.CalibrateScreen ? textcolor : darkcolor);
            }
            // The button background follows the selection like the other controls, and Render
            // takes the same alpha.
            _calibrateDisplayButton.BackgroundColor = _selectedOption == Options.CalibrateScreen ? selectColor : deselectColor;
            _calibrateDisplayButton.Render(alpha);

            if (_disableDataReset)
            {
                spriteBatch.DrawString(_textFont, RESET_LABEL, _resetDataTextPosition, greyColor);
            }
            else
            {
                spriteBatch.DrawString(_textFont, RESET_LABEL, _resetDataTextPosition, _selectedOption == Options.ResetPlayerData ? textcolor : darkcolor);
            }
            _resetDataButton.BackgroundColor = _selectedOption == Options.ResetPlayerData ? selectColor : deselectColor;
            _resetDataButton.Render(alpha);

            // The back-button image is always drawn in the full selected colour.
            spriteBatch.Draw(_buttons, _buttonPosition, selectColor);

            //end drawing
            spriteBatch.End();
        }

        /// <summary>
        /// Marks the screen disposed after the base cleanup has run.
        /// </summary>
        protected override void Dispose(bool all)
        {
            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs the same steps as the accepted handler below: it refreshes XInputHelper's pad state
        /// before fading the rows back in.
        /// </summary>
        private void SafeArea_Cancelled(object sender, PlayerIndexEventArgs e)
        {
            XInputHelper.Update(TDGame.Instance);

            _menu.FadeIn(false);
        }

        private void SafeArea_Accepted(object sender, PlayerIndexEventArgs e)
        {
            XInputHelper.Update(TDGame.Instance);

            _menu.FadeIn(false);
        }

        /// <summary>
        /// Dialog declined: only the fade-in runs, and no data changes.
        /// </summary>
        private void ResetPlayer_Cancelled(object sender, PlayerIndexEventArgs e)
        {
            _menu.FadeIn(false);
        }

        /// <summary>
        /// The player is reset before DataReset is raised, so handlers already see the reset
        /// player.
        /// </summary>
        private void ResetPlayer_Accepted(object sender, PlayerIndexEventArgs e)
        {
            _menu.FadeIn(false);
            TDGame.Instance.Player.Reset();
            OnDataReset(TDGame.Instance.ActivePlayer.Value);
        }

        #endregion
    }
}
