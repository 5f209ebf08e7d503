/*
 * Shows a HUD popup about one creep wave from a CreepSpawn, either the current wave or the next
 * one. It displays the wave's type, health, payout and a description fitted to width, or None plus
 * a target bank value when the chosen wave value is zero. Update first lays the labels out in
 * fixed rows below the title whenever the popup has moved, then copies the chosen wave's values
 * from the spawn into them. Render always draws the title and the type line, and draws the other
 * lines depending on that wave value. Label positions are set only in Update, so Update has to run
 * before the labels are placed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class HUDCreepPopup : HUDPopup
    {
        const String TYPE = "Type: ";
        const String HEALTH = "Health: ";
        const String PAYOUT = "Payout: ";
        /// <summary>
        /// Shown as the wave type when the chosen wave value is zero.
        /// </summary>
        const String NONE = "None";

        #region Fields (14)

        CreepSpawn _creepSpawn;
        String _waveLabel;
        private Vector2 _waveLabelPosition;
        private float _waveLabelWidth;
        private float _waveLabelXOffset;
        private HUDLabelLabel _typeLabel;
        private HUDLabelLabel _healthLabel;
        private HUDLabelLabel _payoutLabel;
        private HUDLabel _descriptionLabel;
        private Vector2 _nonePosition;
        /// <summary>
        /// True reads the spawn's CurrentWave properties, false its NextWave ones; the constructor
        /// sets it from currentWave.
        /// </summary>
        private bool _isCurrentWave = true;
        /// <summary>
        /// Position at the last layout; Update lays the labels out again only when _position
        /// differs from it.
        /// </summary>
        private Vector2 _previousPosition;
        private HUDLabelInteger _targetBank;

        Color _color_DarkLightBlue = new Microsoft.Xna.Framework.Color(106, 168, 207);

        #endregion Fields

        #region Constructors (1)

        public HUDCreepPopup(CreepSpawn creepSpawn, bool currentWave, int targetBank, Vector2 onScreenPosition,
            PopupDirection offScreenDirection, Texture2D background, String title, Vector2 contentOffset)
            : base(onScreenPosition, offScreenDirection, 0, new TimeSpan(0, 0, -1), background, null, null, null)
        {
            _creepSpawn = creepSpawn;
            _isCurrentWave = currentWave;
            _waveLabel = title;
            _contentOffset = contentOffset;

            _textFont = (GraphicsManager.Instance.Content.Load<SpriteFont>("fonts/hud_zorque_thin_small"));
            _titleFont = (GraphicsManager.Instance.Content.Load<SpriteFont>("fonts/hud_zorque_thin_small"));

            _typeLabel = new HUDLabelLabel(TYPE);
            _typeLabel.Font = _textFont;
            _typeLabel.Label.Color = _color_DarkBlue;
            _typeLabel.Value.Color = _color_LightBlue;
            _typeLabel.Value.Font = _textFont;

            _healthLabel = new HUDLabelLabel(HEALTH);
            _healthLabel.Font = _textFont;
            _healthLabel.Label.Color = _color_DarkBlue;
            _healthLabel.Value.Color = _color_LightBlue;
            _healthLabel.Value.Font = _textFont;

            _payoutLabel = new HUDLabelLabel(PAYOUT);
            _payoutLabel.Font = _textFont;
            _payoutLabel.Label.Color = _color_DarkBlue;
            _payoutLabel.Value.Color = _color_LightBlue;
            _payoutLabel.Value.Font = _textFont;

            _descriptionLabel = new HUDLabel();
            _descriptionLabel.Font = _textFont;
            _descriptionLabel.Color = _color_DarkLightBlue;

            _targetBank = new HUDLabelInteger("Target Bank:", targetBank);
            _targetBank.Font = _textFont;
            _targetBank.Label.Color = _color_DarkBlue;
            _targetBank.Value.Color = _color_LightBlue;
            _targetBank.ValueOffset = 6;
            _targetBank.Value.Font = _textFont;

            // A right-hand popup right-anchors every label, and Update likewise makes the title
            // end at the content X for right-hand popups, so the text lines up on one edge.
            if (Direction == PopupDirection.Right)
            {
                _typeLabel.PositionAnchor = PositionAnchor.Right;
                _healthLabel.PositionAnchor = PositionAnchor.Right;
                _payoutLabel.PositionAnchor = PositionAnchor.Right;
                _descriptionLabel.PositionAnchor = PositionAnchor.Right;
                _targetBank.PositionAnchor = PositionAnchor.Right;
            }

            // Measured once here because the title text is only set in the constructor.
            _waveLabelWidth = _titleFont.MeasureString(_waveLabel).X;
            // Half the title width minus half the width of None; for example, a 120 px title and a
            // 40 px None give 60 - 20 = 40.
            _waveLabelXOffset = _waveLabelWidth / 2f - _textFont.MeasureString(NONE).X / 2f;
            _showClear = false;
        }

        #endregion Constructors

        #region Methods (2)

        public override void  Render()
        {
            base.Render();
            SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;

            spriteBatch.DrawString(_titleFont, _waveLabel, _waveLabelPosition, _color_Blue);

            _typeLabel.Draw(spriteBatch);
            // Health, payout and description appear only while the chosen wave value is nonzero.
            // The early return keeps the target bank, which shares the payout row, from being
            // drawn over it.
            if ((_isCurrentWave && _creepSpawn.CurrentWave != 0) ||
                (!_isCurrentWave && _creepSpawn.NextWave != 0))
            {
                _healthLabel.Draw(spriteBatch);
                _payoutLabel.Draw(spriteBatch);
                _descriptionLabel.Draw(spriteBatch);

                return;
            }
            // Reached only when the chosen wave value is zero; a next-wave popup then shows the
            // target bank in place of the payout.
            if (!_isCurrentWave)
            {
                _targetBank.Draw(spriteBatch);
            }
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Layout is skipped while the popup is still, so a moving popup is laid out again
            // every frame and a still one is not.
            if (_previousPosition != _position)
            {
                Vector2 position = _position + _contentOffset;
                // The title sits 4 px above the content origin, which is _position plus
                // _contentOffset.
                position.Y -= 4;
                _waveLabelPosition = position;

                if (_offScreenDirection == PopupDirection.Right)
                {
                    // A right-hand popup ends the title at the content X; for example, X 500 with
                    // a 120 px title starts it at 380.
                    _waveLabelPosition.X = position.X - _waveLabelWidth;
                }

                _nonePosition.X = position.X + _waveLabelXOffset;
                _nonePosition.Y = position.Y + 49;

                int offsetY = 25;
                // Rows start 25 px below the title and step down by 22 px. This puts them at +21,
                // +43, +65 and +87 from the content origin, the same offsets the next-wave branch
                // uses.
                int step = 22;

                _typeLabel.Position = new Vector2(position.X, position.Y + offsetY + 0);
                _healthLabel.Position = new Vector2(position.X, position.Y + offsetY + step);
                _payoutLabel.Position = new Vector2(position.X, position.Y + offsetY + step * 2);
                _descriptionLabel.Position = new Vector2(position.X, position.Y + offsetY + step * 3);
                // The target bank reuses the payout row; Render never draws both.
                _targetBank.Position = new Vector2(position.X, _payoutLabel.Position.Y);
                _previousPosition = _position;
            }

            // Current-wave values are copied every frame, while the next-wave branch writes a
            // label only when its value changes.
            if (_isCurrentWave)
            {
                if (_creepSpawn.CurrentWave != 0)
                {
                    _typeLabel.Value.Value = _creepSpawn.CurrentWaveType;
                    _healthLabel.Value.Value = _creepSpawn.CurrentWaveHealth;
                    _payoutLabel.Value.Value = _creepSpawn.CurrentWavePayout;

                    if (_descriptionLabel.Value != _creepSpawn.CurrentWaveDescription)
                    {
                        _descriptionLabel.Value = _creepSpawn.CurrentWaveDescription;
                        // Scale is reset to one first so that Width measures the unscaled text.
                        // Text wider than 255 then has its X scale set to 251 over that width,
                        // with the height left unchanged.
                        _descriptionLabel.Scale = Vector2.One;
                        _descriptionLabel.Scale = new Vector2(_descriptionLabel.Width > 255 ? 251 / _descriptionLabel.Width : 1f, 1);
                    }
                }
                else
                {
                    // With no current wave, Render shows only the title and this None.
                    _typeLabel.Value.Value = NONE;
                }
            }
            else
            {
                if (_creepSpawn.NextWave != 0)
                {
                    if (_typeLabel.Value.Value != _creepSpawn.NextWaveType)
                    {
                        _typeLabel.Value.Value = _creepSpawn.NextWaveType;
                        // A changed label is also moved to its row, matching the layout done
                        // above.
                        _typeLabel.Position = new Vector2(_position.X + _contentOffset.X, _position.Y + _contentOffset.Y + 21);
                    }

                    if (_healthLabel.Value.Value != _creepSpawn.NextWaveHealth)
                    {
                        _healthLabel.Value.Value = _creepSpawn.NextWaveHealth;
                        _healthLabel.Position = new Vector2(_position.X + _contentOffset.X, _position.Y + _contentOffset.Y + 43);
                    }

                    if (_payoutLabel.Value.Value != _creepSpawn.NextWavePayout)
                    {
                        _payoutLabel.Value.Value = _creepSpawn.NextWavePayout;
                        _payoutLabel.Position = new Vector2(_position.X + _contentOffset.X, _position.Y + _contentOffset.Y + 65);
                    }

                    if (_descriptionLabel.Value != _creepSpawn.NextWaveDescription)
                    {
                        _descriptionLabel.Value = _creepSpawn.NextWaveDescription;
                        _descriptionLabel.Scale = Vector2.One;
                        // Same fit as the current-wave branch, but toward 252 instead of 251.
                        _descriptionLabel.Scale = new Vector2(_descriptionLabel.Width > 255 ? 252 / _descriptionLabel.Width : 1f, 1);
                        _descriptionLabel.Position = new Vector2(_position.X + _contentOffset.X, _position.Y + _contentOffset.Y + 87);
                    }
                }
                else
                {
                    // Writes None only once, not on every frame that has no next wave.
                    if (_typeLabel.Value.Value != NONE)
                    {
                        _typeLabel.Value.Value = NONE;
                        _typeLabel.Position = new Vector2(_position.X + _contentOffset.X, _position.Y + _contentOffset.Y + 21);
                    }
                }
            }
        }


        #endregion Methods
    }

}
