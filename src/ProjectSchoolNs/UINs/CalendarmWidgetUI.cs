/*
 * Shows the current year, day and season (label, tooltip text and icon) from the time module.
 * OnEnable subscribes to month changes, time initialisation and language changes, and each of
 * these runs Refresh, which rebuilds the month visuals and force-writes all labels. Update polls
 * every frame and rewrites the year or day label only when that value has changed. The last*
 * fields are the cache that decides this, and -1 means nothing has been written yet.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.TimeNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs.LocalizationNs;

namespace ProjectSchoolNs.UINs
{
    public class CalendarmWidgetUI : MonoBehaviour
    {
        [SerializeField] private TipsBlock iconTips;
        [SerializeField] private TextMeshProUGUI season;
        [SerializeField] private TextMeshProUGUI year;
        [SerializeField] private TextMeshProUGUI day;
        [SerializeField] private Image seasonIcon;

        /// <summary>
        /// Starting at -1 makes the first RefreshTime write the labels. The `&lt;= 0` checks also
        /// keep rewriting while a cached value is non-positive.
        /// </summary>
        private int lastYear = -1;
        private int lastMonth = -1;
        private int lastDay = -1;

        void OnEnable()
        {
            Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnMonthChanged);
            // Redraws once the time module reports it is initialised, not only on later month
            // changes.
            Module<TimeModule>.Instance.OnTimeInited += Refresh;
            Framework.I18nMgr.OnLanguageChanged += I18nMgr_OnLanguageChanged;
            // Draws immediately so an enabled widget shows current data without waiting for an
            // event.
            Refresh();
        }

        void OnDisable()
        {
            Module<TimeModule>.Instance.OnTimeInited -= Refresh;
            Module<TimeModule>.Instance.OnMonthChanged.RemoveListener(OnMonthChanged);
            Framework.I18nMgr.OnLanguageChanged -= I18nMgr_OnLanguageChanged;
        }

        private void OnMonthChanged(int pre, int cur)
        {
            this.Refresh();
        }

        private void I18nMgr_OnLanguageChanged(Language language)
        {
            this.Refresh();
        }

        void Update()
        {
            RefreshTime(false);
        }

        void Refresh()
        {
            RefreshMonth();
            RefreshTime(true);
        }


        void RefreshTime(bool force)
        {
            var time = Module<TimeModule>.Instance.TimePoint;

            // Forced writes matter after a language change, because the localized year and day
            // suffixes must be fetched again even when the numbers are unchanged.
            if ((lastYear != time.Year || lastYear <= 0) || force)
            {
                lastYear = time.Year;
                year.text = time.Year.ToString() + Framework.I18nMgr.GetText("年");
            }

            // The month is cached but no label is written here. The month visuals come only from
            // RefreshMonth.
            if ((lastMonth != time.Month || lastMonth <= 0) || force)
            {
                lastMonth = time.Month;
            }

            if ((lastDay != time.Day || lastDay <= 0) || force)
            {
                lastDay = time.Day;
                day.text = time.Day.ToString() + Framework.I18nMgr.GetText("日");
            }
        }

        void RefreshMonth()
        {
            try
            {
                var month = Module<TimeModule>.Instance.TimePoint.Month;
                // One season string, looked up from the month, feeds both the tooltip override and
                // the season label.
                iconTips.OverrideTipsData = TextTable.GetSeasonShortText(month);
                this.season.text = TextTable.GetSeasonShortText(month);
                this.seasonIcon.sprite = SpriteTable.GetMonthSprite(Module<TimeModule>.Instance.Month);
            }
            catch (Exception e)
            {
                // Logging instead of rethrowing lets Refresh still go on to RefreshTime when a
                // table lookup fails.
                Debug.LogException(e);
            }
        }
    }
}
