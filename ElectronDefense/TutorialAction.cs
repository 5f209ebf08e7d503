/*
 * Lists tutorial actions, from Continue through tower building, upgrading and selling to
 * FinishTutorial, plus None.
 */
namespace TD
{
    public enum TutorialAction
    {
        Continue,
        ClearPopup,
        MoveCursor,
        SendWave,
        BuildMode,
        Cancel,
        SelectTower,
        BuildTower,
        UpgradeTower,
        SellTower,
        FinishTutorial,
        None
    }
}
