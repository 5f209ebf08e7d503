/*
 * Defines the game's hex tile on top of the library GridTile, adding the tower and coin it holds,
 * build and pass rules that depend on that tower, creep overlap testing and binary persistence.
 * Every constructor calls the virtual Initialize first, so subclasses swap in their own shared
 * effect before their constructor bodies run. Serialize writes a version int and then the v1
 * fields. Deserialize reads the int, picks the matching reader from a static table and fills a
 * tile built with the parameterless constructor. Disposing a tile also disposes its tower.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class GridTile : NortaZo.HexGrid.GridTile
    {
        private delegate void DeserializeDelegate(GridTile tile, BinaryReader reader);
        private delegate void SerializeDelegate(GridTile tile, BinaryWriter writer);

        public enum Version
        {
            v1,
        }

        internal const string CONTENT_TEXTURE_PATH = "Textures/Grid/grid_normal";
        internal const string CONTENT_TEXTURE_HIGH_PATH = "Textures/Grid/grid_highlighted";
        private static Version _currentVersion = Version.v1;
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>()
        {
            { Version.v1, DeserializeV1 }
        };

        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>()
        {
            { Version.v1, SerializeV1 }
        };
 
        protected Tower _tower;
        protected Coin _coin;
        protected Camera _camera;

        public static GridTile Deserialize(BinaryReader reader)
        {
            GridTile ret = new GridTile();
            GridTile.Deserialize(ret, reader);
            return ret;
        }

        public static void Deserialize(GridTile tile, BinaryReader reader)
        {
            Version version = (Version)reader.ReadInt32();
            DeserializeDelegate deserialize = null;
            if (!_deserializationMethods.TryGetValue(version, out deserialize))
                throw new IndexOutOfRangeException("Unrecognized GridTile version");
            deserialize(tile, reader);
        }

        public static void Serialize(GridTile tile, BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(GridTile tile, BinaryWriter writer, Version version)
        {
            writer.Write((int)version);
            SerializeDelegate serialize = null;
            if (!_serializationMethods.TryGetValue(version, out serialize))
                throw new IndexOutOfRangeException("Unrecognized GridTile version");
            serialize(tile, writer);
        }

        private static void SerializeV1(GridTile tile, BinaryWriter writer)
        {
            // Column comes before Row, and DeserializeV1 reads in the same order; the two methods
            // must change together or every later field shifts.
            writer.Write(tile.Column);
            writer.Write(tile.Row);
            writer.Write(tile._isClear);
            writer.Write(tile._missing);
            writer.Write(tile._worldPosition.X);
            writer.Write(tile._worldPosition.Y);
            writer.Write(tile._worldPosition.Z);
        }

        private static void DeserializeV1(GridTile tile, BinaryReader reader)
        {
            tile.Column = reader.ReadInt32();
            tile.Row = reader.ReadInt32();
            tile._isClear = reader.ReadBoolean();
            tile._missing = reader.ReadBoolean();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            tile.SetWorldPosition(x, y, z);
        }

        public override bool IsClear
        {
            get
            {
                // A tile stops being passable only while an Active tower stands on it. With
                // _isClear true and a tower in any other state, or no tower, it is clear.
                return _isClear && (_tower == null || _tower.State != TowerState.Active);
            }
            set { _isClear = value; }
        }

        public virtual bool IsOpenForBuild
        {
            get 
            {
                // Building is allowed on an empty tile, or over an Active tower that is a
                // TowerBase; any other tower, active or not, blocks it.
                if (_tower == null)
                    return true;
                else if (_tower is TowerBase && _tower.State == TowerState.Active)
                    return true;
                else
                    return false;  
            }
        }

        public override bool IsValid
        {
            // A missing tile counts as valid only when it is an EmptyTile.
            get { return !IsEmpty && (!IsMissing || this is EmptyTile); }
        }

        /// <summary>
        /// One sphere is shared by all tiles and overwritten on each HasCreeps call, so calls must
        /// not run at the same time on different threads.
        /// </summary>
        private static BoundingSphere _mySphere = new BoundingSphere();
        public bool HasCreeps(CreepCollection creeps)
        {
            _mySphere.Center.X = _worldPosition.X;
            _mySphere.Center.Y = _worldPosition.Y;
            _mySphere.Center.Z = _worldPosition.Z;
            _mySphere.Radius = Grid.TileRadius;
            BoundingSphere otherSphere;
            bool intersects;
            // Returns on the first creep whose bounding sphere overlaps a sphere of
            // Grid.TileRadius around the tile centre; an empty collection gives false.
            foreach (Creep c in creeps)
            {
                c.GetBoundingSphere(out otherSphere);
                _mySphere.Intersects(ref otherSphere, out intersects);
                if (intersects)
                    return true;
            }
            return false;
        }

        public Tower Tower
        {
            get { return _tower; }
            set { _tower = value; }
        }

        public Coin Coin
        {
            get { return _coin; }
            set { _coin = value; }
        }

        public int Boost { get; set; }

        public int Detector { get; set; }

        public GridTile(ref Cell cell)
        {
            Initialize();

            Row = cell.Row;
            Column = cell.Col;

            // Row and column both -1 mark a placeholder cell; any other pair, including one where
            // only one of them is -1, gives a normal tile.
            if (Column == -1 && Row == -1)
                _missing = true;
        }

        public GridTile(int row, int column)
        {
            Initialize();

            Row = row;
            Column = column;

            if (Column == -1 && Row == -1)
                _missing = true;
        }

        /// <summary>
        /// Used by Deserialize; Row, Column and the flags stay at their defaults until the stream
        /// fills them.
        /// </summary>
        public GridTile()
        {
            Initialize();
        }

        protected override void Initialize()
        {
            _camera = TDGame.Instance.Camera;
            _effect = NortaZo.HexGrid.GridTile.Effect;
        }

        public override void Render()
        {
        }

        public override string ToString()
        { 
            if(IsMissing)
                return string.Format("(r:{0}, c:{1}) - Missing", Row, Column);
            return string.Format("(r:{0}, c:{1}) - GridTile", Row, Column); 
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // The tile owns its tower: disposing the tile disposes the tower and clears the
                // reference, and a second call skips it.
                if (_tower != null)
                {
                    _tower.Dispose();
                    _tower = null;
                }
            }
            _isDisposed = true;
        }

        public bool Equals(GridTile other)
        {
            // Equality is by grid position only; other must not be null.
            return Row == other.Row && Column == other.Column;
        }
    }
}
