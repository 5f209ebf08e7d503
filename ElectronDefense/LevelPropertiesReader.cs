using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;



namespace TD

{
    /*

     * Reader class implementation is used during runtime to

     * load level properties content.

     */

    internal class LevelPropertiesReader : ContentTypeReader<LevelProperties>

    {

        /// <summary>
        /// Deserialize picks up right after the version int read above; skipping that read would
        /// shift every field by four bytes.
        /// </summary>
        protected override LevelProperties Read(ContentReader input, LevelProperties existingInstance)

        {

            bool serializeAsBinary = true;



            // this number is used to version the file format

            input.ReadInt32();



            LevelProperties properties = null;

            if (serializeAsBinary)

            {

                properties = LevelProperties.Deserialize(input);

            }



            return properties;

        }

    }

}
