/*
 * A gamepad-driven hex-grid cursor that snaps to tiles and draws a hexagon outline over the tile
 * it sits on. Update calls HandleInput unless FreezeGridCursor is set. HandleInput turns stick or
 * D-pad input into a step in world space, starting from the inherited screen point CursorPosition,
 * then maps the result back to a tile. Assigning GridPosition rebuilds the hexagon triangles that
 * Render draws with one spin effect shared by all cursors. CursorPosition is both read and
 * rewritten during a move, so each frame's step starts where the last one ended.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.Core;
using Microsoft.Xna.Framework.Input;

namespace NortaZo.HexGrid
{
    public class GridCursor : Cursor
    {
        #region Protected Fields

        /// <summary>
        /// Kept in a field so it can be passed by ref as the world matrix; the triangle vertices
        /// are built around the tile's world position, so no further world transform is applied.
        /// </summary>
        protected static Matrix _identity = Matrix.Identity;

        protected Grid _grid;
        /// <summary>
        /// Rebuilt by the GridPosition setter and drawn as-is by Render.
        /// </summary>
        protected VertexPositionColorTextureTriangle[] _roundTriangles;
        protected IEffectWrapper _effect;
        protected GridTile _previousGridPosition;
        protected GridTile _gridPosition;
        public Vector3 WorldPosition;
        /// <summary>
        /// Set in the constructor to Grid.TileRadius minus 0.3, so the cursor hexagon sits just
        /// inside the tile's own outline.
        /// </summary>
        private float _tileRadius;
        #endregion
        #region Public Fields

        public bool FreezeMouseCursor;
        public bool FreezeGridCursor;
        /// <summary>
        /// When set, HandleInput may assign a tile that is empty or missing instead of steering
        /// back toward a valid one.
        /// </summary>
        public bool AllowRoamingCursor;
        #endregion
        #region Private Fields

        private const string CONTENT_TEXTURE_FORE = "Textures/Grid/grid_cursor";
        private const string CONTENT_TEXTURE_BACK = "Textures/Grid/grid_cursor_bg";
        private const string CONTENT_TEXTURE_OFF = "Textures/Grid/grid_cursor_offgrid";
        private const string CONTENT_TEXTURE_CURSOR = "textures\\cursor2";
        private const string CONTENT_FONT = "fonts\\diagnostics";

        private static IEffectWrapper _cursorEffect;
        #endregion
        #region Public Properties

        /// <summary>
        /// Lazily creates one spin effect, with the background and spinning foreground textures
        /// tinted yellow, and hands that same instance to every cursor.
        /// </summary>
        public static IEffectWrapper CursorEffect
        {
            get
            {
                if (_cursorEffect == null)
                {
                    _cursorEffect = EffectFactory.Create(EffectType.Spin);
                    SpinEffectWrapper effect = _cursorEffect as SpinEffectWrapper;
                    effect.TexturePath = CONTENT_TEXTURE_BACK;
                    effect.SpinningTexturePath = CONTENT_TEXTURE_FORE;
                    effect.Color = Color.Yellow;
                }
                return _cursorEffect;
            }
        }
        public GridTile PreviousPosition
        {
            get { return _previousGridPosition; }
            private set { _previousGridPosition = value; }
        }
        /// <summary>
        /// The setter compares references, because GridTile has no operator overload, so
        /// re-assigning the same tile skips the geometry rebuild. A new tile gets a hexagon made
        /// from the same CreateHexagon call GridTile uses, but with the smaller _tileRadius.
        /// </summary>
        public GridTile GridPosition
        {
            get { return _gridPosition; }
            set
            {
                if (_gridPosition != value)
                {
                    _gridPosition = value;
                    Vector2 center = new Vector2();
                    center.X = _gridPosition._worldPosition.X;
                    center.Y = _gridPosition._worldPosition.Y;

                    VectorPolygon.CreateHexagon(ref center, _tileRadius, 30, ref _cursorPolygon);
                    VertexPositionColorTextureShapes.CreatePolygon(ref _gridPosition._worldPosition,
                                                                   _cursorPolygon.Points,
                                                                   TextureCoordType.Round,
                                                                   ref _roundTriangles);
                }
            }
        }
        public bool ShowDiagnostics { get; set; }


        #endregion
        #region Constructor

        /// <summary>
        /// _tileRadius must be set before GridPosition is assigned, because the setter builds the
        /// hexagon from it. The cursor starts on tile [0,0], with the screen point placed over that
        /// tile.
        /// </summary>
        public GridCursor(Grid grid, Game game, Camera camera)
            : base(game, camera)
        {
            _grid = grid;
            _tileRadius = Grid.TileRadius -.3f;
            GridPosition = _grid[0, 0];
            //set the position beneath the mouse cursor
            _grid.GridToScreen(GridPosition, out CursorPosition);
            _effect = CursorEffect;
            _mouseX = (int)CursorPosition.X; //use int, not float! otherwise, we get sub-pixel blur. not bueno
            _mouseY = (int)CursorPosition.Y;
        }

        #endregion
        #region Cursor Members

        public override void Create()
        {
            base.Create();
            _effect = CursorEffect;
        }
        /// <summary>
        /// The effect's world-view-projection is refreshed with the identity world matrix before
        /// each draw. base.Render runs even while the cursor is hidden.
        /// </summary>
        public override void Render()
        {
            if (Visible)
            {
                if (_effect is ISupportWorldViewProjection)
                    (_effect as ISupportWorldViewProjection).Update(ref _identity, _camera);

                GraphicsManager gm = GraphicsManager.Instance;
                CustomEffectTriangleBatch triangles = gm.TriangleBatchGridTile;
                triangles.Effect = _effect;

                triangles.Begin();
                triangles.DrawTriangles(_roundTriangles);
                triangles.End();
            }
            base.Render();
        }
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            if (!FreezeGridCursor) 
                HandleInput(ref elapsedTime);

            base.Update(ref time, ref elapsedTime);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Alternates between 1 and -1 each time the cursor enters a new tile. It sets the sign of
        /// the 0.1 nudge given to a zero input axis, so a pure right push becomes (1, 0.1) and then
        /// (1, -0.1) after the next tile change.
        /// </summary>
        int _deltaAdjust = 1;
        /// <summary>
        /// A reusable buffer that CreateHexagon fills in the GridPosition setter.
        /// </summary>
        VectorPolygon _cursorPolygon = new VectorPolygon(6);
        private void HandleInput(ref TimeSpan elapsedTime)
        {
            // Recorded before any move, so PreviousPosition equals GridPosition on frames where
            // nothing changes.
            PreviousPosition = GridPosition;
            GamePadState gamePadState = NortaZo.Core.XInputHelper.ActiveGamePad.State;

            Vector2 movement = gamePadState.ThumbSticks.Left;
            const float speed = 30f;

            // The D-pad is read only when the left stick is centred. Each pressed direction adds
            // ±1, so pressing up and right gives (1, 1).
            if (movement == Vector2.Zero)
            {
                movement.Y += (gamePadState.DPad.Up == ButtonState.Pressed) ? 1 : 0;
                movement.Y += (gamePadState.DPad.Down == ButtonState.Pressed) ? -1 : 0;
                movement.X += (gamePadState.DPad.Right == ButtonState.Pressed) ? 1 : 0;
                movement.X += (gamePadState.DPad.Left == ButtonState.Pressed) ? -1 : 0;
            }
            // The stick reports up as positive Y, while screen Y grows downward.
            movement.Y *= -1;

            // With no input this frame but a stick push last frame, the screen point snaps back to
            // the current tile's centre.
            if (movement == Vector2.Zero)
            {
                Vector2 previousThumbStick = Core.XInputHelper.ActiveGamePad.PreviousState.ThumbSticks.Left;
                if (previousThumbStick != Vector2.Zero)
                { 
                    Viewport currentViewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
                    _camera.WorldToScreen(ref _gridPosition._worldPosition, ref currentViewport, ref CursorPosition);
                }
            }
            else
            {
                ShowMouseCursor = false;
                if (movement.Y == 0)
                    movement.Y = .1f * _deltaAdjust;
                if (movement.X == 0)
                    movement.X = .1f * _deltaAdjust;

                // The input length before normalising; it later scales the world step. For
                // example, a half stick push (0.5, 0) is nudged to (0.5, 0.1), giving about 0.51.
                float modifier = Math.Abs(movement.Length());
                if (modifier > 1)
                    movement.Normalize();

                Vector3 start, newWorldPosition;
                // Both the current screen point and the point one input vector away are projected
                // into world space. Their normalised difference is the world direction of the
                // push, moving at speed 30 times the modifier per second; at 60 frames per second
                // with modifier 1, that is 0.5 units a frame.
                _grid.ScreenToWorld(ref CursorPosition, out start);
                Vector2 newScreenPosition = CursorPosition + movement;
                _grid.ScreenToWorld(ref newScreenPosition, out newWorldPosition);
                Vector3 directionVector = newWorldPosition - start;
                directionVector.Normalize();
                directionVector = Vector3.Multiply(directionVector, modifier);
                newWorldPosition = start + (directionVector * (float)elapsedTime.TotalSeconds * speed);

                GridTile newPosition = _grid.WorldToGrid(ref newWorldPosition);
                Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
                if(newPosition.IsValid)
                    _camera.WorldToScreen(ref newWorldPosition, ref viewport, ref CursorPosition);

                // Degrees of the world direction with X negated. Only the off-grid branch uses it,
                // handing it to GetGridTile.
                float angle = MathHelper.ToDegrees((float)Math.Atan2(directionVector.Y, -directionVector.X));
                if (newPosition.IsValid) 
                {
                    // On entering a different valid tile, the screen point jumps to that tile's
                    // centre and the nudge sign flips.
                    if (newPosition != _gridPosition)
                    {
                        _camera.WorldToScreen(ref newPosition._worldPosition, ref viewport, ref CursorPosition);
                        _deltaAdjust *= -1;
                    }
                    GridPosition = newPosition;                                           
                }
                else if(AllowRoamingCursor)
                {
                    GridPosition = newPosition;
                    _camera.WorldToScreen(ref newWorldPosition, ref viewport, ref CursorPosition);                    
                }
                else 
                {
                    // The grid picks a tile from the current one and the push angle. The cursor
                    // steps toward that tile's centre and commits only if the step lands on a
                    // valid tile; otherwise it stays where it is.
                    if (!newPosition.IsValid)
                        newPosition = _grid.GetGridTile(GridPosition, ref angle);

                    if (newPosition.IsValid)
                    {
                        directionVector = newPosition._worldPosition - start;
                        directionVector.Normalize();
                        newWorldPosition = start + (directionVector * (float)elapsedTime.TotalSeconds * speed);
                        _camera.WorldToScreen(ref newWorldPosition, ref viewport, ref CursorPosition);
                        newPosition = _grid.WorldToGrid(ref newWorldPosition);
                        if (newPosition.IsValid)
                            GridPosition = newPosition;
                    }
                }
            }
        }
        #endregion

        #region Destruction

        protected override void Dispose(bool all)
        {
            base.Dispose(all);
            _isDisposed = true;
        }
        #endregion
    }
}
