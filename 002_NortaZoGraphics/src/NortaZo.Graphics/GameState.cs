namespace NortaZo.Graphics
{
    public enum GameState
    {
        None,
        Edit,
        Play,
        Next,
        Menu,
        Kill
    }
}
