/*
 * Detail panel for a ProcesserWidget whose optional start, pause, cancel, resume and reset buttons
 * forward straight to the widget. SetData clears the old listeners, stores the widget, wires
 * buttons and onStateChanged, and then syncs the view from the widget's _state field.
 * OnStateChanged chooses the visible buttons: start when idle, pause and cancel while processing,
 * resume and cancel while paused, and reset when finished. Update polls progress and the remaining
 * time every frame.
 */
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class UI_ProcessWidgetDetialPanel : UIPanelBase
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI stateText;
        public ProcesserWidget currentWidget;
        public Button startProcessBtn;

        public Slider progress;
        public TextMeshProUGUI remingTime;

        public Button paueseBtn;
        public Button cancelBtn;
        public Button resumeBtn;
        public Button resetBtn;

        public RectTransform contentRoot;

        /// <summary>
        /// Nothing is wired without a widget. Removing OnStateChanged before adding it keeps a
        /// single subscription if AddAction runs twice for the same widget.
        /// </summary>
        public virtual void AddAction()
        {
            if (currentWidget != null)
            {
                if (startProcessBtn)
                {
                    startProcessBtn.onClick.AddListener(StartProcess);
                }
                if (paueseBtn)
                {
                    paueseBtn.onClick.AddListener(PauseProcess);
                }
                if (cancelBtn)
                {
                    cancelBtn.onClick.AddListener(CancelProcess);
                }
                if (resumeBtn)
                {
                    resumeBtn.onClick.AddListener(ResumeProcess);
                }
                if (resetBtn)
                {
                    resetBtn.onClick.AddListener(ResetProcess);
                }
                currentWidget.onStateChanged -= OnStateChanged;
                currentWidget.onStateChanged += OnStateChanged;
            }
        }

        /// <summary>
        /// These forwarders use currentWidget directly, so they rely on SetData having assigned a
        /// widget. The buttons are only wired in that case.
        /// </summary>
        public virtual void StartProcess()
        {
            currentWidget.StartProcess();
        }
        public virtual void PauseProcess()
        {
            currentWidget.PauseProcess();
        }
        public virtual void CancelProcess()
        {
            currentWidget.CancelProcess();
        }
        public virtual void ResumeProcess()
        {
            currentWidget.ResumeProcess();
        }

        public virtual void ResetProcess()
        {
            currentWidget.ResetProcess();
        }

        public virtual void SetData(ProcesserWidget currentWidget)
        {
            // Clearing runs before the assignment so the previous widget loses this panel's state
            // handler.
            ClearAction();
            this.currentWidget = currentWidget;
            AddAction();
            OnStateChanged(currentWidget._state);
        }

        void OnStateChanged(ProcesserWidget.State state)
        {
            // The generic state text is shown for every state. Only the process case overrides it
            // with the widget's processing name.
            stateText.text = TextTable.GetProcessStateText(state);
            
            switch (state)
            {
                case ProcesserWidget.State.idle:
                    SetIdle();
                    break;
                case ProcesserWidget.State.process:
                    stateText.text = currentWidget.PorcessingStateName;
                    SetProcessing();
                    break;
                case ProcesserWidget.State.pause:
                    SetPause();
                    break;
                case ProcesserWidget.State.finish:
                    SetFinish();
                    break;
                // Transitional states change only the text, so the buttons from the last settled
                // state stay visible.
                case ProcesserWidget.State.pausing:
                case ProcesserWidget.State.resuming:
                case ProcesserWidget.State.canceling:
                case ProcesserWidget.State.reseting:
                default:
                    break;
            }
        }
        void Update()
        {
            if (currentWidget != null)
            {
                progress.value = currentWidget.normalizeProgress;
                remingTime.text = TextTable.GetTimeByRealSecond(currentWidget.remingTime);
            }
        }

        /// <summary>
        /// Each state method sets all five buttons explicitly, so the result never depends on the
        /// previous state. Missing buttons are skipped.
        /// </summary>
        public virtual void SetIdle()
        {
            if (startProcessBtn)
            {
                startProcessBtn.gameObject.SetActive(true);
            }
            if (resumeBtn)
            {
                resumeBtn.gameObject.SetActive(false);
            }

            if (resetBtn)
            {
                resetBtn.gameObject.SetActive(false);
            }

            if (paueseBtn)
            {
                paueseBtn.gameObject.SetActive(false);
            }

            if (cancelBtn)
            {
                cancelBtn.gameObject.SetActive(false);
            }
            
        }
        public virtual void SetProcessing()
        {
            if (startProcessBtn)
            {
                startProcessBtn.gameObject.SetActive(false);
            }
            if (resumeBtn)
            {
                resumeBtn.gameObject.SetActive(false);
            }
            if (resetBtn)
            {
                resetBtn.gameObject.SetActive(false);
            }

            if (paueseBtn)
            {
                paueseBtn.gameObject.SetActive(true);
            }

            if (cancelBtn)
            {
                cancelBtn.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// While paused, cancel stays available next to resume, and pause is hidden.
        /// </summary>
        void SetPause()
        {
            if (startProcessBtn)
            {
                startProcessBtn.gameObject.SetActive(false);
            }
            if (resetBtn)
            {
                resetBtn.gameObject.SetActive(false);
            }
            if (resumeBtn)
            {
                resumeBtn.gameObject.SetActive(true);
            }

            if (paueseBtn)
            {
                paueseBtn.gameObject.SetActive(false);
            }

            if (cancelBtn)
            {
                cancelBtn.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// A finished process offers only reset, and every other action is hidden.
        /// </summary>
        void SetFinish()
        {
            if (startProcessBtn)
            {
                startProcessBtn.gameObject.SetActive(false);
            }
            if (resetBtn)
            {
                resetBtn.gameObject.SetActive(true);
            }
            if (resumeBtn)
            {
                resumeBtn.gameObject.SetActive(false);
            }

            if (paueseBtn)
            {
                paueseBtn.gameObject.SetActive(false);
            }

            if (cancelBtn)
            {
                cancelBtn.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// This removes every runtime listener on the five buttons, not only the ones AddAction
        /// added.
        /// </summary>
        public virtual void ClearAction()
        {
            if (currentWidget != null)
            {
                currentWidget.onStateChanged -= OnStateChanged;
            }

            if (startProcessBtn)
            {
                startProcessBtn.onClick.RemoveAllListeners();
            }

            if (paueseBtn)
            {
                paueseBtn.onClick.RemoveAllListeners();
            }

            if (cancelBtn)
            {
                cancelBtn.onClick.RemoveAllListeners();
            }

            if (resumeBtn)
            {
                resumeBtn.onClick.RemoveAllListeners();
            }

            if (resetBtn)
            {
                resetBtn.onClick.RemoveAllListeners();
            }
        }
        /// <summary>
        /// ClearAction runs on destruction so a widget that outlives the panel no longer calls back
        /// into it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearAction();
        }
    }

}
