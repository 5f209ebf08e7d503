/*
 * Lets an object load from a storage container and exposes a Loaded event.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework.Storage;
#endregion
namespace TD
{
    public interface ISupportLoad
    {
        void Load(StorageContainer container);
        event EventHandler Loaded;
    }
}
