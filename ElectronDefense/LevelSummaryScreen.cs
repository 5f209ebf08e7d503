/*
 * Shows an end-of-level summary popup over the in-game screen. LoadContent builds an ordered list
 * of LevelSummaryText rows from the parent InGameScreen's player, creep spawn and level stats;
 * CampaignNormal gets the full cash and rating block, and other game types get a shorter list.
 * Update reveals the rows one at a time, starting the next row when the current one finishes
 * scrolling. An A press first reveals all remaining rows. The next press applies or clears the
 * cash and score, saves the player and pushes a save screen, and when that screen closes it
 * unfreezes the cursor and exits the parent screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NortaZo.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using NortaZo.Core;

namespace TD
{
    /// <summary>
    /// The results screen is shown when the active player won or lost.
    /// It also gives some brief stats about how the player did and
    /// also gives a summary of the game state.
    /// </summary>
    public class LevelSummaryScreen : GameScreen
    {
        #region Fields (17) 

        /// <summary>
        /// Set once the player has been updated and saved, so later A presses do not save again.
        /// </summary>
        private bool _updatedPlayer = false;
        private GameScreen _saveScreen = null;

        private bool _showTowerInfo = false;
        /// <summary>
        /// Set when every row is visible, either because the last row finished scrolling or because
        /// A was pressed; after that the next A press triggers the save.
        /// </summary>
        private bool _showAll = false;
        private Texture2D _background;
        private Texture2D _title;
        private SpriteFont _smallFont;
        private SpriteFont _mediumFont;
        private SpriteFont _largeFont;
        private List<LevelSummaryText> _summaryTexts = new List<LevelSummaryText>();
        /// <summary>
        /// Index of the row now scrolling. Rows before it have finished, and it can reach Count
        /// once all rows are shown.
        /// </summary>
        private int _summaryTextIndex = 0;
        private TimeSpan _pause = TimeSpan.Zero;
        /// <summary>
        /// The level name is filled only in the campaign branch, so Draw skips it for other game
        /// types.
        /// </summary>
        private string _level = string.Empty;
        private string _levelName = string.Empty;
        private float _height;
        private float _width;
        private Vector2 _backgroundPosition;
        private Vector2 _levelPosition;
        private Vector2 _levelNamePosition;
        private float _centerY;
        private float _centerX;
        private Color _color_Blue = new Color(0, 155, 255);
        private Color _color_DimBlue = new Color(0, 109, 180);
        private Color _color_LightBlue = new Color(139, 210, 255);
        private Color _color_DimLightBlue = new Color(91, 158, 201);
        /// <summary>
        /// The parent cast to InGameScreen; the stat properties below read from it.
        /// </summary>
        private InGameScreen _parentScreen;
        #endregion Fields 

        #region Constructors (1) 

        public LevelSummaryScreen(GameScreen parentScreen)
            : base(TDGame.Instance.Camera)
        {
            // The parent is also kept as a plain GameScreen, which SaveScreen_Closed uses to exit
            // it.
            _parent = parentScreen;
            _parentScreen = parentScreen as InGameScreen;

            _width = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            _height = GraphicsManager.Instance.GraphicsDevice.Viewport.Height;

            _centerX = _width / 2.0f;
            _centerY = _height / 2.0f;

            _pause = new TimeSpan(0, 0, 0, 0, 750);
            // Flag that there is no need for the game to transition
            // off when the results screen is on top of it.
            TransitionOnTime = new TimeSpan(0, 0, 0, 0, 500);
            // Fades in over half a second and fades out over one second.
            TransitionOffTime = new TimeSpan(0, 0, 1);
            IsPopup = true;
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Show tower info with summary screen if set.
        /// </summary>
        public bool ShowTowerInfo
        {
            get { return _showTowerInfo; }
            set { _showTowerInfo = value; }
        }

        protected Player Player
        {
            get { return _parentScreen.Player; }
        }

        protected CreepSpawn CreepSpawn
        {
            get { return _parentScreen.CreepSpawn; }
        }

        protected Level Level
        {
            get { return _parentScreen.Level; }
        }

        bool MedalAwarded
        {
            get
            {
                // A medal is given when health did not drop below its starting value, or when the
                // player is already flagged as medalled. For example, start 20 and end 20 gives
                // true, while ending on 19 gives true only if Medal is already set.
                return _parentScreen.StartingHealth <= _parentScreen.Player.Health || _parentScreen.Player.Medal;
            }
        }

        int TotalMedals
        {
            get
            {
                // Starts from the bonus lives stored for this game type and level, then adds one
                // for a new medal. For example, 3 stored lives plus a first medal on this level
                // gives 4.
                int total = Player.GetAdditionalHealth(TDGame.Instance.GameType, Level.LevelNumber);
                
                //now check if they beat this level
                if(MedalAwarded && !Player.HasMedalled(TDGame.Instance.GameType, Level.LevelNumber))
                {
                    total++;
                }

                return total;
            }
        }

        int CashBonus
        {
            get
            {
                // Spreads a quarter of the starting cash over the waves, and Math.Max keeps a zero
                // wave count from dividing by zero. For example, 1000 cash over 10 waves gives 25
                // per wave, and 90 early-start seconds gives 25 * 90 / 30 = 75.
                double portionOfCash = (double)_parentScreen.Level.StartingCash / 4.0 / (double)Math.Max(1, _parentScreen.CreepSpawn.TotalWaveCount);
                return (int)((portionOfCash * _parentScreen.CreepSpawn.TotalEarlyStart.TotalSeconds / 30));
            }
        }

        int PreviousCash
        {
            get
            {
                // Levels are numbered from 1 and records from 0, so level N reads record N - 1.
                // Without that record, for example level 3 with only two records, the result is 0.
                if (this.Level.LevelNumber - 1 < Player[TDGame.Instance.GameType].Count)
                {
                    return Player[TDGame.Instance.GameType][this.Level.LevelNumber - 1].Cash;
                }

                return 0;
            }
        }

        int LivesBonus
        {
            get
            {
                if (!MedalAwarded)
                {
                    return 0;
                }
                return 1;
            }
        }

        int ScoreBonus
        {
            get
            {
                // Evaluated left to right in integer math. For example, 12 towers and a cash bonus
                // of 75 give 900 / 10 = 90.
                return _parentScreen.TowersBuilt * CashBonus/10;
            }
        }

        /// <summary>
        /// Creeps defeated between the starting lives and now
        /// </summary>
        int CreepsDefeated
        {
            get
            {
                // Each life lost counts as one creep that got through. For example, 200 creeps,
                // starting health 20 and current health 17 give 197.
                return (_parentScreen.CreepSpawn.TotalCreepCount) - (_parentScreen.StartingHealth - _parentScreen.Player.Health);
            }
        }

        #endregion Properties 

        #region Methods (9) 

        // Public Methods (3) 

        public override void LoadContent()
        {
            // The base content is loaded first, then this screen's textures and fonts.
            base.LoadContent();

            _background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\level_summary_bg");
            _title = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\level_summary_title");
            _smallFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_thin_small");
            _mediumFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_medium");
            _largeFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_large");

            // Centers the background in the viewport; every other position is measured from its
            // top-left corner.
            _backgroundPosition = new Vector2((_centerX - _background.Width/2), (_centerY - _background.Height / 2));

            if (TDGame.Instance.GameType == GameType.CampaignNormal)
            {
                _level = string.Format("Mission {0}", Level.LevelNumber);
                // Centers the level title horizontally over the background, 32 pixels below its
                // top.
                _levelPosition = new Vector2(_backgroundPosition.X + _background.Width / 2 - _largeFont.MeasureString(_level).X / 2, _backgroundPosition.Y + 32);

                LevelInfo info;
                // Looks up the level info by zero-based index to get the mission name.
                Levels.GetLevelInfo(GameType.CampaignNormal, Level.LevelNumber - 1, out info);
                _levelName = info.LevelName;
                _levelNamePosition = new Vector2(_backgroundPosition.X + _background.Width / 2 - _smallFont.MeasureString(_levelName).X / 2, _levelPosition.Y + 26);

                float bigNextDiff = 25;
                float smallNextDiff = 20;
                float mediumNextDiff = 22;

                // Rows start 131 pixels below the background top. Each `yPosition +=` inside an
                // argument moves down before the row is placed: a header comes 42 pixels (20 + 22)
                // after the previous group, and its detail rows come 25 and then 20 pixels below
                // it.
                float yPosition = _backgroundPosition.Y + 131;

                float scrollSpeed = .03f;

                string timeText = string.Format("{0}:{1}", _parentScreen.TotalTime.Minutes.ToString("00"), _parentScreen.TotalTime.Seconds.ToString("00"));
                LevelSummaryText summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition), Justification.Center, scrollSpeed, "Total Time", timeText, _color_Blue, _color_LightBlue, _mediumFont);
                // Only the first row waits half a second before it starts scrolling.
                summaryText.StartDelay = .5f;
                _summaryTexts.Add(summaryText);

                string earlyText = string.Format("{0}:{1}", CreepSpawn.TotalEarlyStart.Minutes.ToString("00"), CreepSpawn.TotalEarlyStart.Seconds.ToString("00"));
                // Detail rows are right-justified at their header's RightTextAlign, so their
                // values line up under the header value.
                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += bigNextDiff), Justification.Right, scrollSpeed, "Early Wave Time", earlyText, _color_DimBlue, _color_DimLightBlue, _smallFont));

                summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition += smallNextDiff + mediumNextDiff), Justification.Center, scrollSpeed, "Particles Destroyed", string.Format("{0} / {1}", CreepsDefeated, CreepSpawn.TotalCreepCount), _color_Blue, _color_LightBlue, _mediumFont);
                _summaryTexts.Add(summaryText);

                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += bigNextDiff), Justification.Right, scrollSpeed, "Flawless Victory Medal", MedalAwarded ? "Yes (+1 life)" : "No", _color_DimBlue, _color_DimLightBlue, _smallFont));
                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += smallNextDiff), Justification.Right, scrollSpeed, "Total Bonus Lives", "+" + TotalMedals, _color_DimBlue, _color_DimLightBlue, _smallFont));

                //remark on the cash
                summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition += (smallNextDiff + mediumNextDiff)), Justification.Center, scrollSpeed, "Remaining Cash", Player.Cash.ToString(), _color_Blue, _color_LightBlue, _mediumFont);
                _summaryTexts.Add(summaryText);

                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += bigNextDiff), Justification.Right, scrollSpeed, "Early Wave Bonus", string.Format("+{0}", CashBonus), _color_DimBlue, _color_DimLightBlue, _smallFont));

                summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition += (smallNextDiff + mediumNextDiff)), Justification.Center, scrollSpeed, "Total Cash This Level", (Player.Cash + CashBonus).ToString(), _color_DimBlue, _color_DimLightBlue, _smallFont);
                _summaryTexts.Add(summaryText);

                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += smallNextDiff), Justification.Right, scrollSpeed, "Previous Total", PreviousCash.ToString(), _color_DimBlue, _color_DimLightBlue, _smallFont));
                // Banked cash is the higher of this run's total (cash plus early bonus) and the
                // stored previous cash; Update saves the same values.
                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += smallNextDiff), Justification.Right, scrollSpeed, "Banked Cash", Math.Max(Player.Cash + CashBonus, PreviousCash).ToString(), _color_Blue, _color_LightBlue, _mediumFont));

                LevelInfo levelInfo;
                Levels.GetLevelInfo(TDGame.Instance.GameType, Level.LevelNumber - 1, out levelInfo);
                string successRating = string.Empty;
                int bankedCash = Math.Max(Player.Cash + CashBonus, PreviousCash);
                // For example, with a target of 1000, 849 gives Poor, 850 to 1050 gives Okay, and
                // 1051 or more gives Good.
                if (bankedCash < levelInfo.TargetBank * 0.85)
                {
                    successRating = "Poor";
                }
                else if (bankedCash > levelInfo.TargetBank * 1.05)
                {
                    successRating = "Good";
                }
                else
                {
                    successRating = "Okay";
                }

                // This row is never added to the list. It only supplies a RightTextAlign, 10
                // pixels left of center, for the rows of the last block.
                summaryText = new LevelSummaryText(new Vector2(_centerX-10, yPosition+smallNextDiff), Justification.Center, scrollSpeed, "Chance of Success", successRating, _color_Blue, _color_LightBlue, _smallFont);
                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += (smallNextDiff + mediumNextDiff)), Justification.Right, scrollSpeed, "Target Bank", levelInfo.TargetBank.ToString(), _color_DimBlue, _color_DimLightBlue, _smallFont));

                // The label has an empty value, and its zero finish delay lets the next row follow
                // at once.
                LevelSummaryText chanceSuccess = new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += smallNextDiff), Justification.Right, scrollSpeed, "Chance of Success", string.Empty, _color_Blue, _color_LightBlue, _smallFont);
                chanceSuccess.FinishDelay = 0;

                _summaryTexts.Add(chanceSuccess);
                LevelSummaryText chanceSuccessNext = new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += smallNextDiff), Justification.Right, scrollSpeed, "on Next Mission", string.Empty, _color_Blue, _color_LightBlue, _smallFont);
                chanceSuccessNext.StartDelay = 0;
                chanceSuccessNext.FinishDelay = 0;

                _summaryTexts.Add(chanceSuccessNext);
                // Moves back up one row, to the "Chance of Success" line, and writes the rating
                // there in the medium font as a right-justified value with no label.
                LevelSummaryText chanceSuccessIs = new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition -= smallNextDiff), Justification.Right, scrollSpeed, string.Empty, successRating, _color_Blue, _color_LightBlue, _mediumFont);
                chanceSuccessIs.StartDelay = 0;
                _summaryTexts.Add(chanceSuccessIs);
            }
            else
            {
                // The non-campaign list uses wider gaps, starts 140 pixels below the top, and has
                // no mission name or cash rows.
                _level = string.Format("Eternal {0}", Level.LevelNumber);
                _levelPosition = new Vector2(_backgroundPosition.X + _background.Width / 2 - _largeFont.MeasureString(_level).X / 2, _backgroundPosition.Y + 32);

                float bigNextDiff = 25;
                float smallNextDiff = 16;
                float mediumNextDiff = 40;

                float yPosition = _backgroundPosition.Y + 140; 


                float scrollSpeed = .03f;

                string timeText = string.Format("{0}:{1}", _parentScreen.TotalTime.Minutes.ToString("00"), _parentScreen.TotalTime.Seconds.ToString("00"));
                LevelSummaryText summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition), Justification.Center, scrollSpeed, "Total Time", timeText, _color_Blue, _color_LightBlue, _mediumFont);
                summaryText.StartDelay = .5f;
                _summaryTexts.Add(summaryText);

                string earlyText = string.Format("{0}:{1}", CreepSpawn.TotalEarlyStart.Minutes.ToString("00"), CreepSpawn.TotalEarlyStart.Seconds.ToString("00"));
                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += bigNextDiff), Justification.Right, scrollSpeed, "Early Wave Time", earlyText, _color_DimBlue, _color_DimLightBlue, _smallFont));

                summaryText = new LevelSummaryText(new Vector2(_centerX, yPosition += (smallNextDiff + mediumNextDiff)), Justification.Center, scrollSpeed, "Particles Destroyed", string.Format("{0} / {1}", CreepsDefeated, CreepSpawn.TotalCreepCount), _color_Blue, _color_LightBlue, _mediumFont);
                _summaryTexts.Add(summaryText);

                _summaryTexts.Add(new LevelSummaryText(new Vector2(summaryText.RightTextAlign, yPosition += bigNextDiff), Justification.Right, scrollSpeed, "Flawless Victory Medal", MedalAwarded ? "Yes" : "No", _color_DimBlue, _color_DimLightBlue, _smallFont));
            }

            // Both branches add at least one row, so index 0 exists when the first row starts
            // scrolling.
            _summaryTexts[0].BeginScrolling();
        }

        /// <summary>
        /// Responds to user input to return the game to an active state
        /// </summary>
        private bool HandleInput()
        {
            // Freezes the parent's grid cursor while the summary is up; SaveScreen_Closed
            // unfreezes it.
            if (_parentScreen != null && _parentScreen.Cursor != null)
            {
                _parentScreen.Cursor.FreezeGridCursor = true;
            }

            // Returns true only on an A press, which Update treats as either "reveal all" or
            // "save".
            bool quit = false;
            if (XInputHelper.ActiveGamePad.APressed)
            {
                quit = true;
            }

            return quit;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Clears the game's paused flag on every frame while this screen updates.
            TDGame.Instance.Paused = false;

            if (HandleInput())
            {
                // First press: the current and remaining rows jump to fully shown, and the index
                // moves past the end. Draw clamps it back to the last row.
                if (!_showAll)
                {
                    for (int i = _summaryTextIndex; i < _summaryTexts.Count; i++)
                    {
                        _summaryTexts[i].ShowAll();
                    }
                    _summaryTextIndex = _summaryTexts.Count;

                    _showAll = true;
                }
                else if (!_updatedPlayer)
                {
                    // Campaign runs keep their cash and score and add the bonuses; other game
                    // types reset both to 0 before saving.
                    if (TDGame.Instance.GameType == GameType.CampaignNormal)
                    {
                        TDGame.Instance.Player.Cash += CashBonus;
                        TDGame.Instance.Player.Score += ScoreBonus;
                    }
                    else
                    {
                        TDGame.Instance.Player.Cash = 0;
                        TDGame.Instance.Player.Score = 0;
                    }

                    // The medal flag is written before the record update, so Update and Save
                    // include it.
                    TDGame.Instance.Player.Medal = MedalAwarded;

                    // Stores the player state for the current game type and level, then writes it
                    // out; _updatedPlayer stops this from running twice.
                    TDGame.Instance.PlayerWrapper.Update(TDGame.Instance.GameType, TDGame.Instance.GameLevel);
                    TDGame.Instance.PlayerWrapper.Save();
                    _updatedPlayer = true;

                    Vector2 position = new Vector2(_centerX, TDGame.Instance.SafeArea.Bottom);
                    // The save screen is placed at the bottom center of the safe area, and its
                    // Closed event ends the level summary flow.
                    _saveScreen = new LoadSaveScreen("Saving Progress... Do not shut off XBox", ref position, Justification.Center);
                    _saveScreen.Closed += new StateChangeEventHandler(SaveScreen_Closed);
                    ScreenManager.AddScreen(_saveScreen);
                }
            }

            // While rows are still revealing, the current row is updated each frame until it
            // finishes; the next row then starts on the following frame.
            if (!_showAll && _summaryTextIndex < _summaryTexts.Count)
            {
                if (_summaryTexts[_summaryTextIndex].FinishedScrolling)
                {
                    _summaryTextIndex++;
                    if (_summaryTextIndex >= _summaryTexts.Count)
                    {
                        // After the last row finishes, the index equals Count and _showAll is set,
                        // so the next A press saves.
                        _showAll = true;
                    }
                    else
                    {
                        _summaryTexts[_summaryTextIndex].BeginScrolling();
                    }
                }
                else
                {
                    _summaryTexts[_summaryTextIndex].Update(gameTime);
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        
        public override void Draw(GameTime gameTime)
        {
            // TransitionAlpha is scaled to 0..1, and the same factor fades the colors and each
            // summary row.
            float transitionPercentage = TransitionAlpha / 255.0f;

            Color tint = new Color(Color.White, transitionPercentage);
            Color blue = new Color(this._color_LightBlue, transitionPercentage);
            Color dimblue = new Color(this._color_DimLightBlue, transitionPercentage);

            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            GraphicsManager.Instance.SpriteBatch.Draw(_background, _backgroundPosition, tint);
            // The title image is drawn at the background's origin, so both share the same top-left
            // corner.
            GraphicsManager.Instance.SpriteBatch.Draw(_title, _backgroundPosition, tint);

            GraphicsManager.Instance.SpriteBatch.DrawString(_largeFont, _level, _levelPosition, blue);
            if (!string.IsNullOrEmpty(_levelName))
            {
                GraphicsManager.Instance.SpriteBatch.DrawString(_smallFont, _levelName, _levelNamePosition, dimblue);
            }

            // Draws the finished rows plus the one now scrolling. Math.Min keeps the index in
            // range once it reaches Count.
            for (int i = 0; i <= Math.Min(_summaryTextIndex, _summaryTexts.Count - 1); i++)
            {
                _summaryTexts[i].Draw(transitionPercentage);
            }

            GraphicsManager.Instance.SpriteBatch.End();
        }
        #endregion Methods 

        /// <summary>
        /// Only drops references; the textures and fonts belong to the content manager, and the
        /// save screen is not disposed here.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_saveScreen != null)
                {
                    _saveScreen = null;
                }
                if (_background != null)
                {
                    _background = null;
                }
                if (_title != null)
                {
                    _title = null;
                }
                if (_smallFont != null)
                {
                    _smallFont = null;
                }
                if (_mediumFont != null)
                {
                    _mediumFont = null;
                }
                if (_largeFont != null)
                {
                    _largeFont = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Runs the full disposal path and skips finalization for this object.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void SaveScreen_Closed(GameScreen screen)
        {
            // Marks the save screen as closed, unfreezes the parent's cursor, and exits the
            // in-game screen under the summary.
            screen.GameState = GameState.Closed;
            (_parent as InGameScreen).Cursor.FreezeGridCursor = false;
            _parent.ExitScreen(true);
        }

        #endregion
    }
}
