/*
 * Grid cursor for the game that chooses its drawing effect from the tile under it. Two effects are
 * built on first use and kept in static fields, so all cursors share them. The constructor starts
 * the cursor at the first spawn tile, or at grid[0, 0] if there is none, and moves the mouse to
 * that tile's screen point. Each update copies the game's diagnostics flag before the base update
 * runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;
using System;

namespace TD
{
    public class GameCursor : GridCursor
    {
        #region Fields

        private const string CONTENT_TEXTURE_FORE = "Textures/Grid/grid_cursor";
        private const string CONTENT_TEXTURE_BACK = "Textures/Grid/grid_cursor_bg";
        private const string CONTENT_TEXTURE_OFF = "Textures/Grid/grid_cursor_offgrid";
        
        /// <summary>
        /// Static and built lazily in the getters below, so the first access loads the effect for
        /// every cursor.
        /// </summary>
        private static IEffectWrapper _ongridEffect;
        private static IEffectWrapper _offgridEffect;
        private TDGame _tdGame;

        public Color CursorColor;

        #endregion

        #region Properties

        public static IEffectWrapper OngridEffect
        {
            get
            {
                if (_ongridEffect == null)
                {
                    _ongridEffect = EffectFactory.Create(EffectType.Spin);
                    SpinEffectWrapper effectWrapper = _ongridEffect as SpinEffectWrapper;
                    effectWrapper.TexturePath = CONTENT_TEXTURE_BACK;
                    effectWrapper.SpinningTexturePath = CONTENT_TEXTURE_FORE;
                    effectWrapper.Color = Color.Yellow;
                }
                return _ongridEffect;
            }
        }

        public static IEffectWrapper OffgridEffect
        {
            get
            {
                if (_offgridEffect == null)
                {
                    _offgridEffect = EffectFactory.Create(EffectType.GridTile);
                    GridTileEffectWrapper effectWrapper = _offgridEffect as GridTileEffectWrapper;
                    effectWrapper.TexturePath = CONTENT_TEXTURE_OFF;
                }
                return _offgridEffect;
            }
        }

        #endregion

        #region Construction

        public GameCursor(Grid grid, Game game, Camera camera) : base(grid, game, camera)
        {
            CursorColor = Color.Yellow;
            _tdGame = game as TDGame;
            this.GridPosition = grid.SpawnTiles.Count > 0 ? grid.SpawnTiles[0] : grid[0, 0];
            // Converts the tile to screen coordinates in CursorPosition. The stored mouse fields
            // and the real mouse are then set to match, so both agree with the starting tile.
            grid.GridToScreen(GridPosition, out CursorPosition);
            _mouseX = (int)CursorPosition.X;
            _mouseY = (int)CursorPosition.Y;
            Mouse.SetPosition(_mouseX, _mouseY);
        }

        #endregion

        #region Methods

        public override void Render()
        {
            // An EmptyTile position uses the off-grid effect; any other tile uses the spinning
            // on-grid effect.
            if (GridPosition is EmptyTile)
            {
                _effect = OffgridEffect;
            }
            else
            {
                _effect = OngridEffect;
            }
            // The cursor is drawn in three cases: roaming is allowed and the tile is not empty;
            // the tile is not missing and the game is not paused; or the tile is an EmptyTile.
            if ((AllowRoamingCursor && !GridPosition.IsEmpty) || (!GridPosition.IsMissing && !_tdGame.Paused) || GridPosition is EmptyTile)
            {
                base.Render();
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            ShowDiagnostics = _tdGame.ShowDiagnostics;
            base.Update(ref time, ref elapsedTime);
        }

        #endregion
    }
}
