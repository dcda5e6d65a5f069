/*
 * Drives a clickable banner for an earthquake: it writes a localised, magnitude-styled message
 * and, when pressed, asks the disaster module's earthquake part to focus the view. The magnitude
 * gets one of three rich-text styles with sizes 22, 24 and 26, split at 4 and 6.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.LiveNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class EarthquakeWarning : MonoBehaviour
    {
        public TextMeshProUGUI magnitudeText;
        private Button btn;

        private void Awake()
        {
            // Needs a Button on the same GameObject; Awake has nothing else to attach the click
            // handler to.
            btn = GetComponent<Button>();
            btn.onClick.AddListener(OnClickFocus);
        }

        private void OnClickFocus()
        {
            Module<DisasterModule>.Instance.EarthquakeModule.Focus();
        }

        public void SetData(float magnitude)
        {
            // Bounds are inclusive on the upper side: 4.0 takes the first style, 6.0 the second,
            // 6.01 the third; NaN fails both comparisons and takes the third. Values print with
            // one decimal.
            if (magnitude <= 4f)
            {
                magnitudeText.text = Framework.I18nMgr.GetFormartText("正在发生N级地震", "正在发生{0}级地震", string.Format("<color=#00FF96><size=22>{0:0.0}</size></color>", magnitude));
            }
            else if (magnitude <= 6f && magnitude > 4f)
            {
                magnitudeText.text = Framework.I18nMgr.GetFormartText("正在发生N级地震", "正在发生{0}级地震", string.Format("<color=#FFC800><size=24>{0:0.0}</size></color>", magnitude));
            }
            else
            {
                magnitudeText.text = Framework.I18nMgr.GetFormartText("正在发生N级地震", "正在发生{0}级地震", string.Format("<color=#FF0064><size=26>{0:0.0}</size></color>", magnitude));
            }
        }

        public void SetData(float magnitude, float time)
        {
            // Uses the same three tiers as the other overload but a different text key for an
            // upcoming quake; the time argument is not read.
            var lv = magnitude <= 4f ? string.Format("<color=#00FF96><size=22>{0:0.0}</size></color>", magnitude) :
                magnitude <= 6f ? string.Format("<color=#FFC800><size=24>{0:0.0}</size></color>", magnitude) : string.Format("<color=#FF0064><size=26>{0:0.0}</size></color>", magnitude);
            magnitudeText.text = Framework.I18nMgr.GetFormartText("key地震预计", "即将发生{0}级地震", lv);
        }
    }
}
