/*
 * Shows a semester stage as a mission block with a countdown to the stage's end day. SetData
 * stores the stage as the block's mission, starts the enable tween and adds the shown condition
 * rows, choosing a progress or a default stage row for each. While the block is enabled, it
 * listens to the time module's hour change and recomputes the countdown each game hour.
 */
using System;
using FrameworkNs;
using Fenbemex;
using Zennerix;
using Zennerix.MissionSystem;
using Zennerix.SemesterSystem;
using MissionSystem;
using ProjectSchoolNs.TimeNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace MissionSystem
{
    public class StageUIBlock : MissionUIBlock
    {
        public TMPro.TextMeshProUGUI countDownCounter;
        public Image TimeFill;
        public GameObject Tips;

        public void SetData(SemesterStage stage)
        {
            // The stage is stored as the block's mission; RefreshTime reads it back through a
            // cast.
            current = stage;
            missionTitle.text =stage.GetMissionName();

            current = stage;
            EnableTween.SetForwardDirectionAndEnabled();
            RefreshTime();
            AddShownConditions();
        }

        private void OnEnable()
        {
            // Paired with OnDisable, so a hidden block does not react to hour changes.
            Module<TimeModule>.Instance.OnHourChanged.AddListener(OnHourChanged);
        }

        private void OnHourChanged(int pre, int cur)
        {
            RefreshTime();
        }

        private void OnDisable()
        {
            Module<TimeModule>.Instance.OnHourChanged.RemoveListener(OnHourChanged);
        }

        public void RefreshTime()
        {
            var _value = (SemesterStage)current;
            if (_value == null)
            {
                return;
            }

            GameTimePoint now = Module<TimeModule>.Instance.TimePoint;
            // Minutes and seconds are zeroed, so the span counts whole hours from the current
            // hour.
            var nowDateTime = new GameDateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            // The end is day stageEndTime, counted from January 1 of the current year.
            var endDataTime = new GameDateTime(now.Year, 1, 1).AddDays(_value.stageEndTime);
            var timeSpan = endDataTime - nowDateTime;
            int dw = timeSpan.Days;
            // Within the last day the counter shows hours and the clock drains; otherwise it shows
            // days plus one, with a full clock.
            if (dw == 0)
            {
                var hours = timeSpan.Hours;
                // Uses the remaining hours of the span, as seconds, against the maximum simulated
                // seconds, clamped to [0, 1], so the clock empties as the last day runs out.
                var fillValue = Mathf.Clamp01((float)(timeSpan.Hours * 3600 + timeSpan.Seconds) / Module<TimeModule>.Instance.SimulationSecondRange.y);
                countDownCounter.text = string.Format("{0}<size=8>小时</size>", hours);
                TimeFill.fillAmount = fillValue;
                // Tips appear when three or fewer hours are left; only the days branch hides them
                // again.
                if (hours <= 3)
                {
                    Tips.SetActive(true);
                }
            }
            else
            {
                // Example: 2 days and 5 hours left shows 3 days.
                countDownCounter.text = string.Format("{0}<size=8>天</size>", dw + 1);
                TimeFill.fillAmount = 1;
                Tips.SetActive(false);
            }
        }

        public override void AddCondition(ConditionNode condition)
        {
            if (condition.GetType() == typeof(Zennerix.MissionSystem.MissionCondition_HideBlock))
            {
                return;
            }

            if (!ConditionLinker.ContainsKey(condition))
            {
                // The stage reward's useProgress picks the prefab. Both kinds of row are
                // registered in ConditionLinker, but unlike the base no add event is dispatched.
                if (condition.stageReward.useProgress)
                {
                    var value = UnityEngine.Object.Instantiate<GameObject>(ObjectTable.GetUIData("StageCondition_Progress"));
                    value.GetComponent<MissionConditionUIBlock>().SetData(condition);
                    value.transform.SetParent(ConditionRoot, false);
                    ConditionLinker.Add(condition, value.GetComponent<MissionConditionUIBlock>());
                }
                else
                {
                    var value = UnityEngine.Object.Instantiate<GameObject>(ObjectTable.GetUIData("StageCondition_Default"));
                    value.GetComponent<MissionConditionUIBlock>().SetData(condition);
                    value.transform.SetParent(ConditionRoot, false);
                    ConditionLinker.Add(condition, value.GetComponent<MissionConditionUIBlock>());
                }
            }
        }
    }
}
