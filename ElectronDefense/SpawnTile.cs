/*
 * A no-build grid tile that is stored in the same versioned binary form as its base and drawn with
 * one ripple effect shared by all instances. The effect is built lazily on first access to
 * SpawnTileEffect and cached in a static field. Initialize takes the game's camera and that shared
 * effect. Serialization writes an int version tag, then delegates the payload to NoBuildTile for
 * v1. Deserialization reads the tag and dispatches through a table, throwing for unknown values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class SpawnTile : NoBuildTile
    {
        #region Serialization

        public enum Version
        {
            v1 = 0
        }

        private static Version _currentVersion = Version.v1;

        private delegate void DeserializeDelegate(SpawnTile tile, BinaryReader reader);
        /// <summary>
        /// Only versions listed here can be read. Any other int from the stream makes Deserialize
        /// throw IndexOutOfRangeException.
        /// </summary>
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new 
            Dictionary<Version, DeserializeDelegate> 
        {
            { Version.v1, DeserializeV1 }
        };

        public static SpawnTile Deserialize(BinaryReader reader)
        {
            // The tile is created empty and then filled from the stream by the version's reader.
            var tile = new SpawnTile();
            Deserialize(tile, reader);
            return tile;
        }

        public static void Deserialize(SpawnTile tile, BinaryReader reader)
        {
            var version = (Version)reader.ReadInt32();
            DeserializeDelegate method = null;
            if (!_deserializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized SpawnTile version");
            method(tile, reader);
        }

        private delegate void SerializeDelegate(SpawnTile tile, BinaryWriter writer);
        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new
            Dictionary<Version, SerializeDelegate>
        {
            { Version.v1, SerializeV1 }
        };

        public static void Serialize(SpawnTile tile, BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(SpawnTile tile, BinaryWriter writer, Version version)
        {
            // The tag is written before the lookup. For v1 it is the int 0, ahead of the
            // NoBuildTile data that Deserialize reads after it.
            writer.Write((int)version);
            SerializeDelegate method = null;
            if (!_serializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized SpawnTile version");
            method(tile, writer);
        }

        private static void SerializeV1(SpawnTile tile, BinaryWriter writer)
        {
            NoBuildTile.Serialize(tile, writer);
        }

        private static void DeserializeV1(SpawnTile spawnTile, BinaryReader reader)
        {
            NoBuildTile.Deserialize(spawnTile, reader);
        }
        #endregion

        #region Initialization

        private const string CONTENT_TEXTURE_SPAWN_PATH = "Textures/Grid/grid_entrance";

        /// <summary>
        /// The field is static, so every tile refers to the same effect object, and a parameter
        /// changed through it shows on all of them.
        /// </summary>
        private static IEffectWrapper _spawnTileEffect;
        public static IEffectWrapper SpawnTileEffect
        {
            get
            {
                // Built only on first access. Later reads return the cached instance with these
                // settings.
                if (_spawnTileEffect == null)
                {
                    _spawnTileEffect = EffectFactory.Create(EffectType.Ripple);
                    // The as-cast relies on the factory returning a RippleEffectWrapper for
                    // EffectType.Ripple. Any other type would leave this null and the next line
                    // would throw.
                    var effect = _spawnTileEffect as RippleEffectWrapper;
                    effect.TexturePath = CONTENT_TEXTURE_SPAWN_PATH;
                    effect.Amplitude = 0.25f;
                    effect.Offset = 0.75f;
                    effect.Frequency = 25.0f;
                    effect.Center = new Vector2(0.5f, 1.0f);
                    effect.UseX = false;
                    effect.UseY = false;
                    effect.Direction = RippleDirection.TopToBottom;
                }
                return _spawnTileEffect;
            }
        }

        public SpawnTile()
        {
        }

        public SpawnTile(Cell cell)
            : base(cell.Row, cell.Col)
        {

        }

        public SpawnTile(int row, int column)
            :
            base(row, column)
        {
        }

        protected override void Initialize()
        {
            // Every spawn tile gets the shared effect rather than its own copy.
            _camera = TDGame.Instance.Camera;
            _effect = SpawnTileEffect;
        }

        #endregion
        #region Debug / Overrides
        public override string ToString()
        {
            return string.Format("(r:{0}, c:{1}) - SpawnTile", this.Row, this.Column);
        }
        #endregion

        #region Dispose

        protected override void Dispose(bool all)
        {
            // Base cleanup runs first, and the flag is then set here as well.
            base.Dispose(all);

            _isDisposed = true;
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
