/*
 * Shows a pop-up radial menu for choosing a tower type with the left thumbstick. The available
 * towers unlock their slots and pick the first selectable type. ShowMenu places the menu around
 * the game cursor and freezes the cursor, and CloseMenu hides the menu and releases the cursor.
 * While the menu is shown, HandleInput feeds stick deflection to ChangeSelectedPosition, which
 * steps between neighbouring slots. Each change blocks further moves until the stick rests or
 * Update runs out the move delay. LoadContent must run before ShowMenu or Draw, because both use
 * its textures.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using NortaZo.Graphics;
using NortaZo.Core;


namespace TD
{
    public class TowerRadialMenuScreen : GameScreen
    {
        /// <summary>
        /// These slot indices are shared by the icon, position and lock arrays, and AvailableTowers
        /// indexes the same lock list with (int)TowerType, so both must agree.
        /// </summary>
        const int WALL = 0;
        const int GUN = 1;
        const int FREEZE = 2;
        const int LASER = 3;
        const int BOOST = 4;
        const int BURN = 5;
        const int TELEPORT = 6;

        #region Fields
        /// <summary>
        /// True between ShowMenu and CloseMenu; Draw does nothing while it is false.
        /// </summary>
        bool _showMenu;

        Vector2 _originalCursorPosition;
        /// <summary>
        /// _position is the clamped top-left corner of the menu texture, and _center is its middle.
        /// </summary>
        Vector2 _position;
        Vector2 _center;
        Vector2[] _iconPositions;
        TowerType _selectedType;
        Vector2 _originalPosition;

        GameCursor _cursor;

        /// <summary>
        /// Flag to allow movement which will be disabled temporarily
        /// allowing things have time to breath.
        /// </summary>
        bool _canMove;

        /// <summary>
        /// There's an automatic rate of fire when the move stick
        /// is active. Moving to quick is bad and slow is bad, so
        /// this is a happy medium.
        /// </summary>
        static TimeSpan _moveTime = new TimeSpan(0, 0, 0, 0, 200);
        /// <summary>
        /// The wait left before moves are allowed again. It only counts down while _canMove is
        /// false, and it is refilled to _moveTime whenever CanMove is set to true.
        /// </summary>
        TimeSpan _currentMoveTime;

        Vector2 _previousDirection;

        Texture2D _radialMenu;
        Texture2D[] _highlights;
        Texture2D[] _towerIcons;

        /// <summary>
        /// One flag per slot, true when that tower type is missing from the available list. Locked
        /// slots are drawn dimmed and can never be selected.
        /// </summary>
        List<bool> _lockedTowers;
        Color _lockedColor;
        #endregion

        public TowerRadialMenuScreen(GameScreen parentScreen, GameCursor cursor, List<TowerInfo> availableTowers)
            : base(TDGame.Instance.Camera)
        {
            _parent = parentScreen;
            _cursor = cursor;
            IsPopup = true;

            _iconPositions = new Vector2[7];
            _highlights = new Texture2D[7];
            _towerIcons = new Texture2D[7];
            // Wrapping a seven-element array gives the list seven false entries, so it can be
            // indexed by slot as soon as AvailableTowers runs.
            _lockedTowers = new List<bool>(new bool[7]);
            _lockedColor = Color.DimGray;

            AvailableTowers = availableTowers;
        }

        /// <summary>
        /// Gets whether the menu is showing.
        /// </summary>
        public bool IsShowing
        {
            get { return _showMenu; }
        }

        /// <summary>
        /// Sets the remaining available towers.
        /// </summary>
        public List<TowerInfo> AvailableTowers
        {
            set
            {
                // Every slot is locked first, so a type left out of the new list stays locked even
                // if an earlier list unlocked it.
                for (int i = 0; i < _lockedTowers.Count; i++)
                {
                    _lockedTowers[i] = true;
                }

                foreach (TowerInfo info in value)
                {
                    // Each tower's type value is used directly as a slot index, so TowerType
                    // values must lie between 0 and 6.
                    _lockedTowers[(int)info.TowerType] = false;
                }

                // Select the first unlocked towertype
                _selectedType = TowerType.Wall;
                // The lowest unlocked index wins: with Freeze and Laser available, the selection
                // becomes Freeze (index 2). If nothing is unlocked, the selection stays Wall.
                for (int i = 0; i < _lockedTowers.Count; i++)
                {
                    if (!_lockedTowers[i])
                    {
                        _selectedType = (TowerType)i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the selected type for the tower.
        /// </summary>
        public TowerType SelectedType
        {
            get { return _selectedType; }
            set { _selectedType = value; }
        }

        /// <summary>
        /// Gets the currently selected position in the radial menu.
        /// 
        /// The values (RadialMenuPosition) has a one-to-one mapping with 
        /// TowerType.
        /// </summary>
        RadialMenuPosition SelectedPosition
        {
            get { return (RadialMenuPosition)_selectedType; }
        }

        /// <summary>
        /// Gets and sets whether the the selection can
        /// move.
        /// </summary>
        public bool CanMove
        {
            get { return _canMove; }
            set
            {
                _canMove = value;
                // Enabling movement refills the countdown to 200 ms, and Update only spends it
                // after a later selection change clears _canMove.
                if (_canMove)
                {
                    _currentMoveTime = _moveTime;
                }
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
            _radialMenu = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-background");

            // Highlights are stored by RadialMenuPosition value, while Draw looks them up by
            // (int)_selectedType, so Draw depends on the one-to-one mapping between the two enums.
            _highlights[(int)RadialMenuPosition.Center] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-center");
            _highlights[(int)RadialMenuPosition.Top] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-top");
            _highlights[(int)RadialMenuPosition.TopRight] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-top-right");
            _highlights[(int)RadialMenuPosition.BottomRight] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-bottom-right");
            _highlights[(int)RadialMenuPosition.Bottom] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-bottom");
            _highlights[(int)RadialMenuPosition.BottomLeft] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-bottom-left");
            _highlights[(int)RadialMenuPosition.TopLeft] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-top-left");

            _towerIcons[WALL] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-wall");
            _towerIcons[GUN] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-gun");
            _towerIcons[FREEZE] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-freeze");
            _towerIcons[LASER] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-laser");
            _towerIcons[BOOST] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-boost");
            _towerIcons[BURN] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-burn");
            _towerIcons[TELEPORT] = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\radial menu\radial-icon-teleport");
        }

        public override void Draw(GameTime gameTime)
        {
            if (!_showMenu)
            {
                return;
            }
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            GraphicsManager.Instance.SpriteBatch.Draw(_radialMenu, _position, Color.White);
            // Only the highlight for the selected slot is drawn, at the same top-left corner as
            // the background.
            GraphicsManager.Instance.SpriteBatch.Draw(_highlights[(int)_selectedType], _position, Color.White);
            for (int i = 0; i < 7; i++)
            {
                // Each icon is also drawn at the menu's top-left corner, tinted DimGray when its
                // slot is locked and left untinted otherwise.
                Color iconColor = (_lockedTowers[i]) ? _lockedColor : Color.White;

                GraphicsManager.Instance.SpriteBatch.Draw(_towerIcons[i], _position, iconColor);
            }

            GraphicsManager.Instance.SpriteBatch.End();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // While moves are blocked, elapsed game time drains the countdown. At zero or below,
            // CanMove re-enables moves and refills it, so a held stick can move the selection
            // again roughly every 200 ms.
            if (!_canMove)
            {
                _currentMoveTime -= gameTime.ElapsedGameTime;
                if (_currentMoveTime <= TimeSpan.Zero)
                {
                    CanMove = true;
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public void ShowMenu()
        {
            // The screen is made active, and the grid cursor is hidden and frozen so the stick
            // drives the menu; CloseMenu reverses these steps.
            ScreenState = ScreenState.Active;
            _showMenu = true;
            _cursor.Visible = false;
            _cursor.FreezeGridCursor = true;

            Vector2 size = new Vector2(_radialMenu.Width, _radialMenu.Height);
            // The parent must be an InGameScreen, because its HUD safe area supplies the vertical
            // bounds, with X used as the top limit and Y as the bottom.
            Vector2 hudArea = (_parent as InGameScreen).HUD.SafeArea;
            _originalCursorPosition = _cursor.CursorPosition;
            // The menu is centred on the cursor, then clamped so the whole texture stays inside
            // the bounds. For a 240-wide texture and a cursor at X 100, X starts at -20 and is
            // raised to the safe area's left edge.
            _position = _originalCursorPosition - size / 2f;
            _position.X = MathHelper.Clamp(_position.X, TDGame.Instance.SafeArea.Left, TDGame.Instance.SafeArea.Right - size.X);
            _position.Y = MathHelper.Clamp(_position.Y, hudArea.X, hudArea.Y - size.Y);
            _center = _position + size / 2f;

            // Icon anchors are fixed offsets from the menu corner: Wall in the middle, Gun above
            // it, Freeze and Laser to the right, Boost below, and Burn and Teleport to the left.
            _iconPositions[WALL] = _position + new Vector2(120, 130);
            _iconPositions[GUN] = _position + new Vector2(120, 54);
            _iconPositions[FREEZE] = _position + new Vector2(185, 92);
            _iconPositions[LASER] = _position + new Vector2(185, 168);
            _iconPositions[BOOST] = _position + new Vector2(120, 206);
            _iconPositions[BURN] = _position + new Vector2(55, 168);
            _iconPositions[TELEPORT] = _position + new Vector2(55, 92);
        }

        public void CloseMenu()
        {
            // _selectedType is not touched here, so the next ShowMenu opens on the same slot.
            ScreenState = ScreenState.Hidden;
            _showMenu = false;
            _cursor.Visible = true;
            _cursor.FreezeGridCursor = false;
        }

        public void ChangeSelectedPosition(float x, float y)
        {
            // The starting type is kept so the move delay begins only when the selection actually
            // changes.
            TowerType originalType = _selectedType;

            // The current slot decides which stick signs lead to which neighbours. Branches are
            // tested in order, and the first one whose direction matches and whose slot is
            // unlocked wins. A locked target lets a later branch match, or leaves the selection
            // unchanged.
            switch (SelectedPosition)
            {
                case RadialMenuPosition.Center:
                    // From the centre, a 0.15 margin separates straight moves from diagonal ones.
                    // For example, (0.1, 0.5) selects Gun, while (0.5, 0.5) fails the first test
                    // and selects Freeze. If Freeze is locked, no later branch matches and the
                    // selection stays the same.
                    if (y > 0.15f && Math.Abs(x) <= 0.15f && !_lockedTowers[GUN])
                    {
                        _selectedType = TowerType.Gun;
                    }
                    else if (y > 0 && x > 0.15f && !_lockedTowers[FREEZE])
                    {
                        _selectedType = TowerType.Freeze;
                    }
                    else if (y < 0 && x > 0.15f && !_lockedTowers[LASER])
                    {
                        _selectedType = TowerType.Laser;
                    }
                    else if (y < 0 && Math.Abs(x) <= 0.15f && !_lockedTowers[BOOST])
                    {
                        _selectedType = TowerType.Boost;
                    }
                    else if (y < -0.15f && x < -0.15f && !_lockedTowers[BURN])
                    {
                        _selectedType = TowerType.Burn;
                    }
                    else if (y > 0 && x < -0.15f && !_lockedTowers[TELEPORT])
                    {
                        _selectedType = TowerType.Teleport;
                    }
                    break;
                case RadialMenuPosition.Top:
                    // From Top, negative y within 0.3 of the vertical returns to Wall, and a
                    // sideways push past 0.3 goes to Freeze or Teleport whatever y is.
                    if (y < 0 && Math.Abs(x) <= 0.3f && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    else if (x > 0.3f && !_lockedTowers[FREEZE])
                    {
                        _selectedType = TowerType.Freeze;
                    }
                    else if (x < -0.3f && !_lockedTowers[TELEPORT])
                    {
                        _selectedType = TowerType.Teleport;
                    }
                    break;
                case RadialMenuPosition.TopRight:
                    // Diagonal slots split by sign alone: from TopRight, negative y with x ≥ 0
                    // goes to Laser, positive y with negative x goes to Gun, and y ≤ 0 with
                    // negative x goes back to Wall.
                    if (y < 0 && x >= 0 && !_lockedTowers[LASER])
                    {
                        _selectedType = TowerType.Laser;
                    }
                    else if (y > 0 && x < 0 && !_lockedTowers[GUN])
                    {
                        _selectedType = TowerType.Gun;
                    }
                    else if (y <= 0 && x < 0 && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    break;
                case RadialMenuPosition.BottomRight:
                    if (y > 0 && x >= 0 && !_lockedTowers[FREEZE])
                    {
                        _selectedType = TowerType.Freeze;
                    }
                    else if (y >= 0 && x < 0 && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    else if (y < 0 && x < 0 && !_lockedTowers[BOOST])
                    {
                        _selectedType = TowerType.Boost;
                    }
                    break;
                case RadialMenuPosition.Bottom:
                    // Bottom mirrors Top: positive y within 0.3 returns to Wall, and a sideways
                    // push past 0.3 reaches Laser or Burn.
                    if (y > 0 && Math.Abs(x) <= 0.3f && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    else if (x > 0.3f && !_lockedTowers[LASER])
                    {
                        _selectedType = TowerType.Laser;
                    }
                    else if (x < -0.3f && !_lockedTowers[BURN])
                    {
                        _selectedType = TowerType.Burn;
                    }
                    break;
                case RadialMenuPosition.BottomLeft:
                    if (y > 0 && x <= 0 && !_lockedTowers[TELEPORT])
                    {
                        _selectedType = TowerType.Teleport;
                    }
                    else if (y >= 0 && x > 0 && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    else if (y < 0 && x > 0 && !_lockedTowers[BOOST])
                    {
                        _selectedType = TowerType.Boost;
                    }
                    break;
                case RadialMenuPosition.TopLeft:
                    if (y < 0 && x <= 0 && !_lockedTowers[BURN])
                    {
                        _selectedType = TowerType.Burn;
                    }
                    else if (y > 0 && x > 0 && !_lockedTowers[GUN])
                    {
                        _selectedType = TowerType.Gun;
                    }
                    else if (y <= 0 && x > 0 && !_lockedTowers[WALL])
                    {
                        _selectedType = TowerType.Wall;
                    }
                    break;
            }

            // Only a real change blocks movement. It sets the field rather than CanMove, so the
            // countdown keeps the 200 ms left by the last enable.
            if (originalType != _selectedType)
            {
                _canMove = false;
            }
        }

        public void HandleInput()
        {
            float moveX = XInputHelper.ActiveGamePad.ThumbStickLeftX;
            float moveY = XInputHelper.ActiveGamePad.ThumbStickLeftY;

            // A stick at rest re-enables moves at once, so separate quick flicks are not held back
            // by the delay.
            if (moveX == 0 && moveY == 0)
            {
                if (!_canMove)
                {
                    CanMove = true;
                }
            }
            else if (_canMove)
            {
                ChangeSelectedPosition(moveX, moveY);
            }
        }

        protected override void Dispose(bool all)
        {
            // References are dropped only on the first dispose; base.Dispose still runs on every
            // call, and the flag is set afterwards.
            if (!_isDisposed)
            {
                if (_cursor != null)
                {
                    _cursor = null;
                }
                if (_radialMenu != null)
                {
                    _radialMenu = null;
                }
                if (_highlights != null)
                {
                    _highlights = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
