/*
 * Hold-to-skip control. With mouse and keyboard, Update adds unscaled time while cancel is held,
 * fills the progress image, and calls Skip once keepTime is reached. When gamepad focus is
 * enabled, Update returns early and SkipVFC takes over. SkipVFC sets up two long-press action
 * binds, a gamepad Back button and the keyboard/mouse static Back bind. These drive the same
 * progress image and IsPress through OnUpdateState, and their trigger raises OnSkip. IsPress plays
 * waitTween forward or back only when the pressed state actually changes.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class SkipHandler : MonoBehaviour
    {
        [SerializeField] private Image progress;
        [SerializeField] private TweenPlayer waitTween;
        [SerializeField] KeyDisplayFromActionBinds keyDisplay;

        /// <summary>
        /// OnEnable writes this field directly, so resetting it does not play the tween.
        /// </summary>
        private bool isPress = false;

        public bool IsPress
        {
            get => isPress;
            set
            {
                if (isPress == value) return;
                isPress = value;

                if (isPress)
                {
                    waitTween.SetForwardDirectionAndEnabled();
                }
                else
                {
                    waitTween.SetBackDirectionAndEnabled();
                }
            }
        }

        private SkipVFC skipVFC;
        private LongPressHandler longPressHandler;
        private float time;
        public event Action OnSkip;
        /// <summary>
        /// Seconds the button must be held before skipping; SetKeepTime updates this and the
        /// controller's long-press triggers.
        /// </summary>
        private float keepTime = 1.25f;

        public void SetKeepTime(float keepTime)
        {
            this.keepTime = keepTime;
            // Before Awake the controller does not exist yet; the stored value is handed to it
            // once it is created.
            skipVFC?.SetKeepTime(keepTime);
        }

        void Awake()
        {
            skipVFC = new SkipVFC(this);
            skipVFC.Init(gameObject, InputDeviceMask.All);
            skipVFC.SetKeepTime(keepTime);
            skipVFC.KeyDisplay = keyDisplay;
            skipVFC.OnSkip += () => { OnSkip?.Invoke(); };


            longPressHandler = gameObject.GetOrAddComponent<LongPressHandler>();
        }

        private void OnEnable()
        {
            isPress = false;
            // Reset to unpressed and snap the tween to its start, then activate the action binds.
            waitTween.normalizedTime = 0;
            skipVFC.Setup();
        }

        private void OnDisable()
        {
            skipVFC.Shutdown();
        }

        void Update()
        {
            if (Singleton<FocusManager>.Instance.IsEnableGamePad) return; //手柄Focus下交由VFC处理

            if (Module<InputModule>.Instance.IsPressCancel)
            {
                IsPress = true;

                // Unscaled time keeps the hold working while the time scale is 0; e.g. with
                // keepTime 1.25, half a second of holding fills 0.4.
                time += Time.unscaledDeltaTime;
                progress.fillAmount = Mathf.Clamp01(time / keepTime);
                if (time >= keepTime)
                {
                    Skip();
                }
            }
            else
            {
                IsPress = false;

                time = 0;
                progress.fillAmount = 0;
            }
        }

        public void Skip()
        {
            time = 0;
            progress.fillAmount = 0;
            // Deactivating runs OnDisable, which shuts the controller down; listeners are notified
            // after that.
            gameObject.SetActive(false);
            OnSkip?.Invoke();
        }

        class SkipVFC : VirtualFocusController
        {
            private IActionBindHandle<ButtonAB> backHandle;
            private IActionBindHandle<ButtonAB> escHandle;
            public event Action OnSkip;
            private SkipHandler skipHandler;
            private float keepTime = 1.25f;

            public SkipVFC(SkipHandler skipHandler)
            {
                this.skipHandler = skipHandler;
            }

            public void SetKeepTime(float keepTime)
            {
                this.keepTime = keepTime;
                // Handles stay null until OnInitController runs; until then only keepTime is
                // stored and used when the triggers are created.
                var backTrigger = backHandle?.ActionBind?.Handler as BaseButtonAB.LongPressTriggerIH;
                if (backTrigger != null)
                {
                    backTrigger.KeepTime = keepTime;
                }
                var escTrigger = escHandle?.ActionBind?.Handler as BaseButtonAB.LongPressTriggerIH;
                if (escTrigger != null)
                {
                    escTrigger.KeepTime = keepTime;
                }
            }

            protected override void OnInitController()
            {
                // Gamepad Back button, described as skip for gamepad display only.
                backHandle = ReqActionBind<ButtonAB>(true);
                backHandle.ActionBind.Init(ButtonKeyType.Back, new ActionDescriptionInfo { Desc = FrameworkNs.Framework.I18nMgr.GetText("跳过"), DeviceMask = InputDeviceMask.Gamepad });
                backHandle.ActionBind.SetCallback(OnTrigger);
                var longPressTrigger = new BaseButtonAB.LongPressTriggerIH()
                                       {
                                               KeepTime = keepTime,
                                       };
                longPressTrigger.OnUpdateState += OnUpdateState;
                backHandle.ActionBind.SetHandler(longPressTrigger);


                escHandle = ReqActionBind<ButtonAB>(true);
                // Keyboard/mouse counterpart, bound by the static Back path.
                escHandle.ActionBind.Init("StaticBind/Back", new ActionDescriptionInfo { Desc = FrameworkNs.Framework.I18nMgr.GetText("跳过"), DeviceMask = InputDeviceMask.KeyboardMouse });
                escHandle.ActionBind.SetCallback(OnTrigger);
                // Each bind gets its own trigger instance, but both report to the same
                // OnUpdateState.
                longPressTrigger = new BaseButtonAB.LongPressTriggerIH()
                                   {
                                           KeepTime = keepTime,
                                   };
                longPressTrigger.OnUpdateState += OnUpdateState;
                escHandle.ActionBind.SetHandler(longPressTrigger);
            }

            private void OnUpdateState(BaseButtonAB.LongPressTriggerIH.EventArgs obj)
            {
                switch (obj.State)
                {
                    case BaseButtonAB.LongPressTriggerIH.State.Start:
                        skipHandler.progress.fillAmount = 0; //这里有时候不是归0状态，强行归0
                        skipHandler.IsPress = true;
                        break;
                    case BaseButtonAB.LongPressTriggerIH.State.Running:
                        // Long-press progress is copied straight into the fill amount.
                        skipHandler.progress.fillAmount = obj.Progress;
                        break;
                    case BaseButtonAB.LongPressTriggerIH.State.Cancel:
                        skipHandler.progress.fillAmount = 0;
                        skipHandler.IsPress = false;
                        break;
                    case BaseButtonAB.LongPressTriggerIH.State.Finish:
                        // Finish clears the display like Cancel; the skip itself arrives through
                        // the OnTrigger callback.
                        skipHandler.progress.fillAmount = 0;
                        skipHandler.IsPress = false;
                        break;
                }
            }

            void OnTrigger()
            {
                // Raises the outer OnSkip directly rather than through Skip, so the time and the
                // active state are left as they are.
                OnSkip?.Invoke();
            }
        }
    }
}
