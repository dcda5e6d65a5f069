/*
 * Shows one row for a power-addition condition: its icon, its text and its signed bonus percent.
 * When a member is given, the row also shows whether that member meets the condition. A met
 * condition shows a checked mark, a full progress bar and the good colour, and records the bonus
 * in add. An unmet condition shows an unchecked mark, an empty bar, the bad colour and an add of
 * 0. Without a member the checkmark is hidden and add holds the full bonus. A null condition shows
 * a placeholder message.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClubPositionConditionElementCell : MonoBehaviour
    {
        public Toggle             Checkmark;
        public Image              icon;
        public SampleSlider       progress;
        public TextMeshProUGUI    message;
        public TextMeshProUGUI    RequirementCount;

        /// <summary>
        /// Last non-null condition shown. A null call leaves it unchanged.
        /// </summary>
        public PowerAddtionCondition data;
        /// <summary>
        /// Bonus that currently applies. For example, with an Addition of 0.1 it is 0.1 when the
        /// member meets the condition and 0 when not.
        /// </summary>
        public float @add;
        public void SetData(PowerAddtionCondition variable, ProjectSchoolNs.CharacterNs.Character member = null)
        {
            if (variable == null)
            {
                // Placeholder path. It also leaves the checkmark state, data and add from any
                // earlier call.
                icon.enabled = false;
                icon.gameObject.SetActive(false);
                progress.value = 0;
                message.text = Framework.I18nMgr.GetText("无效果加成");
                RequirementCount.text = "";
                return;
            }

            icon.enabled = true;
            icon.gameObject.SetActive(true);
            data = variable;
            icon.sprite = variable.GetIcon();

            if (member != null)
            {
                var isSatisfied = variable.CheckCondition(member);
                Checkmark.gameObject.SetActive(true);
                Checkmark.isOn = isSatisfied; 
                add = isSatisfied ? variable.Addition : 0;
                progress.value = isSatisfied ? 1 : 0;
                RequirementCount.color = isSatisfied ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
            else
            {
                Checkmark.gameObject.SetActive(false);
                add = variable.Addition;
            }
            
            message.text = variable.GetText();
            // Always shows the condition's full Addition, even when the member fails it. Only the
            // colour set above shows the difference.
            RequirementCount.text = TextUtil.SignedPercent(variable.Addition);
            variable.GetText();
        }
        
    }
}
