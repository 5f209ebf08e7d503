/*
 * Lets an object write and read itself through binary streams and exposes DataChanged.
 */
using System;

namespace TD
{
    public interface ISaveable
    {
        void Save(System.IO.BinaryWriter writer);
        void Load(System.IO.BinaryReader reader);

        event EventHandler DataChanged;
    }
}
