/*
 * Fills a student's graduation card: the base card is filled first, then, for characters whose job
 * is a student, the class name and one of three outcomes are shown. A club recommendation takes
 * precedence and shows the recommended school. Otherwise a major progress of at least 0.6 shows
 * the graduation exam with the target major, and anything lower shows the failed outcome with no
 * school. Each outcome sets its own label, text colours and background colour from the global
 * palette.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    public class CharacterCard_Student_Graduation : CharacterCardV2
    {
        public TextMeshProUGUI classText;
        public TextMeshProUGUI typeText;
        public TextMeshProUGUI schoolText;
        public Image stateBG;
        
        public override void SetData(CharacterEntity data)
        {
            base.SetData(data);

            // Non-students keep only what the base card set; the graduation fields are left
            // untouched.
            if (data.Job is not Student student)
            {
                return;
            }
            icon.sprite = data.CharacterInfo.Icon;
            nameText.text = data.CharacterInfo.CharacterName;

            // The class field is written only when an owner class exists, so otherwise it keeps
            // whatever text it already held.
            if (student.OwnerClass)
            {
                classText.text = student.OwnerClass.GetName();                
            }

            if (student.clubMember != null
                && student.clubMember.TryGetRecommendSchool(out var recommendSchool,
                    out var level))
            {
                typeText.text = Framework.I18nMgr.GetText("社团保送");
                typeText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                schoolText.text = recommendSchool.nameI18n.GetText();
                schoolText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_awesomeColor;
                return;
            }

            // The threshold is inclusive: a progress of 0.6 takes the exam branch, while 0.59
            // falls to the failed branch.
            if (student.GetCurrentMajorProgress() >= 0.6f)
            {
                typeText.text = Framework.I18nMgr.GetText("毕业考试");
                typeText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                schoolText.text = student.TargetMajor.GetName();
                schoolText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
            }
            else
            {
                typeText.text = Framework.I18nMgr.GetText("落榜");
                schoolText.text = Framework.I18nMgr.GetText("无");
                schoolText.color = ColorHelper.ReplateA(
                    ColorPlatteUtil.GlobalTable.KeyColor_normal, 0.5f);
                typeText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            }
        }
    }
}
