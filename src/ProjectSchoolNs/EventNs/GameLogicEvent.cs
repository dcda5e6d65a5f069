/*
 * Game lifecycle event keys, most in before and after pairs around the main menu, new game, load,
 * save and autosave; OnLoadedArchive stands alone.
 */
namespace ProjectSchoolNs.EventNs
{
    public enum GameLogicEvent
    {
        OnBeforeEnterMainMenu,
        OnEnterMainMenu,
        OnBeforeNewGame,
        OnNewGame,
        OnBeforeLoadGame,
        OnLoadedGame,
        OnBeforeSaveGame,
        OnSavedGame,
        OnBeforeAutoSaveGame,
        OnAutoSavedGame,
        OnLoadedArchive,
    }
}
