/*
 * Combines ISupportLoad and ISupportSave, so one type must do both.
 */
namespace TD
{
    public interface ISupportSaveLoad : ISupportLoad, ISupportSave
    {
    }
}
