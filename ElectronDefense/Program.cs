using NortaZo.Core;

namespace TD
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            // "edit FILE": the level editor in place of the title, saving and loading FILE
            if (args.Length == 2 && args[0] == "edit")
                TDGame.Instance.LevelEditFile = args[1];

            // LevelEditFile must be set before this call, because RunInstance starts the game.
            GameExecutor.RunInstance(TDGame.Instance);
        }
    }
}
