/*
 * Queues mission-progress tips and shows them one at a time in an animated panel. AddTips merges
 * updates into missionConditionList, and Update takes the head of the list whenever no tip is
 * showing. ShowCurrentTips plays ShowTween forward; reaching the end calls HideCurrentTips, which
 * plays it back, and reaching the start calls Next, which drops the tip and frees the slot. Start
 * must run first, because it wires that cycle.
 */
using Zennerix;
using Zennerix.MissionSystem;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace MissionSystem
{
    public class MissionUpdateTips : MonoBehaviour
    {
        public TweenPlayer ShowTween;
        public TweenPlayer FoldTween;
        //目前任务；一次只执行条件
        public TipsData current;
   

        public Slider progress;
        public TMPro.TextMeshProUGUI missionTitle;
        public Toggle missionToggle;
        public TweenPlayer missionToggleTween;
        public List<TipsData> missionConditionList = new List<TipsData>();
      
        void Start()
        {
            // Clearing before adding leaves exactly one handler on each event, replacing any set
            // in the inspector.
            ShowTween._onForwardArrived.RemoveAllListeners();
            ShowTween._onForwardArrived.AddListener(HideCurrentTips);
            ShowTween._onBackArrived.RemoveAllListeners();
            ShowTween._onBackArrived.AddListener(Next);
        }
        
        void Next()
        {
            // Nulling current lets the next Update pick the following tip, and rewinding the check
            // tween lets it play again for that tip.
            missionConditionList.Remove(current);
            current = null;
            missionToggleTween.normalizedTime = 0f;
        }
        
        void Update()
        {
            if(missionConditionList.Count > 0 && current == null)
            {
                current = missionConditionList[0];
                ShowCurrentTips();
            }

            //如果条件一直在滑动
            if(current != null && ShowTween.isActiveAndEnabled && ShowTween.direction == PlayDirection.Forward)
            {
                missionTitle.text = current.title;

                // The slider moves one unit per real second whatever Time.timeScale is, so going
                // from 0.25 to 0.75 takes half a second even while the game is paused.
                progress.value = Mathf.MoveTowards(progress.value, current.targetProgress, Time.unscaledDeltaTime);
                missionToggle.isOn =  progress.value >= 1f;

                //如果条件已经真了，而且动画又停止了
                if (progress.value >= 1f && !missionToggleTween.isActiveAndEnabled && missionToggleTween.normalizedTime < 1f)
                {
                    missionToggleTween.normalizedTime = 0f;
                    missionToggleTween.SetForwardDirectionAndEnabled();
                }
            }
        }

        public void ShowCurrentTips()
        {
            missionTitle.text = current.title;
            missionToggle.isOn = current.isTrue;

            //如果条件刚开始就是真的，播放勾选动画
            if (current.isTrue && progress.value >= 1f && !missionToggleTween.isActiveAndEnabled && missionToggleTween.normalizedTime < 1f)
            {
                missionToggleTween.normalizedTime = 0f;
                missionToggleTween.SetForwardDirectionAndEnabled();
            }

            // The slider starts from the tip's earlier progress, and Update then slides it toward
            // targetProgress.
            progress.value = current.lastProgress;
            ShowTween.normalizedTime = 0f;
            ShowTween.SetForwardDirectionAndEnabled();
        }

        //开始收起条件
        void HideCurrentTips()
        {
            // Starting from 1 makes the backward play cover the whole tween.
            ShowTween.normalizedTime = 1f;
            ShowTween.SetBackDirectionAndEnabled();
        }

        //任务刷新时加入UI列表准备显示
        public void AddTips(ConditionNode conditionNode, float lastprogress, float progress)
        {
            bool found = false;
            // An entry already queued or showing for the same node keeps its lastProgress and only
            // gets a new target: a 0→0.5 entry updated to 0.8 becomes 0→0.8, and if it is on
            // screen the slider retargets at once.
            foreach (var v in missionConditionList)
            {
                if (v is TipsData_Condition node && node.node == conditionNode)
                {
                    v.targetProgress = progress;
                    found = true;
                }
            }
            if (!found)
            {
                missionConditionList.Add(new TipsData_Condition(conditionNode, lastprogress, progress));
            }
        }

        public void AddTips(MissionGrph conditionNode)
        {
            bool found = false;
            foreach(var v in missionConditionList)
            {
                if(v is TipsData_Group node && node.node == conditionNode)
                {
                    // Group entries always run from 0 to 1, so a repeated group update just keeps
                    // its full bar.
                    v.targetProgress = 1;
                    found = true;
                }
            }
            if (!found)
            {
                missionConditionList.Add(new TipsData_Group(conditionNode, 0, 1));
            }
        }

        /// <summary>
        /// One queued tip; lastProgress is where the slider starts and targetProgress is where
        /// Update stops it.
        /// </summary>
        public abstract class TipsData
        {
            public float lastProgress;
            public float targetProgress;

            public abstract string title { get;}
            public abstract bool isTrue { get; }
        }

        public class TipsData_Condition:TipsData
        {
            public ConditionNode node;

            public override string title
            {
                get
                {
                    return node.GetMissionText(true);
                }
            }

            public override bool isTrue
            {
                get
                {
                    return node.IsTrue;
                }
            }

            public TipsData_Condition(ConditionNode node, float lastProgress, float targetProgress)
            {
                this.node = node;
                this.lastProgress = lastProgress;
                this.targetProgress = targetProgress;
            }
        }

        public class TipsData_Group:TipsData
        {
            public MissionGrph node;

            /// <summary>
            /// A group tip always counts as met, so its check is shown at once.
            /// </summary>
            public override bool isTrue => true;

            public override string title
            {
                get
                {
                    // The localized text for the key is appended directly after the group name.
                    return node.GetMissionName() + FrameworkNs.Framework.I18nMgr.GetText("已完成", null);
                }
            }

            public TipsData_Group(MissionGrph node, float lastProgress, float targetProgress)
            {
                this.node = node;
                this.lastProgress = lastProgress;
                this.targetProgress = targetProgress;
            }
        }
    }
}
