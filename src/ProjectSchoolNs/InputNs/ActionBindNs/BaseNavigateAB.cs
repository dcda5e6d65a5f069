/*
 * Turns a pair of negative and positive InputActions, fetched once from the subclass in OnInit,
 * into navigate events carrying direction and value. ClickTriggerIH, the default handler, fires
 * one event per direction each time that direction's value reaches DeadZone and falls back below
 * it. IntervalTriggerIH instead fires at once on press and repeats while held, first after
 * FirstInterval, then at a gap blended from Interval.x to Interval.y over Speed seconds. Both
 * handlers route the started, performed and canceled callbacks of each action to one method per
 * direction and emit through CreateEventArgs and InternalTriggerEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 提供所有方向键共用的一系列交互处理器
    /// </summary>
    public abstract class BaseNavigateAB : ActionBind<BaseNavigateAB, NavigateEventArgs>
    {
        /// <summary>
        /// Tracks each direction separately: a flag is set when the value reaches DeadZone and the
        /// event fires when it drops back below, so a direction fires once per press and release.
        /// </summary>
        public class ClickTriggerIH : ActionBindInteractionHandler<BaseNavigateAB>
        {
            /// <summary>
            /// 小于该阈值的值将被忽略(视作0).
            /// </summary>
            public float DeadZone = 0.2f;

            private bool isPassedNegative;
            private bool isPassedPositive;

            protected override void Setup()
            {
                actionBind.negativeAction.started += NegativeCallback;
                actionBind.negativeAction.performed += NegativeCallback;
                actionBind.negativeAction.canceled += NegativeCallback;

                actionBind.positiveAction.started += PositiveCallback;
                actionBind.positiveAction.performed += PositiveCallback;
                actionBind.positiveAction.canceled += PositiveCallback;
            }

            protected override void Shutdown()
            {
                actionBind.negativeAction.started -= NegativeCallback;
                actionBind.negativeAction.performed -= NegativeCallback;
                actionBind.negativeAction.canceled -= NegativeCallback;

                actionBind.positiveAction.started -= PositiveCallback;
                actionBind.positiveAction.performed -= PositiveCallback;
                actionBind.positiveAction.canceled -= PositiveCallback;
                isPassedNegative = false;
                isPassedPositive = false;
            }

            private void NegativeCallback(InputAction.CallbackContext obj)
            {
                var value = obj.ReadValue<float>();
                // Magnitudes under DeadZone become exactly 0, which the == 0 checks below compare
                // against; e.g. 0.15 with DeadZone 0.2 reads as 0.
                value = Mathf.Abs(value) < DeadZone ? 0 : value;

                // Already past the threshold: a return to 0 completes the click, and any other
                // value is ignored while held.
                if (isPassedNegative)
                {
                    if (value == 0)
                    {
                        var navigateArgs = actionBind.CreateEventArgs();
                        navigateArgs.IsPositive = false;
                        navigateArgs.TriggerCount = 1;
                        navigateArgs.Value = -Mathf.Abs(value);
                        actionBind.InternalTriggerEvent(navigateArgs);
                        isPassedNegative = false;
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (value == 0)
                    {
                        return;
                    }
                }

                // The first value at or above DeadZone arms the release.
                isPassedNegative = true;
            }

            private void PositiveCallback(InputAction.CallbackContext obj)
            {
                var value = obj.ReadValue<float>();
                value = Mathf.Abs(value) < DeadZone ? 0 : value;

                if (isPassedPositive)
                {
                    if (value == 0)
                    {
                        var navigateArgs = actionBind.CreateEventArgs();
                        navigateArgs.IsPositive = true;
                        navigateArgs.TriggerCount = 1;
                        navigateArgs.Value = Mathf.Abs(value);
                        actionBind.InternalTriggerEvent(navigateArgs);
                        isPassedPositive = false;
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    if (value == 0)
                    {
                        return;
                    }
                }

                isPassedPositive = true;
            }
        }

        /// <summary>
        /// Auto-repeat for navigation in which the most recently pressed direction drives the
        /// repeat.
        /// </summary>
        public class IntervalTriggerIH : ActionBindInteractionHandler<BaseNavigateAB>
        {
            /// <summary>
            /// 小于该阈值的值将被忽略(视作0).
            /// </summary>
            public float DeadZone = 0.2f;

            /// <summary>
            /// Delay between the immediate first event and the second.
            /// </summary>
            public float FirstInterval = 0.5f;

            /// <summary>
            /// 两次触发的间隔时间,x为起始时间，y为最终时间
            /// </summary>
            public Vector2 Interval = new Vector2(0.2f, 0.2f);

            /// <summary>
            /// 间隔时间逐渐由x变为y的时间,小于等于0则间隔时间恒定为y（第一次触发延时使用FirstInterval）
            /// </summary>
            public float Speed = 2;

            private bool isPassedNegative;
            private bool isPassedPositive;
            private int triggerCount;
            private float time;
            private float speedTime;

            private float negativeValue;

            private float positiveValue;

            //0无，1负向，2正向
            private int useState;

            protected override void Setup()
            {
                actionBind.negativeAction.started += NegativeCallback;
                actionBind.negativeAction.performed += NegativeCallback;
                actionBind.negativeAction.canceled += NegativeCallback;

                actionBind.positiveAction.started += PositiveCallback;
                actionBind.positiveAction.performed += PositiveCallback;
                actionBind.positiveAction.canceled += PositiveCallback;

                useState = 0;
            }

            protected override void Shutdown()
            {
                actionBind.negativeAction.started -= NegativeCallback;
                actionBind.negativeAction.performed -= NegativeCallback;
                actionBind.negativeAction.canceled -= NegativeCallback;

                actionBind.positiveAction.started -= PositiveCallback;
                actionBind.positiveAction.performed -= PositiveCallback;
                actionBind.positiveAction.canceled -= PositiveCallback;
                isPassedNegative = false;
                isPassedPositive = false;
                triggerCount = 0;
                time = 0;
                speedTime = 0;
                negativeValue = 0;
                positiveValue = 0;

                useState = 0;
            }

            protected override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);

                if (useState == 0) return;

                time += deltaTime;

                // triggerCount is 1 only between the immediate press event and the second event,
                // so FirstInterval is used for that gap.
                if (triggerCount == 1)
                {
                    if (time >= FirstInterval)
                    {
                        //第一次触发启用延时
                        time = 0;
                        speedTime = 0;
                        Trigger();
                    }
                }
                else
                {
                    speedTime += deltaTime;
                    // The gap moves from x to y as speedTime grows; Speed is floored at 0.01 to
                    // avoid dividing by zero, and Mathf.Lerp clamps, so after Speed seconds it
                    // stays at y. With the defaults events come at 0, 0.5, 0.7 and 0.9 s; with
                    // Interval (0.5, 0.1) and Speed 2, one second into repeating the gap is 0.3.
                    var v = Mathf.Lerp(Interval.x, Interval.y, speedTime / Mathf.Max(Speed, 0.01f));
                    if (time >= v)
                    {
                        time = 0;
                        Trigger();
                    }
                }
            }

            private void Trigger()
            {
                triggerCount++;
                //应该优先触发将要触发的事件
                switch (useState)
                {
                    case 1:
                    {
                        var args = actionBind.CreateEventArgs();
                        args.IsPositive = false;
                        args.Value = negativeValue;
                        actionBind.InternalTriggerEvent(args);
                        break;
                    }
                    case 2:
                    {
                        var args = actionBind.CreateEventArgs();
                        args.IsPositive = true;
                        args.Value = positiveValue;
                        actionBind.InternalTriggerEvent(args);
                        break;
                    }
                }
            }

            private void NegativeCallback(InputAction.CallbackContext obj)
            {
                var value = obj.ReadValue<float>();
                value = Mathf.Abs(value);
                // The canceled phase forces 0 whatever the action reads, and a value at or above
                // DeadZone is stored with a minus sign; e.g. reading 0.8 stores -0.8.
                value = value < DeadZone || obj.canceled ? 0 : -value;

                // Stored before the state checks, so repeats carry the current value.
                negativeValue = value;

                if (isPassedNegative)
                {
                    if (value == 0)
                    {
                        isPassedNegative = false;
                        // Releasing the active direction hands the repeat to the other direction
                        // if it is still held, with all timers reset; releasing the inactive
                        // direction changes nothing else.
                        if (useState == 1)
                        {
                            useState = isPassedPositive ? 2 : 0;
                            time = 0;
                            speedTime = 0;
                            triggerCount = 0;
                        }
                    }

                    return;
                }

                if (value == 0)
                {
                    return;
                }

                // A fresh press takes over the repeat even if the other direction is held, and
                // fires at once.
                time = 0;
                speedTime = 0;
                triggerCount = 0;
                isPassedNegative = true;
                useState = 1;
                Trigger();
            }

            private void PositiveCallback(InputAction.CallbackContext obj)
            {
                var value = obj.ReadValue<float>();
                value = Mathf.Abs(value);
                // Same as the negative side, but the value keeps its positive sign.
                value = value < DeadZone || obj.canceled ? 0 : value;

                positiveValue = value;

                if (isPassedPositive)
                {
                    if (value == 0)
                    {
                        isPassedPositive = false;
                        // Mirrors the negative side: the repeat falls back to the negative
                        // direction only if it is still held.
                        if (useState == 2)
                        {
                            useState = isPassedNegative ? 1 : 0;
                            time = 0;
                            speedTime = 0;
                            triggerCount = 0;
                        }
                    }

                    return;
                }

                if (value == 0)
                {
                    return;
                }

                time = 0;
                speedTime = 0;
                triggerCount = 0;
                isPassedPositive = true;
                useState = 2;
                Trigger();
            }
        }

        private InputAction negativeAction;

        private InputAction positiveAction;
        /// <summary>
        /// Per-direction descriptions, exposed through the properties below and settable by
        /// subclasses.
        /// </summary>
        protected ActionDescriptionInfo negativeActionDescriptionInfo;
        protected ActionDescriptionInfo positiveActionDescriptionInfo;

        protected abstract void GetInputActions(out InputAction negativeAction, out InputAction positiveAction);

        public ActionDescriptionInfo NegativeActionDescriptionInfo
        {
            get => negativeActionDescriptionInfo;
            set => negativeActionDescriptionInfo = value;
        }

        public ActionDescriptionInfo PositiveActionDescriptionInfo
        {
            get => positiveActionDescriptionInfo;
            set => positiveActionDescriptionInfo = value;
        }

        public InputAction NegativeAction => negativeAction;
        public InputAction PositiveAction => positiveAction;

        protected override void OnInit()
        {
            // The handlers subscribe to both actions, so both must be non-null before any handler
            // is set up.
            GetInputActions(out negativeAction, out positiveAction);
        }

        protected override void Reset()
        {
            base.Reset();
            negativeAction = null;
            positiveAction = null;
        }

        protected override bool TryGetDefaultInteractionHandler(out IActionBindInteractionHandler<BaseNavigateAB> interactionHandler)
        {
            // ClickTriggerIH is the default, so without a configured handler each direction fires
            // once per press and release.
            interactionHandler = new ClickTriggerIH();
            return true;
        }

        public override void GetInputActions(ICollection<InputAction> inputActions)
        {
            // Adds both actions as they are, negative first.
            inputActions.Add(negativeAction);
            inputActions.Add(positiveAction);
        }
    }
}
