/*
 * Defines a tile that rejects building, like its NoBuildTile base, but draws with one shared
 * ripple effect instead of the no-build texture. Construction runs the base GridTile constructor,
 * which calls the virtual Initialize, so the override here assigns the ripple effect before any
 * constructor body below runs. Saving writes an ExitTile version number and then hands off to
 * NoBuildTile. NoBuildTile writes its own version and defers to GridTile for the fields, so each
 * layer in the stream carries its own version tag.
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
    public class ExitTile : NoBuildTile
    {
        private delegate void DeserializeDelegate(ExitTile tile, BinaryReader reader);
        private delegate void SerializeDelegate(ExitTile tile, BinaryWriter writer);

        public enum Version
        {
            v1,
        }
        
        private const string CONTENT_TEXTURE_EXIT_PATH = "Textures/Grid/grid_exit";
        private static Version _currentVersion = Version.v1;
        /// <summary>
        /// Maps each stored version number to the reader for that layout. Deserialize throws
        /// IndexOutOfRangeException for any number not listed here, so a new Version member needs
        /// an entry in both dictionaries.
        /// </summary>
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>()
        {
            { Version.v1, DeserializeV1 }
        };

        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>()
        {
            { Version.v1, SerializeV1 }
        };

        public static ExitTile Deserialize(BinaryReader reader)
        {
            // The parameterless constructor still runs Initialize through the base chain, so the
            // tile has its effect before the stream fills Row, Column and the rest.
            ExitTile ret = new ExitTile();
            ExitTile.Deserialize(ret, reader);
            return ret;
        }

        public static void Deserialize(ExitTile tile, BinaryReader reader)
        {
            Version version = (Version)reader.ReadInt32();
            DeserializeDelegate deserialize = null;
            if (!_deserializationMethods.TryGetValue(version, out deserialize))
                throw new IndexOutOfRangeException("Unrecognized ExitTile version");
            deserialize(tile, reader);
        }

        public static void Serialize(ExitTile tile, BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(ExitTile tile, BinaryWriter writer, Version version)
        {
            // Worked stream for a v1 exit tile: int 0 (this type's v1), int 0 (NoBuildTile v1),
            // int 0 (GridTile v1), then Column, Row, two booleans and three floats.
            writer.Write((int)version);
            SerializeDelegate serialize = null;
            if (!_serializationMethods.TryGetValue(version, out serialize))
                throw new IndexOutOfRangeException("Unrecognized LevelProperties version");
            serialize(tile, writer);
        }

        private static void SerializeV1(ExitTile tile, BinaryWriter writer)
        {
            NoBuildTile.Serialize(tile, writer);
        }

        private static void DeserializeV1(ExitTile tile, BinaryReader reader)
        {
            NoBuildTile.Deserialize(tile, reader);
        }

        private static IEffectWrapper _exitTileEffect = null;
        public static IEffectWrapper ExitTileEffect
        {
            get
            {
                // Created once on first access and shared by every ExitTile, so changing its
                // settings affects all exit tiles. The cast assumes the factory returns a
                // RippleEffectWrapper for this type; otherwise the property assignments throw
                // NullReferenceException.
                if (_exitTileEffect == null)
                {
                    _exitTileEffect = EffectFactory.Create(EffectType.RippleGridTile);
                    RippleEffectWrapper gridTile = _exitTileEffect as RippleEffectWrapper;
                    gridTile.TexturePath = CONTENT_TEXTURE_EXIT_PATH;
                    gridTile.Direction = RippleDirection.RightLeft;
                    gridTile.Center = new Vector2(0.5f, 1.0f);
                    gridTile.UseX = false;
                }
                return _exitTileEffect;
            }
        }

        public ExitTile()
        {
        }

        public ExitTile(Cell cell)
            : base(cell.Row, cell.Col)
        {
        }

        public ExitTile(int row, int column)
            : base(row, column)
        {
        }

        protected override void Initialize()
        {
            _camera = TDGame.Instance.Camera;
            _effect = ExitTileEffect;
        }

        public override string ToString()
        { 
            return string.Format("(r:{0}, c:{1}) - ExitTile", Row, Column); 
        }
    }
}
