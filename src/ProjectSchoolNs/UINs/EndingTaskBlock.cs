/*
 * Shows one ending task's text, progress slider and finished toggle, refreshed from the runtime
 * task on SetData, on enable and every frame. The finished tween plays once, when the task is
 * first seen as finished. The isFinished flag records that, so a task already finished at SetData
 * still plays the tween once.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class EndingTaskBlock : MonoBehaviour
    {
        public TextMeshProUGUI taskText;
        public Toggle toggle;

        public TweenPlayer finishedTween;
        public Slider progressSlider;
        EndingTaskRuntime task;
        private bool isFinished;

        public void SetData(EndingTaskRuntime task)
        {
            this.task = task;
            taskText.text = task.task.GetText();
            Refresh();
        }

        void OnEnable()
        {
            Refresh();
        }
        void Update()
        {
            Refresh();
        }

        void Refresh()
        {
            if (task == null)
            {
                return;
            }
            progressSlider.value = task.proportionalProgress;
            toggle.isOn = task.isFinished;

            if (task.isFinished && !isFinished)
            {
                TweenUtil.PlayForwardFromStart(finishedTween);
                isFinished = true;
            }
        }
    }
}
