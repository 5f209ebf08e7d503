using NortaZo.Core;

namespace TD
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            GameExecutor.RunInstance(TDGame.Instance);
        }
    }
}
