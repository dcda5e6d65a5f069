/*
 * Counts completed speech mini-games: OnSetup attaches OnSpeechEnd to the speech module's
 * completion event, each completion adds one, and OnShutdown detaches it to stop counting.
 */
using FrameworkNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class SpeechStatisticCalculator : StatisticCalculator
    {
        protected override void OnSetup()
        {
            Module<SpeechModule>.Instance.OnSpeechCompleted += OnSpeechEnd;
        }

        protected override void OnShutdown()
        {
            Module<SpeechModule>.Instance.OnSpeechCompleted -= OnSpeechEnd;
        }

        /// <summary>
        /// The event carries no data, so every completion counts.
        /// </summary>
        private void OnSpeechEnd()
        {
            AddOne();
        }
    }
}
