/*
 * Base for the conditions that decide whether a facility may operate. A facility binds each
 * condition with Setup, and OnStart and OnEnd are subclass hooks. Check calls the subclass's
 * CheckCondition, folds in the recommended range, stores the result and raises OnValueChanged only
 * when something differs. The stored IsTrue, IsNotGood and progress feed StateType, the progress
 * bar and the UI. The message, tips, icon and furniture hooks let subclasses describe the problem
 * and help fix it.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// 设施营运条件：设施按配置复制一份，Setup 后 OnStart 挂上事件，Check 重算结果，
    /// 结果变化时通知设施重新判定营运状态
    /// </summary>
    [Serializable]
    public abstract class FacilityOpenConditions : ICommonCondition, ICommonConditionMessage
    {
        /// <summary>
        /// 条件的显示状态
        /// </summary>
        public enum ConditionStateType
        {
            Normal,
            Warrning,
            Error,
        }

        /// <summary>
        /// 一次检查的结果
        /// </summary>
        public struct CheckConditionResult
        {
            public bool IsTrue;
            /// <summary>
            /// 当前值/目标值，如 (3, 5)
            /// </summary>
            public Vector2Int PreValue;
            /// <summary>
            /// Lets a subclass mark a met condition as not good even when its value is inside the
            /// recommended range.
            /// </summary>
            public bool IsNotGood;

            public CheckConditionResult(bool isTrue, Vector2Int preValue, bool isNotGood = false)
            {
                IsTrue = isTrue;
                PreValue = preValue;
                IsNotGood = isNotGood;
            }
        }

        /// <summary>
        /// 排序用，越小越靠前
        /// </summary>
        public int priority;

        /// <summary>
        /// 不满足时的严重程度
        /// </summary>
        public FacilityOperationState Level;

        /// <summary>
        /// 推荐的最小值（0 为不限）
        /// </summary>
        [NonSerialized]
        public Property<int> PrettyMin = new Property<int>();

        /// <summary>
        /// 推荐的最大值（0 为不限）
        /// </summary>
        [NonSerialized]
        public Property<int> PrettyMax = new Property<int>();

        /// <summary>
        /// 上次检查的进度（当前值/目标值）
        /// </summary>
        [NonSerialized]
        public Vector2Int progress;

        /// <summary>
        /// Set only by Setup and null before it, so subclasses that read it in CheckCondition need
        /// Setup to have run.
        /// </summary>
        [NonSerialized]
        protected MapFacility currentFacility;

        /// <summary>
        /// Never assigned here; ReleaseRedPoint clears whatever a subclass stored.
        /// </summary>
        [NonSerialized]
        protected RedPointHandler redPointHandler;

        public event Action OnValueChanged;

        public bool IsTrue { get; set; }

        /// <summary>
        /// 满足但不在推荐范围内
        /// </summary>
        public bool IsNotGood { get; private set; }

        public abstract FacilityOpenConditionType ConditionType { get; }

        public ConditionStateType StateType
        {
            get
            {
                if (!IsTrue)
                {
                    // An unmet condition is an error only at the necessary level; any other level
                    // makes it a warning.
                    return Level == FacilityOperationState.necessary ? ConditionStateType.Error : ConditionStateType.Warrning;
                }

                return IsNotGood ? ConditionStateType.Warrning : ConditionStateType.Normal;
            }
        }

        public void Setup(MapFacility facility)
        {
            currentFacility = facility;
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnEnd()
        {
        }

        /// <summary>
        /// 重算条件，结果变化时派发 OnValueChanged
        /// </summary>
        public void Check()
        {
            var result = CheckCondition();
            // A met condition whose current value falls outside the recommended range also counts
            // as not good; for example, PrettyMax 4 with a value of 6.
            var notGood = result.IsNotGood || (result.IsTrue && !InPrettyRange(result.PreValue.x));
            // Compares all three stored values, so listeners fire only on a real change. The first
            // Check still fires unless the result equals the defaults of false, (0,0) and false.
            if (result.IsTrue == IsTrue && result.PreValue == progress && notGood == IsNotGood)
            {
                return;
            }

            IsTrue = result.IsTrue;
            progress = result.PreValue;
            IsNotGood = notGood;
            OnValueChanged?.Invoke();
        }

        private bool InPrettyRange(int value)
        {
            // A bound of 0 or less means no limit on that side. Min 0 with max 0 accepts any
            // value, and min 2 with max 5 accepts 2 to 5 inclusive.
            if (PrettyMin.Value > 0 && value < PrettyMin.Value)
            {
                return false;
            }

            return PrettyMax.Value <= 0 || value <= PrettyMax.Value;
        }

        protected abstract CheckConditionResult CheckCondition();

        public Vector2Int GetProgress() => progress;

        /// <summary>
        /// 进度条的值，如 (3, 4) 为 0.75；没有目标值时按是否满足给 1 或 0
        /// </summary>
        public virtual float GetProgressValue()
        {
            // Guards the division. The ratio is not clamped, so a current value above the target
            // gives more than 1.
            if (progress.y > 0)
            {
                return (float)progress.x / progress.y;
            }

            return IsTrue ? 1 : 0;
        }

        public string GetMessage() => OnGetMessage();

        public string GetTips() => OnGetTips();

        public Sprite GetIcon() => OnGetIcon();

        public bool TryGetMessage(out string message)
        {
            message = OnGetMessage();
            // Null and empty both count as no message.
            return !string.IsNullOrEmpty(message);
        }

        public bool TryGetTips(out string tips)
        {
            tips = OnGetTips();
            return !string.IsNullOrEmpty(tips);
        }

        public bool TryGetIcon(out Sprite icon)
        {
            icon = OnGetIcon();
            return icon != null;
        }

        protected abstract string OnGetMessage();

        /// <summary>
        /// Tips default to the message text.
        /// </summary>
        protected virtual string OnGetTips() => OnGetMessage();

        protected virtual Sprite OnGetIcon() => null;

        /// <summary>
        /// 点击条件时打开对应的工具
        /// </summary>
        public virtual void OnUIClick()
        {
        }

        /// <summary>
        /// 自动打开解决该问题的工具，打开了返回 true
        /// </summary>
        public virtual bool AutoInvokeTool() => false;

        public virtual void RefreshRedPoint(Organization organization)
        {
        }

        public void ReleaseRedPoint()
        {
            redPointHandler?.Clear();
            redPointHandler = null;
        }

        public virtual bool IsFurnitureRecommended(Furniture furniture) => false;

        public virtual PlaceableBase.UIPanelType GetRecommendedFurnitureTab() => PlaceableBase.UIPanelType.all;

        /// <summary>
        /// 已解锁家具中能解决该问题的
        /// </summary>
        public IEnumerable<Furniture> GetRecommendedFurnitures()
        {
            // Runs lazily: furniture is filtered as the caller enumerates, and each enumeration
            // queries the school module again.
            foreach (var furniture in Module<SchoolModule>.Instance.GetUnlockFurnitures())
            {
                if (IsFurnitureRecommended(furniture))
                {
                    yield return furniture;
                }
            }
        }
    }
}
