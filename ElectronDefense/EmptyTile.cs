/*
 * Marks a grid cell as a missing, non-clear tile and reads and writes it in a versioned binary
 * form. Serialize writes the version as an int and then hands the tile to the per-version writer
 * from a lookup table, which for v1 only delegates to NoBuildTile. Deserialize reads that int back
 * and picks the reader from a matching table. Every constructor sets the same two base flags, so a
 * tile starts in one state however it is built.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NortaZo.Core;
using HelperFunctions = NortaZo.Core.HelperFunctions;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class EmptyTile : NoBuildTile
    {
        #region Serialization

        public enum Version
        {
            v1 = 0
        }

        private static Version _currentVersion = Version.v1;

        private delegate void DeserializeDelegate(EmptyTile tile, BinaryReader reader);
        /// <summary>
        /// Maps each readable version to its reader. An int from the stream that is not a key here
        /// makes Deserialize throw rather than read an unknown layout.
        /// </summary>
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new
            Dictionary<Version, DeserializeDelegate>
        {
            { Version.v1, DeserializeV1 }
        };

        public static EmptyTile Deserialize(BinaryReader reader)
        {
            // The parameterless constructor sets the missing and clear flags before the stream is
            // read into the tile.
            var tile = new EmptyTile();
            Deserialize(tile, reader);
            return tile;
        }

        public static void Deserialize(EmptyTile tile, BinaryReader reader)
        {
            // A v1 stream starts with the int 0, so that is the value read here before the
            // NoBuildTile data.
            var version = (Version)reader.ReadInt32();
            DeserializeDelegate method = null;
            if (!_deserializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized EmptyTile version");
            method(tile, reader);
        }

        private delegate void SerializeDelegate(EmptyTile tile, BinaryWriter writer);
        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new
            Dictionary<Version, SerializeDelegate>
        {
            { Version.v1, SerializeV1 }
        };

        public static void Serialize(EmptyTile tile, BinaryWriter writer)
        {
            Serialize(tile, writer, _currentVersion);
        }

        public static void Serialize(EmptyTile tile, BinaryWriter writer, Version version)
        {
            // The version tag is written before the lookup. For v1 that is the int 0, four bytes
            // ahead of the NoBuildTile data, which is what Deserialize reads first.
            writer.Write((int)version);
            SerializeDelegate method = null;
            if (!_serializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized EmptyTile version");
            method(tile, writer);
        }

        private static void SerializeV1(EmptyTile tile, BinaryWriter writer)
        {
            NoBuildTile.Serialize(tile, writer);
        }

        private static void DeserializeV1(EmptyTile tile, BinaryReader reader)
        {
            NoBuildTile.Deserialize(tile, reader);
        }

        #endregion

        public EmptyTile()
        {
            // These two base flags are set identically in all three constructors.
            base._missing = true;
            base._isClear = false;
        }

        public EmptyTile(Cell cell) : base(cell.Row, cell.Col)
        {
            base._missing = true;
            base._isClear = false;
        }

        public EmptyTile(int row, int column)
            : base(row, column)
        {
            base._missing = true;
            base._isClear = false;
        }

        public override string ToString()
        {
            return string.Format("(r:{0}, c:{1}) - EmptyTile", this.Row, this.Column);
        }
    }
}
