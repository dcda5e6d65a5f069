/*
 * Base class for mission conditions: a counter CurrentValue compared with TargetValue, active
 * between StartCondition and EndCondition. Subclasses set up in OnStart and then either recompute
 * in OnCheckCondition or count with IncrementAndCheck. Every flip of the satisfied state raises
 * OnValueChanged and calls OnConditionChanged on each ConditionGroupNode wired to the
 * conditionGroup input. Progress, mission text and a milestone-based stage reward all come from
 * the same counter. Saved state holds the counter, the satisfied flag and whether the condition
 * was running; a reload restarts running conditions before putting the counter back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using Zennerix.SemesterSystem;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 任务条件节点：由连接它的条件组启用（OnStart）和停用（OnEnd），
    /// 子类在 OnCheckCondition 中更新 CurrentValue，达到 TargetValue 即为满足
    /// </summary>
    public class ConditionNode : MissionGraphNode
    {
        /// <summary>
        /// 阶段条件的奖励结果
        /// </summary>
        public struct ConditionReward
        {
            /// <summary>
            /// money and reputation hold the final amounts; the base fields keep the defaults as
            /// they were before milestones and clamping.
            /// </summary>
            public int money;
            public int baseMoney;
            public int reputation;
            public int baseReputation;
        }

        [Input(ShowBackingValue.Never, ConnectionType.Multiple)]
        public MissionActionLink conditionGroup;

        /// <summary>
        /// 目标值
        /// </summary>
        public int TargetValue = 1;

        /// <summary>
        /// 学期阶段条件的奖励配置
        /// </summary>
        public StageRewardConfig stageReward;

        private int currentValue;
        private bool isRunning;
        /// <summary>
        /// Set only while a loaded condition restarts, this flag keeps CheckIsCompleted silent.
        /// </summary>
        private bool isRestarting;

        /// <summary>
        /// 当前值，变化时派发 OnProgressChanged
        /// </summary>
        public int CurrentValue
        {
            get => currentValue;
            set
            {
                // Setting an equal value raises no OnProgressChanged.
                if (currentValue == value)
                {
                    return;
                }

                currentValue = value;
                OnProgressChanged?.Invoke();
            }
        }

        public bool IsTrue { get; private set; }

        /// <summary>
        /// 界面每帧刷新文本和状态
        /// </summary>
        public bool KeepUpdate { get; set; }

        /// <summary>
        /// 界面按 CurrentValue/TargetValue 显示进度
        /// </summary>
        public bool UseProgress { get; set; }

        /// <summary>
        /// 满足状态变化
        /// </summary>
        public event Action OnValueChanged;

        /// <summary>
        /// 当前值变化
        /// </summary>
        public event Action OnProgressChanged;

        /// <summary>
        /// 任务文本后面是否带 (当前/目标)
        /// </summary>
        public virtual bool ShowProgressText => true;

        public static string FormartProgress(int current, int target)
        {
            // For example, 3 and 5 give (3/5).
            return "(" + current + "/" + target + ")";
        }

        public string GetMissionText(bool withProgress)
        {
            // A null text from a subclass becomes empty, so the progress suffix alone may remain.
            var text = OnGetMissionText() ?? string.Empty;
            if (withProgress && ShowProgressText)
            {
                text += FormartProgress(CurrentValue, TargetValue);
            }

            return text;
        }

        protected virtual string OnGetMissionText()
        {
            return string.Empty;
        }

        /// <summary>
        /// 点击条件时引导玩家去完成它
        /// </summary>
        public void Trace()
        {
            OnTrace();
        }

        protected virtual void OnTrace()
        {
        }

        public void StartCondition()
        {
            // Repeated starts are ignored, so a condition wired to two groups starts once.
            if (isRunning)
            {
                return;
            }

            isRunning = true;
            OnStart();
            // 目标值在 OnStart 中才设置：通知启动前建好的界面行刷新（阶段栏在任务打开时先于条件启动建好）
            OnProgressChanged?.Invoke();
            // Checks at once so a condition already met at start flips to true and tells its
            // groups.
            CheckIsCompleted();
        }

        public void EndCondition()
        {
            // Ending only calls OnEnd on a running condition; IsTrue and the counter keep their
            // values.
            if (!isRunning)
            {
                return;
            }

            isRunning = false;
            OnEnd();
        }

        /// <summary>
        /// 子类主动结束条件（同 EndCondition）
        /// </summary>
        protected void End()
        {
            // Subclasses call this to stop on their own; the group still sees the last IsTrue.
            EndCondition();
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnEnd()
        {
        }

        /// <summary>
        /// 重新计算当前值并判断是否满足
        /// </summary>
        public void CheckCondition()
        {
            // The subclass recomputes first, then the shared check compares the result with the
            // target.
            OnCheckCondition();
            CheckIsCompleted();
        }

        protected virtual void OnCheckCondition()
        {
        }

        /// <summary>
        /// 判断是否满足，变化时通知界面和所在的条件组
        /// </summary>
        protected void CheckIsCompleted()
        {
            var isTrue = CheckIsTrue();
            // Nothing is reported during a restart after load or when the state did not flip, so
            // groups hear only real transitions.
            if (isRestarting || isTrue == IsTrue)
            {
                return;
            }

            IsTrue = isTrue;
            OnValueChanged?.Invoke();
            // Groups are found through the input port's connections at this moment, not through
            // stored references.
            var port = GetInputPort(nameof(conditionGroup));
            if (port == null)
            {
                return;
            }

            foreach (var connection in port.GetConnections())
            {
                if (connection.node is ConditionGroupNode group)
                {
                    group.OnConditionChanged();
                }
            }
        }

        /// <summary>
        /// 计数加一，再判断是否满足（计数类条件每发生一次调用一次）
        /// </summary>
        protected void IncrementAndCheck()
        {
            // Going through the property makes OnProgressChanged fire before the satisfied check.
            CurrentValue++;
            CheckIsCompleted();
        }

        public virtual bool CheckIsTrue()
        {
            return CurrentValue >= TargetValue;
        }

        public virtual float GetProgress()
        {
            // With no positive target the fraction has no meaning, so progress is all or nothing
            // according to IsTrue.
            if (TargetValue <= 0)
            {
                return IsTrue ? 1 : 0;
            }

            // For example, 3 of 4 gives 0.75, and an overshoot such as 6 of 4 stays at 1.
            return Mathf.Clamp01((float)CurrentValue / TargetValue);
        }

        public virtual Vector2Int GetMinMaxProgress()
        {
            return new Vector2Int(CurrentValue, TargetValue);
        }

        /// <summary>
        /// 按进度算奖励：默认值为基础，开启进度奖励时取已越过的最高里程碑，再限制在上下限内
        /// </summary>
        public ConditionReward CalculateCiditionReward()
        {
            var progress = GetProgress();
            var result = new ConditionReward
            {
                baseMoney = stageReward.DefaultStageRewardMilestone_money.money,
                baseReputation = stageReward.DefaultStageRewardMilestone_reputation.reputation,
            };
            result.money = result.baseMoney;
            result.reputation = result.baseReputation;
            if (stageReward.useProgress)
            {
                // Takes the highest milestone strictly below the current progress, whatever the
                // list order. With milestones at 0.5 and 0.8 paying 100 and 200, progress 0.9
                // gives 200, exactly 0.8 gives 100, and below 0.5 the default stays.
                float best = float.MinValue;
                // A null milestone list counts as empty.
                foreach (var milestone in stageReward.stageRewardMilestone_money ?? Array.Empty<StageRewardMilestone_money>())
                {
                    if (progress > milestone.progress && milestone.progress > best)
                    {
                        best = milestone.progress;
                        result.money = milestone.money;
                    }
                }

                best = float.MinValue;
                foreach (var milestone in stageReward.stageRewardMilestone_reputation ?? Array.Empty<StageRewardMilestone_reputation>())
                {
                    if (progress > milestone.progress && milestone.progress > best)
                    {
                        best = milestone.progress;
                        result.reputation = milestone.reputation;
                    }
                }
            }

            // A range applies only when its upper bound exceeds its lower one, so a zero range
            // leaves the amount unclamped; e.g. a range of 50 to 150 turns 200 into 150.
            if (stageReward.moneyRange.y > stageReward.moneyRange.x)
            {
                result.money = Mathf.Clamp(result.money, stageReward.moneyRange.x, stageReward.moneyRange.y);
            }

            if (stageReward.reputationRange.y > stageReward.reputationRange.x)
            {
                result.reputation = Mathf.Clamp(result.reputation, stageReward.reputationRange.x, stageReward.reputationRange.y);
            }

            return result;
        }

        protected override void OnReleaseNode()
        {
            base.OnReleaseNode();
            // Releasing the node ends a running condition so its OnEnd cleanup runs.
            EndCondition();
        }

        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
            NodeStateData.SetValue("CurrentValue", currentValue);
            NodeStateData.SetValue("IsTrue", IsTrue);
            // In this class isRunning is read back only by OnAfterReadFromStateData, not by
            // OnReadFromStateData.
            NodeStateData.SetValue("isRunning", isRunning);
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
            // Keys missing from the state data keep the current values.
            currentValue = NodeStateData.GetValue("CurrentValue", currentValue);
            IsTrue = NodeStateData.GetValue("IsTrue", IsTrue);
        }

        /// <summary>
        /// 读档不执行 OnStart：运行中的条件在此重新启动，取回目标值和监听（同 DayInvoke）；
        /// OnStart 会清零计数、重取基准，启动中不判断满足，启动后再读回存档的计数和基准
        /// </summary>
        protected override void OnAfterReadFromStateData()
        {
            base.OnAfterReadFromStateData();
            if (NodeStateData.GetValue("isRunning", false))
            {
                isRestarting = true;
                // isRunning itself is not restored from the save, so this StartCondition is what
                // sets it again.
                StartCondition();
                OnReadFromStateData();
                isRestarting = false;
                // The last check reports only when the restored IsTrue no longer matches
                // CheckIsTrue, such as when OnStart set a different TargetValue.
                CheckIsCompleted();
            }
        }
    }
}
