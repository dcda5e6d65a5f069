/*
 * Shows one staff ability for a job slot: its icon, its value and a tip. The value is colored as a
 * warning when it is below the slot's minimum.
 */
using FrameworkNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class JobSlotAbilityBlock
        : MonoBehaviour
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private TipsBlock tips;

        /// <summary>
        /// Text color captured in Awake; it is restored whenever a value meets its requirement
        /// after a warning color was applied.
        /// </summary>
        private Color defaultColor;

        private void Awake()
        {
            this.defaultColor = this.text.color;
        }

        public void SetData(JobSlot jobSlot, CharacterProfession job)
        {
            StaffAbilityType type = jobSlot.abilityType;
            this.SetData(type,
                job.GetAbilityValueFromType(type),
                jobSlot.minAbility
            );
        }

        public void SetData(StaffAbilityType type, float value, float requirement)
        {
            this.icon.sprite = SpriteTable.GetStaffAbilityIcon(type, SpriteTable.Size.small);
            this.text.text = CharacterProfession.AbilityValueToString(value);
            // Meeting the requirement exactly counts as passing; e.g. value 4 with minimum 5 shows
            // the warning tip and the bad key color.
            if (value >= requirement)
            {
                this.tips.OverrideTipsData = TextTable.StaffAbilityTypeDesDicText(type);
                this.text.color = this.defaultColor;
            }
            else
            {
                this.tips.OverrideTipsData = Framework.I18nMgr.GetText("该职员属性未达到岗位推荐值");
                this.text.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
    }
}
