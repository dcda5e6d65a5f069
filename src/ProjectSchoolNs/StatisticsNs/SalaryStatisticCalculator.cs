/*
 * Counts salary changes made through the staff sub-module in one direction: raises when addSalary
 * is true and cuts when it is false.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class SalaryStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool addSalary;

        protected override void OnSetup()
        {
            Module<CharacterModule>.Instance.StaffSubModule.OnStaffModifySalaryChanged += OnTeacherModifySalaryChanged;
        }

        protected override void OnShutdown()
        {
            Module<CharacterModule>.Instance.StaffSubModule.OnStaffModifySalaryChanged -= OnTeacherModifySalaryChanged;
        }

        /// <summary>
        /// Attached to the staff sub-module's event, so it sees every staff salary change that
        /// event reports, whatever the handler name suggests.
        /// </summary>
        private void OnTeacherModifySalaryChanged(CharacterEntity characterEntity, int old, int cur)
        {
            if(addSalary)
            {
                // e.g. 3000 to 3500 counts only when addSalary is true, and 3000 to 3000 counts in
                // neither mode.
                if(cur > old)
                {
                    AddOne();
                }
            }
            else
            {
                if(cur < old)
                {
                    AddOne();
                }
            }
        }
    }
}
