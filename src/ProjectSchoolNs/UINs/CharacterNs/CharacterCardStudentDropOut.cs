/*
 * Fills one card in the drop-out list for a student who has left the school. SetData writes the
 * name and the class the student was shown in, or a localized "no class" text. It gathers the
 * reasons that lowered the student's satisfaction, tints or swaps the portrait background by job
 * type, and shows the student source's site name with the penalty from its config.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;

    using FrameworkNs;
    using Framework = FrameworkNs.Framework;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class CharacterCardStudentDropOut : CharacterCardV2
    {
        [SerializeField]
        private TMP_Text characterNameTxt;
        [SerializeField] 
        private TMP_Text classNameTxt;
        [SerializeField]
        private TMP_Text dropoutReasonTxt;
        [SerializeField]
        private Image sexBG;
        [SerializeField]
        private TMP_Text studentSourcePunishmentTxt;
        [SerializeField]
        private TMP_Text studentSourcePunishmentCountTxt;
        public override void SetData(CharacterEntity character)
        {
            // The cast yields null for non-student jobs, but the penalty lines at the end read
            // student.studentSource unconditionally, so callers pass student characters.
            var student = character.Job as Student;
            curCharacter = character;
            characterNameTxt.text = character.Name;
            // The class comes from the drop-out view dictionary, not from the character's current
            // job, so the name shown is the class recorded for this drop-out view. A key mapped to
            // null is treated like a missing key.
            if (Module<CharacterModule>.Instance.StudentSubModule.DropOutStudentViewClassDict.TryGetValue(character, out var t) && t != null)
            {
                classNameTxt.text = t.GetName();
            }
            else
            {
                classNameTxt.text = Framework.I18nMgr.GetText("未安排班级", "未安排班级");
            }
            // A modifier counts as a reason only if its config exists and its modified value for
            // the stored level (Item1) is negative. For example, modifiers giving -5 and +3 add
            // just the first one's reason.
            List<string> removeReasons = new List<string>();
            foreach (var item in character.CharacterInfo.satisfactionModifyer)
            {
                if (Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(item.Key, out SatisfactionModifyerConfig config))
                {
                    var modifiedValue = config.GetmModifyValue(item.Value.Item1);
                    if (modifiedValue < 0)
                    {
                        removeReasons.Add(config.GetReason(item.Value.Item1));
                    }
                }
            }
            icon.sprite = character.CharacterInfo.Icon;
            // Without braces the whole switch is guarded, so cards whose prefab has no sexBG skip
            // the background entirely. Students get a grade colour, teachers and presidents get a
            // sprite, and other job types are left unchanged.
            if(sexBG != null)
            switch (character.Job.JobType)
            {
                case CharacterJobType.student: 
                    sexBG.color = ColorPlatteUtil.GetGradeColor(((Student) curCharacter.Job).Level);
                    break;
                case CharacterJobType.teacher:
                case CharacterJobType.president:
                    sexBG.sprite = character.Job.portraitBG;
                    break;
            }

            // An empty reason list yields an empty string, leaving the reason text blank.
            dropoutReasonTxt.text = string.Join(", ", removeReasons);

            // The config value is negated before formatting, so the penalty is shown as a positive
            // number without a sign.
            int penalty = Helpers2.Extensions.PercentNoSignInt(-student.studentSource.config.quitSchoolStakePunishment);

            studentSourcePunishmentTxt.text = student.studentSource.config.siteNameI18n.GetText() ?? "";
            
            studentSourcePunishmentCountTxt.text = $"{penalty}";
        }
    }
}
