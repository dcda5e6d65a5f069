/*
 * Advances the active speech panel to its next stage, or does nothing when no panel instance
 * exists; it activates no link itself.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    class ForwardSpeechStageNode : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (SpeechPanel.Instance)
                SpeechPanel.Instance.ForwardStage();
        }
    }
}
