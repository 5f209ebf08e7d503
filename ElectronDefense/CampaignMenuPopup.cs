/*
 * Shows a preview popup for one campaign level: a title with an optional medal, a screenshot, and
 * columns of lives and cash figures. The one-argument constructor loads the fonts and fixes screen
 * positions from the background, which the base constructor has already loaded. The full
 * constructor then calls Initialize, which turns the numbers into display strings and centers the
 * title. Render draws the base background first, then the text, screenshot and medal over it. All
 * figures are computed once, and nothing in this class changes them between frames.
 */
using System;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.Core;

namespace TD
{
    public class CampaignMenuPopup : MenuPopup, IDisposable
    {
        private static Color _color_Blue = new Color( 0, 155, 255 );
        private static Color _color_MediumBlue = new Color( 1, 143, 255 );
        private static Color _color_DarkBlue = new Color( 8, 53, 83 );

        private static Color _color_LightBlue = new Color( 139, 210, 255 );
        private static Color _color_MediumLightBlue = new Color( 74, 140, 183 );

        private static Color _color_Red = new Color( 200, 0, 0 );

        private bool _isDisposed;


        /// <summary>
        /// Set by Initialize when the combined cash is under 85% of the target. Render then draws
        /// the total cash in the warning color.
        /// </summary>
        private bool _poorChanceAtSuccess;

        private Texture2D _screenshot;
        private Texture2D _medal;

        private SpriteFont _smallFont;
        private SpriteFont _mediumFont;

        /// <summary>
        /// Fixed offsets from the popup's left edge, set by the constructor. The title and medal
        /// positions depend on measured text, so Initialize sets them instead.
        /// </summary>
        private Vector2 _screenshotPosition;
        private Vector2 _levelNumberPosition;
        private Vector2 _levelNamePosition;
        private Vector2 _livesPosition;
        private Vector2 _levelLivesPosition;
        private Vector2 _totalLivesPosition;
        private Vector2 _bankedCashPosition;
        private Vector2 _targetCashPosition;
        private Vector2 _levelCashPosition;
        private Vector2 _totalCashPosition;
        private Vector2 _medalPosition;

        private string _levelNumber = string.Empty;
        private string _levelName = string.Empty;
        private string _lives = string.Empty;
        private string _levelLives = string.Empty;
        private string _totalLives = string.Empty;
        private string _bankedCash = string.Empty;
        private string _targetCash = string.Empty;
        private string _levelCash = string.Empty;
        private string _totalCash = string.Empty;

        /// <summary>
        /// The base constructor loads the background, so Background.Width is valid here. Shifting X
        /// left by half that width makes the caller's position the top center of the popup: X 640
        /// with a 700-wide background puts the left edge at 290. Every offset below is taken from
        /// the shifted position, so the shift must come first. The base gets no parent item,
        /// Absolute positioning and flicker off, so the popup never pulses.
        /// </summary>
        public CampaignMenuPopup( Vector2 position )
            : base( PositionType.Absolute, null, position, "menu_campaign_popup_bg_alt", false )
        {
            this.Position = new Vector2( this.Position.X - this.Background.Width / 2, this.Position.Y );
            _smallFont = GraphicsManager.Instance.Content.Load<SpriteFont>( "fonts\\hud_zorque_thin_small" );
            _mediumFont = GraphicsManager.Instance.Content.Load<SpriteFont>( "fonts\\hud_zorque_thin_small_medium" );

            _levelCashPosition = new Vector2( this.Position.X + 168, this.Position.Y + 73 );
            _bankedCashPosition = new Vector2( this.Position.X + 168, this.Position.Y + 94 );
            _totalCashPosition = new Vector2( this.Position.X + 168, this.Position.Y + 122 );
            _targetCashPosition = new Vector2( this.Position.X + 168, this.Position.Y + 144 );

            _screenshotPosition = new Vector2( this.Position.X + 248, this.Position.Y + 44 );

            _levelLivesPosition = new Vector2( this.Position.X + 622, this.Position.Y + 73 );
            _livesPosition = new Vector2( this.Position.X + 622, this.Position.Y + 94 );
            _totalLivesPosition = new Vector2( this.Position.X + 622, this.Position.Y + 122 );
        }

        /// <summary>
        /// Chains to the position-only constructor first, so the fonts, Position and Background
        /// exist before Initialize measures and centers the title.
        /// </summary>
        public CampaignMenuPopup( Vector2 position, int levelNumber, ref LevelInfo level, int targetCash, int playerCash, int playerHealth, bool medal )
            : this( position )
        {
            this.Initialize( levelNumber, ref level, targetCash, playerCash, playerHealth, medal );
        }

        /// <summary>
        /// Converts the inputs into the strings Render draws, so each frame only draws and does no
        /// formatting.
        /// </summary>
        private void Initialize( int levelNumber, ref LevelInfo level, int targetCash, int playerCash, int playerHealth, bool medal )
        {
            int playerLives = 0;
            int playerTotalCash = 0;
            int levelLives = 0;
            int levelCash = 0;

            // The {0:00} format pads to two digits: level 7 gives "Level 07:  ". The trailing
            // spaces separate the name and are counted when the width is measured below.
            _levelNumber = String.Format( "Level {0:00}:  ", levelNumber );
            // Any exception while loading the level's own screenshot falls back to campaign_1. If
            // that load also fails, its exception propagates to the caller.
            try
            {
                _screenshot = GraphicsManager.Instance.Content.Load<Texture2D>( "textures\\screenshots\\campaign_" + levelNumber );
            }
            catch
            {
                _screenshot = GraphicsManager.Instance.Content.Load<Texture2D>( "textures\\screenshots\\campaign_1" );
            }
            // A null name becomes empty, so MeasureString and DrawString always receive a string.
            _levelName = String.IsNullOrEmpty( level.LevelName ) ? "" : level.LevelName;

            levelLives = level.StartingHealth;
            levelCash = level.StartingCash;

            // A zero from LevelInfo is treated as "not set" and replaced by the defaults from
            // Level. A level whose real starting value is zero therefore also gets the default.
            if( levelLives == 0 ) levelLives = Level.GetStartingHealth( levelNumber );
            if( levelCash == 0 ) levelCash = Level.GetStartingCash( levelNumber, playerCash );
            playerLives = playerHealth;
            playerTotalCash = playerCash;
            // Both sides include the level cash. Example: banked 200, level 100, target 300 gives
            // 300 < 400 × 0.85 = 340, so the total is flagged.
            _poorChanceAtSuccess = playerTotalCash + levelCash < ( targetCash + levelCash ) * .85;

            _lives = playerLives.ToString();
            _levelLives = levelLives.ToString();
            // The totals add the player's carried values to the level's starting values. Example:
            // 5 carried lives plus 20 level lives shows 25.
            _totalLives = ( playerLives + levelLives ).ToString();
            _bankedCash = playerTotalCash.ToString();
            _levelCash = levelCash.ToString();
            _totalCash = ( playerTotalCash + levelCash ).ToString();
            _targetCash = ( targetCash + levelCash ).ToString();

            // Background.Width / 2 is integer division, done before it is added to the float X.
            float center = this.Position.X + this.Background.Width / 2;
            float numberWidth = _mediumFont.MeasureString( _levelNumber ).X;
            float nameWidth = _mediumFont.MeasureString( _levelName ).X;

            // Medal, a 3-pixel gap, number and name are centered as one run. Example: medal 20,
            // number 80, name 120 is 223 wide, so the medal starts at center − 111.5 and the
            // number at medal.X + 23.
            if( medal )
            {
                _medal = GraphicsManager.Instance.Content.Load<Texture2D>( "textures\\menu\\menu_campaign_medal" );
                _medalPosition = new Vector2( center - ( _medal.Width + 3f + numberWidth + nameWidth ) / 2, this.Position.Y + 14 );
                _levelNumberPosition = new Vector2( _medalPosition.X + 3 + _medal.Width, this.Position.Y + 13 );
            }
            else
            {
                _levelNumberPosition = new Vector2( center - ( numberWidth + nameWidth ) / 2, this.Position.Y + 13 );
            }

            // The name starts exactly where the measured number text ends, with or without a
            // medal.
            _levelNamePosition = new Vector2( _levelNumberPosition.X + numberWidth, _levelNumberPosition.Y );
        }

        public override void Render( float alpha )
        {
            if( !Visible ) return;

            base.Render( alpha );

            Color textColor1 = _color_Blue;
            Color textColor2 = _color_MediumLightBlue;
            Color textColor3 = _color_LightBlue;
            Color warningColor = _color_Red;
            Color screenshotColor = Color.White;

            // Colors are rebuilt only when faded. new Color(color, alpha) keeps the RGB values and
            // sets only alpha.
            if( alpha < 1.0f )
            {
                textColor1 = new Color( textColor1, alpha );
                textColor2 = new Color( textColor2, alpha );
                textColor3 = new Color( textColor3, alpha );
                warningColor = new Color( warningColor, alpha );
                screenshotColor = new Color( screenshotColor, alpha );
            }

            GraphicsManager.Instance.SpriteBatch.DrawString( _mediumFont, _levelNumber, _levelNumberPosition, textColor1 );
            GraphicsManager.Instance.SpriteBatch.DrawString( _mediumFont, _levelName, _levelNamePosition, textColor3 );

            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _lives, _livesPosition, textColor2 );
            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _levelLives, _levelLivesPosition, textColor2 );
            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _totalLives, _totalLivesPosition, textColor3 );

            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _bankedCash, _bankedCashPosition, textColor2 );
            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _levelCash, _levelCashPosition, textColor2 );
            // The total cash alone switches to the warning color when _poorChanceAtSuccess is set.
            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _totalCash, _totalCashPosition, _poorChanceAtSuccess ? warningColor : textColor3 );
            GraphicsManager.Instance.SpriteBatch.DrawString( _smallFont, _targetCash, _targetCashPosition, textColor2 );

            // The screenshot is loaded only by Initialize, so a popup built with the position-only
            // constructor has none to draw.
            if( _screenshot != null )
                GraphicsManager.Instance.SpriteBatch.Draw( _screenshot, _screenshotPosition, screenshotColor );

            if( _medal != null )
                GraphicsManager.Instance.SpriteBatch.Draw( _medal, _medalPosition, screenshotColor );
        }

        /// <summary>
        /// Only drops the font reference; base.Dispose drops the background and sets the base
        /// class's own flag. The _isDisposed field here is separate from the base field of the same
        /// name.
        /// </summary>
        protected override void Dispose( bool all )
        {
            if( ( !_isDisposed ) && ( _smallFont != null ) )
            {
                _smallFont = null;
            }

            base.Dispose( all );
        }
    }
}
