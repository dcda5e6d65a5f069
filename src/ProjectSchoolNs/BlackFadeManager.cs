/*
 * Animates one full-screen black fade value between 0 and 1 over unscaled time: FadeIn runs it to
 * 1 and FadeOut to 0, inside a coroutine hosted by CoroutineManager. The fields fadeState,
 * fadeValue, isCompleted, fadeHandle and completedCallback describe the single fade in progress,
 * and every event carries a snapshot of them. Starting a fade first finishes the running one: its
 * coroutine stops, its value snaps to its target and its callback fires. A duration of zero or
 * less finishes at once and raises one state event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;
using System;

namespace ProjectSchoolNs
{
    public class BlackFadeManager : Singleton<BlackFadeManager>
    {
        public FadeState FadeState => fadeState;

        public float Value => fadeValue;

        private FadeState fadeState = FadeState.FadeOut;

        private float fadeValue = 1f;

        private bool isCompleted = true;

        /// <summary>
        /// Running StartFade coroutine; set back to null whenever a fade completes.
        /// </summary>
        private CoroutineOperate fadeHandle;

        /// <summary>
        /// 值改变事件，包括状态改变通知、渐变值改变通知
        /// </summary>
        public event EventHandler<BlackFadeEventArgs> OnFadeStateChanged;
        public event EventHandler<BlackFadeEventArgs> OnFadeValueChanged;

        public void FadeIn(float duration = 0.2f, Action callback = null)
        {
            // Must run before InitFade, because it needs the old fadeState to pick the snap value
            // and still holds the old callback, which fires here.
            StopLastFade();
            InitFade(FadeState.FadeIn, callback);
            // InitFade has just marked the fade incomplete, so FadeCompleteImmediately snaps the
            // value to 1 and runs the callback, and the event that follows reports IsCompleted
            // true.
            if (duration <= 0)
            {
                FadeCompleteImmediately();
                OnFadeStateChanged?.Invoke(this, CreateEventArgs());
                return;
            }
            fadeHandle = CoroutineManager.Instance.StartCoroutine(StartFade(duration));
        }

        public void FadeOut(float duration = 0.2f, Action callback = null)
        {
            StopLastFade();
            InitFade(FadeState.FadeOut, callback);
            if (duration <= 0)
            {
                FadeCompleteImmediately();
                OnFadeStateChanged?.Invoke(this, CreateEventArgs());
                return;
            }
            fadeHandle = CoroutineManager.Instance.StartCoroutine(StartFade(duration));
        }

        private void InitFade(FadeState fadeState, Action callback)
        {
            this.fadeState = fadeState;
            completedCallback = callback;
            isCompleted = false;
        }

        private BlackFadeEventArgs CreateEventArgs()
        {
            return new BlackFadeEventArgs()
            {
                FadeState = fadeState,
                FadeValue = fadeValue,
                IsCompleted = isCompleted
            };
        }

        private void StopLastFade()
        {
            FadeCompleteImmediately();
        }

        private void FadeCompleteImmediately()
        {
            // Prevents finishing twice, so each callback runs at most once.
            if (isCompleted) return;
            switch (fadeState)
            {
                case FadeState.None:
                    return;
                case FadeState.FadeIn:
                    CoroutineManager.Instance.StopCoroutine(fadeHandle);
                    fadeValue = 1;
                    break;
                case FadeState.FadeOut:
                    CoroutineManager.Instance.StopCoroutine(fadeHandle);
                    fadeValue = 0;
                    break;
            }
            FadeComplete();
        }
        
        private void FadeComplete()
        {
            fadeHandle = null;
            // Set before the callback, so a fade started from inside the callback is not treated
            // as still running.
            isCompleted = true;
            completedCallback?.Invoke();
        }

        private Action completedCallback;

        private IEnumerator StartFade(float duration)
        {
            // Restarts from the far end (0 for FadeIn) instead of the current value; the first
            // state event reports IsCompleted false.
            fadeValue = fadeState == FadeState.FadeIn ? 0 : 1;
            OnFadeStateChanged?.Invoke(this, CreateEventArgs());
            //这样做的目的是保证在第一帧进行渐隐或渐现动作，不丢帧
            //一旦丢失帧，会有达到渐变状态时间的运算偏差
            yield return null;

            var startFadeValue = fadeValue;
            var targetFadeValue = fadeState == FadeState.FadeIn ? 1 : 0;
            var time = 0f;
            while (true)
            {
                // Unscaled time keeps the fade moving while Time.timeScale is 0. Example: with
                // duration 0.2, 0.05 s in, FadeIn gives Lerp(0, 1, 0.25) = 0.25; the clamp holds
                // the last step at the target.
                time += Time.unscaledDeltaTime;
                var value = Mathf.Lerp(startFadeValue, targetFadeValue, Mathf.Clamp01(time / duration));
                if (!Mathf.Approximately(fadeValue, value))
                {
                    fadeValue = value;
                    OnFadeValueChanged?.Invoke(this, CreateEventArgs());
                }
                if (time >= duration) break;
                yield return null;
            }
            FadeComplete();
            OnFadeStateChanged?.Invoke(this, CreateEventArgs());
        }
    }
}
