/*
 * Shows one mission, ending goal or stage as a UI block that holds a title and a row per
 * condition. In mission mode, SetData stores the graph, adds rows for the shown conditions and
 * wires the countdown tooltip. ConditionLinker maps each ConditionNode to its row, so adds are
 * deduplicated and removals can find their row. In ending mode the block rebuilds its task rows
 * from the goal's current stage and leaves ConditionLinker empty. Destory schedules an exit tween
 * after one second and removal through MissionWindow after two seconds.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.EventNs;
using Zennerix;
using Zennerix.MissionSystem;
using MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.EndingNS;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using XNode;

namespace MissionSystem
{
    public class MissionUIBlock : MonoBehaviour, IEventSender
    {
        public TMPro.TextMeshProUGUI missionTitle;
        public Transform ConditionRoot;
        /// <summary>
        /// Keys are the condition nodes shown. MissionWindow reads its Count to decide whether the
        /// window counts as empty.
        /// </summary>
        public Dictionary<ConditionNode, MissionConditionUIBlock> ConditionLinker = new Dictionary<ConditionNode, MissionConditionUIBlock>();
        public UnityExtensions.Tween.TweenPlayer EnableTween;
        public UnityExtensions.Tween.TweenPlayer CompleteTween;
        public UnityExtensions.Tween.TweenPlayer FailedTween;
        public Button button;

        public GameObject timeRemaingUI;
        public Image timeRemaingClock;
        /// <summary>
        /// Indexed in UpdateTimeRemaing by the tenths of the elapsed time fraction.
        /// </summary>
        public Color[] TimeRemaingColor;
        public TipsAgent timeAgent;

        [NonSerialized]
        public MissionGrph current;

        /// <summary>
        /// Pending exit-tween task; once it is set, later Destory calls schedule no second one.
        /// </summary>
        private TaskRunner.TaskObj taskObjAni;

        private int aniVer;
        private int deVer;


        /// <summary>
        /// Pending removal task, guarded the same way as the tween task.
        /// </summary>
        private TaskRunner.TaskObj taskObjDe;

        public EndingGoalRuntime endingGoal { get; private set; }
        public EndingStageRuntime endingStage { get; private set; }

        private void Awake()
        {
            Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
        }

        private void I18nMgrOnOnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            RefreshUI();
        }

        private void RefreshUI()
        {
            if (current == null)
            {
                return;
            }

            missionTitle.text = current.GetMissionName();
        }

        private void OnDestroy()
        {
            Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;
        }

        public void SetData(EndingGoalRuntime endingGoal)
        {
            this.endingGoal = endingGoal;
            this.EnableTween.SetForwardDirectionAndEnabled();
            RefreshEndingStage();

            if (button)
            {
                // A click opens the milestone panel and selects its tab at index 1.
                button.onClick.AddListener(() => { UI_Main.Instance.uiMainPanel.OpenMileStonePanel2().tabControl2.SelectTab(1); });
            }
        }

        public void RefreshEndingStage()
        {
            // Through the null-coalescing default, a missing goal counts as finished, so nothing
            // is built.
            if (endingGoal?.finished ?? true)
            {
                return;
            }


            // Rows are rebuilt only when the stage object changes, so repeated calls leave the
            // existing task rows untouched.
            if (endingStage == endingGoal.currentStage)
            {
                return;
            }

            var goalText = endingGoal.goal.titleI18n.GetText();
            // The goal's progress is shown plus one, so a goal at progress 0 reads as stage 1.
            missionTitle.text = Framework.I18nMgr.GetFormartText("keyx目标阶段n", "{0}：阶段{1}", goalText, endingGoal.progress + 1);
            // Clears the old task rows before one EndingTaskBlock is created for each task of the
            // new stage.
            Helpers.DestroyAllChild(ConditionRoot);
            endingStage = endingGoal.currentStage;
            foreach (var task in endingStage.tasks)
            {
                ObjectTable.GetUIDataInstanceComponment<EndingTaskBlock>("MissionConditionEnding", UILayer.MiddleUI, ConditionRoot).SetData(task);
            }
        }

        public void SetData(MissionGrph mission)
        {
            current = mission;
            missionTitle.text = mission.GetMissionName();
            EnableTween.SetForwardDirectionAndEnabled();
            AddShownConditions();

            // Passing 0 shows or hides the countdown depending on whether a time-limit node is
            // active, with a full clock and the first color.
            UpdateTimeRemaing(0);
            // While no time limit is active, the tooltip provider returns null, so no tip appears.
            timeAgent.GetTips += GetTimeRenaingTips;
        }

        /// <summary>
        /// A row for each condition of the enabled groups that show in the mission window.
        /// </summary>
        protected void AddShownConditions()
        {
            foreach (var conditionnodeV in current.ConditionGroupDic)
            {
                // Rows are added only for connected ports of enabled groups that are flagged to
                // show in the window; each connected node is cast to ConditionNode.
                if (conditionnodeV.Value.Enable)
                {
                    foreach (var conditionnode in conditionnodeV.Value.DynamicPorts)
                    {
                        if (conditionnode.IsConnected && conditionnodeV.Value.ShowInMissionWindow)
                        {
                            AddCondition((ConditionNode) conditionnode.Connection.node);
                        }
                    }
                }
            }
        }

        private GameObject GetTimeRenaingTips()
        {
            if (current.currentActiveTimeLimitNode != null)
            {
                return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("倒计时:{0}", "倒计时:{0}", current.currentActiveTimeLimitNode.GetTimeRemaing()));
            }

            return null;
        }

        public virtual void AddCondition(ConditionNode condition)
        {
            // Exact type match: hide-block conditions get no row, but subclasses of that type
            // would still get one.
            if (condition.GetType() == typeof(MissionCondition_HideBlock))
            {
                return;
            }

            if (!ConditionLinker.ContainsKey(condition))
            {
                // The row is bound before it is parented. SetParent with false keeps the prefab's
                // local layout instead of its world position.
                GameObject conditionObject = Instantiate<GameObject>(ObjectTable.GetUIData("MissionCondition"));
                conditionObject.GetComponent<MissionConditionUIBlock>().SetData(condition);
                conditionObject.transform.SetParent(ConditionRoot, false);
                ConditionLinker.Add(condition, conditionObject.GetComponent<MissionConditionUIBlock>());
                this.Dispatch(MissionUIBlockEvent.OnAddCondition);
            }
        }

        public virtual void RemoveCondition(ConditionNode condition, float dely)
        {
            if (condition.GetType() == typeof(MissionCondition_HideBlock))
            {
                return;
            }

            if (ConditionLinker.ContainsKey(condition))
            {
                var conditiontarget = ConditionLinker[condition];
                // The row is captured now, so the delayed task closes that row even if this block
                // is destroyed in the meantime.
                TaskRunner.Instance.RunDelayTask(dely, true, () =>
                {
                    if (conditiontarget)
                    {
                        conditiontarget.Close();
                    }

                    // Stops before touching the dictionary or dispatching if this block was
                    // destroyed during the delay.
                    if (!this)
                    {
                        return;
                    }

                    ConditionLinker.Remove(condition);
                    this.Dispatch(MissionUIBlockEvent.OnRemoveCondition);
                });
            }
        }

        public void Destory(MissionDeactiveType missionDeactiveType = MissionDeactiveType.Normal)
        {
            if (taskObjAni == null)
            {
                // After one second, the tween matching the deactivation type plays; on success the
                // mission is also passed to the update tips.
                taskObjAni = TaskRunner.Instance.RunDelayTask(out aniVer, 1f, true, () =>
                {
                    switch (missionDeactiveType)
                    {
                        case MissionDeactiveType.Normal:
                            EnableTween.SetBackDirectionAndEnabled();
                            break;
                        case MissionDeactiveType.Succeed:
                            CompleteTween.SetForwardDirectionAndEnabled();
                            MissionWindow.Instance.missionUpdateTips.AddTips(current);
                            break;
                        case MissionDeactiveType.Failed:
                            FailedTween.SetForwardDirectionAndEnabled();
                            break;
                        case MissionDeactiveType.Hided:
                            EnableTween.SetBackDirectionAndEnabled();
                            break;
                    }
                });
            }

            if (taskObjDe == null)
            {
                // After two seconds, MissionWindow drops the block from its set and destroys it;
                // this is skipped if the block is already gone.
                taskObjDe = TaskRunner.Instance.RunDelayTask(out deVer, 2f, true, () =>
                {
                    if (this)
                    {
                        MissionWindow.Instance.DestroyMissionBlock(this);
                    }
                });
            }
        }

        public void MissionField()
        {
            FailedTween.SetForwardDirectionAndEnabled();
        }

        public void MissionComplete()
        {
            CompleteTween.SetForwardDirectionAndEnabled();
        }

        public void UpdateTimeRemaing(float progress)
        {
            var tl = current.currentActiveTimeLimitNode;
            timeRemaingUI.SetActive(tl != null);
            if (tl != null)
            {
                // Example: progress 0.35 gives a fill of 0.65 and color index 3.
                timeRemaingClock.fillAmount = 1 - progress;
                timeRemaingClock.color = TimeRemaingColor[Mathf.FloorToInt(progress * 10)];
            }
        }
    }
}
