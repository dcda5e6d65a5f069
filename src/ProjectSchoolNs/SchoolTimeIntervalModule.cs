using System;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using Zennerix.ScheduleSystem;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectSchoolNs
{

    public class SchoolTimeIntervalModule : Module<SchoolTimeIntervalModule>
    {
        public ScheduleInstance SchoolTimeIntervalScheduleInstance;
        public SchoolTimeInterval currentInterval;
        public int scheduleIndex;

        public event Action OnScheduleIndexChanged;


        public Action<SchoolTimeInterval, SchoolTimeInterval> OnIntervalChanged;

        protected override void OnLoad()
        {
            base.OnLoad();
            var config = FrameworkNs.Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            SchoolTimeIntervalScheduleInstance = new ScheduleInstance(config.SchoolTimeIntervalConfig);
        }


        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            Module<TimeModule>.Instance.OnTimeInited += InitSchedule;
        }

        private void InitSchedule()
        {
            try
            {
                // Replays the schedule's events up to the current day time so the period matches a
                // loaded or mid-day start.
                SchoolTimeIntervalScheduleInstance.ForeachEvent(Module<TimeModule>.Instance.DayTime,
                    InitCurrentInterval);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void InitCurrentInterval(ScheduleBlockEventAsset obj)
        {
            // Only SetSchoolTimeInterval enter events carry a period; other block events are
            // ignored.
            if (obj.EnterEvent is SetSchoolTimeInterval set)
            {
                SetCurrentInterval(set.schoolTimeInterval, set.index);
            }
        }

        private void OnGameDayStart(int day)
        {
            try
            {
                // Each new day resets to the pre-class period with index 0, firing change events
                // only if those values differ.
                SetCurrentInterval(SchoolTimeInterval.课前, 0);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            // Evaluated every real-time second; the schedule fires the enter events that move the
            // period forward.
            SchoolTimeIntervalScheduleInstance.EvaluateEvent(cur);
        }

        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
            Module<TimeModule>.Instance.OnTimeInited -= InitSchedule;
            base.OnStop();
        }

        public void SetCurrentInterval(SchoolTimeInterval schoolTimeInterval ,int index)
        {
            // Index and period are checked separately, so a new index within the same period fires
            // only OnScheduleIndexChanged.
            if (scheduleIndex != index) {
                scheduleIndex = index;
                OnScheduleIndexChanged?.Invoke();
            }
            if (schoolTimeInterval != currentInterval)
            {
                var last = currentInterval;
                currentInterval = schoolTimeInterval;
                // Listeners get the previous period first and then the new one.
                OnIntervalChanged?.Invoke(last, currentInterval);
            }
        }
    }
}
