/*
 * Hooks a UI toggle to an OnSelect callback, so that switching the toggle on, by the user or
 * through Select, runs the callback; switching it off runs nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class CultivationAbilityElement : MonoBehaviour
    {
        public Toggle Toggle;
        public TMP_Text UpTxt;
        public TMP_Text CurTxt;
        public GameObject finalArrow;
        public TMP_Text FinalUpTxt;
        public GameObject WarningGo;
        public GameObject UpAbilityGo;

        public Action OnSelect;
        public TextMeshProUGUI TypeText;
        public Image TypeIcon;

        private void Awake()
        {
            Toggle.onValueChanged.AddListener(this.ToggleEvent);
        }

        public void Select()
        {
            // Setting the toggle without notification keeps ToggleEvent from firing, so the direct
            // invoke below runs OnSelect exactly once.
            Toggle.SetIsOnWithoutNotify(true);
            OnSelect?.Invoke();
        }

        void ToggleEvent(bool isOn)
        {
            if (isOn)
            {
                OnSelect?.Invoke();

            }
        }
    }
}
