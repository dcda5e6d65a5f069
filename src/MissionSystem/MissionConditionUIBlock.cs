/*
 * Shows one mission condition as a UI row: its text, a done toggle, a progress slider and a tween
 * that plays forward while the condition holds. SetData binds a ConditionNode and subscribes
 * OnValueChanged to the node's value and progress events. Each change replays the tween and runs
 * OnConditionCheck, which pulls text, state and progress from the node. Update eases the slider
 * toward that progress and reports each non-zero change to the mission window's update tips,
 * sharing lastprogress with OnConditionCheck. OnDestroy sets isClose and unsubscribes, so later
 * events are ignored.
 */
using System;
using FrameworkNs;
using FrameworkNs.EventNs;
using Fenbemex;
using Zennerix.MissionSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using XNode;

namespace MissionSystem
{
    public class MissionConditionUIBlock : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI conditionname;
        public Toggle conditionState;
        public ConditionNode conditionNode;
        public Button button;
        public UnityExtensions.Tween.TweenPlayer OnTrueTween;

        public Slider ConditionProgress;

        [NonSerialized]
        public float progress;

        [NonSerialized]
        public bool isClose;

        private void Awake()
        {
            if (button)
            {
                button.onClick.AddListener(OnClickCondition);
            }

            // Stays subscribed for the object's lifetime and is removed in OnDestroy, so the row
            // relabels itself whenever the language changes.
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
        }

        private void I18nMgrOnOnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            if (conditionNode != null)
            {
                conditionname.text = conditionNode.GetMissionText(true);
            }
        }

        public virtual void SetData(ConditionNode condition)
        {
            conditionNode = condition;
            conditionNode.OnValueChanged += OnValueChanged;
            conditionNode.OnProgressChanged += OnValueChanged;
            conditionname.text = condition.GetMissionText(true);
            conditionState.isOn = condition.IsTrue;
            OnConditionCheck();
            OnValueChanged();
            // Set after the checks so that Update animates the bar up from empty toward progress.
            ConditionProgress.value = 0;
            // 确保缩放为 1
            transform.localScale = Vector3.one;
        }

        private void OnEnable()
        {
            // OnEnable can run before SetData binds a node, hence the null check; when shown
            // again, the row resyncs its text, toggle, tween and progress.
            if (conditionNode != null)
            {
                OnConditionCheck();
                OnValueChanged();
            }
        }

        /// <summary>
        /// Last progress seen. It starts at -1, so a first non-zero progress reads as a change and
        /// raises a tip.
        /// </summary>
        private float lastprogress = -1;

        public void OnDestroy()
        {
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;
            // When no node was bound, only the language handler is removed.
            if (!conditionNode)
            {
                return;
            }

            isClose = true;
            conditionNode.OnValueChanged -= OnValueChanged;
            conditionNode.OnProgressChanged -= OnValueChanged;
        }

        public virtual void OnValueChanged()
        {
            if (isClose)
            {
                return;
            }

            // 基础设置值
            if (conditionNode.UseProgress)
            {
                progress = (float) conditionNode.CurrentValue / conditionNode.TargetValue;
            }

            if (conditionNode.IsTrue)
            {
                OnTrueTween.SetForwardDirectionAndEnabled();
            }
            else
            {
                OnTrueTween.SetBackDirectionAndEnabled();
            }

            OnConditionCheck();
        }

        public virtual void OnConditionCheck()
        {
            // 从节点获取提示文本
            conditionname.text = conditionNode.GetMissionText(true);
            // 设置状态与进度
            progress = conditionNode.GetProgress();
            conditionState.isOn = conditionNode.IsTrue;
            // Only a change to a non-zero value raises a tip; lastprogress is updated here as well
            // as in Update, so each change is reported once.
            if (lastprogress != progress && progress != 0)
            {
                MissionWindow.Instance.missionUpdateTips.AddTips(conditionNode, lastprogress, progress);
                lastprogress = progress;
            }
        }

        public void OnClickCondition()
        {
            conditionNode.Trace();
        }

        public virtual void Update()
        {
            if (float.IsNaN(ConditionProgress.value))
            {
                ConditionProgress.value = 0;
            }
            // The NaN reset above runs even before a node is bound.
            if (!conditionNode)
            {
                return;
            }

            if (conditionNode.KeepUpdate)
            {
                conditionname.text = conditionNode.GetMissionText(true);
                conditionState.isOn = conditionNode.IsTrue;
            }

            // Unscaled time keeps the bar moving when the time scale changes. At 60 fps t is about
            // 0.083, so each frame closes roughly 8% of the gap.
            ConditionProgress.value = Mathf.Lerp(ConditionProgress.value, progress, Time.unscaledDeltaTime * 5.0f);
            if (lastprogress != progress && progress != 0)
            {
                MissionWindow.Instance.missionUpdateTips.AddTips(conditionNode, lastprogress, progress);
            }
            lastprogress = progress;
        }

        public void Close()
        {
            if (!isClose && gameObject != null)
            {
                // Defers destruction until OnTrueTween next reaches its forward end; a row that is
                // already closed is left alone.
                OnTrueTween.onForwardArrived += () => { Destroy(gameObject); };
            }
        }
    }
}
