/*
 * Mission node that plays the configured FMOD event once through the audio manager when activated,
 * without waiting for it to end.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.Events;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class PlayUIAudioNode : MissionActionNode
    {
        [FMODUnity.EventRef]
        public string audio;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            AudioManager.Instance.PlayOneShot(audio);
        }
    }

}
