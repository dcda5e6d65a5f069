/*
 * Counts student sources whose stake rises past 1: on each stake change, investor 0 crossing from
 * below 1 to 1 or more adds one, either for any source or only for the configured source id.
 */
using FrameworkNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;
using ProjectSchoolNs.SchoolNs;
namespace ProjectSchoolNs.StatisticsNs
{

    [System.Serializable]
    public class HoldStudentSourceStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool anyStudentSource;
        [SerializeField]
        private long studentSourceId;
        protected override void OnSetup()
        {
            Module<StudentSourcesModule>.Instance.OnStakeChanged += OnStakeChanged;
        }

        protected override void OnShutdown()
        {
            Module<StudentSourcesModule>.Instance.OnStakeChanged -= OnStakeChanged;
        }

        private void OnStakeChanged(StudentSourceInstance studentSourceInstance, StudentSourceInstance.Investor investor, float old, float cur)
        {
            if (studentSourceInstance == null || investor == null) return;

            // Only investor id 0 is counted; stake changes of other investors are ignored.
            if (investor.id != 0) return;
            // The crossing counts, not the level: 0.6 to 1.0 adds one, while 1.0 to 1.2 or 0.9 to
            // 0.95 adds nothing.
            if (old < 1 && cur >= 1)
            {
                if (anyStudentSource)// 持有任意生源地时
                {
                    AddOne();
                }  
                else if(studentSourceInstance.config != null && studentSourceInstance.config.id == studentSourceId) // 持有指定生源地时
                {
                    AddOne();
                }
            }
        }
    }
}
