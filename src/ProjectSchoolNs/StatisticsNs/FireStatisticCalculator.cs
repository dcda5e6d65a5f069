/*
 * Counts fires: OnSetup attaches OnFireHappened to the fire module's fire event, every raised
 * event adds one through AddOne, and OnShutdown detaches the same handler.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class FireStatisticCalculator : StatisticCalculator
    {
        protected override void OnSetup()
        {
            // This subscription must be paired with the removal in OnShutdown, or the handler
            // stays attached.
            Module<DisasterModule>.Instance.FireModule.OnFireHappened += OnFireHappened;
        }

        protected override void OnShutdown()
        {
            Module<DisasterModule>.Instance.FireModule.OnFireHappened -= OnFireHappened;
        }

        private void OnFireHappened()
        {
            AddOne();
        }
    }
}
