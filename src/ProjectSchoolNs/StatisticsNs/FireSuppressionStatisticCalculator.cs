/*
 * Counts fire endings: OnSetup attaches OnFireEnd to the fire module's end event, each raised
 * event adds one, and OnShutdown detaches it so no counts arrive afterwards.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class FireSuppressionStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool character = true;

        protected override void OnSetup()
        {
            Module<DisasterModule>.Instance.FireModule.OnFireEnd += OnFireEnd;
        }

        protected override void OnShutdown()
        {
            Module<DisasterModule>.Instance.FireModule.OnFireEnd -= OnFireEnd;
        }

        /// <summary>
        /// The event carries no arguments, so every fire end counts no matter which fire ended.
        /// </summary>
        private void OnFireEnd()
        {
            AddOne();
        }
    }
}
