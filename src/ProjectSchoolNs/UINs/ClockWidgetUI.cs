/*
 * Shows game time as HH:MM text and as three rotating pointer images. Update redraws the text only
 * when the hour or minute changes, and turns the pointers every frame from the time module's
 * normalizedTime. A language change forces a text rewrite. The optional clock button clears the UI
 * state stack and opens the data panel on its timetable tab.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClockWidgetUI : MonoBehaviour
    {
        [SerializeField] private Button clockBtn;
        [SerializeField] private Image timePointer1;
        [SerializeField] private Image timePointer2;
        [SerializeField] private Image timePointer3;
        [SerializeField] private TextMeshProUGUI timeShower;

        /// <summary>
        /// -1 means nothing has been shown yet. UpdateTime treats lastHour &lt; 0 as needing a
        /// write.
        /// </summary>
        private int lastHour = -1;
        private int lastMinute = -1;

        void Awake()
        {
            if (clockBtn != null)
            {
                // The button is optional, so the listener is only added when one is assigned.
                this.clockBtn.onClick.AddListener(this.OnClickClock);
            }
        }

        void OnEnable()
        {
            Framework.I18nMgr.OnLanguageChanged += I18nMgr_OnLanguageChanged;
        }

        void OnDisable()
        {
            Framework.I18nMgr.OnLanguageChanged -= I18nMgr_OnLanguageChanged;
        }

        private void I18nMgr_OnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            this.UpdateTime(true);
        }

        void OnClickClock()
        {
            // Popping all states first leaves the data panel as the only pushed state.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
            UI_Main.Instance.dataPanel.TabControl.SelectTab("时间表");
        }

        void Update()
        {
            this.UpdateTime();
            this.UpdateTimePointer();
        }

        private void UpdateTimePointer()
        {
            if (Module<TimeModule>.Instance == null)
            {
                return;
            }

            // Doubling means pointer1 turns twice while normalizedTime goes from 0 to 1, pointer2
            // turns 12 times as fast and pointer3 720 times as fast. Negative Z angles turn
            // clockwise. Example: normalizedTime 0.25 gives 0.5, so pointer1 is at -180° and
            // pointer2 at -2160°, which is six full turns and back to the top.
            var normalizedTime = Module<TimeModule>.Instance.normalizedTime * 2;
            this.timePointer1.rectTransform.rotation = Quaternion.Euler(0, 0, normalizedTime * -360);
            this.timePointer2.rectTransform.rotation = Quaternion.Euler(0, 0, normalizedTime * -360 * 12);
            this.timePointer3.rectTransform.rotation = Quaternion.Euler(0, 0, normalizedTime * -360 * 12 * 60);
        }

        private void UpdateTime(bool force = false)
        {
            if (Module<TimeModule>.Instance == null)
            {
                return;
            }

            var time = Module<TimeModule>.Instance.TimePoint;
            // Skips the write when the minute is unchanged and text was already shown, unless
            // forced by a language change.
            if ((time.Hour == lastHour && time.Minute == lastMinute && lastHour >= 0) && !force)
            {
                return;
            }

            lastHour = time.Hour;
            lastMinute = time.Minute;
            // The "00" format pads single digits, so hour 7 and minute 5 show as "07:05".
            timeShower.text = time.Hour.ToString("00") + ":" + time.Minute.ToString("00");
        }
    }
}
