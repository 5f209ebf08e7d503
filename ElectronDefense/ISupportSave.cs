/*
 * Lets an object save to a storage container and exposes a Saved event.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework.Storage;
#endregion
namespace TD
{
    public interface ISupportSave
    {
        void Save(StorageContainer container);
        event EventHandler Saved;
    }
}
