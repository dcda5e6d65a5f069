/*
 * A travel step between event points: InitStep sets Duration from the leg's distance and the
 * combined speeds, and OnUpdate turns Progress into the task's travelled distance.
 */
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using XNode;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    [NodeWidth(500)]
    public class DispatchProgress : BaseDipstchProgress
    {
        public float speed = 1;

        private Zennerix.DispatchSystem.DispatchStepPoint stepPoint;

        protected override bool isPoint
        {
            get
            {
                return false;
            }
        }

        protected override void InitStep()
        {
            base.InitStep();
            stepPoint = CurrentTask.point.EventPoints[CurrentTask.CurrentStepPoint];
            // With distanceToPrevious 100 and speeds 1, 2 and 1, Duration is 100 / 2 = 50; a
            // higher speed at any level shortens the step.
            Duration = stepPoint.distanceToPrevious / (speed * CurrentTask.speed * DispatchModule.Instance.speed);
        }

        protected override void OnUpdate()
        {
            // Interpolates back from the point: distanceToStart 300, distanceToPrevious 100 and
            // Progress 0.25 give 300 - 75 = 225.
            CurrentTask.traveledDistance = stepPoint.distanceToStart - stepPoint.distanceToPrevious * (1 - Progress);
        }

    }


}
