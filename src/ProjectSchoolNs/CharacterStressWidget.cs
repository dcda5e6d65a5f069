/*
 * Shows a character's work stress as a slider for its value plus a stage label, colour and icon.
 * SetData stores the character and calls Refresh, and Refresh can be called again later to update
 * the display from the same character.
 */
using Zennerix;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class CharacterStressWidget : UIInfoWidget<Character>
    {
        public TextMeshProUGUI PressureLevel;

        public SampleSlider PressureSlider;
        public Image StressIcon;

        public override void SetData(Character data)
        {
            base.SetData(data);
            Refresh();
        }

        public void Refresh()
        {
            // These defaults apply when the character has no WorkStress property: a value of 0 and
            // the VeryGood stage.
            float pressureValue = 0;
            WorkStressStageEnum stressStageEnum = WorkStressStageEnum.VeryGood;
            if (data.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress workstress))
            {
                pressureValue = workstress.Value;
                stressStageEnum = workstress.WorkStressStageEnum;
            }

            // The slider is optional; the label and icon are set without a check.
            if (PressureSlider)
            {
                PressureSlider.value = pressureValue;
            }

            // Each stage sets a localized label, a colour from the global palette and a stress
            // icon; a stage not listed leaves all three as they were.
            switch (stressStageEnum)
            {
                // VeryGood and Good differ only in label text; they share the same colour and icon
                // 00.
                case WorkStressStageEnum.VeryGood:
                    PressureLevel.text = Framework.I18nMgr.GetText("游刃有余");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                    break;
                case WorkStressStageEnum.Good:
                    PressureLevel.text = Framework.I18nMgr.GetText("轻松");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                    break;
                case WorkStressStageEnum.Normal:
                    PressureLevel.text = Framework.I18nMgr.GetText("一般");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_01");
                    break;
                // Bad is the only stage whose colour comes from an Image palette entry.
                case WorkStressStageEnum.Bad:
                    PressureLevel.text = Framework.I18nMgr.GetText("中度压力");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_02");
                    break;
                // Icons step from 00 to 04 as the stage worsens, with VeryBad using 03 and Crash
                // using 04.
                case WorkStressStageEnum.VeryBad:
                    PressureLevel.text = Framework.I18nMgr.GetText("重度压力");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_03");
                    break;
                case WorkStressStageEnum.Crash:
                    PressureLevel.text = Framework.I18nMgr.GetText("崩溃");
                    PressureLevel.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_04");
                    break;
                default:
                    break;
            }
        }
    }
}
