/*
 * Displays the current temperature and weather icon. UpdateTemperature runs every frame but
 * rewrites the label only when the value at one-decimal precision changes. The icon is refreshed
 * on weather changes and at each game day start, with day or night art chosen by the hour.
 * Hovering builds a text tip that uses the same 10 and 30 degree thresholds as the label color.
 */
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.EnvironmentNs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class WeatherWidgetUI : MonoBehaviour
    {
        [SerializeField] TipsBlock iconTips;
        [SerializeField] TMP_Text tempture;
        [SerializeField] private Color lowColor;
        [SerializeField] private Color middleColor;
        [SerializeField] private Color highColor;
        [SerializeField] private Image watherIcon;

        /// <summary>
        /// Last shown temperature in tenths of a degree. 0 also means nothing shown yet, so a
        /// reading that truncates to 0 (strictly between -0.1 and 0.1) redraws every frame.
        /// </summary>
        private int lastTemperature;
        
        private void Awake()
        {
            iconTips.getTipsObject = GetTipsObject;
        }

        /// <summary>
        /// Picks the tip text by temperature: at or below 10 is checked first, then at or above 30,
        /// otherwise the mild text.
        /// </summary>
        private GameObject GetTipsObject()
        {
            GameObject tips;
            if (Module<TennkiModule>.Instance.Temperature <= 10)
            {
                var temperatureText = Framework.I18nMgr.GetText("寒冷");
                tips = TipsUtility.GetTextTips(temperatureText);
            }
            else if (Module<TennkiModule>.Instance.Temperature >= 30)
            {
                var temperatureText = Framework.I18nMgr.GetText("炎热");
                tips = TipsUtility.GetTextTips(temperatureText);
            }
            else
            {
                var temperatureText = Framework.I18nMgr.GetText("适宜");
                tips = TipsUtility.GetTextTips(temperatureText);
            }

            return tips;
        }

        private void OnEnable()
        {
            Module<TennkiModule>.Instance.OnWeaterChanged += UpdateWeather;
            Module<TimeModule>.Instance.OnGameDayStart += UpdateWeatherOnDayStart;
            UpdateTemperature(true);
        }

        private void OnDisable()
        {
            Module<TennkiModule>.Instance.OnWeaterChanged -= UpdateWeather;
            Module<TimeModule>.Instance.OnGameDayStart -= UpdateWeatherOnDayStart;
        }

        /// <summary>
        /// Catches and logs any exception so that it does not escape the day-start event
        /// invocation.
        /// </summary>
        private void UpdateWeatherOnDayStart(int i)
        {
            try
            {
                UpdateWeather();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void UpdateWeather()
        {
            if (Module<TennkiModule>.Instance == null)
            {
                return;
            }

            if (Module<TennkiModule>.Instance.Weater == null)
            {
                return;
            }

            if (Module<TimeModule>.Instance == null)
            {
                return;
            }

            var hour = Module<TimeModule>.Instance.TimePoint.Hour;
            // Hours 5 through 19 inclusive use the day icon; for example, hour 19 is day and hour
            // 20 is night.
            if (hour >= 5 && hour <= 19)
            {
                watherIcon.sprite = Module<TennkiModule>.Instance.Weater.dayIcon;
            }
            else
            {
                watherIcon.sprite = Module<TennkiModule>.Instance.Weater.nightIcon;
            }
        }

        private void Update()
        {
            UpdateTemperature(false);
        }

        private void UpdateTemperature(bool force)
        {
            if (Module<TennkiModule>.Instance == null)
            {
                return;
            }
            
            // The cast truncates toward zero: 23.47 becomes 234 and is shown as "23.4℃", and -3.26
            // becomes -32, shown as "-3.2℃".
            var tep = (int)(Module<TennkiModule>.Instance.Temperature * 10);
            // force bypasses the cache; OnEnable uses it to redraw after the widget was hidden.
            if (!force && tep == lastTemperature && lastTemperature != 0)
            {
                return;
            }
            
            lastTemperature = tep;
            tempture.text = $"{tep * 0.1f:#0.0}℃";
            tempture.color = Module<TennkiModule>.Instance.Temperature <= 10 ? lowColor : Module<TennkiModule>.Instance.Temperature >= 30 ? highColor : middleColor;
        }
    }
}
