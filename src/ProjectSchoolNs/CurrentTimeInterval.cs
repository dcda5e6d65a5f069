/*
 * Draws a horizontal strip of the school's time intervals around the current time of day, and
 * opens the timetable tab of the data panel when its button is clicked. While enabled it redraws
 * on every real-time second change, on a language change and after an archive loads. Each redraw
 * takes pooled TimeIntervalBlock elements through a scope and uses the first schedule track active
 * today. It lays out each clip that overlaps the window [DayTime - ViewRange.x, DayTime +
 * ViewRange.y] in proportion across RootRect.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.ScheduleSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Timeline;


namespace ProjectSchoolNs
{
    public class CurrentTimeInterval : MonoBehaviour
    {
        public RectTransform RootRect;
        public UnityEngine.UI.Button button;

        /// <summary>
        /// x is how far before the current DayTime the strip reaches and y how far after it; clip
        /// start and end are multiplied by 60 before they are compared with this window.
        /// </summary>
        public Vector2 ViewRange = new Vector2(20, 20);
        
        SimpleElementContainer<TimeIntervalBlock> elementContainer;
        /// <summary>
        /// Set at the start of each UpdateDisplay and disposed at its end; DrawClip takes its
        /// elements from the scope of the current pass.
        /// </summary>
        private SimpleElementContainer<TimeIntervalBlock>.InitElementScope scope;
        
        void Start()
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OpenDataPanel);
        }

        void OnEnable()
        {
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += InstanceOnOnArchiveLoaded;
            UpdateDisplay();
        }

        private void InstanceOnOnArchiveLoaded()
        {
            // An exception during the redraw after an archive load is logged and does not
            // propagate into the loading manager's event.
            try
            {
                UpdateDisplay();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        private  void I18nMgrOnOnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            UpdateDisplay();
        }

        void OnDisable()
        {
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= InstanceOnOnArchiveLoaded;
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;
            // Of the three unsubscriptions, only the TimeModule one is guarded against a missing
            // instance.
            if (Module<TimeModule>.Instance != null)
            {
                Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            }
        }

        private void OpenDataPanel()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.dataPanel);
            UI_Main.Instance.dataPanel.TabControl.SelectTab("时间表");
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            UpdateDisplay();
        }
        
        /// <summary>
        /// Factory used by the container: new blocks start hidden under this object, and DrawClip
        /// later moves them under RootRect and shows them.
        /// </summary>
        TimeIntervalBlock OnCreateElement()
        {
            TimeIntervalBlock one = ObjectTable.GetUIDataInstanceComponment<TimeIntervalBlock>("TimeIntervalBlock", UILayer.MiddleUI);
            one.gameObject.SetActive(false);
            one.transform.SetParent(transform, false);
            return one;
        }

        void UpdateDisplay()
        {
            //获取schedule
            elementContainer ??= new SimpleElementContainer<TimeIntervalBlock>(OnCreateElement);
            scope = elementContainer.InitVisibleElementByScope();
            int tick = Module<TimeModule>.Instance.DayTime;
            var day = Module<TimeModule>.Instance.Day;
            foreach (var scheduleTrackInstance in Module<SchoolTimeIntervalModule>.Instance.SchoolTimeIntervalScheduleInstance
                         .TrackInstances)
            {
                if (scheduleTrackInstance.TrackAsset is not ScheduleEventTrack scheduleEventTrack) continue;
                // DayActive is indexed by the current Day; the break means only the first track
                // that is a ScheduleEventTrack and active today gets drawn.
                if (!scheduleEventTrack.DayActive[day]) continue;
                Evaluate(scheduleTrackInstance, tick);
                break;
            }
            scope.Dispose();
        }

        private void Evaluate(ScheduleTrackInstance scheduleTrackInstance, int tick)
        {
            // x is the window start and y its end; for example, tick 500 with ViewRange (20, 20)
            // gives (480, 520).
            var start = new Vector2(tick - ViewRange.x, tick + ViewRange.y);
            foreach (var item in scheduleTrackInstance.TimelineClips)
            {
                Vector2 SE = new Vector2((float)item.start * 60f , (float)item.end * 60f);
                // These checks skip only clips that lie entirely before or entirely after the
                // window. A clip that straddles an edge is still drawn; for example, (470, 490)
                // against (480, 520) passes and its block reaches past the strip's left edge.
                if (SE.x < start.x && SE.y < start.x) continue;
                if (SE.x > start.y && SE.y > start.y) continue;
                DrawClip(RootRect.rect, item, start, SE);
            }
        }

        private void DrawClip(Rect rect, TimelineClip item, Vector2 ViewRange, Vector2 SE)
        {
            // The casts require every clip on the track to hold a ScheduleBlockEventAsset whose
            // EnterEvent is a SetSchoolTimeInterval.
            var asset = (ScheduleBlockEventAsset)item.asset;
            var one = scope.TakeOne();
            one.transform.SetParent(RootRect, false);
            one.gameObject.SetActive(true);
            var evt = (SetSchoolTimeInterval)asset.EnterEvent;
            one.Text.text = TextTable.GetSchoolTimeIntervalName(evt.schoolTimeInterval);
            one.BG.color = ColorPlatteUtil.GetTimeIntervalColor(evt.schoolTimeInterval);
            one.icon.sprite = SpriteTable.GetTimeIntervalIcon(evt.schoolTimeInterval);
            float width = rect.width;
            float start = SE.x;
            float end = SE.y;
            // Clip bounds become fractions of the window. With window (480, 520) and clip (490,
            // 510), start is 10/40 = 0.25 and end is 0.75. On a 200-wide rect, xMin moves right by
            // 50 and xMax moves left by 50, leaving a 100-wide block.
            start -= ViewRange.x;
            end -= ViewRange.x;
            float moveLength = ViewRange.y - ViewRange.x;
            start = start / moveLength;
            end = end / moveLength;
            rect = rect.AddXMin(width * start);
            rect = rect.SubXMax(width - width * end);
            // The block's local position is the min corner of the trimmed rect.
            one.GetComponent<RectTransform>().localPosition = rect.position;
            one.GetComponent<RectTransform>().sizeDelta = rect.size;
        }
    }
}
