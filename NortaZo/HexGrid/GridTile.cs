/*
 * A hex-grid cell holding its row and column, missing and clear flags, a world position and the
 * hexagon geometry built from that position. Constructors only set coordinates and the shared
 * default effect. SetWorldPosition fills the polygon and the wedge and round triangle arrays, so a
 * tile has no geometry until it is positioned. Coordinates (-1, -1) mark the shared Empty tile,
 * which is also flagged missing and therefore never valid. The drawing methods are empty virtual
 * hooks, and Clone rebuilds the runtime type through its (int, int) constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace NortaZo.HexGrid
{
    public class GridTile : IMapLocation, ICloneable, IDisposable, IEquatable<GridTile>
    {

        #region Static Fields ---
        internal const string CONTENT_TEXTURE_PATH = "Textures/Grid/grid_normal";
        internal const string CONTENT_TEXTURE_HIGH_PATH = "Textures/Grid/grid_highlighted";

        private static IEffectWrapper _defaultEffect;
        private static IEffectWrapper _defaultHighlightEffect;

        /// <summary>
        /// A single shared instance. Its constructor sees (-1, -1), so it is both IsEmpty and
        /// IsMissing.
        /// </summary>
        public static GridTile Empty = new GridTile(-1, -1);

        /// <summary>
        /// Reused by Clone to look up and invoke the (int, int) constructor.
        /// </summary>
        private static Type[] _types = new Type[] { typeof(int), typeof(int) };
        private static object[] _args = new object[] { 0, 0 };
        #endregion
        #region Protected Fields ---
        protected bool _isDisposed = false;

        /// <summary>
        /// Exposed as Y; Column is exposed as X, so a PathFinder indexing [X, Y] reads [column,
        /// row].
        /// </summary>
        public int Row;
        public int Column;

        public VectorPolygon _polygon  = new VectorPolygon(6);
        protected bool _missing = false;
        protected bool _isClear = true;

        /// <summary>
        /// Changing this directly leaves the polygon and triangles at the old spot;
        /// SetWorldPosition keeps them in step. It stays a field because GridCursor passes it by
        /// ref.
        /// </summary>
        public Vector3 _worldPosition;
        public VertexPositionColorTextureTriangle[] _wedgeTriangles;
        public VertexPositionColorTextureTriangle[] _roundTriangles;
        
        protected IEffectWrapper _effect;
        private IEffectWrapper _highlightEffect;        
        private bool _highlighted;
        #endregion
        #region Public Properties

        /// <summary>
        /// Initialize points every tile's _effect at this one lazily created instance. Setting
        /// Color on any tile therefore recolours all tiles that still share it.
        /// </summary>
        public static IEffectWrapper Effect 
        {
            get
            {
                if (_defaultEffect == null)
                {
                    _defaultEffect = EffectFactory.Create(EffectType.GridTile);
                    GridTileEffectWrapper effect = _defaultEffect as GridTileEffectWrapper;
                    effect.TexturePath = CONTENT_TEXTURE_PATH;
                }
                return _defaultEffect;
            }

        }
        /// <summary>
        /// A pulsing highlight whose alpha runs from 0.5 to 1 at speed 2, shared by every tile that
        /// takes the default.
        /// </summary>
        public static IEffectWrapper DefaultHighlightEffect
        {
            get
            {
                if (_defaultHighlightEffect == null)
                {
                    _defaultHighlightEffect = EffectFactory.Create(EffectType.Pulsate);
                    PulsateEffectWrapper effect = _defaultHighlightEffect as PulsateEffectWrapper;
                    effect.TexturePath = CONTENT_TEXTURE_HIGH_PATH;
                    effect.AlphaLow = .5f;
                    effect.AlphaHigh = 1;
                    effect.Speed = 2;
                }
                return _defaultHighlightEffect;
            }
        }

        public IEffectWrapper HighlightEffect
        {
            get { return _highlightEffect; }
            set { _highlightEffect = value; }
        }
        /// <summary>
        /// Setting true fills in the default highlight only when no effect was assigned; setting
        /// false keeps whatever effect is there.
        /// </summary>
        public bool Highlighted
        {
            get { return _highlighted; }
            set 
            {
                _highlighted = value;
                if (_highlighted && _highlightEffect == null)
                    _highlightEffect = DefaultHighlightEffect;
            }
        }

        public int X
        {
            get { return Column; }
        }
        public int Y
        {
            get { return Row; }
        }
        public virtual bool IsClear
        {
            get { return _isClear; }
            set { _isClear = value; }
        }
        /// <summary>
        /// The setter also sets IsClear to its opposite, so marking a tile missing makes it not
        /// clear.
        /// </summary>
        public bool IsMissing
        {
            get { return _missing; }
            set 
            { 
                _missing = value;
                _isClear = !value;
            }
        }
        /// <summary>
        /// False for the Empty coordinates and for missing tiles. GridCursor uses it to decide
        /// whether a move may land.
        /// </summary>
        public virtual bool IsValid
        {
            get { return !IsEmpty && !IsMissing; }
        }
        public bool IsEmpty
        {
            get { return Column == -1 && Row == -1; }
        }
        /// <summary>
        /// Reads White and ignores writes when the effect does not support colour.
        /// </summary>
        public Color Color
        {
            get { return _effect is ISupportColor ? (_effect as ISupportColor).Color : Color.White; }
            set { if (_effect is ISupportColor) (_effect as ISupportColor).Color = value; }
        }

        #endregion
        #region Constructor and Initialization

        public GridTile(ref Cell cell)
        {
            Initialize();
            Row = cell.Row;
            Column = cell.Col;
            if (Column == -1 && Row == -1)
                this._missing = true;
        }
        public GridTile(int row, int column)
        {
            Initialize();
            Row = row;
            Column = column;
            if (Column == -1 && Row == -1)
                this._missing = true;
        }

        /// <summary>
        /// Leaves the tile at row 0, column 0 and not missing.
        /// </summary>
        public GridTile()
        {
            Initialize();
        }

        /// <summary>
        /// Runs first in every constructor; subclasses can override it to choose a different
        /// effect.
        /// </summary>
        protected virtual void Initialize()
        {
            _effect = Effect;
        }
        public void SetWorldPosition(ref Vector3 value)
        {
            SetWorldPosition(value.X, value.Y, value.Z);
        }
        public void SetWorldPosition(float x, float y, float z)
        {
            _worldPosition.X = x;
            _worldPosition.Y = y;
            _worldPosition.Z = z;
            Vector2 center = new Vector2();
            center.X = x;
            center.Y = y;

            // Uses the full tile radius, while GridCursor's outline is 0.3 smaller.
            VectorPolygon.CreateHexagon(ref center, Grid.TileRadius, 30, ref _polygon);
            VertexPositionColorTextureShapes.CreatePolygon(ref _worldPosition,
                                                           _polygon.Points,
                                                           TextureCoordType.Wedge,
                                                           ref _wedgeTriangles);
            VertexPositionColorTextureShapes.CreatePolygon(ref _worldPosition,
                                                           _polygon.Points,
                                                           TextureCoordType.Round,
                                                           ref _roundTriangles);
        }
        #endregion
        #region Drawing

        public virtual void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
        }
        public virtual void Render()
        {
        }
        public virtual void Render(bool drawSurface, bool drawSides, bool drawWarning, bool drawEdges)
        {
        }

        #endregion      
        #region Overrides
        public override string ToString()
        {
            if (IsMissing)
                return string.Format("(r:{0}, c:{1}) - Missing", Row, Column); 

            return string.Format("(r:{0}, c:{1}) - GridTile", Row, Column);   
        }
        /// <summary>
        /// The runtime type needs a public (int, int) constructor, or GetConstructor returns null
        /// and the cast call fails. IsMissing is copied before IsClear, because the IsMissing
        /// setter overwrites the clear flag.
        /// </summary>
        public object Clone()
        {
            System.Reflection.ConstructorInfo ci = this.GetType().GetConstructor(_types);
            _args[0] = Row;
            _args[1] = Column;
            GridTile clone = (GridTile)ci.Invoke(_args);
            clone.IsMissing = this.IsMissing;
            clone.IsClear = this.IsClear;
            clone.SetWorldPosition(ref this._worldPosition);
            clone.Row = this.Row;
            clone.Column = this.Column;
            return clone;
        }
        #endregion
        #region Destruction

        protected virtual void Dispose(bool all)
        {
            _isDisposed = true; //don't throw an exception. callers don't want, but should, behave nicely
        }
        public virtual void Dispose()
        {            
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IEquatable<GridTile> Members

        /// <summary>
        /// Compares only row and column. Equals(object), GetHashCode and == are not overridden, so
        /// == still compares references.
        /// </summary>
        public bool Equals(GridTile other)
        {
            return this.Row == other.Row && this.Column == other.Column;
        }

        #endregion
    }
}
