/*
 * A subject row warning of too few knowledge points in one category. Init sets its icon and
 * localized label and leaves it hidden for the caller to show, and SetState switches the state
 * icon and background between the satisfied and unsatisfied looks.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SubjectKnowledgeStateBlock : MonoBehaviour
    {
        public UnityEngine.UI.Image subjectIcon;
        public TMP_Text subjectName;
        public UnityEngine.UI.Image stateIcon;
        public UnityEngine.UI.Image stateBG;

        public void Init(CategoryType category, bool current)
        {
            subjectIcon.sprite = SpriteTable.GetCatgoryIcon(category, SpriteTable.Size.small);
            subjectName.text = Framework.I18nMgr.GetFormartText("x学识点获取不足", "{0}学识点获取不足", TextTable.GlobalTable.CategoryDicI18n[category].GetText());
            // Starts hidden with no state icon; LittleGreenStudentTips turns it on for unmet
            // requirements.
            gameObject.SetActive(false);
            stateIcon.gameObject.SetActive(false);
            // stateBG is optional and is checked before each use.
            if (stateBG)
            {
                stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            }
        }

        private void SetState(bool satisfied)
        {
            // Satisfied shows the yes sprite in good colors; otherwise the no sprite with the
            // not-good background.
            if (satisfied)
            {
                stateIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.bigYes;
                stateIcon.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                if (stateBG)
                {
                    stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;
                }
            }
            else
            {
                stateIcon.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.bigNo;
                stateIcon.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                if (stateBG)
                {
                    stateBG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_notgoodColor;
                }
            }
        }
    }
}
