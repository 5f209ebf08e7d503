/*
 * A level editor screen in which the mouse paints hex tiles and the keys create, load, save, pause
 * and choose tile types. LoadContent builds a default-grid level, registers the two teleport
 * particle systems, lifts the camera and shows the mouse; ExitScreen undoes the camera and mouse
 * changes. Each Update runs HandleInput, which compares keyboard, gamepad and mouse states against
 * the states it stored on the previous call. Update then advances the level and the particle
 * systems. A teleport takes two clicks. _startingTeleport and _selectedTeleportEntrance carry the
 * link between those clicks, and Draw also reads them to show a guide line and hint text.
 */
using System;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using NortaZo.Core;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class LevelEditScreen : GameScreen
    {
        private Level _level;
        private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();
        /// <summary>
        /// The previous states are captured when the screen is constructed. A key, button or mouse
        /// button already held at that moment therefore does not count as a press on the first
        /// frame.
        /// </summary>
        private GamePadState _previousGamePadState = XInputHelper.ActiveGamePad.State;
        private KeyboardState _previousKeyboardState = Keyboard.GetState();
        private MouseState _previousMouseState = XInputHelper.GetMouseState();
        private bool _subFormShown = false;
        private SpriteFont _hudFont;
        private bool _drawTeleportLines = true;
        /// <summary>
        /// Starts at the enum's zero value, which is the same value key 1 selects.
        /// </summary>
        private BuildTileType _buildTileType;

        /// <summary>
        /// When true, the next teleport click picks an entrance. When false, an entrance is held in
        /// _selectedTeleportEntrance and the next click picks its exit.
        /// </summary>
        bool _startingTeleport = false;
        TeleportEntranceTile _selectedTeleportEntrance;

        public LevelEditScreen() : base(TDGame.Instance.Camera)
        {
        }

        /// <summary>
        /// The camera lift applied here is applied again by ShowLevel, and ExitScreen resets the
        /// camera.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            _hudFont = GraphicsManager.Instance.Content.Load<SpriteFont>(@"fonts\diagnostics");

            // create a level with a default grid
            _level = new Level(new LevelProperties(new Grid(Grid.DefaultGridWidth, Grid.DefaultGridHeight, true)), null);

            // hook in particle systems
            _particleSystems.Add(TeleportEntranceTile.TeleportEntranceParticleSystem);
            _particleSystems.Add(TeleportExitTile.TeleportExitParticleSystem);

            // lift the camera up for the level edit screen
            TDGame.Instance.Camera.OrbitUp(-0.6f);

            // tiles are drawn with the mouse
            TDGame.Instance.IsMouseVisible = true;
        }

        public override void ExitScreen(bool disposeWhenRemoving)
        {
            base.ExitScreen(disposeWhenRemoving);

            TDGame.Instance.Camera.Reset();
            TDGame.Instance.IsMouseVisible = false;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The state is copied, updated by reference in HandleInput and written back at the
            // end. A LevelQuit from escape therefore takes effect only after the level and
            // particles have updated this frame.
            GameState state = GameState;
            TimeSpan totalTime = gameTime.TotalGameTime;
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (IsActive)
            {
                HandleInput(ref state);
            }

            // update level
            _level.Update(ref totalTime, ref elapsedTime);

            Matrix view = TDGame.Instance.Camera.View;
            Matrix projection = TDGame.Instance.Camera.Projection;
            // Each particle system gets the current camera matrices before it updates, so it
            // follows any camera change made this frame.
            foreach (ParticleSystem particleSystem in _particleSystems)
            {
                // set camera matrices
                particleSystem.SetCamera(ref view, ref projection);

                particleSystem.Update(ref totalTime, ref elapsedTime);
            }

            GameState = state;
        }

        /// <summary>
        /// True only on the frame the key goes down. A held key counts once until it is released.
        /// </summary>
        private bool KeyPressed(KeyboardState keyboardState, Keys key)
        {
            return keyboardState.IsKeyDown(key) && _previousKeyboardState.IsKeyUp(key);
        }

        private void HandleInput(ref GameState state)
        {
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamePadState = XInputHelper.ActiveGamePad.State;
            MouseState mouseState = XInputHelper.GetMouseState();
            // Escape is either an Esc key press or a B button press, both edge-detected against
            // the previous frame.
            bool escape = KeyPressed(keyboardState, Keys.Escape) ||
                (gamePadState.IsButtonDown(Buttons.B) && _previousGamePadState.IsButtonUp(Buttons.B));

            // While paused, only escape is handled and all editing input is ignored. The previous
            // states are still stored at the end of this method.
            if (TDGame.Instance.Paused)
            {
                // ESC unpauses
                if (escape)
                {
                    TDGame.Instance.Paused = false;
                }
            }
            else if (escape)
            {
                state = GameState.LevelQuit;
            }
            else
            {
                if (KeyPressed(keyboardState, Keys.N))
                {
                    // a new level with a default grid, laid out under the unlifted camera as the first one
                    TDGame.Instance.ResetCamera();
                    ShowLevel(new Level(new LevelProperties(new Grid(Grid.DefaultGridWidth, Grid.DefaultGridHeight, true)), null));
                }
                // L reads the same file that S writes, so a save followed by a load round-trips
                // the level.
                if (KeyPressed(keyboardState, Keys.L) && File.Exists(TDGame.Instance.LevelEditFile))
                {
                    ShowLevel(Level.Load(TDGame.Instance.LevelEditFile));
                }
                if (KeyPressed(keyboardState, Keys.S))
                {
                    Level.Save(_level, TDGame.Instance.LevelEditFile);
                }
                if (KeyPressed(keyboardState, Keys.P))
                {
                    // the properties form is not part of the editor: the editor pauses
                    TDGame.Instance.Paused = true;
                }
                if (KeyPressed(keyboardState, Keys.T))
                {
                    _drawTeleportLines = !_drawTeleportLines;
                }

                // 1-6 pick the tile type
                for (int i = 0; i < 6; ++i)
                {
                    // The digit keys are consecutive in the Keys enum, so key 3 gives i = 2 and
                    // BuildTileType value 2. Picking any type also drops a half-made teleport
                    // link.
                    if (KeyPressed(keyboardState, Keys.D1 + i))
                    {
                        _buildTileType = (BuildTileType)i;
                        _startingTeleport = true;
                        _selectedTeleportEntrance = null;
                    }
                }

                // the cursor follows the mouse over the grid
                Vector2 mousePosition = new Vector2(mouseState.X, mouseState.Y);
                // Clicks below act on this tile under the mouse. The level cursor, by contrast, is
                // moved only when the mouse has moved.
                NortaZo.HexGrid.GridTile tile = _level.Grid.ScreenToGrid(ref mousePosition);
                if (mouseState.X != _previousMouseState.X || mouseState.Y != _previousMouseState.Y)
                {
                    _level.Cursor.GridPosition = tile;
                }

                bool leftClick = mouseState.LeftButton == ButtonState.Pressed && _previousMouseState.LeftButton == ButtonState.Released;
                bool rightClick = mouseState.RightButton == ButtonState.Pressed && _previousMouseState.RightButton == ButtonState.Released;
                // The cancel branch comes first, so a right click while an exit is awaited only
                // cancels the link and never erases a tile.
                if (rightClick && _buildTileType == BuildTileType.Teleport && !_startingTeleport)
                {
                    // cancel the teleport being linked
                    _startingTeleport = true;
                    _selectedTeleportEntrance = null;
                }
                else if (rightClick && !tile.IsEmpty)
                {
                    // Erasing replaces the clicked tile with an EmptyTile at the same row and
                    // column.
                    PlaceTile(tile, new EmptyTile(tile.Row, tile.Column));
                }
                else if (leftClick && !tile.IsEmpty && _buildTileType == BuildTileType.Teleport)
                {
                    PlaceTeleport(tile);
                }
                else if (leftClick && !tile.IsEmpty)
                {
                    PlaceTile(tile, CreateTile(tile.Row, tile.Column));
                }
            }

            // The states are stored on every call, including paused ones, so edge detection always
            // compares consecutive frames.
            _previousKeyboardState = keyboardState;
            _previousGamePadState = gamePadState;
            _previousMouseState = mouseState;
        }

        /// <summary>
        /// The old level is disposed before the swap, and the teleport link is reset because a held
        /// entrance would belong to the old grid. The camera lift is then applied again.
        /// </summary>
        private void ShowLevel(Level level)
        {
            _level.Dispose();
            _level = level;
            _startingTeleport = true;
            _selectedTeleportEntrance = null;

            // lift the camera up for the level edit screen
            TDGame.Instance.Camera.OrbitUp(-0.6f);
        }

        /// <summary>
        /// Types without a case, including Teleport, fall back to an EmptyTile. Teleport clicks do
        /// not reach this method because HandleInput routes them to PlaceTeleport.
        /// </summary>
        private GridTile CreateTile(int row, int column)
        {
            switch (_buildTileType)
            {
                case BuildTileType.Grid:
                    return new GridTile(row, column);
                case BuildTileType.Spawn:
                    return new SpawnTile(row, column);
                case BuildTileType.Exit:
                    return new ExitTile(row, column);
                case BuildTileType.NoBuild:
                    return new NoBuildTile(row, column);
                default:
                    return new EmptyTile(row, column);
            }
        }

        /// <summary>
        /// The new tile copies the world position of the tile it replaces, takes its row and column
        /// slot in the grid, and becomes the cursor position. It is returned so that PlaceTeleport
        /// can cast it to the teleport tile it created.
        /// </summary>
        private GridTile PlaceTile(NortaZo.HexGrid.GridTile tile, GridTile newTile)
        {
            Vector3 position = tile._worldPosition;
            newTile.SetWorldPosition(ref position);
            _level.Grid[tile.Row, tile.Column] = newTile;
            _level.Cursor.GridPosition = newTile;
            return newTile;
        }

        // first click: add or select a teleport entrance; second: add or select a teleport exit, and link the two
        private void PlaceTeleport(NortaZo.HexGrid.GridTile tile)
        {
            if (_startingTeleport)
            {
                // Clicking an existing entrance reuses it along with its existing links. Any other
                // tile is replaced by a new entrance.
                _selectedTeleportEntrance = tile as TeleportEntranceTile;
                if (_selectedTeleportEntrance == null)
                {
                    _selectedTeleportEntrance = (TeleportEntranceTile)PlaceTile(tile, new TeleportEntranceTile(tile.Row, tile.Column));
                }
                _startingTeleport = false;
            }
            else if (!(tile is TeleportEntranceTile))
            {
                TeleportExitTile exit = tile as TeleportExitTile;
                if (exit == null)
                {
                    exit = (TeleportExitTile)PlaceTile(tile, new TeleportExitTile(tile.Row, tile.Column));
                }
                // The Contains check stops a repeated pair of clicks from adding a duplicate link.
                // The link is recorded on both the entrance and the exit.
                if (!_selectedTeleportEntrance.ValidTeleportExits.Contains(exit))
                {
                    _selectedTeleportEntrance.ValidTeleportExits.Add(exit);
                    exit.ValidTeleportEntrances.Add(_selectedTeleportEntrance);
                }
                _startingTeleport = true;
                _selectedTeleportEntrance = null;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Both batches stay open for all drawing below and are ended together after the
            // teleport lines.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
            GraphicsManager.Instance.LineBatch.Begin();

            _level.Render();

            // draw particle systems
            RenderState renderState = GraphicsManager.Instance.GraphicsDevice.RenderState;
            ParticleSystem.SetParticleRenderStates(renderState);
            foreach (ParticleSystem particleSystem in _particleSystems)
            {
                particleSystem.Render();
            }

            // Each HUD line is 16 pixels below the previous one, with a 32-pixel gap before the
            // tile list. Unpaused, y runs 0, 16, 32, 48, 64, 80, then 112 up to 224 for the last
            // line, so the teleport hint lands at 256. When paused, y stays 0 and the hint lands
            // at 32.
            int y = 0;

            if (!TDGame.Instance.Paused)
            {
                // draw instructions
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "ESC: Quit",
                    new Vector2(0, y), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "N  : New",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "L  : Load",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "S  : Save",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "P  : Properties",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "T  : Toggle Teleport Lines",
                    new Vector2(0, y += 16), Color.WhiteSmoke);

                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "1  : Grid Tile",
                    new Vector2(0, y += 32), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "2  : Spawn Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "3  : Exit Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "4  : No Build Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "5  : Teleport Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "6  : Empty Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);


                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "Lft: Draw Tile",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "Rgt: Erase Tile or Cancel",
                    new Vector2(0, y += 16), Color.WhiteSmoke);
                        
            }
            else
            {
                if (!_subFormShown)
                {
                    GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "Grid Editor is Paused.  Hit ESC to Unpause.",
                        new Vector2(0, y), Color.WhiteSmoke);
                }
            }

            // explanation of how to create teleports
            if (_buildTileType == BuildTileType.Teleport)
            {
                if (_startingTeleport)
                {
                    GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "Click to Add or Select a Teleport Entrance",
                        new Vector2(0, y + 32), Color.WhiteSmoke);
                }
                else
                {
                    // draw line to cursor
                    Vector3 start = _selectedTeleportEntrance._worldPosition;
                    Vector3 end = _level.Cursor.GridPosition._worldPosition;
                    Color color = Color.LimeGreen;
                    GraphicsManager.Instance.LineBatch.DrawLine(ref start, ref end, ref color);

                    GraphicsManager.Instance.SpriteBatch.DrawString(_hudFont, "Click to Add or Select a Teleport Exit",
                        new Vector2(0, y + 32), Color.WhiteSmoke);
                }
            }

            if (_drawTeleportLines)
            {
                // draw line across teleports
                foreach (ExitTile exit in _level.Grid.ExitTiles)
                {
                    if (exit is TeleportEntranceTile)
                    {
                        TeleportEntranceTile teleEntrance = exit as TeleportEntranceTile;
                        foreach (TeleportExitTile teleExit in teleEntrance.ValidTeleportExits)
                        {
                            Vector3 start = teleEntrance._worldPosition;
                            Vector3 end = teleExit._worldPosition;
                            Color startColor = Color.GreenYellow;
                            Color endColor = Color.Tomato;
                            GraphicsManager.Instance.LineBatch.DrawLine(ref start, ref end, ref startColor, ref endColor);
                        }
                    }
                }
            }

            GraphicsManager.Instance.SpriteBatch.End();
            GraphicsManager.Instance.LineBatch.End();

            // The cursor is drawn after both batches have ended, with roaming and the mouse cursor
            // enabled on every frame.
            _level.Cursor.AllowRoamingCursor = true;
            _level.Cursor.ShowMouseCursor = true;
            _level.Cursor.RenderMouseCursor();

        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only the level is disposed. The font and the held entrance are just dropped, and
                // the guard limits this work to the first call.
                if (_level != null)
                {
                    _level.Dispose();
                    _level = null;
                }
                if (_hudFont != null)
                {
                    _hudFont = null;
                }
                if(_selectedTeleportEntrance != null)
                {
                    _selectedTeleportEntrance = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
