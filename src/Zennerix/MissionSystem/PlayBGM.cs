/*
 * Mission node that switches the background music manager to the configured BGM state when
 * activated.
 */
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using FrameworkNs;

namespace Zennerix.MissionSystem
{

    public class PlayBGM : MissionActionNode
    {
        public BGMState BGMState;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            BGMManager.Instance.SetState(BGMState);
        }
    }
}
