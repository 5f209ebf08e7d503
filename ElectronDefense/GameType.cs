/*
 * Lists game types: campaign, puzzle and eternal modes, tutorial and trial.
 */
namespace TD
{
    public enum GameType
    {
        CampaignNormal,
        PuzzleNormal,
        EternalNormal,
        Tutorial,
        Trial,
    }
}
