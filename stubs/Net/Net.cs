// Stands in for Microsoft.Xna.Framework.Net (Xbox networking): the game only imports the namespace.
namespace Microsoft.Xna.Framework.Net
{
    internal static class NetNamespace
    {
    }
}
