// Stands in for the Xbox Guide (Microsoft.Xna.Framework.GamerServices.Guide). There is no Xbox Live here:
// the game stays an unpaid trial, no purchase can complete, nobody can sign in, and the storage device
// selector picks the local disk at once.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

[assembly: InternalsVisibleTo("Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>The purchase check: true (unpaid) unless a test sets it.</summary>
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>The Guide never shows any screen here.</summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>There is no marketplace: no purchase completes, so IsTrialMode stays as it is.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>There is no sign-in service, so nobody becomes signed in.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            var selection = new TaskCompletionSource<StorageDevice>(state);
            selection.SetResult(new StorageDevice());
            callback?.Invoke(selection.Task);
            return selection.Task;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(int sizeInBytes, int directoryCount, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, int sizeInBytes, int directoryCount, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
