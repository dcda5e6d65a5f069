/*
 * Turns one button InputAction into click events through swappable interaction handlers. Each
 * handler subscribes to the action's started, performed and canceled callbacks in Setup and
 * unsubscribes in Shutdown. A handler builds its args through the bind, passes them to
 * InternalTriggerEvent and then raises OnClick, with ClickCount telling listeners which click,
 * multi-click or repeat this is. The Click and LongPress handlers register in a static table keyed
 * by InputAction, so a click handler can see that a long-press handler shares its action and then
 * skip the click after a long hold. The action is fetched once from the subclass in OnInit, and
 * ClickIH is the handler used when none is chosen.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 提供所有按钮共用的一系列交互处理器
    /// </summary>
    public abstract class BaseButtonAB : ActionBind<BaseButtonAB, ButtonEventArgs>
    {
        /// <summary>
        /// Tags which handler registers in the shared ButtonState; in the shown code ClickIH
        /// registers Click and LongPressTriggerIH registers LongPress.
        /// </summary>
        public enum InteractionHandlerType
        {
            Click,
            DoubleClick,
            LongPress,
            Interval,
            Combo1Click,
            None
        }

        /// <summary>
        /// Per-action record shared by every handler bound to the same InputAction; userTypes is a
        /// list, so two handlers of the same type count twice and each must return its own entry.
        /// </summary>
        private class ButtonState
        {
            public InputAction InputAction;
            public List<InteractionHandlerType> userTypes = new List<InteractionHandlerType>(8);
            /// <summary>
            /// Click is added while a ClickIH press is in progress and removed on its release.
            /// </summary>
            public HashSet<InteractionHandlerType> listenTypes = new HashSet<InteractionHandlerType>(4);
            public bool IsConfirmHandlerType;
            public InteractionHandlerType HandlerType;
        }

        /// <summary>
        /// An entry is created by the first ReqButtonState for an action and dropped once
        /// RetButtonState has removed its last user type.
        /// </summary>
        private static Dictionary<InputAction, ButtonState> buttonStates = new Dictionary<InputAction, ButtonState>(16);

        [Serializable]
        public class NoneIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            protected override void Setup()
            {
            }

            protected override void Shutdown()
            {
            }
        }

        [Serializable]
        public class PointDownIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            protected override void Setup()
            {
                // Without a bind or an action there is nothing to subscribe to; Shutdown makes the
                // same check so the unsubscribe mirrors it.
                if (actionBind == null || actionBind.buttonInputAction == null)
                {
                    return;
                }

                actionBind.buttonInputAction.performed += Performed;
            }

            protected override void Shutdown()
            {
                if (actionBind == null || actionBind.buttonInputAction == null)
                {
                    return;
                }

                actionBind.buttonInputAction.performed -= Performed;
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                // Callbacks are ignored while the handler is not set up.
                if (!isSetup)
                {
                    return;
                }

                var eventArgs = actionBind.CreateEventArgs();
                eventArgs.ClickCount = 1;
                actionBind.InternalTriggerEvent(eventArgs);
                actionBind.OnClick?.Invoke();
            }
        }

        [Serializable]
        public class ClickIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            public ClickIH()
            {
            }

            /// <summary>
            /// Convenience constructors that attach press and release listeners up front.
            /// </summary>
            public ClickIH(Action onPerformed, Action onCanceled)
            {
                OnPerformed = onPerformed;
                OnCanceled = onCanceled;
            }

            public ClickIH(Action<bool> onStateChanged)
            {
                OnStateChanged = onStateChanged;
            }

            public event Action OnPerformed;
            public event Action OnCanceled;
            public event Action<bool> OnStateChanged;

            /// <summary>
            /// True from the first started or performed callback until release; keeps the two
            /// callbacks from counting as two presses.
            /// </summary>
            private bool isPerformed;
            /// <summary>
            /// Unscaled time of the previous release, used to chain multi-clicks.
            /// </summary>
            private float lastTriggerTime;
            private int clickCount;
            /// <summary>
            /// Shared record obtained in Setup and returned in Shutdown; null outside that window.
            /// </summary>
            private ButtonState buttonState;

            /// <summary>
            /// 常规点击状态下，InputActin开始交互时重新监听时间，
            /// 只有在监听最新交互到点击完成间隔才触发Click事件，
            /// 防止长按被满足连续点击条件先触发Click事件
            /// </summary>
            private float startListenTime;

            /// <summary>
            /// 是否需要在交互处理器激活时就检测按钮是否被按下
            /// </summary>
            public bool InitState = false;

            public bool IsPerformed => isPerformed;

            protected override void Setup()
            {
                if (actionBind == null || actionBind.buttonInputAction == null)
                {
                    return;
                }

                // Both started and performed map to Performed; the isPerformed guard lets only the
                // first one count.
                actionBind.buttonInputAction.started += Performed;
                actionBind.buttonInputAction.performed += Performed;
                actionBind.buttonInputAction.canceled += Canceled;

                // Registers as a Click user, so the shared record also shows whether a LongPress
                // handler is on this action.
                ReqButtonState(ref buttonState, actionBind.buttonInputAction, InteractionHandlerType.Click);

                // When InitState is set and the button is already held at Setup, the press is
                // recorded immediately so the later release still produces a click; a default
                // context is passed because Performed does not read it.
                if (InitState && actionBind.buttonInputAction.IsPressed())
                {
                    //设备初始状态按下时，设置为按下状态
                    Performed(default);
                }
            }

            protected override void Shutdown()
            {
                if (actionBind == null || actionBind.buttonInputAction == null)
                {
                    return;
                }

                actionBind.buttonInputAction.started -= Performed;
                actionBind.buttonInputAction.performed -= Performed;
                actionBind.buttonInputAction.canceled -= Canceled;

                // Resets press and chain tracking so the next press after a later Setup is not
                // treated as already held.
                isPerformed = false;
                clickCount = 0;

                // Returns this handler's Click entry; the shared record is dropped when no other
                // handler on the action still uses it.
                RetButtonState(ref buttonState, InteractionHandlerType.Click);
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                if (!isSetup)
                {
                    return;
                }

                if (isPerformed)
                {
                    return;
                }

                isPerformed = true;
                buttonState.listenTypes.Add(InteractionHandlerType.Click);
                // Marks the start of this press so Canceled can measure how long it was held.
                startListenTime = Time.unscaledTime;
                OnPerformed?.Invoke();
                OnStateChanged?.Invoke(true);
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                Canceled();
            }

            private void Canceled()
            {
                if (!isSetup)
                {
                    return;
                }

                if (!isPerformed)
                {
                    return;
                }

                buttonState.listenTypes.Remove(InteractionHandlerType.Click);
                isPerformed = false;
                // A release within 0.3 s of the previous release extends the chain, otherwise a
                // new chain starts at 1; e.g. releases at 5.00, 5.20 and 5.45 give 1, 2 and 3, and
                // one at 6.00 gives 1 again. Count and time are updated before the long-press
                // check, so a skipped hold still moves the chain on.
                clickCount = Time.unscaledTime - lastTriggerTime < clickThresholdTime ? clickCount + 1 : 1;
                lastTriggerTime = Time.unscaledTime;

                //交互无效则忽略
                if (Time.unscaledTime - startListenTime > clickThresholdTime && buttonState.userTypes.Contains(InteractionHandlerType.LongPress))
                {
                    OnCanceled?.Invoke();
                    OnStateChanged?.Invoke(false);
                    return;
                }

                var eventArgs = actionBind.CreateEventArgs();
                eventArgs.ClickCount = clickCount;
                actionBind.InternalTriggerEvent(eventArgs);
                actionBind.OnClick?.Invoke();

                OnCanceled?.Invoke();
                OnStateChanged?.Invoke(false);
            }

            protected override void OnUpdate(float deltaTime)
            {
                // Polling means a release with no canceled callback is handled at most one update
                // late; the isPerformed guard in Canceled keeps a later callback from counting it
                // twice.
                if (isPerformed)
                {
                    if (!actionBind.buttonInputAction.IsPressed() && !actionBind.buttonInputAction.inProgress)
                    {
                        //UI状态下手动结束交互，有的设备这里显示按下的同时结束交互
                        Canceled();
                    }
                }
            }
        }

        [Serializable]
        public class DoubleClickIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            public float IntervalTime = 0.2f;

            private int clickCount;
            /// <summary>
            /// -1 makes the first release start a new count for any non-negative event time.
            /// </summary>
            private double lastTriggerTime = -1;

            protected override void Setup()
            {
                // Requires the bind and its action to exist when set up.
                actionBind.buttonInputAction.canceled += Canceled;
            }

            protected override void Shutdown()
            {
                actionBind.buttonInputAction.canceled -= Canceled;
                clickCount = 0;
                lastTriggerTime = -1;
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                if (!isSetup)
                {
                    return;
                }

                // A gap longer than IntervalTime restarts the count at 1; e.g. with 0.2, releases
                // at 4.00 and 4.15 reach 2 and fire, a third at 4.30 reaches 3 and fires nothing,
                // and one at 4.60 starts over.
                if (obj.time - lastTriggerTime > IntervalTime)
                {
                    lastTriggerTime = obj.time;
                    clickCount = 1;
                    return;
                }

                lastTriggerTime = obj.time;
                clickCount++;
                if (clickCount == 2)
                {
                    var eventArgs = actionBind.CreateEventArgs();
                    eventArgs.ClickCount = 2;
                    actionBind.InternalTriggerEvent(eventArgs);
                    actionBind.OnClick?.Invoke();
                }
            }
        }

        [Serializable]
        public class LongPressTriggerIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            public float KeepTime = 1.25f;

            /// <summary>
            /// Receives Start on press, Running with progress between 0 and 1, Finish on the update
            /// the hold completes, and Cancel on a release before completion.
            /// </summary>
            public event Action<EventArgs> OnUpdateState;

            public struct EventArgs
            {
                public State State;
                public float Progress;
            }

            public enum State
            {
                Start,
                Running,
                Cancel,
                Finish
            }

            /// <summary>
            /// Seconds held in the current press, accumulated from unscaled delta time.
            /// </summary>
            private float time;
            private bool isStart;
            /// <summary>
            /// Set once the long press has fired, so later updates and the release raise nothing
            /// more.
            /// </summary>
            private bool isTrigger;
            private ButtonState buttonState;

            /// <summary>
            /// 常规长按状态下，InputActin开始交互时重新监听时间，
            /// 只有在监听最新交互到长按超时满足长按条件才会触发事件，
            /// 防止点击交互被满足连续长按条件先触发长按事件
            /// </summary>
            private float startListenTime;

            protected override void Setup()
            {
                actionBind.buttonInputAction.started += Performed;
                actionBind.buttonInputAction.performed += Performed;
                actionBind.buttonInputAction.canceled += Canceled;

                // Registering as a LongPress user is what lets a ClickIH on the same action skip
                // clicks after a long hold.
                ReqButtonState(ref buttonState, actionBind.buttonInputAction, InteractionHandlerType.LongPress);
            }

            protected override void Shutdown()
            {
                actionBind.buttonInputAction.started -= Performed;
                actionBind.buttonInputAction.performed -= Performed;
                actionBind.buttonInputAction.canceled -= Canceled;
                isTrigger = false;
                isStart = false;
                time = 0;

                RetButtonState(ref buttonState, InteractionHandlerType.LongPress);
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                if (!isSetup)
                {
                    return;
                }

                // Started and performed both land here; only the first starts the timer.
                if (isStart)
                {
                    return;
                }

                isStart = true;
                isTrigger = false;
                time = 0;

                OnUpdateState?.Invoke(new EventArgs { State = State.Start, Progress = 0 });
                startListenTime = Time.unscaledTime;
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                Canceled();
            }

            private void Canceled()
            {
                if (!isSetup)
                {
                    return;
                }

                if (!isStart)
                {
                    return;
                }

                isStart = false;
                buttonState.listenTypes.Remove(InteractionHandlerType.LongPress);
                // After a completed long press the release is silent, so listeners see Finish
                // without a following Cancel.
                if (isTrigger)
                {
                    return;
                }

                OnUpdateState?.Invoke(new EventArgs { State = State.Cancel, Progress = 0 });
            }

            protected override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);

                if (!isStart)
                {
                    return;
                }

                if (isStart && !actionBind.buttonInputAction.IsPressed())
                {
                    //UI状态下手动结束交互，有的设备这里显示按下的同时结束交互
                    Canceled();
                    return;
                }

                if (isTrigger)
                {
                    return;
                }

                // Uses Time.unscaledDeltaTime rather than the passed deltaTime, so the hold time
                // does not follow Time.timeScale.
                time += Time.unscaledDeltaTime;
                // Progress clamps to 1; e.g. with KeepTime 1.25, 0.5 s held gives 0.4, and the
                // update reaching 1.25 reports Finish with progress 1.
                var t = Mathf.Clamp01(time / KeepTime);

                OnUpdateState?.Invoke(new EventArgs { State = time >= KeepTime ? State.Finish : State.Running, Progress = t });
                if (time < KeepTime)
                {
                }
                else
                {
                    isTrigger = true;
                    actionBind.InternalTriggerEvent(new ButtonEventArgs { ClickCount = 1 });
                    actionBind.OnClick?.Invoke();
                }
            }
        }

        [Serializable]
        public class IntervalTriggerIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            [Serializable]
            public class IntervalConfig
            {
                /// <summary>
                /// Minimum absolute value that counts as pressed.
                /// </summary>
                public float DeadZone = 0.5f;
                public bool FirstTrigger = true;

                public SmoothValue SmoothValue = new SmoothValue
                {
                    StartInterval = 1f,
                    TargetInterval = 3f,
                    StartValue = 0.2f,
                    TargetValue = 0.05f
                };
            }


            public IntervalConfig Config = new IntervalConfig();

            private bool isPress;
            private float time;
            private int triggerCount;

            protected override void Setup()
            {
                actionBind.buttonInputAction.started += OnStarted;
                actionBind.buttonInputAction.performed += OnPerformed;
                actionBind.buttonInputAction.canceled += OnCanceled;
            }

            private void OnCanceled(InputAction.CallbackContext obj)
            {
                Canceled();
            }

            private void Canceled()
            {
                if (!isSetup)
                {
                    return;
                }

                isPress = false;
                Config.SmoothValue.Reset();
                time = 0;
                triggerCount = 0;
            }

            private void OnPerformed(InputAction.CallbackContext obj)
            {
                if (!isSetup)
                {
                    return;
                }

                // A performed value below DeadZone counts as a release and resets the repeat; a
                // value at or above it fires only if OnStarted has not already fired for this
                // press.
                isPress = Mathf.Abs(obj.ReadValue<float>()) >= Config.DeadZone;
                if (!isPress)
                {
                    Config.SmoothValue.Reset();
                    time = 0;
                    triggerCount = 0;
                }

                if (isPress && triggerCount == 0)
                {
                    Trigger();
                }
            }

            private void OnStarted(InputAction.CallbackContext obj)
            {
                if (!isSetup)
                {
                    return;
                }

                // A started value below DeadZone does not start a press; a later performed
                // callback can still start it.
                if (Mathf.Abs(obj.ReadValue<float>()) < Config.DeadZone)
                {
                    return;
                }

                isPress = true;
                Trigger();
            }

            protected override void Shutdown()
            {
                actionBind.buttonInputAction.started -= OnStarted;
                actionBind.buttonInputAction.performed -= OnPerformed;
                actionBind.buttonInputAction.canceled -= OnCanceled;
                isPress = false;
                triggerCount = 0;
                time = 0;
                Config.SmoothValue.Reset();
            }

            protected override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);

                if (!isPress)
                {
                    return;
                }

                if (!actionBind.buttonInputAction.IsPressed())
                {
                    Canceled();
                    return;
                }

                // Time restarts at 0 after each fire, so each gap is measured from the previous
                // fire.
                var interval = Config.SmoothValue.Update(deltaTime);
                time += deltaTime;
                if (time >= interval)
                {
                    time = 0;
                    Trigger();
                }
            }

            private void Trigger()
            {
                // triggerCount increments first, so the first fire of a press reports ClickCount
                // 1, the next 2, and so on until a release resets it.
                triggerCount++;
                var eventArgs = actionBind.CreateEventArgs();
                eventArgs.ClickCount = triggerCount;
                actionBind.InternalTriggerEvent(eventArgs);
                actionBind.OnClick?.Invoke();
            }
        }

        /// <summary>
        /// 一个点击两个方向键
        /// </summary>
        [Serializable]
        public class Combo1ClickIH : ActionBindInteractionHandler<BaseButtonAB>
        {
            public InputAction ModifierAction;

            private bool isPressModifier;
            private bool isPress;

            protected override void Setup()
            {
                if (ModifierAction != null)
                {
                    ModifierAction.started += OnModifierPerformed;
                    ModifierAction.performed += OnModifierPerformed;
                    ModifierAction.canceled += OnModifierCanceled;
                }

                actionBind.buttonInputAction.started += Performed;
                actionBind.buttonInputAction.performed += Performed;
                actionBind.buttonInputAction.canceled += Canceled;
            }

            protected override void Shutdown()
            {
                if (ModifierAction != null)
                {
                    ModifierAction.started -= OnModifierPerformed;
                    ModifierAction.performed -= OnModifierPerformed;
                    ModifierAction.canceled -= OnModifierCanceled;
                }

                actionBind.buttonInputAction.started -= Performed;
                actionBind.buttonInputAction.performed -= Performed;
                actionBind.buttonInputAction.canceled -= Canceled;
                isPressModifier = false;
                isPress = false;
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                isPress = true;
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                // The check runs before the flag is cleared, so the first release still sees both
                // held; the second release then finds one flag already cleared and fires nothing.
                CheckTrigger();
                isPress = false;
            }

            private void OnModifierPerformed(InputAction.CallbackContext obj)
            {
                isPressModifier = true;
            }

            private void OnModifierCanceled(InputAction.CallbackContext obj)
            {
                CheckTrigger();
                isPressModifier = false;
            }

            void CheckTrigger()
            {
                if (isPressModifier && isPress)
                {
                    var eventArgs = actionBind.CreateEventArgs();
                    eventArgs.ClickCount = 1;
                    actionBind.InternalTriggerEvent(eventArgs);
                    actionBind.OnClick?.Invoke();
                }
            }

            protected override void OnUpdate(float deltaTime)
            {
                // Polls both actions to catch a release that produced no canceled callback; each
                // flag is cleared right after its check, so a release is handled once whether it
                // comes from a callback or from here.
                if (isPressModifier)
                {
                    if (ModifierAction == null || !ModifierAction.IsPressed())
                    {
                        CheckTrigger();
                        isPressModifier = false;
                    }
                }

                if (isPress && !actionBind.buttonInputAction.IsPressed())
                {
                    CheckTrigger();
                    isPress = false;
                }
            }
        }

        /// <summary>
        /// Fetched from the subclass in OnInit and cleared in Reset.
        /// </summary>
        private InputAction buttonInputAction;
        public InputAction BindInputAction => buttonInputAction;
        public delegate void ClickEvent();

        public event ClickEvent OnClick;
        /// <summary>
        /// Seconds: ClickIH's window for chaining releases into multi-clicks, and the hold length
        /// above which it treats a press as a long press.
        /// </summary>
        private const float clickThresholdTime = 0.3f;

        protected abstract void GetInputAction(out InputAction inputAction);

        /// <summary>
        /// 设置点击事件监听
        /// </summary>
        public BaseButtonAB SetCallback(ClickEvent clickEvent)
        {
            // Returns the bind so calls can be chained.
            OnClick += clickEvent;

            return this;
        }

        /// <summary>
        /// 移除点击事件监听
        /// </summary>
        public BaseButtonAB UnsetCallback(ClickEvent clickEvent)
        {
            OnClick -= clickEvent;

            return this;
        }

        protected override void OnInit()
        {
            GetInputAction(out buttonInputAction);
        }

        protected override void Reset()
        {
            base.Reset();
            // Drops every click subscriber along with the action.
            OnClick = null;
            buttonInputAction = null;
        }

        public override void GetInputActions(ICollection<InputAction> inputActions)
        {
            // Adds nothing when no action was supplied.
            if (buttonInputAction != null)
            {
                inputActions.Add(buttonInputAction);
            }
        }

        protected override bool TryGetDefaultInteractionHandler(out IActionBindInteractionHandler<BaseButtonAB> interactionHandler)
        {
            // ClickIH is the default, so a bind without a configured handler raises clicks on
            // release.
            interactionHandler = new ClickIH();
            return true;
        }


        /// <summary>
        /// Attaches the caller to the shared record for inputAction, creating it on first use, and
        /// hands the record back through state.
        /// </summary>
        private static void ReqButtonState(ref ButtonState state, InputAction inputAction, InteractionHandlerType interactionHandlerType)
        {
            if (!buttonStates.TryGetValue(inputAction, out var st))
            {
                st = buttonStates[inputAction] = new ButtonState();
                st.InputAction = inputAction;
            }

            st.userTypes.Add(interactionHandlerType);
            state = st;
        }

        private static void RetButtonState(ref ButtonState state, InteractionHandlerType interactionHandlerType)
        {
            // The caller's reference is cleared first, so it is null even when the record is gone
            // from the table or the type was not registered.
            var st = state;
            state = null;

            if (!buttonStates.ContainsKey(st.InputAction))
            {
                return;
            }

            // Removes one entry of this type; if none was registered the record stays as it is.
            var r = st.userTypes.Remove(interactionHandlerType);
            if (!r)
            {
                return;
            }

            // Other handlers still use the record, so it stays in the table.
            if (st.userTypes.Count > 0)
            {
                return;
            }

            buttonStates.Remove(st.InputAction);
        }
    }
}
