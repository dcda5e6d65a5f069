/*
 * Shows one recruit condition: SetData puts in its icon and tip text, and SetState shows the pass
 * icon and tints the button by whether the condition passes.
 */
using Zennerix.CharacterSystem;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class RecruitConditionBlock : MonoBehaviour
    {
        [SerializeField]
        Image icon;

        [SerializeField]
        TipsBlock tips;

        [SerializeField]
        GameObject passIcon;

        public void SetData(RecruitCondition condition)
        {
            if (condition == null)
            {
                return;
            }
            icon.sprite = condition.GetIcon();
            if (tips)
            {
                tips.OverrideTipsData = condition.GetDetialText();
            }
        }

        /// <summary>
        /// Expects a Button on the same object; ColorBlock is a struct, so the edited copy must be
        /// assigned back.
        /// </summary>
        public void SetState(bool pass)
        {
            passIcon.SetActive(pass);
            var button = gameObject.GetComponent<Button>();
            var colors = button.colors;
            colors.normalColor = pass ? ColorPlatteUtil.GlobalTable.ModuleBG : ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            button.colors = colors;
        }
    }
}
