/*
 * Chooses between two mission links based on the speech panel's current atmosphere.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    public class AtmosphereBranchNode : MissionActionNode
    {
        public float   threshold = .5f;
        public MissionActionLink Good;
        public MissionActionLink Bad;

        protected override void OnAction(string portName,ref NodeStateType state)
        {
            var panel = CurrentMission.porperty.GetPorperty("SpeechPanel").value as SpeechPanel;
            // The comparison is strict, so an atmosphere equal to threshold goes to Bad: with the
            // default 0.5, an atmosphere of 0.5 picks Bad and 0.51 picks Good.
            Activate(panel.atmosphere > threshold ? nameof(Good) : nameof(Bad));
        }
    }
}
