/*
 * Returns the game to the main menu through the game manager when triggered.
 */
using FrameworkNs;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    public class BackToMain : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            Singleton<GameManagerV2>.Instance.MainMenu();
        }
    }
}
