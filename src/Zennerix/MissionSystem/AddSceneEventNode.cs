/*
 * Registers the AddEvent group with the game event manager under SceneEventKey when triggered.
 */
namespace Zennerix.MissionSystem
{
    public class AddSceneEventNode : MissionActionNode
    {
        public string SceneEventKey;
        public EventGroup AddEvent;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            GameEventManager.Instance.AddEvent(SceneEventKey, AddEvent);
        }
    }
}
