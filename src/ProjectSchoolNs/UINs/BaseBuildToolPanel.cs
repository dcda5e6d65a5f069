/*
 * Base panel for build tools that caches every child Button, inactive ones included, on Awake;
 * subclasses call CheckDisaster, which disables all of them and returns true while an earthquake
 * is in progress.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class BaseBuildToolPanel : MonoBehaviour
    {
        public Button repairButton;
        public TextMeshProUGUI repairPriceText;
        Button[] buttons;

        protected virtual void Awake() => buttons = GetComponentsInChildren<Button>(true);

        protected bool CheckDisaster()
        {
            if (Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking)
            {
                foreach (var b in buttons) b.interactable = false;
                return true;
            }

            return false;
        }
    }
}
