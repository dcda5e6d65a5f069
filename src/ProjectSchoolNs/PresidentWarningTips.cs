/*
 * Shows the president's work stress as a slider, percentage text, stage icon and up/down markers.
 * SetData stores the character and refreshes once. Update then refreshes every frame, reading the
 * WorkStress property each time, so SetData must run before the first Update.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using TweenPlayer = UnityExtensions.Tween.TweenPlayer;

namespace ProjectSchoolNs
{
    public class PresidentWarningTips : MonoBehaviour
    {
        private CharacterEntity president;

        public SampleSlider StressSlider;
        public TMPro.TextMeshProUGUI SliderValue;

        public Image StressIcon;

        public TweenPlayer tween;

        public GameObject setUp;
        public GameObject setDown;

        public void SetData(CharacterEntity president)
        {
            this.president = president;
            RefreshStress();
        }

        private void Update()
        {
            RefreshStress();
        }

        void RefreshStress()
        {
            WorkStress stress = president.GetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress, true);

            StressSlider.value = stress.Value;
            // The value is treated as a 0–1 fraction and rounded by the "0" format, so 0.456 is
            // shown as "46%".
            SliderValue.text = (100 * stress.Value).ToString("0") + "%";
            // Each stage picks its icon sprite, and VeryGood and Good share the first one. In
            // every listed case the tween is disabled and reset to its start.
            switch (stress.WorkStressStageEnum)
            {
                case WorkStressStageEnum.VeryGood:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
                case WorkStressStageEnum.Good:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_00");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
                case WorkStressStageEnum.Normal:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_01");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
                case WorkStressStageEnum.Bad:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_02");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
                case WorkStressStageEnum.VeryBad:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_03");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
                case WorkStressStageEnum.Crash:
                    StressIcon.sprite = SpriteTable.GetSprite("I_icon_stress_04");
                    tween.enabled = false;
                    tween.normalizedTime = 0;
                    break;
            }

            // The markers are hidden at either end of the range (0 or 1) or when valueUp is 0.
            // Otherwise a valueUp of 1 shows the up marker and -1 shows the down marker, and any
            // other valueUp leaves both as they were.
            if (stress.Value == 0 || stress.Value == 1 || stress.valueUp == 0)
            {
                setUp.SetActive(false);
                setDown.SetActive(false);
            }
            else if (stress.valueUp == 1)
            {
                setUp.SetActive(true);
                setDown.SetActive(false);
            }
            else if (stress.valueUp == -1)
            {
                setUp.SetActive(false);
                setDown.SetActive(true);
            }
        }
    }
}
