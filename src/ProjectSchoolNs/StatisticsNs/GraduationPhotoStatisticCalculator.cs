/*
 * Counts finished graduation photos: OnSetup attaches to the student sub-module's photo-end event
 * and OnShutdown detaches from it, and every raised event adds one with no filtering, since the
 * event passes no data.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class GraduationPhotoStatisticCalculator : StatisticCalculator
    {
        protected override void OnSetup()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnGraduationPhotoEnd += OnGraduationPhotoEnd;
        }

        protected override void OnShutdown()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnGraduationPhotoEnd -= OnGraduationPhotoEnd;
        }

        private void OnGraduationPhotoEnd()
        {
            AddOne();
        }
    }
}
