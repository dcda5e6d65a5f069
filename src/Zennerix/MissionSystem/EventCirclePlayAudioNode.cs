/*
 * Plays an FMOD Studio event when the mission graph runs this action. The "player" input may carry
 * a GameObject, whose StudioEventEmitter component is used, or the emitter itself. Anything else
 * leaves no emitter, and an error naming the graph is logged.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class EventCirclePlayAudioNode : MissionActionNode
    {
        public bool player = false;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            FMODUnity.StudioEventEmitter emitter;
            var get = GetInputValue<object>("player");
            if(get is UnityEngine.GameObject go)
            {
                emitter = go.GetComponent<FMODUnity.StudioEventEmitter>();
            }
            else
            {
                emitter = get as FMODUnity.StudioEventEmitter;
            }
            // Unity's bool conversion treats a destroyed emitter as missing, just like null.
            if(emitter)
            {
                emitter.Play();
            }
            else
            {
                UnityEngine.Debug.LogError(graph.name + " 没有 StudioEventEmitter");
            }
        }
    }
}
