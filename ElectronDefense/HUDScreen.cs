#region File Description
//-----------------------------------------------------------------------------
// HUDScreen.cs
//
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using NortaZo.Graphics;
#endregion

namespace TD
{
    /// <summary>
    /// This class handles the HUD Screen
    /// </summary>
    public class HUDScreen : GameScreen
    {
        // -------- FIELDS -------- //

        #region Const Fields

        // Textures
        const string CONTENT_UPPER_BACK = "textures\\HUD\\hud_bg_top";
        /// <summary>
        /// Content paths for the HUD textures. LoadContent loads each one through GraphicsManager's
        /// content manager, so renaming an asset means changing the matching constant here.
        /// </summary>
        const string CONTENT_LOWER_BACK = "textures\\HUD\\hud_bg_bottom";
        const string CONTENT_WAVE_INDICATOR = "textures\\HUD\\hud_wave_indicator";
        const string CONTENT_MULTI_INDICATOR = "textures\\HUD\\hud_wave_indicator_multi";
        const string CONTENT_SEND = "textures\\HUD\\hud_send_wave";
        const string CONTENT_LEVEL_ICON = "textures\\HUD\\hud_level_icon";
        const string CONTENT_LEVEL_ICON_HIGH = "textures\\HUD\\hud_level_icon_highlighted";
        const string CONTENT_METER_BACK = "textures\\HUD\\hud_meter_bg";
        const string CONTENT_METER_FORE = "textures\\HUD\\hud_meter";
        const string CONTENT_METER_UPGRADE = "textures\\HUD\\hud_meter_upgrade";
        const string CONTENT_UPGRADE_OVERLAY = "textures\\HUD\\hud_upgrade_overlay";
        const string CONTENT_BUTTON_SELECT = "textures\\HUD\\hud_select_buttons";
        const string CONTENT_BUTTON_BUILD = "textures\\HUD\\hud_build_buttons";
        const string CONTENT_BUTTON_SEND = "textures\\HUD\\hud_send_wave_buttons";
        
        // Font
        const string CONTENT_FONT_SMALL = "fonts\\hud_zorque_thin_small";
        /// <summary>
        /// LoadContent assigns these fonts by role. The small font is used for the tower panel
        /// text, the medium font for lives, cash and the waiting label, and the large font for the
        /// clock, the wave fraction and the level label.
        /// </summary>
        const string CONTENT_FONT_MEDIUM = "fonts\\hud_zorque_thin_medium";
        const string CONTENT_FONT_LARGE = "fonts\\hud_zorque_large";

        // Screen
        const string CONTENT_POPUP_LEFT = "textures\\HUD\\hud_popup_bg_left";
        /// <summary>
        /// The left and right backgrounds are passed to the current-wave and next-wave creep
        /// popups. The tip background is only measured, so that tip popups can be centred on the
        /// screen.
        /// </summary>
        const string CONTENT_POPUP_RIGHT = "textures\\HUD\\hud_popup_bg_right";
        const string CONTENT_POPUP_CENTER = "textures\\HUD\\hud_popup_bg_tip";

        // Text
        const string MISSION = "mission";
        /// <summary>
        /// Either MISSION or ETERNAL labels the level number in the upper HUD. TUTORIAL replaces
        /// the whole label when the level's game type is Tutorial.
        /// </summary>
        const string ETERNAL = "eternal";
        const string TUTORIAL = "tutorial";
        const string BUILDING = "Building";
        /// <summary>
        /// DASHES is the value of the upgrade label while a selected tower is building, upgrading
        /// or selling, because no upgrade cost applies during those states.
        /// </summary>
        const string DASHES = "---";
        const string SELL = "Sell";
        const string SELLING = "Selling";
        const string SELLING_TOWER = "Selling tower ...";
        const string BOOSTED = "Boosted:";
        /// <summary>
        /// MAX is the value of the upgrade label once the selected tower has no next upgrade.
        /// </summary>
        const string MAX = "max";
        /// <summary>
        /// When _power equals DETECTOR, the power row's relayout is skipped in UpdateTowerInfo and
        /// UpdateUpgradeValueInfo. _power takes this value only if an upgrade's Power string is
        /// DETECTOR. DETECTOR_PAREN is the suffix shown after the tower name when a tower has a
        /// detector.
        /// </summary>
        const string DETECTOR = "Detector";
        const string DETECTOR_PAREN = " (Detector)";
        const string UPGRADE = "Upgrade";
        const string UPGRADING = "Upgrading to level";
        const string DAMAGE = "Damage:";
        const string WAITING = "Waiting"; // To next wave
        const string RANGE = "Range:";
        const string COST = "Cost";        
        const string F0 = "F0";
        const string F1 = "F1";
        const string D2 = "D2";
        /// <summary>
        /// The message box created at the end of LoadContent shows this text when the player asks
        /// to hide tips.
        /// </summary>
        const string HIDE_TIP_MESSAGE =
            "Are you sure you want to hide future tips?\n" +
            "They can be re-enabled later in game Options.";

        #endregion

        #region Gameplay Fields

        // Game reference
        TDGame _tdGame;

        // Seems wasteful but genuinely want the screen transition
        bool _showTowerInfo = false;

        // Popup stuff
        HUDCreepPopup _currentCreepPopup = null;
        /// <summary>
        /// The current-wave popup sits to the left of the clock and the next-wave popup to the
        /// right, and they always pop in and out together. _creepPopupWasOnScreen records whether
        /// the player wants them shown, so UpdatePopups knows to bring them back after a queued
        /// popup finishes.
        /// </summary>
        HUDCreepPopup _nextCreepPopup = null;
        /// <summary>
        /// This flag is set when the creep popups are shown, and cleared when they are hidden by
        /// the player or by HideCreepPopups. While it is true, a due queued popup first waits for
        /// the creep popups to slide out.
        /// </summary>
        bool _creepPopupWasOnScreen = false;

        // Ignore input
        bool _ignoreInput;

        // Level reference
        Level _level;

        #endregion

        #region Artwork Fields

        // Artwork
        GameCursor _cursor;
        /// <summary>
        /// These textures are loaded in LoadContent and dropped again in UnloadContent and Dispose.
        /// Draw assumes they are loaded.
        /// </summary>
        Texture2D _upperBackground;
        Texture2D _lowerBackground;
        Texture2D _waveIndicator;
        Texture2D _multiWaveIndicator;
        Texture2D _levelIcon;
        Texture2D _levelIconHighlight;
        Texture2D _meterBackground;
        Texture2D _meter;
        Texture2D _meterUpgrade;
        Texture2D _upgradeOverlay;
        Texture2D _selectButtons;
        Texture2D _buildButtons;
        Texture2D _sendButtons;
        Texture2D _sendWaveIndicator;

        // Fonts
        SpriteFont _smallFont;
        SpriteFont _mediumFont;
        SpriteFont _largeFont;

        // Window dimensions
        float _height;
        /// <summary>
        /// The viewport size, read once in LoadContent. Every HUD position below is derived from it
        /// or from the player's safe area, so a resize after loading is not reflected.
        /// </summary>
        float _width;

        // aspect values
        float _centerY;
        /// <summary>
        /// These are half the viewport size. They are used to centre the backgrounds and tip
        /// popups, and to place the creep popups on either side of the screen centre.
        /// </summary>
        float _centerX;

        // Primary positions
        Vector2 _upperBackgroundPosition;
        Vector2 _gameTypeTextPosition;
        Vector2 _waveIndicatorPosition;
        Vector2 _nextWaveIndicatorPosition;
        Vector2 _waveCenterTextPosition;
        Vector2 _clockCenterTextPosition;
        Vector2 _clockCenterWaitingTextPosition;
        Vector2 _clockCenterIconTextPosition;
        Vector2 _livesCenterTextPosition;
        Vector2 _cashCenterTextPosition;
        Vector2 _lowerBackgroundPosition;
        Vector2 _upgradeOverlayPosition;
        Vector2 _flavorCenterTextPosition;
        Vector2 _towerLevelTextPosition;
        /// <summary>
        /// There are five icon slots. Draw indexes this array up to _totalTowerLevels, so a tower's
        /// MaxLevel must not exceed five.
        /// </summary>
        Vector2[] _towerLevelPositions;
        /// <summary>
        /// Draw highlights _towerLevel icons and draws plain icons up to _totalTowerLevels.
        /// UpdateLowerHUD resets both values every frame from the current upgrade.
        /// </summary>
        int _towerLevel = 0;
        int _totalTowerLevels = 5;

        // Set positions
        Vector2 _towerInfoTextPositionAlternate;
        /// <summary>
        /// Four rows, 20 pixels apart, hold the damage, range, special and power stats. A stat
        /// moves up a row when the stat above it is zero and therefore hidden. The alternate
        /// position is 5 pixels lower and is used for the progress meter.
        /// </summary>
        Vector2[] _towerInfoTextPositions;
        Vector2 _powerTextPosition;

        // Meters
        Rectangle _damageMeter;

        // HUD Components
        IHUDComponent _clock;
        /// <summary>
        /// While the spawner waits, this fader's fade-in transitions switch the clock slot between
        /// the Waiting label and the send-wave icon. Draw tints whichever of the two is active with
        /// the fader's current colour.
        /// </summary>
        Fader _clockFader;
        /// <summary>
        /// These interface fields hold whichever concrete label is active. UpdateLowerHUD and its
        /// helpers swap them between the prebuilt label objects, and Draw only draws through them.
        /// </summary>
        IHUDLabel _levelLabel;
        IHUDLabel _flavor;
        IHUDLabel _damage;
        IHUDLabelValue _special;
        IHUDLabelValue _upgrade;

        // Secondary positions
        Vector2 _towerUpgradeTextPositionAlternate;
        /// <summary>
        /// The upgrade column's stat rows mirror the current-stat rows, shifted right to
        /// upgradeTextX.
        /// </summary>
        Vector2[] _towerUpgradeTextPositions;

        Vector2 _upgradeLabelUpgradePosition;
        Vector2 _upgradeLabelCostPosition;
        Vector2 _upgradeLabelSellPosition;
        Vector2 _upgradeSpecialTextPosition;
        Vector2 _upgradeSpecialValuePosition;
        Vector2 _upgradePowerPosition;

        // Upgrade meters
        Rectangle _upgradeDamageMeter;

        // Build button
        Vector2 _buildButtonPosition;
        Vector2[] _buildButtonPositions;
        /// <summary>
        /// When this is null, the whole select-buttons texture is drawn. At maximum level it crops
        /// off the top 33 pixels, and the matching position in _buildButtonPositions is 33 pixels
        /// lower, so the rest of the art stays where it was.
        /// </summary>
        Rectangle? _buildButtonRect;

        // Send button
        Vector2[] _sendButtonPositions;

        // Tower 
        Vector3 _towerPosition;
        /// <summary>
        /// These are screen points for the preview model. A tower base is placed 27 pixels higher
        /// than other models. SetTowerPosition converts the chosen point into world space.
        /// </summary>
        Vector2 _towerPositionNormal;
        Vector2 _towerPositionBase;
        Vector3 _towerRotation;
        /// <summary>
        /// This is the model scale divided by the screen depth at load time. SetTowerPosition
        /// multiplies it by the current depth, so the preview keeps its apparent size when the
        /// camera moves.
        /// </summary>
        float _towerDistanceFactor;
        float _towerXRotation;
        /// <summary>
        /// ModelType.Nothing means no preview model is drawn. UpdateLowerHUD sets it whenever there
        /// is no tower to show.
        /// </summary>
        ModelType _towerModel = ModelType.Nothing;
        HierarchicalSceneItem _tower;

        #endregion

        #region UI Fields

        // Wave colors
        Color _waveColor = Color.White;
        /// <summary>
        /// Color.Black hides a wave indicator. Color.TransparentBlack draws the multi-wave texture
        /// instead. Any other colour tints the single indicator.
        /// </summary>
        Color _nextWaveColor = Color.White;

        // General labels
        string _towerLevelText = "Level";
        /// <summary>
        /// The current tower's Power text. It is drawn on its own row when it is not empty.
        /// </summary>
        string _power = "";

        // Icon for send wave
        HUDIcon _clockIcon = new HUDIcon();
        // Label for Send Wave during wave
        HUDLabel _clockLabelWaiting = new HUDLabel(WAITING);
        // Clock for next wave
        HUDClock _clockLabel = new HUDClock();
        // Wave tracking
        HUDFraction _waveLabel = new HUDFraction();
        // Players "lives"
        HUDInteger _livesLabel = new HUDInteger(3);
        // Players cash
        HUDInteger _cashLabel = new HUDInteger(6);
        // "Tower name" label
        HUDLabel _flavorTower = new HUDLabel();
        // "Tower Name (Detector)" label
        HUDLabelLabel _flavorDetector = new HUDLabelLabel();
        // "Selling Tower ..." label
        HUDLabel _flavorSelling = new HUDLabel(SELLING_TOWER);
        // "Building (#) ..." label
        CompositeHUDLabel _flavorBuilding = new CompositeHUDLabel(4);
        // "Upgrading to level # ..." label
        CompositeHUDLabel _flavorUpgrading = new CompositeHUDLabel(3);
        // Labels with values for tower stats
        HUDLabelFloat _damageLabel = new HUDLabelFloat(DAMAGE);
        HUDLabelFloat _rangeLabel = new HUDLabelFloat(RANGE);
        HUDLabelInteger _sellLabel = new HUDLabelInteger(SELL);
        HUDLabelLabel _specialLabel = new HUDLabelLabel();
        HUDLabelPercent _specialLabelBoost = new HUDLabelPercent(BOOSTED);

        // Upgrade labels
        HUDLabelLabel _upgradeLabelDash = new HUDLabelLabel(UPGRADE, DASHES);
        HUDLabelLabel _upgradeLabelMax = new HUDLabelLabel(UPGRADE, MAX);
        HUDLabelInteger _upgradeLabel = new HUDLabelInteger(UPGRADE);
        HUDLabelInteger _costLabel = new HUDLabelInteger(COST);
        HUDLabelFloat _upgradeDamageLabel = new HUDLabelFloat();
        HUDLabelFloat _upgradeRangeLabel = new HUDLabelFloat(RANGE);
        /// <summary>
        /// This is the horizontal scale shared by the upgrade and sell labels. RecalcUpgradeText
        /// lowers it below 1 when their combined width passes 208 pixels.
        /// </summary>
        float _upgradeTextScaler = 1f;
        string _upgradeSpecial = "";
        string _upgradeSpecialValue = "";
        string _upgradePower = "";

        // Text
        float _towerTextLabelOffset = 6;

        // Colors
        Color _color_Blue = new Color(0, 155, 255);
        /// <summary>
        /// The shared HUD palette. Blue is used for captions, light blue for values, dark blue is
        /// not referenced in the shown methods, and red marks low lives or an unaffordable cost.
        /// </summary>
        Color _color_DarkBlue = new Color(0, 88, 144);
        Color _color_LightBlue = new Color(139, 210, 255);
        Color _color_Red = new Color(188, 0, 0);

        // Cheap hack for end wave clock
        TimeSpan _endClock = TimeSpan.MinValue;

        #endregion;

        // -------- PROPERTIES -------- //

        #region Public Properties

        /// <summary>
        /// Gets or sets whether the upper and lower HUD backgrounds
        /// should show.
        /// </summary>
        public bool ShowTowerInfo
        {
            // UpdateUpperHUD overwrites this value on every active frame from the parent's input
            // mode, so an outside assignment lasts only until the next Update.
            get { return _showTowerInfo; }
            set { _showTowerInfo = value; }
        }

        /// <summary>
        /// Hiding the HUD skips input, popup and label updates, and all drawing.
        /// </summary>
        bool _isVisible = true;
        /// <summary>
        /// This is a queue of level popups in level-definition order. The item at index 0 is the
        /// one being delayed, shown or finished, and finished items are removed from the front.
        /// </summary>
        List<HUDPopup> _popups = new List<HUDPopup>();
        public bool IsVisible
        {
            get { return _isVisible; }
            // The value is passed on to the popup at the front of the queue, so hiding the HUD
            // also hides a popup that is showing.
            set
            {
                _isVisible = value;
                if (CurrentPopup != null)
                {
                    CurrentPopup.IsVisible = _isVisible;
                }
            }
        }

        /// <summary>
        /// Returns the front of the popup queue, or null when the queue is empty. Removing the
        /// front item makes the next queued popup current at once.
        /// </summary>
        public HUDPopup CurrentPopup
        {
            get 
            {
                if (_popups != null && _popups.Count > 0)
                {
                    return _popups[0];
                }
                return null; 
            }
        }

        /// <summary>
        /// Tips are the popups created with PopupDirection.None, from entries with a negative
        /// Speed. Slide-in popups do not count.
        /// </summary>
        public bool TipIsShowing
        {
            get { return CurrentPopup != null && CurrentPopup.Direction == PopupDirection.None; }
        }


        /// <summary>
        /// While this is set, Update skips HandleInput. It is set while the hide-tips message box
        /// is open and cleared by both of its handlers.
        /// </summary>
        public bool IgnoreInput
        {
            get { return _ignoreInput; }
            set { _ignoreInput = value; }
        }

        /// <summary>
        /// Gets the vertical area between the upper and lower HUD backgrounds
        /// </summary>
        public Vector2 SafeArea
        {
            get
            {
                // This is not a screen point. X is the first usable Y below the upper HUD and Y is
                // the last usable Y above the lower HUD, each with a 5-pixel margin. For example,
                // an upper background at Y 20 and 100 pixels high, with the lower at Y 600, gives
                // (125, 595). It requires LoadContent to have run.
                return new Vector2(_upperBackgroundPosition.Y + _upperBackground.Height + 5, _lowerBackgroundPosition.Y - 5);
            }
        }

        #endregion

        #region Protected / Private Properties

        /// <summary>
        /// Gets the selected tower from the level's TowerCollection
        /// </summary>
        protected Tower SelectedTower
        {
            get
            {
                // Returns null before a level or tower collection exists, so callers only need to
                // test the result.
                if (_level == null || _level.TowerCollection == null)
                {
                    return null;
                }
                return _level.TowerCollection.SelectedTower;
            }
        }

        /// <summary>
        /// Gets the selected creep
        /// </summary>
        protected Creep SelectedCreep
        {
            get
            {
                // A selected creep already flagged for deletion is reported as no selection.
                if (_level != null && _level.CreepSpawn != null && _level.CreepSpawn.SpawnedCreeps != null)
                {
                    Creep creep = _level.CreepSpawn.SpawnedCreeps.SelectedCreep;

                    // This treats a creep that is being removed as unselected, so no stale creep
                    // info is read.
                    if (creep != null && !creep.Delete)
                    {
                        return creep;
                    }

                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Get the active build tower from the level's TowerCollection
        /// </summary>
        protected IUpgrade BuildTower
        {
            // These accessors cast the parent to InGameScreen. They depend on the constructor
            // having been given an InGameScreen, because otherwise the as-cast yields null.
            get { return (_parent as InGameScreen).BuildTower; }
        }

        /// <summary>
        /// Gets the players from the parent InGameScreen
        /// </summary>
        protected Player Player
        {
            get { return (_parent as InGameScreen).Player; }
        }

        /// <summary>
        /// Gets the CreepSpawn from the parent InGameScreen
        /// </summary>
        protected CreepSpawn CreepSpawn
        {
            get { return (_parent as InGameScreen).CreepSpawn; }
        }

        /// <summary>
        /// Gets the level
        /// </summary>
        protected Level Level
        {
            get { return _level; }
        }

        /// <summary>
        /// Gets the tower model, only while the tower info is shown
        /// </summary>
        protected HierarchicalSceneItem Tower
        {
            get
            {
                // The preview model is hidden from outside while the lower HUD is not shown.
                if (!_showTowerInfo)
                {
                    return null;
                }
                return _tower;
            }
        }

        #endregion

        // -------- CTOR -------- //

        /// <summary>
        /// Constructs a new HUD Screen
        /// </summary>
        /// <param name="parentScreen"></param>
        /// <param name="level"></param>
        public HUDScreen(GameScreen parentScreen, Level level) :
            base(TDGame.Instance.Camera)
        {
            // Only references are stored here. Textures, positions and popups all need the
            // viewport and are built in LoadContent.
            _tdGame = TDGame.Instance;
            _parent = parentScreen;
            _level = level;

            // The HUD shares the parent screen's cursor, which is later handed to the hide-tips
            // message box.
            _cursor = (_parent as InGameScreen).Cursor;

            // The transitions take one second in each direction. Update keeps the HUD live only
            // while transitioning on or active.
            TransitionOnTime = new TimeSpan(0, 0, 1);
            TransitionOffTime = new TimeSpan(0, 0, 1);

            // The HUD is marked as a popup screen, which is meant to overlay the parent game
            // screen rather than replace it.
            IsPopup = true;
        }

        // -------- METHODS -------- //

        #region Utility Methods

        /// <summary>
        /// Loads graphics for this screen
        /// </summary>
        public override void LoadContent()
        {
            // Everything after this depends on the viewport and on Player's safe-area values, so
            // it must run after the screen manager and player are available.
            base.LoadContent();

            // Get the size from the view port
            _width = ScreenManager.GraphicsDevice.Viewport.Width;
            _height = ScreenManager.GraphicsDevice.Viewport.Height;
            _centerX = _width / 2;
            _centerY = _height / 2;

            // Create fader
            _clockFader = new Fader(new TimeSpan(0, 0, 3), TimeSpan.Zero, new TimeSpan(0, 0, 0, 0, 300), _color_LightBlue, true, true);

            // Artwork
            _upperBackground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_UPPER_BACK);
            _lowerBackground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_LOWER_BACK);
            _waveIndicator = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_WAVE_INDICATOR);
            _multiWaveIndicator = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_MULTI_INDICATOR);
            _sendWaveIndicator = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_SEND);
            _levelIcon = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_LEVEL_ICON);
            _levelIconHighlight = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_LEVEL_ICON_HIGH);
            _meterBackground = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_METER_BACK);
            _meter = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_METER_FORE);
            _meterUpgrade = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_METER_UPGRADE);
            _upgradeOverlay = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_UPGRADE_OVERLAY);
            _selectButtons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_SELECT);
            _buildButtons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_BUILD);
            _sendButtons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_SEND);

            // Fonts
            _smallFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT_SMALL);
            _mediumFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT_MEDIUM);
            _largeFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT_LARGE);

            // Top Positions
            _upperBackgroundPosition = new Vector2(
                _centerX - _upperBackground.Width / 2, Player.SafeAreaTop);
            _gameTypeTextPosition = new Vector2(
                _upperBackgroundPosition.X + 374, _upperBackgroundPosition.Y + 12);
            _waveIndicatorPosition = new Vector2(
                _upperBackgroundPosition.X + 555, _upperBackgroundPosition.Y + 3);
            _nextWaveIndicatorPosition = new Vector2(
                _upperBackgroundPosition.X + 715, _upperBackgroundPosition.Y + 3);
            _waveCenterTextPosition = new Vector2(
                _upperBackgroundPosition.X + 644, _upperBackgroundPosition.Y + 29);
            _clockCenterTextPosition = new Vector2(
                _upperBackgroundPosition.X + 644, _upperBackgroundPosition.Y + 70);
            _clockCenterIconTextPosition = new Vector2(
                _upperBackgroundPosition.X + 644, _upperBackgroundPosition.Y + 87);
            _clockCenterWaitingTextPosition = new Vector2(
                _upperBackgroundPosition.X + 644, _upperBackgroundPosition.Y + 89);
            _livesCenterTextPosition = new Vector2(
                _upperBackgroundPosition.X + 783, _upperBackgroundPosition.Y + 41);
            _cashCenterTextPosition = new Vector2(
                _upperBackgroundPosition.X + 877, _upperBackgroundPosition.Y + 41);

            // Bottom position
            _lowerBackgroundPosition = new Vector2(
                _centerX - _lowerBackground.Width / 2f, (float)Player.SafeAreaBottom - _lowerBackground.Height);

            // Text positions
            int flavorTextY = 32;
            int sellTextY = 48;
            int towerTextYBase = 72; // offset for alternate
            int towerTextX = 347; // offset for alternate
            int upgradeTextX = 738; // offset for alternate
            int towerTextYIncrement = 20;
            int upgradeLookX = 745;
            _flavorCenterTextPosition = new Vector2(
                _lowerBackgroundPosition.X + _lowerBackground.Width * .5f, _lowerBackgroundPosition.Y + flavorTextY);
            // The cost and upgrade labels share a spot, because only one of them is ever held in
            // _upgrade and drawn. RecalcUpgradeText later moves the upgrade label to X + 727.
            _upgradeLabelCostPosition = new Vector2(
                _lowerBackgroundPosition.X + upgradeLookX, _lowerBackgroundPosition.Y + sellTextY);
            _upgradeLabelUpgradePosition = new Vector2(
                _lowerBackgroundPosition.X + upgradeLookX, _lowerBackgroundPosition.Y + sellTextY);
            _upgradeLabelSellPosition = new Vector2(
                _lowerBackgroundPosition.X + upgradeLookX + 105, _lowerBackgroundPosition.Y + sellTextY);
            _upgradeOverlayPosition = new Vector2(
                _lowerBackgroundPosition.X + 701, _lowerBackgroundPosition.Y + towerTextYBase + 3);
            _towerInfoTextPositionAlternate = new Vector2(
                _lowerBackgroundPosition.X + towerTextX, _lowerBackgroundPosition.Y + towerTextYBase + 5);
            // With the lower bar at Y 500, the rows fall at 572, 592, 612 and 632, and the
            // alternate meter row at 577.
            _towerInfoTextPositions = new Vector2[]
            {
                new Vector2(_lowerBackgroundPosition.X + towerTextX, _lowerBackgroundPosition.Y + towerTextYBase + 0 ),
                new Vector2(_lowerBackgroundPosition.X + towerTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement ),
                new Vector2(_lowerBackgroundPosition.X + towerTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement * 2 ),
                new Vector2(_lowerBackgroundPosition.X + towerTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement * 3 )
            };
            _towerUpgradeTextPositionAlternate = new Vector2(
                _lowerBackgroundPosition.X + upgradeTextX, _lowerBackgroundPosition.Y + towerTextYBase + 5);
            _towerUpgradeTextPositions = new Vector2[]
            {
                new Vector2(_lowerBackgroundPosition.X + upgradeTextX, _lowerBackgroundPosition.Y + towerTextYBase + 0 ),
                new Vector2(_lowerBackgroundPosition.X + upgradeTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement ),
                new Vector2(_lowerBackgroundPosition.X + upgradeTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement * 2 ),
                new Vector2(_lowerBackgroundPosition.X + upgradeTextX, _lowerBackgroundPosition.Y + towerTextYBase + towerTextYIncrement * 3 )
            };
            // The level icons start 3 pixels after the measured width of the word Level.
            float towerLevelTextWidth = _smallFont.MeasureString(_towerLevelText).X + 3;
            _towerLevelTextPosition =
                new Vector2(_lowerBackgroundPosition.X + 360, _lowerBackgroundPosition.Y + sellTextY);
            // Each icon overlaps the previous one by 2 pixels. For example, with a 40-pixel text
            // width and 16-pixel icons, the icons sit at offsets 43, 57, 71, 85 and 99 from the
            // label.
            _towerLevelPositions = new Vector2[5];
            for (int i = 0; i < 5; i++)
            {
                _towerLevelPositions[i] = new Vector2(
                    _towerLevelTextPosition.X + towerLevelTextWidth + ((_levelIcon.Width - 2) * i), _lowerBackgroundPosition.Y + 53);
            }

            /* and finally time to position the model */
            _towerPositionNormal =
                new Vector2(_lowerBackgroundPosition.X + _lowerBackground.Width * .5f, _lowerBackgroundPosition.Y + _lowerBackground.Height - 25);
            _towerPositionBase =
                new Vector2(_lowerBackgroundPosition.X + _lowerBackground.Width * .5f, _lowerBackgroundPosition.Y + _lowerBackground.Height - 52);

            // Button positions
            _buildButtonPositions = new Vector2[]
            {
                new Vector2(Player.SafeAreaRight - 123, _lowerBackgroundPosition.Y + 25),
                new Vector2(Player.SafeAreaRight - 123, _lowerBackgroundPosition.Y - 6),
                new Vector2(Player.SafeAreaRight - 123, _lowerBackgroundPosition.Y + 27)
            };
            // Index 0 lifts the send-wave buttons above the lower bar while tower info shows.
            // Index 1 drops them near the bottom of the safe area when the lower bar is hidden.
            _sendButtonPositions = new Vector2[]
            {
                new Vector2(Player.SafeAreaLeft + 5, _lowerBackgroundPosition.Y + 50),
                new Vector2(Player.SafeAreaLeft + 5, Player.SafeAreaBottom - 47)
            };

            // Icon for send wave
            _clockIcon.Texture = _sendWaveIndicator;
            _clockIcon.PositionAnchor = PositionAnchor.Center;
            _clockIcon.Position = _clockCenterIconTextPosition;

            // Clock for waiting to next wave
            _clockLabelWaiting.Font = _mediumFont;
            _clockLabelWaiting.PositionAnchor = PositionAnchor.Center;
            _clockLabelWaiting.Position = _clockCenterWaitingTextPosition;

            // Clock for next wave
            _clockLabel.Font = _largeFont;
            // The font is set twice on the clock label. The second assignment below is the same
            // large font.
            _clockLabel.Extend = true;

            // Upper text
            _clockLabel.Font = _largeFont;
            _clockLabel.Color = _color_LightBlue;
            // The clock slot starts on the Waiting label. UpdateUpperHUD switches it to the
            // countdown once the spawner is no longer waiting.
            _clock = _clockLabelWaiting;

            // Status labels
            _cashLabel.Font = _mediumFont;
            _cashLabel.Color = _color_LightBlue;

            _livesLabel.Font = _mediumFont;
            
            // Tap label for wave tracking
            _waveLabel.Font = _largeFont;
            // UpdateUpperHUD lays out the wave label only when CurrentWave differs from its
            // numerator, so this starting value is what triggers that first layout.
            _waveLabel.Numerator = 99;

            // Tap labels for tower info
            _flavorTower.Font = _smallFont;
            _flavorTower.Color = _color_LightBlue;

            _flavorDetector.Font = _smallFont;
            // The tower name goes into the caption part, and the fixed Detector suffix is the
            // value part, drawn in a darker blue.
            _flavorDetector.Value.Value = DETECTOR_PAREN;
            _flavorDetector.Value.Color = _color_Blue;
            _flavorDetector.Label.Color = _color_LightBlue;

            _flavorSelling.Font = _smallFont;
            _flavorSelling.Color = _color_LightBlue;

            // There are four parts: the word, a space, the tower name and an ellipsis.
            // HandleStateBuilding writes the name into Components[2] through a cast, so this order
            // must not change.
            _flavorBuilding.Components.Add(new HUDLabel(BUILDING));
            _flavorBuilding.Components.Add(new HUDLabel(" "));
            _flavorBuilding.Components.Add(new HUDLabel());
            _flavorBuilding.Components.Add(new HUDLabel(" ..."));
            _flavorBuilding.Font = _smallFont;
            _flavorBuilding.Color = _color_LightBlue;

            // There are three parts: the caption, the level number and an ellipsis.
            // HandleStateUpgrading casts Components[1] to HUDInteger, so that slot must stay an
            // integer label.
            _flavorUpgrading.Components.Add(new HUDLabel(UPGRADING));
            _flavorUpgrading.Components.Add(new HUDInteger(1));
            _flavorUpgrading.Components.Add(new HUDLabel(" ..."));
            _flavorUpgrading.Font = _smallFont;
            _flavorUpgrading.Color = _color_LightBlue;

            _damageLabel.Font = _smallFont;
            _damageLabel.Label.Color = _color_Blue;
            _damageLabel.Value.Color = _color_LightBlue;

            _rangeLabel.Font = _smallFont;
            _rangeLabel.Label.Color = _color_Blue;
            _rangeLabel.Value.Color = _color_LightBlue;

            _upgradeDamageLabel.Font = _smallFont;
            _upgradeDamageLabel.Label.Color = _color_Blue;
            _upgradeDamageLabel.Value.Color = _color_LightBlue;

            _upgradeRangeLabel.Font = _smallFont;
            _upgradeRangeLabel.Label.Color = _color_Blue;
            _upgradeRangeLabel.Value.Color = _color_LightBlue;

            _upgradeLabelDash.Font = _smallFont;
            _upgradeLabelDash.Label.Color = _color_Blue;
            _upgradeLabelDash.Value.Color = _color_LightBlue;
            // These offsets are the gap between caption and value. RecalcUpgradeText resets the
            // upgrade and sell offsets to 5 whenever it re-lays them out.
            _upgradeLabelDash.ValueOffset = 4;

            _upgradeLabelMax.Font = _smallFont;
            _upgradeLabelMax.Label.Color = _color_Blue;
            _upgradeLabelMax.Value.Color = _color_LightBlue;

            _upgradeLabel.Font = _smallFont;
            _upgradeLabel.Label.Color = _color_Blue;
            // In selected-tower mode the upgrade label starts in the slot. UpdateUpgradeInfo
            // switches _upgrade to the cost label in build mode, and to the max or dash labels as
            // needed.
            _upgradeLabel.Position = _upgradeLabelUpgradePosition;
            _upgrade = _upgradeLabel;

            _costLabel.Font = _smallFont;
            _costLabel.Color = _color_Blue;
            _costLabel.Position = _upgradeLabelCostPosition;
            _costLabel.ValueOffset = 4;

            _sellLabel.Font = _smallFont;
            _sellLabel.Label.Color = _color_Blue;
            _sellLabel.Value.Color = _color_LightBlue;
            // This initial offset is replaced by 5 the first time RecalcUpgradeText runs for a
            // non-cost label.
            _sellLabel.ValueOffset = 30;
            _sellLabel.Position = _upgradeLabelSellPosition;
            
            _specialLabel.Font = _smallFont;
            _specialLabel.Label.Color = _color_Blue;
            _specialLabel.Value.Color = _color_LightBlue;

            _specialLabelBoost.Font = _smallFont;
            _specialLabelBoost.Label.Color = _color_Blue;
            _specialLabelBoost.Value.Color = _color_LightBlue;

            // Create label depending on GameType
            GameType gameType = _level.LevelProperties.GameType;

            if (gameType == GameType.Tutorial)
            {
                HUDLabel tutorial = new HUDLabel(TUTORIAL);
                tutorial.Color = _color_Blue;
                _levelLabel = tutorial;
            }
            else
            {
                // Mission or Eternal, Number
                HUDLabelInteger mission = new HUDLabelInteger(_level.LevelProperties.GameType == GameType.EternalNormal ? ETERNAL : MISSION);
                mission.Label.Color = _color_Blue;
                mission.Value.Color = _color_LightBlue;
                mission.Number = this.Level.LevelNumber;
                if (this.Level.LevelNumber >= 10)
                    mission.ValueOffset = 5;
                else
                    mission.ValueOffset = 15;

                _levelLabel = mission;

                
            }

            _levelLabel.Font = _largeFont;
            _levelLabel.Position = _gameTypeTextPosition;

            // Get the model positioning
            float z = 0;
            Vector2 raw = new Vector2(_lowerBackgroundPosition.X + _lowerBackground.Width / 2, _lowerBackgroundPosition.Y + _lowerBackground.Height - 20);
            this.Level.Grid.ScreenToWorld(ref raw, out _towerPosition, out z);
            
            // Store the camera rotation for the model
            _towerRotation = _tdGame.Camera.Rotation;

            // Initial model creation
            TowerShape shape = new TowerShape(new TowerInfo());
            shape.Effect = EffectFactory.Create(EffectType.Mesh);
            shape.Color = Color.SteelBlue;
            shape.BaseModelType = ModelType.Base3Leg;
            if (shape.BaseModelWrapper != null)
            {
                shape.BaseModelWrapper.Initialize(ref _towerPosition, shape.Effect);
            }

            // Setup the primary unit for the tower
            _tower = new HierarchicalSceneItem(_tdGame.Camera, shape, ref _towerPosition);
            _tower.Billboard = true;

            // Set the scale for the model - get the scale from the camera and calc a 1/100 from it
            float scale = 1;
            scale = _tdGame.Camera.Distance * .01f;
            _tower.Scale = new Vector3(scale, scale, scale);

            // With a scale of 5 and a depth of 0.9, the factor is about 5.56. If the depth later
            // becomes 0.8, SetTowerPosition computes a scale of about 4.44.
            _towerDistanceFactor = scale / z;
            _towerXRotation = _towerRotation.X;

            // Setup popups
            Texture2D popupLeft = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_POPUP_LEFT);
            Texture2D popupRight = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_POPUP_RIGHT);
            Texture2D popupCenter = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_POPUP_CENTER);
            // Level numbers are one-based here and the level table is indexed from zero, hence the
            // minus one. The next-wave popup gets the level's TargetBank.
            LevelInfo levelInfo;
            Levels.GetLevelInfo(TDGame.Instance.GameType, this.Level.LevelNumber - 1, out levelInfo);

            // The current-wave popup ends 278 pixels left of centre and the next-wave popup starts
            // 279 pixels right of it. The text offsets line each popup's text up 12 pixels inside
            // the safe area. The right one falls back to 340 when SafeAreaRight is not positive.
            Vector2 currentPopupPosition = new Vector2(_centerX - 278 - popupLeft.Width, _upperBackgroundPosition.Y + 28);
            float currentTextOffset = this.Player.SafeAreaLeft + 12 - currentPopupPosition.X;
            Vector2 nextPopupPosition = new Vector2(_centerX + 279, _upperBackgroundPosition.Y + 28);
            float nextTextOffset = this.Player.SafeAreaRight > 0 ? this.Player.SafeAreaRight - 12 - nextPopupPosition.X : 340;
            _currentCreepPopup = new HUDCreepPopup(this.CreepSpawn, true, 0, currentPopupPosition, PopupDirection.Left,
                popupLeft, "Current Wave", new Vector2(currentTextOffset, 18));
            _nextCreepPopup = new HUDCreepPopup(this.CreepSpawn, false, levelInfo.TargetBank, nextPopupPosition, PopupDirection.Right,
                popupRight, "Next Wave", new Vector2(nextTextOffset, 18));

            // An entry with a negative Speed becomes a centred tip, queued only if the player has
            // tips enabled. Any other entry becomes a slide-in popup at the current-wave popup's
            // spot. Queue order follows the level's list.
            foreach (HUDPopupInfo info in _level.LevelProperties.Popups)
            {
                if (info.Speed < 0)
                {
                    if (_tdGame.Player.ShowTips)
                    {
                        HUDPopup tip = new HUDPopup(info, new Vector2(_centerX - popupCenter.Width / 2, _centerY - popupCenter.Height / 2), PopupDirection.None);
                        tip.VerticalTextOffset = -5;
                        _popups.Add(tip);
                    }
                }
                else
                {
                    HUDPopup popup = new HUDPopup(info, new Vector2(_centerX - 278 - popupLeft.Width, _upperBackgroundPosition.Y + 28), PopupDirection.Left);
                    popup.VerticalTextOffset = -3;
                    _popups.Add(popup);
                }
            }

            // Both creep popups start entering, and the flag records that they are shown. A queued
            // popup will therefore wait for them to slide out.
            _currentCreepPopup.PopIn(true);
            _nextCreepPopup.PopIn(true);
            _creepPopupWasOnScreen = true;

            // Delay the first visible popup by 1.2 seconds
            if (_popups.Count > 0)
            {
                _popups[0].StartDelay = new TimeSpan(0, 0, 0, 0, 1200);
            }

            // Create tips message box
            _messageBoxHideTips = new MessageBoxScreen(HIDE_TIP_MESSAGE, _cursor);
            _messageBoxHideTips.Accepted += new EventHandler<PlayerIndexEventArgs>(DisablePopupsAccepted);
            _messageBoxHideTips.Cancelled += new EventHandler<PlayerIndexEventArgs>(DisablePopupsCancelled);
        }

        /// <summary>
        /// Unloads graphics
        /// </summary>
        public override void UnloadContent()
        {
            // Only references are cleared. Nothing here unloads or disposes the assets, which were
            // loaded through GraphicsManager's content manager.
            _upperBackground = null;
            _lowerBackground = null;
            _waveIndicator = null;
            _multiWaveIndicator = null;
            _levelIcon = null;
            _levelIconHighlight = null;
            _meterBackground = null;
            _meter = null;
            _meterUpgrade = null;
            _upgradeOverlay = null;
            _selectButtons = null;
            _buildButtons = null;
            _smallFont = null;
            _mediumFont = null;
            _largeFont = null;

            base.UnloadContent();
        }

        /// <summary>
        /// Hide the creep popups
        /// </summary>
        public void HideCreepPopups()
        {
            // This acts only when the creep popups are on screen and not already leaving. It
            // clears the flag, so they do not return when a queued popup finishes.
            if (_currentCreepPopup.IsOnScreen && !_currentCreepPopup.IsMovingOffScreen)
            {
                _currentCreepPopup.PopOut();
                _nextCreepPopup.PopOut(true);
                _creepPopupWasOnScreen = false;
            }
        }

        /// <summary>
        /// Updates the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Save the total game time
            TimeSpan totalGameTime = gameTime.TotalGameTime;
            // Save the elapsed game time
            TimeSpan elapsedGameTime = gameTime.ElapsedGameTime;

            // If the screen is not visible or it's not the foreground screen
            if (!_isVisible || !(
                ScreenState == ScreenState.TransitionOn ||
                ScreenState == ScreenState.Active))
            {
                // Return
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                // The base update still runs when the HUD is hidden or not on/active, so screen
                // transitions continue to advance. None of the HUD's own state is touched.
                return;
            }

            // Handle Input
            if (!_ignoreInput)
            {
                // Input is skipped while the hide-tips message box is open, so the same button
                // presses do not also reach the HUD.
                HandleInput();
            }


            // Update the level position if the camera has moved
            if (_tdGame.Camera.HasMoved && _level.Grid != null)
            {
                // The preview model is reprojected only when the camera has moved and a grid
                // exists to map screen points into world space.
                SetTowerPosition();
            }

            // Update items
            UpdatePopups(gameTime);
            UpdateUpperHUD(gameTime);
            UpdateLowerHUD(ref totalGameTime, ref elapsedGameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// This runs the popup sequence. The creep popups animate while on screen. The front queued
        /// popup counts down its delay, waits for the creep popups to slide out if they were up,
        /// then pops in. When it finishes it is removed, and when the queue empties the creep
        /// popups come back if the player had them shown.
        /// </summary>
        private void UpdatePopups(GameTime gameTime)
        {
            if (_currentCreepPopup.IsOnScreen)
            {
                _currentCreepPopup.Update(gameTime);
            }
            if (_nextCreepPopup.IsOnScreen)
            {
                _nextCreepPopup.Update(gameTime);
            }

            if (CurrentPopup != null)
            {
                // Update the creep popups if the current pop up is finished
                if (CurrentPopup.IsFinished)
                {
                    // After the removal, CurrentPopup already refers to the next item, so the
                    // check below sees whether the queue is now empty.
                    _popups.Remove(CurrentPopup);

                    if (CurrentPopup == null && _creepPopupWasOnScreen)
                    {
                        _currentCreepPopup.PopIn();
                        _nextCreepPopup.PopIn(true);
                    }
                }
                // Update the current pop up
                else
                {
                    // Pop in the current pop up if it's not on screen and is up to start
                    if (!CurrentPopup.IsOnScreen && CurrentPopup.StartDelay <= TimeSpan.Zero)
                    {
                        // If the creep popups were on the screen before
                        if (_creepPopupWasOnScreen)
                        {
                            // Pop out the creep popups if they are on
                            // their final position
                            if (_currentCreepPopup.IsInOnScreenPosition)
                            {
                                // The first frame the creep popups are fully in place, they are
                                // sent out. The queued popup waits until they report finished.
                                _currentCreepPopup.PopOut();
                                _nextCreepPopup.PopOut(true);
                            }
                            // When the creep popups are finished
                            // moving off the screen or are not on
                            // the screen, move on to the current pop up
                            else if (_currentCreepPopup.IsFinished)
                            {
                                CurrentPopup.PopIn();
                            }
                        }
                        // If not, just pop in with the current pop up
                        else
                        {
                            CurrentPopup.PopIn();
                        }
                    }
                    else
                        CurrentPopup.StartDelay -= gameTime.ElapsedGameTime;
                    // Update the current pop up
                    CurrentPopup.Update(gameTime);
                }
            }
        }
        
        private void UpdateUpperHUD(GameTime gameTime)
        {
            // Set the tower info flag to true or false,
            // depending on the input mode from the parent
            if ((_parent as InGameScreen).InputMode != InputMode.Nothing)
            {
                ShowTowerInfo = true;
            }
            else
            {
                ShowTowerInfo = false;
            }

            // The colours are copied for Draw, which picks the indicator texture and tint from
            // them.
            if (_waveColor != CreepSpawn.CurrentWaveColor)
            {
                _waveColor = CreepSpawn.CurrentWaveColor;
            }
            if (_nextWaveColor != CreepSpawn.NextWaveColor)
            {
                _nextWaveColor = CreepSpawn.NextWaveColor;
            }

            // The labels are re-laid out only when their value changes. Lives turn red below 5, so
            // a health of 4 is red and 5 is light blue.
            if (_livesLabel.Value != Player.Health)
            {
                _livesLabel.Value = Player.Health;
                _livesLabel.PositionAnchor = PositionAnchor.Center;
                _livesLabel.Position = _livesCenterTextPosition;
                _livesLabel.Color = Player.Health < 5 ? _color_Red : _color_LightBlue;
            }
            if (_cashLabel.Value != Player.Cash)
            {
                _cashLabel.Value = Player.Cash;
                _cashLabel.PositionAnchor = PositionAnchor.Center;
                _cashLabel.Position = _cashCenterTextPosition;
                _cashLabel.Color = _color_LightBlue;
            }
            // The wave fraction is rebuilt only when the wave number changes, which also refreshes
            // the total from the spawner.
            if (_waveLabel.Numerator != CreepSpawn.CurrentWave)
            {
                _waveLabel.Numerator = CreepSpawn.CurrentWave;
                _waveLabel.Denominator = CreepSpawn.TotalWaveCount;
                _waveLabel.PositionAnchor = PositionAnchor.Center;
                _waveLabel.Position = _waveCenterTextPosition;
                _waveLabel.Color = _color_LightBlue;
            }

            // The fader runs only while the spawner waits. Each time it starts fading in, the
            // clock slot switches between the Waiting label and the icon, and its colour switches
            // to match: white for the icon, light blue for the label.
            if (CreepSpawn.WaitingToSpawn)
            {
                _clockFader.Update(gameTime);

                if (_clockFader.StateJustChanged && _clockFader.FadeState == FadeState.FadingIn)
                {
                    if (_clock == _clockLabelWaiting)
                    {
                        _clockFader.Color = Color.White;
                        _clock = _clockIcon;
                    }
                    else
                    {
                        _clockFader.Color = _color_LightBlue;
                        _clock = _clockLabelWaiting;
                    }
                }
            }
            else
            {
                // Outside waiting, the clock always shows the countdown label.
                _clock = _clockLabel;

                double timeToNext = CreepSpawn.TimeToNextWave;
                // When spawning is over with no creeps left and no next wave, a two-second
                // countdown is shown instead. The first frame sets it to 2 and later frames
                // subtract the elapsed time. For example, 0.46 seconds in, it shows 1.5 after
                // rounding to one decimal.
                if (timeToNext == 0 && Level.CreepSpawn.SpawnedCreeps.Count == 0 && Level.CreepSpawn.FinishedSpawning)
                {
                    if (_endClock != TimeSpan.MinValue)
                        _endClock -= gameTime.ElapsedGameTime;

                    if (_endClock == TimeSpan.MinValue)
                        _endClock = TimeSpan.FromSeconds(2);

                    timeToNext = Math.Round(_endClock.TotalSeconds, 1);
                }

                _clockLabel.Value = (float)timeToNext;
                _clock.PositionAnchor = PositionAnchor.Center;
                _clock.Position = _clockCenterTextPosition;
            }
        }

        /// <summary>
        /// This fills the lower panel for either the selected tower or the tower being placed.
        /// Whenever there is nothing to show, the model type is set to Nothing so Draw skips the 3D
        /// preview.
        /// </summary>
        private void UpdateLowerHUD(ref TimeSpan totalGameTime, ref TimeSpan elapsedGameTime)
        {
            if (_showTowerInfo)
            {
                // Get the current tower / upgrade info.
                if (SelectedTower != null || BuildTower != null)
                {
                    // Get current and next towers
                    IUpgrade current = SelectedTower != null ? SelectedTower.GetCurrentUpgrade() : BuildTower;
                    // For a selected tower, current and next are its current and next upgrade. In
                    // build mode both are the build tower, so the upgrade slot shows that tower's
                    // build cost.
                    IUpgrade next = SelectedTower != null ? SelectedTower.GetNextUpgrade() : BuildTower;

                    // Update info
                    if (current != null)
                    {
                        // Update founded model
                        UpdateTowerModel(ref totalGameTime, ref elapsedGameTime, current);

                        // Update sell info and get whether need to update the upgrade info
                        bool updateUpgrade = UpdateSellInfo();

                        // Update upgrade info
                        UpdateUpgradeInfo(next, updateUpgrade);


                        // Get total and current level
                        _towerLevel = current.UpgradeLevel;
                        _totalTowerLevels = SelectedTower != null ? SelectedTower.MaxLevel : _towerLevel;

                        // Handle extra info for states
                        if (SelectedTower != null && SelectedTower.State != TowerState.Active)
                        {
                            float totalSeconds = 1;

                            switch (SelectedTower.State)
                            {
                                case TowerState.Building:
                                    totalSeconds = HandleStateBuilding(current, totalSeconds);
                                    break;
                                case TowerState.Upgrading:
                                    totalSeconds = HandleStateUpgrading(current, totalSeconds);
                                    break;
                                case TowerState.Selling:
                                    totalSeconds = HandleStateSelling(totalSeconds);
                                    break;
                            }

                            // Meter updates
                            _damageLabel.ValueOffset = 8;
                            _damageLabel.Position = _towerInfoTextPositionAlternate;
                            if (SelectedTower.State == TowerState.Selling)
                                _damageMeter = new Rectangle(0, 0, (int)MathHelper.Clamp((float)Math.Ceiling(_damageLabel.Number * 74 / totalSeconds + 5), 6, 79), _meter.Height);
                            else
                                _damageMeter = new Rectangle(0, 0, (int)MathHelper.Clamp((float)Math.Ceiling((totalSeconds - _damageLabel.Number) * 74 / totalSeconds + 5), 6, 79), _meter.Height);

                            // The other rows are cleared so Draw hides them during the timed
                            // states. The upgrade column mirrors the same meter and remaining
                            // time.
                            _rangeLabel.Number = 0;
                            _specialLabel.Value.Value = string.Empty;
                            _power = string.Empty;

                            _upgradeDamageLabel.Number = _damageLabel.Number;
                            _upgradeDamageLabel.Position = _towerUpgradeTextPositionAlternate;

                            _upgradeDamageMeter = _damageMeter;

                            _upgradeRangeLabel.Number = 0;

                            _upgradeSpecialValue = string.Empty;

                            _upgradePower = string.Empty;


                        }
                        else
                        {
                            // The caption is restored, because the timed states overwrite it with
                            // Building, Upgrade or Selling.
                            _damageLabel.Label.Value = DAMAGE;

                            // Update tower flavor text
                            UpdateFlavorText(current);

                            // Update defense specs
                            UpdateTowerInfo(current);
                            
                            // Update upgrade info
                            if (next != null && _upgrade != _upgradeLabelMax && SelectedTower != null)
                            {
                                UpdateUpgradeValueInfo(next);
                            }
                        }
                    }
                    else
                    {
                        // If there is no current upgrade, the model is cleared but the labels keep
                        // their last values.
                        _towerModel = ModelType.Nothing;
                    }
                }
                else
                    _towerModel = ModelType.Nothing;
            }
            else
                _towerModel = ModelType.Nothing;
        }

        private void UpdateFlavorText(IUpgrade current)
        {
            // The detector variant appends the detector suffix to the name. It is never used for
            // Boost towers, even when they report a detector.
            if (SelectedTower != null && SelectedTower.HasDetector && SelectedTower.TowerType != TowerType.Boost)
            {
                _flavorDetector.Label.Value = current.Name;
                _flavor = _flavorDetector;
            }
            else
            {
                _flavorTower.Value = current.Name;
                _flavor = _flavorTower;
            }
            _flavor.PositionAnchor = PositionAnchor.Center;
            _flavor.Position = _flavorCenterTextPosition;
        }

        private void UpdateUpgradeValueInfo(IUpgrade next)
        {
            // Rows stack from the top, and a stat moves down a row only when the stat above it is
            // non-zero and therefore drawn. For example, with DPS 0 and range 40, the damage row
            // is hidden and range takes row 0.
            int towerInfoIndex = 0;

            // A change in DPS clears the range, special and power values. This forces them to
            // re-lay out below the damage row further down this call.
            if (_upgradeDamageLabel.Number != next.DPS)
            {
                _upgradeDamageLabel.Label.Value = _damageLabel.Label.Value;
                _upgradeDamageLabel.Font = _smallFont;
                _upgradeDamageLabel.ValueOffset = _towerTextLabelOffset;
                _upgradeDamageLabel.Number = next.DPS;
                _upgradeDamageLabel.Position = _towerUpgradeTextPositions[towerInfoIndex];

                _upgradeRangeLabel.Number = 0;
                _upgradeSpecialValue = string.Empty;
                _upgradePower = string.Empty;
            }

            if (_upgradeRangeLabel.Number != next.Range)
            {
                if (_upgradeDamageLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                // Range is shown divided by 6.5, so a range of 130 displays as 20.
                _upgradeRangeLabel.Number = next.Range / 6.5f;
                _upgradeRangeLabel.ValueOffset = _towerTextLabelOffset;
                _upgradeRangeLabel.Position = _towerUpgradeTextPositions[towerInfoIndex];
            }

            if (_upgradeSpecialValue != next.SpecialValue)
            {
                if (_upgradeRangeLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                _upgradeSpecial = next.Special;
                _upgradeSpecialValue = next.SpecialValue;
                _upgradeSpecialTextPosition = _towerUpgradeTextPositions[towerInfoIndex];
                // The special value is drawn after its caption's measured width plus the standard
                // label gap.
                _upgradeSpecialValuePosition = new Vector2(_towerUpgradeTextPositions[towerInfoIndex].X + _smallFont.MeasureString(_upgradeSpecial).X + _towerTextLabelOffset,
                    _towerUpgradeTextPositions[towerInfoIndex].Y);
            }

            // The power row is placed by counting the rows drawn above it. With damage and range
            // showing and no special, it lands on row 2.
            if (_upgradePower != next.Power && _power != DETECTOR)
            {
                towerInfoIndex = 0;
                if (_upgradeDamageLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                if (_upgradeRangeLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                if (_upgradeSpecialValue != string.Empty)
                {
                    towerInfoIndex++;
                }
                _upgradePower = next.Power;                
                _upgradePowerPosition = _towerUpgradeTextPositions[towerInfoIndex];
            }

        }
        
        /// <summary>
        /// This lays out the current tower's stat rows with the same stacking rule as the upgrade
        /// column. _power and _special are cleared on each call, so the special or boost row and
        /// the power row are re-derived every frame. It returns the index of the last row used.
        /// </summary>
        private float UpdateTowerInfo(IUpgrade current)
        {
            int towerInfoIndex = 0;

            if (_damageLabel.Number != current.DPS)
            {
                _damageLabel.Number = current.DPS;
                _damageLabel.ValueOffset = _towerTextLabelOffset;
                _damageLabel.Position = _towerInfoTextPositions[towerInfoIndex];
                _damage = _damageLabel;
            }

            if (_rangeLabel.Number != current.Range)
            {
                _rangeLabel.Number = current.Range / 6.5f;
                _rangeLabel.ValueOffset = _towerTextLabelOffset;
                if (_damageLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                _rangeLabel.Position = _towerInfoTextPositions[towerInfoIndex];
            }

            _power = string.Empty;
            _special = null;
            
            // An upgrade's own special stat takes priority. Only when it has none is a boost
            // percentage shown, and only for Gun, Laser and Burn towers with a positive Boost.
            if (current.SpecialValue != string.Empty)
            {
                _specialLabel.Label.Value = current.Special;
                _specialLabel.Value.Value = current.SpecialValue;
                _special = _specialLabel;
                _special.ValueOffset = _towerTextLabelOffset;
                if (_rangeLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                _special.Position = _towerInfoTextPositions[towerInfoIndex];
            }
            
            /* if (specialvalue is set) hardwire boost? */
            else if (SelectedTower != null && SelectedTower.Boost > 0)
            {
                if (SelectedTower.TowerType == TowerType.Gun || SelectedTower.TowerType == TowerType.Laser ||
                    SelectedTower.TowerType == TowerType.Burn)
                {
                    if (_rangeLabel.Number > 0)
                    {
                        towerInfoIndex++;
                    }
                    UpdateBoostedInfo(towerInfoIndex);
                }
            }

            // Update Power label
            if (_power != current.Power && _power != DETECTOR)
            {
                towerInfoIndex = 0;
                if (_damageLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                if (_rangeLabel.Number > 0)
                {
                    towerInfoIndex++;
                }
                if (_specialLabel.Value.Value != string.Empty)
                {
                    towerInfoIndex++;
                }
                _power = current.Power;
                _powerTextPosition = _towerInfoTextPositions[towerInfoIndex];
            }

            return towerInfoIndex;
        }



        /// <summary>
        /// The boost label becomes the special slot on every call. It is re-laid out only when the
        /// percentage changes, and each Boost point counts as 10 percent, so a Boost of 3 shows 30.
        /// </summary>
        private void UpdateBoostedInfo(int towerInfoIndex)
        {
            _special = _specialLabelBoost;
            int boostPercent = SelectedTower.Boost * 10;
            if (_specialLabelBoost.Number != boostPercent)
            {
                _specialLabelBoost.Number = boostPercent;
                _special.ValueOffset = _towerTextLabelOffset;
                _special.Position = _towerInfoTextPositions[towerInfoIndex];
            }
        }

        /// <summary>
        /// The layout is redone only when the remaining build time has changed. Then it returns the
        /// total build time, and otherwise it passes the incoming value back. The damage row
        /// becomes the meter caption, and the upgrade slot shows dashes.
        /// </summary>
        private float HandleStateBuilding(IUpgrade current, float totalSeconds)
        {
            if (_damageLabel.Number != SelectedTower.BuildTimeRemaining.TotalSeconds)
            {
                _damageLabel.Label.Value = BUILDING;
                _damageLabel.Number = (float)SelectedTower.BuildTimeRemaining.TotalSeconds;
                totalSeconds = (float)SelectedTower.TotalBuildTime.TotalSeconds;

                // building flavor
                (_flavorBuilding.Components[2] as HUDLabel).Value = current.Name;
                // The flavour line reads Building, the tower name and an ellipsis, through the
                // composite label's third part.
                _flavor = _flavorBuilding;
                _flavor.PositionAnchor = PositionAnchor.Center;
                _flavor.Position = _flavorCenterTextPosition;

                // building upgrade
                _upgrade = _upgradeLabelDash;
                _upgrade.Position = _upgradeLabelUpgradePosition;

                // recalc upgrade size
                RecalcUpgradeText();
            }

            // The special row is hidden on every frame of the timed state, whether or not the
            // remaining time changed.
            _special = null;

            return totalSeconds;
        }

        private float HandleStateUpgrading(IUpgrade current, float totalSeconds)
        {
            // This is the same pattern as building, using the upgrade timers. The flavour line
            // names the level being upgraded to.
            if (_damageLabel.Number != SelectedTower.UpgradeTimeRemaining.TotalSeconds)
            {
                _damageLabel.Label.Value = UPGRADE;
                _damageLabel.Number = (float)SelectedTower.UpgradeTimeRemaining.TotalSeconds;
                totalSeconds = (float)SelectedTower.TotalUpgradeTime.TotalSeconds;

                // building flavor
                (_flavorUpgrading.Components[1] as HUDInteger).Value = current.UpgradeLevel;
                _flavor = _flavorUpgrading;
                _flavor.PositionAnchor = PositionAnchor.Center;
                _flavor.Position = _flavorCenterTextPosition;

                // building upgrade
                _upgrade = _upgradeLabelDash;
                _upgrade.Position = _upgradeLabelUpgradePosition;

                // fix level
                _towerLevel--;

                // recalc upgrade size
                RecalcUpgradeText();
            }

            _special = null;

            return totalSeconds;
        }

        private float HandleStateSelling(float totalSeconds)
        {
            // This is the same pattern as building, using the sell timers. The drain direction of
            // the meter is handled back in UpdateLowerHUD.
            if (_damageLabel.Number != (float)SelectedTower.SellTimeRemaining.TotalSeconds)
            {
                _damageLabel.Label.Value = SELLING;
                _damageLabel.Number = (float)SelectedTower.SellTimeRemaining.TotalSeconds;
                totalSeconds = (float)SelectedTower.TotalSellTime.TotalSeconds;

                // selling flavor
                _flavor = _flavorSelling;
                _flavor.PositionAnchor = PositionAnchor.Center;
                _flavor.Position = _flavorCenterTextPosition;

                // building upgrade
                _upgrade = _upgradeLabelDash;
                _upgrade.Position = _upgradeLabelUpgradePosition;

                // recalc upgrade size
                RecalcUpgradeText();
            }

            _special = null;

            return totalSeconds;
        }

        private void UpdateTowerModel(ref TimeSpan totalGameTime, ref TimeSpan elapsedGameTime, IUpgrade current)
        {
            // Update model type if new info is found
            if (_towerModel != current.ModelType)
            {
                _towerModel = current.ModelType;
                if (_towerModel != ModelType.Nothing)
                {
                    TowerShape shape = _tower.ShapeItem as TowerShape;
                    shape.ModelType = _towerModel;
                    SetTowerPosition();
                }
            }

            // Update current model info
            if (_towerModel != ModelType.Nothing)
            {
                TowerShape shape = _tower.ShapeItem as TowerShape;
                // A tower base is tilted slightly and spins about Z, while other models are stood
                // up by a quarter turn about X and spin about Y. Both spin at one radian per
                // second and wrap at 2π, so after 6.5 seconds the angle is about 0.22.
                if (shape.ModelType == TowerBase.TowerInfo.ModelType)
                {
                    _tower.Rotation.X = 0;
                    _tower.Rotation.Y = .45f;
                    _tower.Rotation.Z = (_tower.Rotation.Z + (float)elapsedGameTime.TotalSeconds) % (MathHelper.Pi * 2);
                }
                else
                {
                    _tower.Rotation.X = MathHelper.PiOver2;
                    _tower.Rotation.Y = (_tower.Rotation.Y + (float)elapsedGameTime.TotalSeconds) % (MathHelper.Pi * 2);
                    _tower.Rotation.Z = 0;
                }
                // The model is updated only while it is shown.
                _tower.Update(ref totalGameTime, ref elapsedGameTime);
            }
        }

        private bool UpdateSellInfo()
        {
            bool refundUpdate = false;
            // The refund depends on how far the current wave has progressed, and is 0 in build
            // mode. A change is reported back so the caller knows the sell label's width may have
            // changed.
            int refund = SelectedTower != null ? SelectedTower.Refund(this.Level.CreepSpawn.PercentComplete) : 0;
            if (_sellLabel.Number != refund)
            {
                _sellLabel.Number = refund;
                refundUpdate = true;
            }

            return refundUpdate;
        }

        private void UpdateUpgradeInfo(IUpgrade next, bool recalcUpdate)
        {
            // If we're on a next upgrade, do stuff
            if (next != null)
            {
                // A selected tower shows Upgrade with a cost beside Sell. Build mode shows only
                // the cost label.
                _upgrade = SelectedTower != null ? _upgradeLabel : _costLabel;
                int cost = next.Cost.Value;

                if (SelectedTower == null)
                {
                    // Building over an existing tower base, unless placing a wall, charges only
                    // the difference. For example, a cost of 150 over a base that cost 50 shows
                    // 100.
                    GridTile gridTile = _level.Cursor.GridPosition as GridTile;
                    if (gridTile != null && gridTile.Tower is TowerBase && next.TowerType != TowerType.Wall)
                    {
                        cost -= (_level.Cursor.GridPosition as GridTile).Tower.TotalCost;
                    }
                }

                (_upgrade as HUDLabelInteger).Number = cost;
                (_upgrade as HUDLabelInteger).Value.Color = cost > Player.Cash ? _color_Red : _color_LightBlue;

                // The value turns red when the player cannot afford it. The button art is drawn
                // uncropped at the build or the upgrade position.
                _buildButtonRect = null;

                if (BuildTower != null)
                    _buildButtonPosition = _buildButtonPositions[0];
                else
                    _buildButtonPosition = _buildButtonPositions[1];
            }
            // otherwise, do other stuff
            else if (_upgrade != _upgradeLabelMax)
            {
                _upgrade = _upgradeLabelMax;

                _upgradeDamageLabel.Number = 0;
                _upgradeRangeLabel.Number = 0;
                _upgradeSpecialValue = string.Empty;
                _upgradePower = string.Empty;

                _buildButtonRect = new Rectangle(0, 33, _selectButtons.Width, _selectButtons.Height - 33);
                _buildButtonPosition = _buildButtonPositions[2];
            }

            RecalcUpgradeText();
        }

        /// <summary>
        /// This re-lays the upgrade and sell labels side by side, starting at X + 727 on the lower
        /// bar. If their combined width passes 208 pixels, both are squeezed horizontally by the
        /// same factor. For example, widths of 150 and 90 give 208 / 240 ≈ 0.87. The sell label
        /// starts 10 pixels after the upgrade label ends.
        /// </summary>
        private void RecalcUpgradeText()
        {
            // Default behavior, shrink if text width gets too large
            if (_upgrade != _costLabel)
            {
                // Scale and offset are reset before measuring, so the widths reflect the unscaled
                // text rather than last frame's squeeze.
                _upgrade.Scale = new Vector2(1, 1);
                _upgrade.ValueOffset = 5;

                _sellLabel.Scale = new Vector2(1, 1);
                _sellLabel.ValueOffset = 5;

                float upgradeTextWidth = _upgrade.Width;
                float sellTextWidth = _sellLabel.Width;
                float upgradeSellSum = upgradeTextWidth + sellTextWidth;
                float upgradeSellOffset = 0;

                _upgradeTextScaler = 1;
                if (upgradeSellSum > 208)
                {
                    _upgradeTextScaler = 208 / upgradeSellSum;
                }
                Vector2 positionUpgradeText = new Vector2(
                    _lowerBackgroundPosition.X + 727 - upgradeSellOffset, _upgradeLabelUpgradePosition.Y);
                _upgrade.Scale = new Vector2(_upgradeTextScaler, 1);
                _upgrade.Position = positionUpgradeText;

                Vector2 positionSellText = new Vector2(
                    _upgrade.EndPosition.X + 10, _upgradeLabelUpgradePosition.Y);
                _sellLabel.Scale = new Vector2(_upgradeTextScaler, 1);
                _sellLabel.Position = positionSellText;
            }
            // Just text cost, better be small enough to fit without scaling
            else
            {
                // The cost label in build mode is placed at its fixed spot without scaling.
                _upgrade.ValueOffset = 4;
                _upgrade.Position = _upgradeLabelCostPosition;
            }
        }

        /// <summary>
        /// This maps the preview's screen point into world space and scales the model by the new
        /// depth, so it keeps its apparent size on screen. The base point or the normal point is
        /// chosen by the shape's current model type, and laser models are drawn at 80 percent.
        /// </summary>
        private void SetTowerPosition()
        {
            // Get the model positioning
            float z = 0;
            Vector2 raw = Vector2.Zero;
            TowerShape shape = _tower.ShapeItem as TowerShape;
            if (shape.ModelType == TowerBase.TowerInfo.ModelType)
            {
                raw = _towerPositionBase;
            }
            else
            {
                raw = _towerPositionNormal;
            }
            // The depth z returned here is multiplied by the factor saved in LoadContent to give
            // the new scale.
            _level.Grid.ScreenToWorld(ref raw, out _towerPosition, out z);
            _tower.Position = _towerPosition;

            Vector3 newRotation = _tdGame.Camera.Rotation;

            _towerRotation.X = -newRotation.X;
            _towerRotation.Y = -newRotation.Y;
            _towerRotation.Z = -newRotation.Z;

            _tower.Scale.X = z * _towerDistanceFactor;
            _tower.Scale.Y = z * _towerDistanceFactor;
            _tower.Scale.Z = z * _towerDistanceFactor;

            if (shape.ModelType == LaserTower.TowerInfo.ModelType)
            {
                _tower.Scale.X *= .8f;
                _tower.Scale.Y *= .8f;
                _tower.Scale.Z *= .8f;
            }
        }
        
        #region Input
        /// <summary>
        /// The message box is created in LoadContent and opened by X while a tip is showing.
        /// </summary>
        MessageBoxScreen _messageBoxHideTips;
        /// <summary>
        /// Only one button is handled per frame, in the order A, X, then Back. A dismisses a tip. X
        /// hides the tip and asks whether to turn tips off, blocking input until the box answers.
        /// Back closes any popup on screen, or otherwise toggles the creep popups.
        /// </summary>
        public void HandleInput()
        {
            // Pop out current popup
            if (XInputHelper.ActiveGamePad.APressed == true)
            {
                if (CurrentPopup != null)
                    if (CurrentPopup.IsOnScreen && CurrentPopup.Direction == PopupDirection.None)
                    {
                        CurrentPopup.PopOut();
                    }
            }
            // Hide tips. Show tips check will happen in tips update().
            else if (XInputHelper.ActiveGamePad.XPressed == true)
            {
                if (CurrentPopup != null)
                    if (CurrentPopup.IsOnScreen && CurrentPopup.Direction == PopupDirection.None)
                    {
                        _ignoreInput = true;
                        CurrentPopup.IsVisible = false;
                        // The tip stays current but invisible while the box is open. Either
                        // handler later restores input.
                        ScreenManager.AddScreen(_messageBoxHideTips);
                    }
            }
            // Show current / next creeps
            else if (XInputHelper.ActiveGamePad.BackPressed)
            {
                if (CurrentPopup != null)
                    if (CurrentPopup.IsOnScreen)
                    {
                        // Back closes the on-screen popup first and returns, so the creep popups
                        // are not toggled in the same press.
                        CurrentPopup.PopOut();
                        return;
                    }

                ShowCreepPopup();

            }
        }

        /// <summary>
        /// Shows or hides the creep popup screens
        /// </summary>
        public void ShowCreepPopup()
        {
            // If the creep popups are off screen or leaving, both are brought in. Otherwise both
            // are sent out. The flag records the player's choice for UpdatePopups.
            if (!_currentCreepPopup.IsOnScreen || _currentCreepPopup.IsMovingOffScreen)
            {
                _currentCreepPopup.PopIn();
                _nextCreepPopup.PopIn();
                _creepPopupWasOnScreen = true;
                return;
            }
            if (_currentCreepPopup.IsOnScreen && !_currentCreepPopup.IsMovingOffScreen)
            {
                _currentCreepPopup.PopOut();
                _nextCreepPopup.PopOut();
                _creepPopupWasOnScreen = false;
            }

        }
        #endregion

        /// <summary>
        /// Draws the state of this screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while hidden, including the base screen's drawing.
            if (!_isVisible)
                return;

            SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;

            // Immediate sorting draws in call order, so the later popups and overlays appear above
            // the bars and labels.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // Draw top screen
            spriteBatch.Draw(_upperBackground, _upperBackgroundPosition, Color.White);

            // Draw items
            _levelLabel.Draw(spriteBatch);
            _waveLabel.Draw(spriteBatch);

            // Only the Waiting label and the icon take the fader's colour. The countdown keeps the
            // light blue set in LoadContent.
            if (_clock == _clockIcon || _clock == _clockLabelWaiting)
                _clock.Color = _clockFader.Color;
            _clock.Draw(spriteBatch);

            _livesLabel.Draw(spriteBatch);
            _cashLabel.Draw(spriteBatch);
            
            // Black means no indicator. TransparentBlack selects the multi-wave texture drawn
            // untinted. Any other colour tints the single indicator.
            if (_waveColor != Color.Black)
            {
                if (_waveColor == Color.TransparentBlack)
                {
                    spriteBatch.Draw(_multiWaveIndicator, _waveIndicatorPosition, Color.White);
                }
                else
                {
                    spriteBatch.Draw(_waveIndicator, _waveIndicatorPosition, _waveColor);
                }
            }

            if (_nextWaveColor != Color.Black)
            {
                if (_nextWaveColor == Color.TransparentBlack)
                {
                    spriteBatch.Draw(_multiWaveIndicator, _nextWaveIndicatorPosition, Color.White);
                }
                else
                {
                    spriteBatch.Draw(_waveIndicator, _nextWaveIndicatorPosition, _nextWaveColor);
                }
            }

            // Draw lower screen
            if (_showTowerInfo)
            {
                // The lower bar is drawn only with a selected tower or a tower being built, which
                // are the same conditions UpdateLowerHUD uses to fill it.
                if (SelectedTower != null || BuildTower != null)
                {
                    // Draw background
                    spriteBatch.Draw(_lowerBackground, _lowerBackgroundPosition, Color.White);

                    // Draw the icons and upgrade text
                    _flavor.Draw(spriteBatch);
                    spriteBatch.DrawString(_smallFont, _towerLevelText, _towerLevelTextPosition, _color_Blue);
                    // Icons 0 to _towerLevel − 1 are highlighted and the rest up to the total are
                    // plain. For example, level 2 of 4 draws two highlighted icons and two plain
                    // ones.
                    for (int i = 0; i < _towerLevel; i++)
                    {
                        spriteBatch.Draw(_levelIconHighlight, _towerLevelPositions[i], Color.White);
                    }
                    for (int i = _towerLevel; i < _totalTowerLevels; i++)
                    {
                        spriteBatch.Draw(_levelIcon, _towerLevelPositions[i], Color.White);
                    }

                    // Draw tower meters or tower info
                    if (_damageLabel.Number != 0)
                    {
                        if (SelectedTower != null && SelectedTower.State != TowerState.Active)
                        {
                            spriteBatch.DrawString(_smallFont, _damageLabel.Label.Value, _damageLabel.Label.Position, _color_Blue);
                            spriteBatch.Draw(_meterBackground, _damageLabel.Value.Position, Color.White);
                            spriteBatch.Draw(_meter, _damageLabel.Value.Position, _damageMeter, Color.White);
                        }
                        else
                        {
                            _damage.Draw(spriteBatch);
                        }
                    }

                    if (_rangeLabel.Number != 0)
                    {
                        _rangeLabel.Draw(spriteBatch);
                    }
                    if (_special != null)
                    {
                        _special.Draw(spriteBatch);
                    }
                    if (_power != string.Empty)
                    {
                        spriteBatch.DrawString(_smallFont, _power, _powerTextPosition, _color_LightBlue);
                    }

                    // In build mode the cost label stands alone. Otherwise the sell refund is
                    // drawn beside the upgrade label.
                    _upgrade.Draw(spriteBatch);
                    if (_upgrade != _costLabel)
                    {
                        _sellLabel.Draw(spriteBatch);
                    }

                    // The upgrade column and select buttons apply to a selected tower. Build mode
                    // shows the build buttons instead.
                    if (BuildTower == null)
                    {
                        if (_upgradeDamageLabel.Number != 0)
                        {
                            if (SelectedTower != null && SelectedTower.State != TowerState.Active)
                            {
                                spriteBatch.DrawString(_smallFont, _upgradeDamageLabel.Label.Value, _upgradeDamageLabel.Position, _color_Blue);
                                spriteBatch.Draw(_meterBackground, _upgradeDamageLabel.Value.Position, Color.White);
                                spriteBatch.Draw(_meter, _upgradeDamageLabel.Value.Position, _upgradeDamageMeter, Color.White);
                            }
                            else
                            {
                                _upgradeDamageLabel.Draw(spriteBatch);
                            }
                        }
                        if (_upgradeRangeLabel.Number != 0)
                        {
                            _upgradeRangeLabel.Draw(spriteBatch);
                        }
                        if (_upgradeSpecialValue != string.Empty)
                        {
                            spriteBatch.DrawString(_smallFont, _upgradeSpecial, _upgradeSpecialTextPosition, _color_Blue);
                            spriteBatch.DrawString(_smallFont, _upgradeSpecialValue, _upgradeSpecialValuePosition, _color_LightBlue);
                        }
                        if (_upgradePower != string.Empty)
                        {
                            spriteBatch.DrawString(_smallFont, _upgradePower, _upgradePowerPosition, _color_LightBlue);
                        }

                        // The crop rectangle is null until maximum level, when it trims the top 33
                        // pixels of the button art.
                        spriteBatch.Draw(_selectButtons, _buildButtonPosition, _buildButtonRect, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(_buildButtons, _buildButtonPosition, Color.White);
                    }

                    spriteBatch.Draw(_upgradeOverlay, _upgradeOverlayPosition, Color.White);
                }

            }

            // Draw send hud buttons
            spriteBatch.Draw(_sendButtons, _showTowerInfo ? _sendButtonPositions[0] : _sendButtonPositions[1], Color.White);

            // Draw creep popup
            if (_currentCreepPopup.IsOnScreen)
            {
                // Creep popups and the queued popup render inside the same sprite batch after the
                // HUD, so they appear above it.
                _currentCreepPopup.Render();
            }
            if (_nextCreepPopup.IsOnScreen)
            {
                _nextCreepPopup.Render();
            }

            // Draw the pop up
            if (CurrentPopup != null)
            {
                CurrentPopup.Render();
            }


            // The batch is ended before the 3D preview renders, because the model is drawn outside
            // the sprite batch, on top of the HUD.
            spriteBatch.End();

            if (_towerModel != ModelType.Nothing)
            {
                _tower.Render();
            }

            base.Draw(gameTime);
        }

        #endregion

        #region Statics/Helpers

        /// <summary>
        /// Disposes the given component. Forces completion.
        /// </summary>
        /// <param name="all"></param>
        protected override void Dispose(bool all)
        {
            // References are dropped only on the first call, and the flag is set after the base
            // disposal runs.
            if (!_isDisposed)
            {
                if (_upperBackground != null)
                {
                    _upperBackground = null;
                }
                if (_lowerBackground != null)
                {
                    _lowerBackground = null;
                }
                if (_waveIndicator != null)
                {
                    _waveIndicator = null;
                }
                if (_multiWaveIndicator != null)
                {
                    _multiWaveIndicator = null;
                }
                if (_levelIcon != null)
                {
                    _levelIcon = null;
                }
                if (_levelIconHighlight != null)
                {
                    _levelIconHighlight = null;
                }
                if (_meterBackground != null)
                {
                    _meterBackground = null;
                }
                if (_meter != null)
                {
                    _meter = null;
                }
                if (_meterUpgrade != null)
                {
                    _meterUpgrade = null;
                }
                if (_upgradeOverlay != null)
                {
                    _upgradeOverlay = null;
                }
                if (_selectButtons != null)
                {
                    _selectButtons = null;
                }
                if (_buildButtons != null)
                {
                    _buildButtons = null;
                }
            }

            base.Dispose(all);

            _isDisposed = true;
        }

        /// <summary>
        /// Tips are turned off and the player's settings are saved. If a tip is on screen, every
        /// tip still queued is removed as well. The index steps back after each removal so the item
        /// shifted into that slot is not skipped.
        /// </summary>
        public void DisablePopupsAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Turn popups off
            _tdGame.Player.ShowTips = false;
            // Save player
            _tdGame.PlayerWrapper.Save();
            // Hide popups
            if (CurrentPopup != null && CurrentPopup.IsOnScreen && CurrentPopup.Direction == PopupDirection.None)
            {
                for (int i = 0; i < _popups.Count; i++)
                {
                    if (_popups[i].Direction == PopupDirection.None)
                    {
                        _popups.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Update XInput
            XInputHelper.Update(_tdGame);

            // The input helper is refreshed before HUD input is re-enabled.
            _ignoreInput = false;
        }

        /// <summary>
        /// Declining keeps tips enabled and makes the hidden tip visible again.
        /// </summary>
        public void DisablePopupsCancelled(object sender, PlayerIndexEventArgs e)
        {
            // Update XInput
            XInputHelper.Update(_tdGame);
            _ignoreInput = false;
            CurrentPopup.IsVisible = true;
        }

        #endregion

    }
}
