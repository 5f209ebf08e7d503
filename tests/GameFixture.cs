using System;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the game once (TDGame is internal): a GraphicsDevice, content and settings.xml are needed, so run under Xvfb.
public class GameFixture : IDisposable
{
    public Game Game;

    public GameFixture()
    {
        // TDGame is fetched by name from the assembly holding TD.Player; Instance is static, hence
        // the null target.
        Type type = typeof(TD.Player).Assembly.GetType("TD.TDGame");
        Game = (Game)type.GetProperty("Instance").GetValue(null);
        // One frame makes MonoGame initialize the game and load its content before any test drives
        // it.
        Game.RunOneFrame();
    }

    public void Dispose()
    {
        Game.Dispose();
    }
}

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}
