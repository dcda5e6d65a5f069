/*
 * Four parameterless public methods for UI events. Each returns to the main menu or quits through
 * GameManagerV2, and two of them call AutoSaveGame first, so the save runs before leaving.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    
    public class GameStateUIHandler:MonoBehaviour
    {
        ///存档后返回主菜单
        public void SaveAndBack()
        {
            Singleton<GameManagerV2>.Instance.AutoSaveGame();
            Singleton<GameManagerV2>.Instance.MainMenu();
        }
        ///返回主菜单，不保存
        public void BackToMainMenu()
        {
            Singleton<GameManagerV2>.Instance.MainMenu();
        }
        
        /// 自动保存后退出游戏
        public void SaveAndQuit()
        {
            Singleton<GameManagerV2>.Instance.AutoSaveGame();
            Singleton<GameManagerV2>.Instance.QuitGame();
        }
        ///直接退出游戏，不保存
        public void QuitGame()
        {
            Singleton<GameManagerV2>.Instance.QuitGame();
        }
    }
    
}
