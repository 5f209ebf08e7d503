/*
 * Runs a game until it exits, then disposes it, even if Run throws.
 */
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    public static class GameExecutor
    {
        public static void RunInstance(Game game)
        {
            using (game)
            {
                game.Run();
            }
        }
    }
}
