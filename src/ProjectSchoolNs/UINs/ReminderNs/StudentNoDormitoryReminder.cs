/*
 * Shows, for the one gender set on this component, how many students the commuting submodule lists
 * without a dormitory bed, refreshing on each dormitory check event rather than in Check. Clicking
 * selects and focuses the first student of that gender who is not the current map selection.
 */
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class StudentNoDormitoryReminder : ReminderUIBase
    {
        public TextMeshProUGUI counter;
        public Sex gender;

        /// <summary>
        /// Gender-filtered count from the last Refresh; the tip text reads this cached value rather
        /// than the live list.
        /// </summary>
        private int count;

        public override void Awake()
        {
            base.Awake();
            Module<CharacterModule>.Instance.commutingSubModule.onCheckDormitory += Refresh;
        }

        private void OnDestroy()
        {
            Module<CharacterModule>.Instance.commutingSubModule.onCheckDormitory -= Refresh;
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            var str = "";
            switch (gender)
            {
                case Sex.male:
                    str = I18nMgr.GetFormartText("key男生没有床位", "有{0}个男生没有宿舍床位", count);
                    break;
                case Sex.female:
                    str = I18nMgr.GetFormartText("key女生没有床位", "有{0}个女生没有宿舍床位", count);
                    break;
                // Sex.other gives an empty tip string.
                case Sex.other:
                    str = "";
                    break;
            }

            return TipsUtility.GetTextTips(str);
        }

        public override void Check()
        {
        }

        public override void OnClick()
        {
            var current = Module<MapModule>.Instance.MapSelecterSubModule.selectTarget as CharacterEntity;

            // Skipping the current selection makes repeated clicks alternate between the first two
            // matching students instead of reselecting the same one.
            var student = Module<CharacterModule>.Instance.commutingSubModule.noDormitoryStudents.FirstOrDefault(c => c.CharacterInfo.Sex == gender
            && !ReferenceEquals(c, current));
            // When there is no other match, for example when the only such student is already
            // selected, nothing happens.
            if (student != null && !student.isDestroy)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(student);
                student.Focus();
            }
        }

        private void Refresh()
        {
            count = Module<CharacterModule>.Instance.commutingSubModule.noDormitoryStudents.Count(c => c.CharacterInfo.Sex == gender);
            counter.text = count.ToString();
            ShowReminder = count > 0;
        }
    }
}
