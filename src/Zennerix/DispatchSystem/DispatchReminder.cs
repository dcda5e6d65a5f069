/*
 * Drives a reminder UI entry for one DispatchTask. SetData subscribes to the task's start, end,
 * dispose and progress events, shows the entry after a short delay and syncs its look to the
 * current state. Check maps the task state to tip text and to outline, slider and tween
 * visibility. When the task ends, Check destroys the reminder after every handler has been
 * unsubscribed.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.DispatchSystem {

    public class DispatchReminder : ReminderUIBase
    {
        public DispatchTask currentTask;
        public Image progress;
        public GameObject outline;
        public GameObject slider;
        public TipsBlock tips;
        public UnityExtensions.Tween.TweenPlayer tween;
        public void SetData(DispatchTask currentTask)
        {
            this.currentTask = currentTask;
            currentTask.OnTaskDisposeStart += Check;
            currentTask.OnTaskDisposeEnd += Check;
            currentTask.OnTaskStart += Check;
            currentTask.OnTaskEnd += Check;
            currentTask.OnProgressChanged += UpdateProgress;
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(0.03f, true, () =>
            {
                Show();
            });
            // Called directly so the initial state shows without waiting for an event; it also
            // fills StateTips before UpdateProgress pushes them into the tips block.
            Check();
            UpdateProgress(currentTask.CurrentStepPointProgress);
        }



        private void UpdateProgress(float stepProgress)
        {
            // The step progress drives the image fill, which Unity clamps to the 0 to 1 range.
            progress.fillAmount = stepProgress;
            progress.SetAllDirty();
            // Tips are refreshed only here, so new state text from Check appears at the next
            // progress change.
            tips.OverrideTipsData = StateTips;
        }

        string StateTips = "";

        /// <summary>
        /// Unsubscribes the same five handlers that SetData added, then destroys the reminder
        /// object.
        /// </summary>
        private void DestoryRemonder()
        {
            Hide();
            currentTask.OnProgressChanged -= UpdateProgress;
            currentTask.OnTaskDisposeStart -= Check;
            currentTask.OnTaskDisposeEnd -= Check;
            currentTask.OnTaskStart -= Check;
            currentTask.OnTaskEnd -= Check;
            Helpers.DestroySelf(gameObject);
        }
        public override void Check()
        {
            switch (currentTask.state)
            {
                case DispatchTaskState.WaitingStart:
                    StateTips = Framework.I18nMgr.GetText("派遣队等待出发。");
                    outline.SetActive(false);
                    slider.SetActive(true);
                    break;
                case DispatchTaskState.Dispatching:
                    StateTips = Framework.I18nMgr.GetText("派遣队正在前进中……");
                    outline.SetActive(false);
                    slider.SetActive(true);
                    break;
                // Waiting for a decision: the outline replaces the slider and the tween plays
                // forward.
                case DispatchTaskState.WaitForDispose:
                    StateTips = Framework.I18nMgr.GetText("派遣队遇到了一些事情。");
                    outline.SetActive(true);
                    slider.SetActive(false);
                    tween.SetForwardDirectionAndEnabled();
                    break;
                case DispatchTaskState.End:
                    // Ending the task removes the reminder entirely, so no later event reaches it.
                    DestoryRemonder();
                    break;
                default:
                    break;
            }
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            return TipsUtility.GetTextTips(StateTips);
        }

        public override void OnClick()
        {
            currentTask.ClickFromExternal();
        }
    }
}
