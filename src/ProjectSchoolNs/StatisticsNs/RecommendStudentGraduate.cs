/*
 * Counts recommended student graduations: OnSetup attaches a handler to the school module's
 * recommendation event, each event adds one whatever character is passed, and OnShutdown detaches
 * it.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.SchoolNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;
namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class RecommendStudentGraduate : StatisticCalculator
    {
        protected override void OnSetup()
        {
            Module<SchoolModule>.Instance.OnRecommendStudentGraduate += OnCharacterCountChanged;
        }

        /// <summary>
        /// The handler is named for a count change but is attached only to
        /// OnRecommendStudentGraduate.
        /// </summary>
        private void OnCharacterCountChanged(CharacterEntity characterEntity)
        {
            AddOne();
        }

        protected override void OnShutdown()
        {
            Module<SchoolModule>.Instance.OnRecommendStudentGraduate -= OnCharacterCountChanged;
        }
    }
}
