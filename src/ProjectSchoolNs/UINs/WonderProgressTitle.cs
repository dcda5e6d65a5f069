/*
 * Declares the per-stage progress element drawn by the wonder inspector, and a compact wonder
 * header. The header subscribes to the bound wonder's progress and stage-finish events to drive
 * its slider, stage-complete tween and star effect. Its button completes the wonder when it is
 * waiting for completion and otherwise asks to build. Evade plays the header's tween forward or
 * backward.
 */
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// Holds references only; the inspector sets the start marker, point, bar fill and completion
    /// tween for each stage.
    /// </summary>
    public class ProgressUIElement:MonoBehaviour
    {
        public Image point;
        public Image bar;
        public GameObject startGO;
        public UnityExtensions.Tween.TweenPlayer completeTween;
    }


    public class WonderProgressTitle : MonoBehaviour
    {
        public Image slider;

        public UnityExtensions.Tween.TweenPlayer completeStageTween;

        public UnityExtensions.Tween.TweenPlayer evadeTween;
        public Button button;
        public GameObject starGroupEffect;

        Wonder wonder;

        private void Awake()
        {
            button.onClick.AddListener(() => {
                if(wonder == null) { return; }
                if (wonder.isWaitingForCompletelyFinished)
                {
                    wonder.FinishCompletely();
                }
                else
                {
                    wonder.AskBuild();
                }
            });
        }

        /// <summary>
        /// Follows the given wonder's stage progress and stage finishes; null detaches the header.
        /// </summary>
        public void SetData(Wonder wonder)
        {
            // Unsubscribes from the previous wonder first, so it stops updating this header after
            // a rebind.
            if (this.wonder != null)
            {
                this.wonder.onProgressChange -= SetSlider;
                this.wonder.onStageFinish -= OnStageFinish;
            }
            this.wonder = wonder;
            if (wonder == null) { return; }
            wonder.onProgressChange += SetSlider;
            wonder.onStageFinish += OnStageFinish;
            // A finished wonder shows a full bar; otherwise the bar shows the current stage's
            // progress.
            SetSlider(wonder.isFinished ? 1f : wonder.currentStageProgress);
            starGroupEffect.SetActive(wonder.isWaitingForCompletelyFinished);
        }

        private void SetSlider(float value)
        {
            slider.fillAmount = value;
        }
        private void OnStageFinish()
        {
            TweenUtil.PlayForwardFromStart(completeStageTween);
            // The star effect is shown only while the wonder waits to be completely finished.
            starGroupEffect.SetActive(wonder.isWaitingForCompletelyFinished);
        }

        public void Evade(bool reverse)
        {
            // reverse plays the tween backward from its end; otherwise it plays forward from its
            // start.
            if (reverse)
            {
                TweenUtil.PlayBackwardFromEnd(evadeTween,true);
            }
            else
            {
                TweenUtil.PlayForwardFromStart(evadeTween, true);
            }
        }
    }
}
