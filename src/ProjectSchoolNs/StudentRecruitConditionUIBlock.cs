/*
 * Shows one recruit condition with its icon, its text, a toggle that is on while the condition
 * passes, and a warning icon. SetData sets the toggle and the warning icon from Check once. Update
 * then re-checks every frame but refreshes only the toggle, so the warning icon keeps its SetData
 * state.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class StudentRecruitConditionUIBlock : MonoBehaviour
    {
        public Image icon;

        public Image warningIcon;

        public TextMeshProUGUI nameTMP;

        public Toggle toggle;
        
        RecruitCondition condition;

        public void SetData(RecruitCondition condition)
        {
            this.condition = condition;

            icon.sprite = condition.GetIcon();
            nameTMP.text = condition.GetDetialText();
            gameObject.SetActive(true);
            toggle.isOn = condition.Check();
            warningIcon.gameObject.SetActive(!condition.Check());
        }

        private void Update()
        {
            // A block that never received SetData does nothing each frame.
            if(condition == null)
            {
                return;
            }
            toggle.isOn = condition.Check();
        }
    }
}
