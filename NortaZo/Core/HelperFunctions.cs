namespace NortaZo.Core
{
    // Only named by a using alias (EmptyTile.cs).
    public static class HelperFunctions
    {
    }
}
