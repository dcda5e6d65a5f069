/*
 * Compact bar for a ProcesserWidget that switches between an empty panel and a processing panel
 * and shows the state text, a progress slider and the remaining time. SetData drops the old
 * listeners, stores the new widget, wires both buttons and onStateChanged, then applies the
 * current state at once. Update polls progress every frame, and either button opens the widget's
 * detail panel. The state methods are virtual so subclasses can change what each state shows.
 */
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class UI_ProcessWidgetBar : UIInfoWidget<ProcesserWidget>
    {
        public TextMeshProUGUI title;
        
        [FormerlySerializedAs("state")] public TextMeshProUGUI stateText;
        
        public GameObject TaskEmpty;
        public ProcesserWidget currentWidget;

        public GameObject Processing;
        public Slider progress;
        public TextMeshProUGUI remingTime;

        public Button TaskEmptyBtn;
        public Button ProcessingBtn;
        /// <summary>
        /// Buttons are optional and null-checked. The state subscription is added only when a
        /// widget is set.
        /// </summary>
        public virtual void AddAction()
        {
            if (TaskEmptyBtn)
            {
                TaskEmptyBtn.onClick.AddListener(OpenDetialPanel);
            }

            if (ProcessingBtn)
            {
                ProcessingBtn.onClick.AddListener(OpenDetialPanel);
            }

            if (currentWidget != null)
            {
                currentWidget.onStateChanged += OnStateChanged;
            }
        }

        /// <summary>
        /// RemoveAllListeners clears every runtime listener on these buttons, including any added
        /// by other code.
        /// </summary>
        public virtual void ClearAction()
        {
            if (currentWidget != null)
            {
                currentWidget.onStateChanged -= OnStateChanged;
            }

            if (TaskEmptyBtn)
            {
                TaskEmptyBtn.onClick.RemoveAllListeners();
            }

            if (ProcessingBtn)
            {
                ProcessingBtn.onClick.RemoveAllListeners();
            }
        }

        void OpenDetialPanel()
        {
            // A finished widget that needs a manual reset is reset first, so the detail panel
            // opens on the reset process.
            if (currentWidget.state == ProcesserWidget.State.finish)
            {
                if (currentWidget.manualReset)
                {
                    currentWidget.ResetProcess();
                }
            }

            currentWidget.OpenDetialPanel();
        }

        public override void SetData(ProcesserWidget currentWidget)
        {
            // Clearing before the new widget is assigned unsubscribes from the previous widget
            // rather than the new one.
            ClearAction();
            this.currentWidget = currentWidget;
            AddAction();
            // The event fires only on later changes, so the current state is applied here
            // directly.
            OnStateChanged(this.currentWidget.state);
        }

        void OnStateChanged(ProcesserWidget.State state)
        {
            // The generic state text is set first. The process case then replaces it with the
            // widget's own processing name.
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
                // Transitional states update only the state text and leave the panels as they
                // were.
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

        public virtual void SetIdle()
        {
            TaskEmpty.SetActive(true);
            Processing.SetActive(false);
        }
        public virtual void SetProcessing()
        {

            TaskEmpty.SetActive(false);
            Processing.SetActive(true);
        }
        /// <summary>
        /// Pause and finish show the same processing panel as process. Only the state text tells
        /// them apart.
        /// </summary>
        public virtual void SetPause()
        {
            TaskEmpty.SetActive(false);
            Processing.SetActive(true);
        }
        public virtual void SetFinish()
        {
            TaskEmpty.SetActive(false);
            Processing.SetActive(true);
        }
        private void OnDestroy()
        {
            ClearAction();
        }
    }

}
