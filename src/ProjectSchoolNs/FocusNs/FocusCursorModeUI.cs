/*
 * Base class for a cursor look that follows the focused element and plays feedback when focus
 * moves or a move is refused. SetFocus and UnableToFocus only set flags, and LateUpdate consumes
 * them once per frame. For a move it plays the focus tween and the select sound; for a refusal it
 * plays the tween for the refused direction and the unable sound. A focus change cancels a pending
 * refusal, and refusals closer together than a quarter second of real time are dropped. Disabling
 * clears both flags, so nothing replays on re-enable.
 */
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.FocusNs
{
    public abstract class FocusCursorModeUI : MonoBehaviour
    {
        protected FocusElement focusElement;
        protected FocusElementContainer focusElementContainer;

        [SerializeField]
        private TweenPlayer focusTween;

        [SerializeField]
        private TweenPlayer unableToUpTween;
        [SerializeField]
        private TweenPlayer unableToDownTween;
        [SerializeField]
        private TweenPlayer unableToLeftTween;
        [SerializeField]
        private TweenPlayer unableToRightTween;

        /// <summary>
        /// Real time of the last accepted refusal. It starts at 0, so a refusal within the first
        /// 0.25 s after startup is dropped as well.
        /// </summary>
        float lastTriggerUnableTime;

        private const float triggerUnableTime = 0.25f;

        private bool triggerFocusEffect;

        private bool triggerUnableEffect;
        private Vector2 triggerUnableEffectDir;

        /// <summary>
        /// Called from SetFocus after both fields are updated, so overrides already see the new
        /// element and container.
        /// </summary>
        protected abstract void OnSetFocus(bool focusChanged, bool focusContainerChanged);

        private void OnDisable()
        {
            triggerUnableEffect = false;
            triggerFocusEffect = false;
        }

        public void SetFocus(FocusElementContainer focusElementContainer,FocusElement focusElement)
        {
            //IsFocusChange为true,说明FocusElement发生改变，播放过渡动画
            var focusChanged = this.focusElement != focusElement;
            this.focusElement = focusElement;

            var focusContainerChanged = this.focusElementContainer != focusElementContainer;
            this.focusElementContainer = focusElementContainer;
            OnSetFocus(focusChanged, focusContainerChanged);
            // Setting the focus effect clears a pending refusal, so a frame that both moved and
            // was refused plays only the select feedback.
            if (focusChanged)
            {
                triggerFocusEffect = true;
                triggerUnableEffect = false;
            }
        }

        public void UnableToFocus(Vector2 dir)
        {
            // Example: after a refusal accepted at 10.0 s, a call at 10.2 s is ignored, while one
            // at 10.3 s is accepted and restarts the window.
            if (Time.realtimeSinceStartup - lastTriggerUnableTime < triggerUnableTime)
            {
                return;
            }

            lastTriggerUnableTime = Time.realtimeSinceStartup;
            triggerUnableEffect = true;
            triggerUnableEffectDir = dir;
        }

        /// <summary>
        /// Cancels only a refusal that LateUpdate has not yet played.
        /// </summary>
        public void BreakUnableEffect()
        {
            triggerUnableEffect = false;
        }

        protected virtual void LateUpdate()
        {
            if (triggerFocusEffect)
            {
                triggerFocusEffect = false;
                if (focusTween)
                {
                    TweenUtil.PlayForwardFromStart(focusTween);
                }

                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Main/Select");
            }

            if (triggerUnableEffect)
            {
                triggerUnableEffect = false;
                // The hook runs before the direction tween and the sound. A None direction still
                // gets the hook and the sound, but no tween.
                OnUnableToFocus(triggerUnableEffectDir);
                switch (FocusElementContainer.GetDirection(triggerUnableEffectDir))
                {
                    case DirectionType.Up:
                        if (unableToUpTween)
                        {
                            TweenUtil.PlayForwardFromStart(unableToUpTween);
                        }

                        break;
                    case DirectionType.Down:
                        if (unableToDownTween)
                        {
                            TweenUtil.PlayForwardFromStart(unableToDownTween);
                        }

                        break;
                    case DirectionType.Left:
                        if (unableToLeftTween)
                        {
                            TweenUtil.PlayForwardFromStart(unableToLeftTween);
                        }

                        break;
                    case DirectionType.Right:
                        if (unableToRightTween)
                        {
                            TweenUtil.PlayForwardFromStart(unableToRightTween);
                        }

                        break;
                    case DirectionType.None:
                        break;
                }

                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Main/SelectUnable");
            }
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        protected virtual void OnUnableToFocus(Vector2 dir)
        {
        }
    }
}
