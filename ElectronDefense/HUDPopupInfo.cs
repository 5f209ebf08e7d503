/*
 * Holds the content of a HUD popup and reads and writes it as versioned binary. Every record
 * starts with an Int32 version, and dictionaries map each version to its reader and writer. To add
 * a format, you add an enum member, both methods and both dictionary entries, then move
 * _currentVersion. Old streams still read through their own version's method.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.HexGrid;
using NortaZo.Core;
using System.IO;

namespace TD
{
    [Serializable]
    public class HUDPopupInfo
    {
        public enum Version
        {
            v1
        };

        private delegate void DeserializeDelegate( HUDPopupInfo info, BinaryReader reader );
        private delegate void SerializeDelegate( HUDPopupInfo info, BinaryWriter writer );

        private static Version _currentVersion = Version.v1;
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>
        {
            { Version.v1, DeserializeV1 },
        };
        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>
        {
            { Version.v1, SerializeV1 },
        };

        public static HUDPopupInfo Deserialize( BinaryReader reader )
        {
            HUDPopupInfo info = new HUDPopupInfo();
            HUDPopupInfo.Deserialize( info, reader );
            return info;
        }

        /// <summary>
        /// Fills an existing instance, so fields that the stored version does not write keep their
        /// current values. An unknown version throws after its four bytes have been read.
        /// </summary>
        public static void Deserialize( HUDPopupInfo info, BinaryReader reader )
        {
            Version version = (Version) reader.ReadInt32();

            DeserializeDelegate deserializer = null;
            if( !_deserializationMethods.TryGetValue( version, out deserializer ) )
                throw new IndexOutOfRangeException( "Unrecognized HUDPopupInfo version" );

            deserializer( info, reader );
        }

        public static void Serialize( HUDPopupInfo info, BinaryWriter writer )
        {
            HUDPopupInfo.Serialize( info, writer, _currentVersion );
        }

        /// <summary>
        /// The version is written before the lookup, so an unrecognized version throws with that
        /// Int32 already in the stream.
        /// </summary>
        public static void Serialize( HUDPopupInfo info, BinaryWriter writer, Version version )
        {
            writer.Write( (int) version );

            SerializeDelegate serializer = null;
            if( !_serializationMethods.TryGetValue( version, out serializer ) )
                throw new IndexOutOfRangeException( "Unrecognized HUDPopupInfo version" );

            serializer( info, writer );
        }

        /// <summary>
        /// Layout: four length-prefixed strings, a Single speed, then the duration as Int64 ticks.
        /// DeserializeV1 must read them in the same order.
        /// </summary>
        private static void SerializeV1( HUDPopupInfo info, BinaryWriter writer )
        {
            // BinaryWriter.Write(string) rejects null, so nulls are written as empty strings. A
            // round trip therefore turns null into "".
            writer.Write( info._background != null ? info._background : String.Empty );
            writer.Write( info._textImage != null ? info._textImage : String.Empty );
            writer.Write( info._title != null ? info._title : String.Empty );
            writer.Write( info._text != null ? info._text : String.Empty );
            writer.Write( info._speed );
            writer.Write( info._duration.Ticks );
        }

        private static void DeserializeV1( HUDPopupInfo info, BinaryReader reader )
        {
            info._background = reader.ReadString();
            info._textImage = reader.ReadString();
            info._title = reader.ReadString();
            info._text = reader.ReadString();
            info._speed = reader.ReadSingle();
            // Storing ticks keeps the full TimeSpan precision.
            info._duration = TimeSpan.FromTicks( reader.ReadInt64() );
        }

        #region Properties

        public string Background
        {
            get { return _background; }
            set { _background = value; }
        }
        public string TextImage
        {
            get { return _textImage; }
            set { _textImage = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        public TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        #endregion

        /// <summary>
        /// The default background used when no other is set, and the value a new instance keeps
        /// until Deserialize overwrites it.
        /// </summary>
        private string _background = "hud_popup_bg_left";
        private string _textImage = String.Empty;
        private string _title = String.Empty;
        private string _text = String.Empty;
        private TimeSpan _duration = TimeSpan.Zero;
        private float _speed;
    }
}
