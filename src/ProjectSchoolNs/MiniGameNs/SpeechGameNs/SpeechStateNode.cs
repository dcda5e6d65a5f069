/*
 * Applies a student state and an atmosphere change to the speech panel when one exists. It then
 * waits for the mission's event circle to end its playback before activating Finish.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    class SpeechStateNode : MissionActionNode
    {
        public SpeechStateID stateID;
        public MissionActionLink Finish;
        public float deltaAtmosphere;
        private EventCircle.EventCircleInstanceV2 currentEventCircle;

        protected override void OnAction(string portName,ref NodeStateType state)
        {
            var panel = SpeechPanel.Instance;
            if (panel)
            {
                panel.SetStudentState(stateID, true);
                panel.ModifyAtmosphere(deltaAtmosphere, true);
            }
            
            
            // The subscription happens even without a panel, so Finish depends only on the
            // circle's end of play.
            currentEventCircle = (EventCircle.EventCircleInstanceV2) CurrentMission.porperty.GetPorpertyValue("EventCircle");
            currentEventCircle.OnEndPlay += OnEndPlay; 
        }

        private void OnEndPlay(EventCircle.EventCircleInstanceV2 obj)
        {
            // The handler removes itself, so each end of play activates Finish once per
            // subscription.
            obj.OnEndPlay -= OnEndPlay;
            Activate(nameof(Finish));
        }
    }
}
