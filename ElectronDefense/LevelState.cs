/*
 * Lists level states: active, completing, complete, failing and failed.
 */
namespace TD
{
    public enum LevelState
    { 
        Active,
        Completing,
        Complete,
        Failing,
        Failed
    }
}
