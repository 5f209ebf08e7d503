/*
 * Holds game settings as public fields with built-in defaults and reads or writes them as XML
 * through XmlSerializer. Load builds a new instance from a file, and Save writes the current
 * values back, replacing any existing file.
 */
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class Settings
    {
        /// <summary>
        /// A const, so XmlSerializer leaves it out of the file.
        /// </summary>
        public const string DefaultFileName = "settings.xml";
        public string MediaPath = @"content\";

        // display and info settings
        public string WindowTitle = "Electron Defense";
        public float DefaultMusicVolume = 0.33f;
        public float DefaultEffectsVolume = 0.33f;
        public float DefaultCursorSpeed = 0.50f;
        public float DefaultGammaAdjustment = 0.2f;
        public bool DefaultShowCreepHealth = true;
        public bool DefaultShowTowerUpgrade = true;
        public bool DefaultAutoSelectTower = true;
        public bool DefaultSwapCameraRadialControls = false;
        public bool DefaultRumbleEnabled = true;
        public bool DefaultUpgradeWhileBuildMode = false;

        public HUDPosition ClockCenterPosition = new HUDPosition(644, 70);

        // input device settings

        public Keys Player1Start = Keys.LeftControl;
        public Keys Player1Back = Keys.LeftShift;
        public Keys Player1A = Keys.Enter;
        public Keys Player1B = Keys.Escape;
        public Keys Player1X = Keys.U;
        public Keys Player1Y = Keys.S;
        /// <summary>
        /// Several keys serve more than one entry: Space for both thumbstick presses, A, D, S and W
        /// for both thumbsticks and the direction entries, and Q and E for both the triggers and
        /// the shoulders. S is also Player1Y.
        /// </summary>
        public Keys Player1ThumbstickLeft = Keys.Space;
        public Keys Player1ThumbstickLeftXmin = Keys.A;
        public Keys Player1ThumbstickLeftXmax = Keys.D;
        public Keys Player1ThumbstickLeftYmin = Keys.S;
        public Keys Player1ThumbstickLeftYmax = Keys.W;
        public Keys Player1ThumbstickRight = Keys.Space;
        public Keys Player1ThumbstickRightXmin = Keys.A;
        public Keys Player1ThumbstickRightXmax = Keys.D;
        public Keys Player1ThumbstickRightYmin = Keys.S;
        public Keys Player1ThumbstickRightYmax = Keys.W;
        public Keys Player1Left = Keys.A;
        public Keys Player1Right = Keys.D;
        public Keys Player1Down = Keys.S;
        public Keys Player1Up = Keys.W;
        public Keys Player1LeftTrigger = Keys.Q;
        public Keys Player1RightTrigger = Keys.E;
        public Keys Player1LeftShoulder = Keys.Q;
        public Keys Player1RightShoulder = Keys.E;

        public void Save(string filename)
        {
            // File.Create truncates an existing file, so the whole object is rewritten each time.
            Stream s = File.Create(filename);
            XmlSerializer xml = new XmlSerializer(typeof(Settings));
            xml.Serialize(s, this);
            s.Close();
        }

        public static Settings Load(string filename)
        {
            // A missing or unreadable file makes File.OpenRead throw, and nothing here catches it.
            using (Stream s = File.OpenRead(filename))
            {
                // The reader rejects documents that carry a DTD, and with no resolver it fetches
                // no external resources while parsing.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.ProhibitDtd = true;
                readerSettings.XmlResolver = null;
                XmlSerializer xml = new XmlSerializer(typeof(Settings));
                using (XmlReader reader = XmlReader.Create(s, readerSettings))
                {
                    // The serializer constructs the object before filling it, so fields absent
                    // from the file keep the defaults from the field initializers.
                    return (Settings)xml.Deserialize(reader);
                }
            }
        }
    }
}
