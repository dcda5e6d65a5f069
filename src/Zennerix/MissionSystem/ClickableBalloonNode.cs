/*
 * A mission node that waits on the balloon of the mission's event circle. It leaves by onClick
 * when the balloon is clicked, or by onTimeOut when an optional duration runs out. OnAction
 * subscribes to the event circle, and OnUpdate tracks elapsed game time and drains a rescue
 * balloon's progress. End unsubscribes both handlers before activating the chosen port.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class ClickableBalloonNode : MissionActionNode
    {
        private EventCircle.EventCircleInstanceV2 ec;
        public MissionActionLink onClick;
        public float duration;
        public MissionActionLink onTimeOut;

        private bool hasDuration => duration > 0;
        float startTime;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            ec = EventCircle.EventCircleInstanceV2.GetEventCircleFromMission(graph as MissionGrph);
            // Without an event circle, the node subscribes nothing and never continues.
            if (!ec)
                return;
            ec.onClickBalloon += OnClick;
            if (hasDuration)
            {
                startTime = FrameworkNs.Module<TimeModule>.Instance.totalTime;
                ec.OnUpdatePlaying += OnUpdate;
            }
        }

        private void OnUpdate()
        {
            // Example: with duration 4 and 1 elapsed, progress is 0.25, so a rescue balloon shows
            // 0.75 remaining.
            float progress= (FrameworkNs.Module<TimeModule>.Instance.totalTime - startTime) / duration;
            if (ec.balloon is RescueBalloon rb)
            {
                rb.SetProgress(1-progress);
            }
            if (progress >= 1)
            {
                End("onTimeOut");
            }
        }

        private void OnClick()
        {
            End("onClick");
        }

        private void End(string portName)
        {
            ec.onClickBalloon-=OnClick;
            ec.OnUpdatePlaying-=OnUpdate;
            Activate(portName);
        }
    }
}
