/*
 * Represents one stage of an ending goal. Init binds a runtime stage and its index and builds one
 * EndingTaskBlock for each task. Refresh restyles the title, traced mark, task visibility and
 * tooltip text by comparing the goal's progress with this index. OnFinishAnimationEnd refreshes as
 * if progress had passed this stage and fires the one-shot onFinishAnimationEnd that
 * EndingGoalPage attached. OnStartNewStage refreshes this block as current and then raises
 * onStartNewStage, which EndingGoalBlock uses to refresh every stage.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;
using UnityExtensions.Tween;
using UnityEngine.EventSystems;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public class EndingStageBlock : MonoBehaviour, I_Tipsable
    {
        public Image titleBackground;
        public Color currentTitleBGColor;
        public Color otherTitleBGColor;
        public TextMeshProUGUI titleText;

        public Color currentTitleTextColor;
        public Color otherTitleTextColor;

        public event Action onFinishAnimationEnd;
        public event Action onStartNewStage;

        public GameObject tracedMark;

        public Transform taskContainer;
        CanvasGroup canvasGroup;

        public GameObject tweenRoot;
        public GameObject tweenRootShow;

        public TweenPlayer taskContainerTween;

        public EndingStageRuntime stage { get; private set; }

        int index;
        /// <summary>
        /// A 1-based number for the title, so stage index 0 displays as stage 1.
        /// </summary>
        int indexDisplay => index + 1;
        string taskText;
        string tipsText;

        bool isCurrentGoal;

        public void Init(EndingStageRuntime stage, int index)
        {
            this.stage = stage;
            this.index = index;
            // canvasGroup is only fetched here, so Init must run before a Refresh with isInit set
            // to true.
            canvasGroup = GetComponent<CanvasGroup>();
            taskText = stage.stage.GetTaskText();
            taskContainer.DestroyAllChild();
            foreach (var task in stage.tasks)
            {
                ObjectTable.GetUIDataInstanceComponment<EndingTaskBlock>("", UILayer.MiddleUI, taskContainer)
                .SetData(task);
            }
        }

        public void Refresh(int currentProgress, bool isCurrentGoal, bool isInit)
        {
            this.isCurrentGoal = isCurrentGoal;
            // Progress is the index of the stage in progress. With progress 2, stages 0 and 1 are
            // finished, stage 2 is current, and later stages are pending.
            bool isCurrent = currentProgress == index;

            titleBackground.color = isCurrent ? currentTitleBGColor : otherTitleBGColor;
            titleText.color = isCurrent ? currentTitleTextColor : otherTitleTextColor;
            titleText.text = isCurrent ? Framework.I18nMgr.GetFormartText("key进行中阶段x", "进行中：阶段{0}", indexDisplay) : taskText;
            tracedMark.SetActive(isCurrent && isCurrentGoal);

            if (isCurrent && isCurrentGoal)
            {
                // Restarts the traced-mark tween from the start on every refresh while this stage
                // is current and traced.
                tracedMark.GetComponent<TweenPlayer>().normalizedTime = 0;
                tracedMark.GetComponent<TweenPlayer>().SetForwardDirectionAndEnabled();
            }



            // Animation handlers pass false, which leaves task visibility and alpha as they are.
            if (isInit)
            {
                taskContainer.gameObject.SetActive(isCurrent);

                var isFinished = index < currentProgress;
                canvasGroup.alpha = isFinished ? 0.5f : 1f;
            }

            // Finished takes priority over traced when choosing the tooltip text.
            if (index < currentProgress)
            {
                tipsText = Framework.I18nMgr.GetText("任务已完成");
            }
            else if (isCurrent && isCurrentGoal)
            {
                tipsText = Framework.I18nMgr.GetText("任务追踪中");
            }
            else
            {
                tipsText = Framework.I18nMgr.GetText("未完成此任务");
            }
        }

        public void OnFinishAnimationStart()
        {
            Singleton<AudioManager>.Instance.PlayOneShot("event:/Pitched/BuildComplete");
        }

        public void OnFinishAnimationEnd()
        {

            // Using index + 1 as progress makes this stage count as finished, so the title shows
            // the task text and the traced mark hides.
            Refresh(index + 1, isCurrentGoal, false);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Knobs/ShengliOpen");
            onFinishAnimationEnd?.Invoke();
            // Clearing the event makes each attached handler run only once.
            onFinishAnimationEnd = null;
        }

        /// <summary>
        /// Handlers still waiting when the block is disabled run once here and are then cleared.
        /// </summary>
        void OnDisable()
        {
            //非正确到达OnFinishAnimationEnd的情景
            onFinishAnimationEnd?.Invoke();
            onFinishAnimationEnd = null;
        }

        public void OnStartNewStage()
        {
            // Using its own index as progress makes this block current; the owner then refreshes
            // all stages through onStartNewStage.
            Refresh(index, isCurrentGoal, false);
            onStartNewStage?.Invoke();
        }

        /// <summary>
        /// Returns the text chosen by the last Refresh; before any Refresh, tipsText is null.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            return TipsUtility.GetTextTips(tipsText);
        }
    }
}
