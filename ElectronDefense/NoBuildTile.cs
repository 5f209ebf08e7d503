/*
 * Defines a tile on which nothing may be built, drawn with one shared alpha-tested no-build
 * texture. The base GridTile constructors call the virtual Initialize, so this override and its
 * effect take hold during construction, and ExitTile overrides it again. Persistence writes this
 * type's version int and then the full GridTile stream with its own version, and reading mirrors
 * that order.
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
    public class NoBuildTile : GridTile
    {
        private delegate void DeserializeDelegate(NoBuildTile tile, BinaryReader reader);
        private delegate void SerializeDelegate(NoBuildTile tile, BinaryWriter writer);

        public enum Version
        {
            v1,
        }
        
        private const string CONTENT_TEXTURE_NOBUILD_PATH = "Textures/Grid/grid_no_build";
        private static IEffectWrapper _noBuildTileEffect = null;
        private static Version _currentVersion = Version.v1;
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>()
        {
            { Version.v1, DeserializeV1 }
        };

        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>()
        {
            { Version.v1, SerializeV1 }
        };

        public static IEffectWrapper NoBuildTileEffect
        {
            get
            {
                // Created on first use and then shared by every no-build tile. The cast assumes
                // the factory returns a GridTileEffectWrapper for AlphaTestedGridTile; otherwise
                // setting the texture throws NullReferenceException.
                if (_noBuildTileEffect == null)
                {
                    _noBuildTileEffect = EffectFactory.Create(EffectType.AlphaTestedGridTile);
                    GridTileEffectWrapper gridTile = _noBuildTileEffect as GridTileEffectWrapper;
                    gridTile.TexturePath = CONTENT_TEXTURE_NOBUILD_PATH;
                }
                return _noBuildTileEffect;
            }
        }

        public NoBuildTile()
        {
        }

        public NoBuildTile(Cell cell)
            : base(cell.Row, cell.Col)
        {
        }

        public NoBuildTile(int row, int column)
            : base(row, column)
        {
        }

        protected override void Initialize()
        {
            _camera = TDGame.Instance.Camera;
            _effect = NoBuildTileEffect;
        }  

        public override bool IsOpenForBuild
        {
            // Always false, whatever tower the tile holds. IsClear is still inherited, so the
            // tile's pass rules are unchanged.
            get { return false; }
        }

        public override string ToString()
        {
            return string.Format("(r:{0}, c:{1}) - NoBuildTile", Row, Column);
        }

        public static NoBuildTile Deserialize(BinaryReader reader)
        {
            NoBuildTile ret = new NoBuildTile();
            NoBuildTile.Deserialize(ret, reader);
            return ret;
        }

        public static void Deserialize(NoBuildTile tile, BinaryReader reader)
        {
            // The first int must match a Version member listed in _deserializationMethods,
            // currently only v1 (0). Anything else throws IndexOutOfRangeException before any tile
            // field is read.
            Version version = (Version)reader.ReadInt32();
            DeserializeDelegate deserialize = null;
            if (!_deserializationMethods.TryGetValue(version, out deserialize))
                throw new IndexOutOfRangeException("Unrecognized NoBuildTile version");
            deserialize(tile, reader);
        }

        public static void Serialize(NoBuildTile tile, BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(NoBuildTile tile, BinaryWriter writer, Version version)
        {
            writer.Write((int)version);
            SerializeDelegate serialize = null;
            if (!_serializationMethods.TryGetValue(version, out serialize))
                throw new IndexOutOfRangeException("Unrecognized NoBuildTile version");
            serialize(tile, writer);
        }

        private static void SerializeV1(NoBuildTile tile, BinaryWriter writer)
        {
            // The nested GridTile call writes its own version, so a v1 no-build tile begins with
            // two ints, 0 then 0, before Column and Row.
            GridTile.Serialize(tile, writer);
        }

        private static void DeserializeV1(NoBuildTile noBuildTile, BinaryReader reader)
        {
            GridTile.Deserialize(noBuildTile, reader);
        }
    }
}
