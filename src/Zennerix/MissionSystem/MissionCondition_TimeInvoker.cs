/*
 * Advances a mission step on a calendar or clock event picked by checkType: a game day starting or
 * ending, a given time of day, or a month or year change. OnStart attaches one handler for the
 * chosen type and checks once, and OnEnd detaches the same one. checkType must therefore stay
 * fixed while the node runs. Every handler funnels into IncrementAndCheck.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using System;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_TimeInvoker : ConditionNode
    {
        public enum CheckType
        {
            OnDayStart,
            OnDayEnd,
            OnDayTime,
            OnWeekEnd,
            OnMonthEnd,
            OnYearEnd
        }

        /// <summary>
        /// Defaults to waiting for the next day start.
        /// </summary>
        public CheckType checkType=CheckType.OnDayStart;
        // 如果是方式3，多少秒
        public int DayTime = 0;
        public override bool ShowProgressText => false;

        /// <summary>
        /// Only the OnDayEnd case reads this text; the other cases use fixed localization keys.
        /// </summary>
        public I18nText MissionTextI18n;

        protected override string OnGetMissionText()
        {
            // Stays "Null" when checkType matches no case.
            string missionText="Null";

            switch (checkType)
            {
                case CheckType.OnDayStart:
                    missionText = FrameworkNs.Framework.I18nMgr.GetText("等待新的一天开始");
                    break;
                case CheckType.OnDayEnd:
                    missionText = MissionTextI18n.GetText();
                    break;
                case CheckType.OnDayTime:
                    // The raw DayTime number is appended to the localized prefix; for example,
                    // DayTime 300 gives the prefix followed by 300.
                    missionText = FrameworkNs.Framework.I18nMgr.GetText("等待至") + DayTime.ToString();
                    break;
                case CheckType.OnWeekEnd:
                    missionText = FrameworkNs.Framework.I18nMgr.GetText("等待至这周结束");
                    break;
                case CheckType.OnMonthEnd:
                    missionText = FrameworkNs.Framework.I18nMgr.GetText("等待至这个月结束");
                    break;
                case CheckType.OnYearEnd:
                    missionText = FrameworkNs.Framework.I18nMgr.GetText("等待至今年结束");
                    break;
            }

            return missionText;
        }
        protected override void OnStart()
        {
            base.OnStart();
            switch(checkType)
            {
                case CheckType.OnDayStart:
                    Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
                    break;
                case CheckType.OnDayEnd:
                    Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
                    break;
                case CheckType.OnDayTime:
                    // OnDayTime listens on every real-time second and filters the ticks in
                    // OnSecondChanged.
                    Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnSecondChanged);
                    break;
                case CheckType.OnWeekEnd:
                    Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnMonthChanged);
                    break;
                case CheckType.OnMonthEnd:
                    Module<TimeModule>.Instance.OnMonthChanged.AddListener(OnMonthChanged);
                    break;
                case CheckType.OnYearEnd:
                    Module<TimeModule>.Instance.OnYearChanged.AddListener(OnYearChanged);
                    break;
            }

            // Evaluates the condition immediately instead of waiting for the first event.
            CheckCondition();
        }
        protected override void OnEnd()
        {
            base.OnEnd();
            switch(checkType)
            {
                case CheckType.OnDayStart:
                    Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
                    break;
                case CheckType.OnDayEnd:
                    Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
                    break;
                case CheckType.OnDayTime:
                    Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnSecondChanged);
                    break;
                case CheckType.OnWeekEnd:
                    Module<TimeModule>.Instance.OnMonthChanged.RemoveListener(OnMonthChanged);
                    break;
                case CheckType.OnMonthEnd:
                    Module<TimeModule>.Instance.OnMonthChanged.RemoveListener(OnMonthChanged);
                    break;
                case CheckType.OnYearEnd:
                    Module<TimeModule>.Instance.OnYearChanged.RemoveListener(OnYearChanged);
                    break;
            }
        }

        private void OnYearChanged(int pre, int cur)
        {
            IncrementAndCheck();
        }

        private void OnMonthChanged(int pre, int cur)
        {
            IncrementAndCheck();
        }

        private void OnSecondChanged(int pre, int cur)
        {
            // Increments only on a tick where the module's DayTime equals the configured DayTime.
            // For example, with DayTime 300 it acts when the clock reads 300 and ignores every
            // other tick, so a tick that jumps past 300 never matches.
            if(Module<TimeModule>.Instance.DayTime != DayTime)
                return;
            IncrementAndCheck();
        }

        private void OnGameDayEnd(int day)
        {
            IncrementAndCheck();
        }

        private void OnGameDayStart(int day)
        {
            // The try/catch keeps an exception from IncrementAndCheck inside this handler and logs
            // it, instead of letting it escape into the day-start event.
            try
            {
                IncrementAndCheck();
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
