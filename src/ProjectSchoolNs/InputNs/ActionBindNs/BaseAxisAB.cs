/*
 * Binds one InputAction as a two-axis input and turns its performed and canceled callbacks into
 * AxisEventArgs events through one of two nested handlers. The default TriggerIH raises Start when
 * the value filtered by dead zone and direction leaves zero, then Running on every update with the
 * change since the last event, and End when it returns to zero. IntervalTriggerIH instead repeats
 * Running events like key repeat: one right away, the next after FirstInterval, then at an
 * interval that shrinks from Interval.x to Interval.y over Speed seconds. Both subscribe in Setup
 * and unsubscribe in Shutdown, so inputAction has to be assigned before the bind is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.Windows;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// Passing itself as TActionBind gives the nested handlers a BaseAxisAB reference, through
    /// which they reach the protected inputAction, CreateEventArgs and InternalTriggerEvent.
    /// </summary>
    public abstract class BaseAxisAB : ActionBind<BaseAxisAB, AxisEventArgs>
    {
        /// <summary>
        /// 输入动作
        /// </summary>
        protected InputAction inputAction;

        /// <summary>
        /// 获取绑定的输入动作
        /// </summary>
        public InputAction BindInputAction => this.inputAction;


        /// <summary>
        /// 方向检查类型，默认为 Full
        /// </summary>
        protected CheckDirectionType checkDirectionType = CheckDirectionType.Full;

        /// <summary>
        /// 获取方向检查类型
        /// </summary>
        public CheckDirectionType CheckDirectionType => checkDirectionType;


        /// <summary>
        /// 设置方向检查类型（开启后生效）
        /// </summary>
        /// <param name="checkDirectionType">方向检查类型（默认 Full）</param>
        /// <returns></returns>
        public virtual BaseAxisAB SetCheckDirectionType(CheckDirectionType checkDirectionType)
        {
            // While enabled the request is ignored and the bind is returned unchanged, because
            // handlers read CheckDirectionType on every input; set it before Enable.
            if (this.IsEnabled)
            {
                return this;
            }
            this.checkDirectionType = checkDirectionType;
            return this;
        }

        /// <inheritdoc cref="InputActionInterface.GetInputActions"/>
        public override void GetInputActions(ICollection<InputAction> inputActions)
        {
            inputActions.Add(this.inputAction);
        }


        protected override bool TryGetDefaultInteractionHandler(
            out IActionBindInteractionHandler<BaseAxisAB> interactionHandler)
        {
            // A new handler is made only when none is stored; OnEnable keeps it in the field, so
            // it is reused across enables until Reset clears it.
            interactionHandler = new TriggerIH();
            return true;
        }


        /// <summary>
        /// 触发式交互处理器
        /// </summary>
        public class TriggerIH : ActionBindInteractionHandler<BaseAxisAB>
        {
            /// <summary>
            /// 得到死区的范围，范围由 0 到 1
            /// </summary>
            public float DeadZone = 0.1f;

            /// <summary>
            /// True from the Start event until the End event, i.e. while the filtered value is
            /// non-zero.
            /// </summary>
            private bool isTrigger;

            /// <summary>
            /// The value last reported, the base for DeltaValue.
            /// </summary>
            private Vector2 oldValue;

            private Vector2 value;

            protected override void Setup()
            {
                // Only performed and canceled are observed; Shutdown removes these same delegates.
                this.actionBind.inputAction.performed += this.Performed;
                this.actionBind.inputAction.canceled += this.Canceled;

                // Starting from rest means the first non-zero input always raises Start.
                this.isTrigger = false;
                this.oldValue = default;
                this.value = default;
            }

            protected override void Shutdown()
            {
                this.actionBind.inputAction.performed -= this.Performed;
                this.actionBind.inputAction.canceled -= this.Canceled;

                // State is cleared without raising End, so listeners in the middle of a gesture
                // receive no closing event.
                this.value = Vector2.zero;
                this.oldValue = Vector2.zero;
                this.isTrigger = false;
            }

            protected override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);
                if (!this.isTrigger)
                {
                    return;
                }

                // Runs on every update while active, even when the value did not change, in which
                // case DeltaValue is zero.
                this.UpdateTrigger();
            }

            private void SetValue(Vector2 value)
            {
                this.oldValue = this.value;
                // The dead zone applies per axis, not radially: with 0.1, input (0.05, 0.8)
                // becomes (0, 0.8).
                if (Mathf.Abs(value.x) < this.DeadZone)
                {
                    value.x = 0;
                }

                if (Mathf.Abs(value.y) < this.DeadZone)
                {
                    value.y = 0;
                }

                // Full keeps both axes.
                switch (this.actionBind.CheckDirectionType)
                {
                    case CheckDirectionType.Horizontal:
                        value.y = 0;
                        break;
                    case CheckDirectionType.Vertical:
                        value.x = 0;
                        break;
                }

                this.value = value;

                // Only transitions between zero and non-zero raise Start or End; other changes
                // just update value for the next Running event.
                if (value == Vector2.zero)
                {
                    if (!this.isTrigger)
                    {
                        return;
                    }

                    this.isTrigger = false;
                    this.EndTrigger();
                }
                else
                {
                    if (this.isTrigger)
                    {
                        return;
                    }

                    this.isTrigger = true;
                    this.StartTrigger();
                }
            }

            private void StartTrigger()
            {
                var eventArgs = this.actionBind.CreateEventArgs();
                eventArgs.LifeCycle = EventLifeCycleType.Start;
                eventArgs.TriggerCount = 1;
                eventArgs.Value = this.value;
                // Start reports the whole value as its change, measured from rest.
                eventArgs.DeltaValue = this.value;
                this.oldValue = this.value;
                this.actionBind.InternalTriggerEvent(eventArgs);
            }

            private void UpdateTrigger()
            {
                var eventArgs = this.actionBind.CreateEventArgs();
                eventArgs.LifeCycle = EventLifeCycleType.Running;
                eventArgs.TriggerCount = 1;
                eventArgs.Value = this.value;
                // E.g. last reported (0.4, 0) and now (0.7, 0) gives DeltaValue (0.3, 0).
                eventArgs.DeltaValue = this.value - this.oldValue;
                this.oldValue = this.value;
                this.actionBind.InternalTriggerEvent(eventArgs);
            }

            private void EndTrigger()
            {
                var eventArgs = this.actionBind.CreateEventArgs();
                eventArgs.LifeCycle = EventLifeCycleType.End;
                eventArgs.Value = Vector2.zero;
                // Value is zero and the change undoes the previous value: after (0.7, 0),
                // DeltaValue is (-0.7, 0).
                eventArgs.DeltaValue = -this.oldValue;
                eventArgs.TriggerCount = 1;
                this.actionBind.InternalTriggerEvent(eventArgs);
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                this.SetValue(obj.ReadValue<Vector2>());
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                // A cancel counts as a return to zero, which raises End if a gesture is active.
                this.SetValue(Vector2.zero);
            }
        }

        /// <summary>
        /// 间隔触发式交互处理器
        /// </summary>
        public class IntervalTriggerIH : ActionBindInteractionHandler<BaseAxisAB>
        {
            /// <summary>
            /// 得到死区的范围，范围由 0 到 1，默认为 0.5，如果按下程度小于这个值，会被设置成 0。
            /// </summary>
            public float DeadZone = 0.5f;

            /// <summary>
            /// 首次触发的间隔时间，单位：s
            /// </summary>
            public float FirstInterval = 0.5f;

            /// <summary>
            /// 重复触发的间隔时间区间，单位 s，X 表示初始值，Y 表示最终值。
            /// <example>
            /// Interval = new Vector2(0.2, 0.01f);
            /// Speed = 1.5f;
            /// 表示：
            /// 1. 按下控制，到松开的过程中，如果按键的推动幅度大于 DeadZone，会触发多次
            /// 2. 首次触发后，需要等待 FirstInterval 时间才开始触发
            /// 3. 之后开始以 Interval.X 的时间触发，随着每次触发，间隔时间越来越短，直到达到 Interval.Y
            /// .   进阶的时间由 Speed 指定。
            /// 4. Speed 表示进阶的速度，单位：s
            /// </example>
            /// </summary>
            public Vector2 Interval = new Vector2(0.2f, 0.01f);

            /// <summary>
            /// 进阶速度，单位 s，表示从 Interval.X 过渡到 Interval.Y 的时间
            /// </summary>
            public float Speed = 1.5f;

            /// <summary>
            /// True while repetition is running.
            /// </summary>
            private bool isTrigger;

            /// <summary>
            /// Holds both axes after the dead zone; the direction filter is applied in Trigger.
            /// </summary>
            private Vector2 value;

            /// <summary>
            /// 计时器
            /// </summary>
            private float time;

            /// <summary>
            /// 进阶计时器
            /// </summary>
            private float speedTime;

            /// <summary>
            /// 触发次数
            /// </summary>
            private int triggerCount;

            /// <summary>
            /// 方向类型
            /// </summary>
            private DirectionType directionType;

            protected override void Setup()
            {
                this.actionBind.inputAction.performed += this.Performed;
                this.actionBind.inputAction.canceled += this.Canceled;
                this.isTrigger = false;
                this.value = default;
                this.time = 0;
                this.triggerCount = 0;
                this.directionType = DirectionType.None;
            }

            protected override void Shutdown()
            {
                this.actionBind.inputAction.performed -= this.Performed;
                this.actionBind.inputAction.canceled -= this.Canceled;
                this.isTrigger = false;
                this.value = default;
                this.time = 0;
                this.speedTime = 0;
                this.triggerCount = 0;
                this.directionType = DirectionType.None;
            }

            protected override void OnUpdate(float deltaTime)
            {
                base.OnUpdate(deltaTime);

                if (!this.isTrigger)
                {
                    return;
                }


                // Example with defaults: the first event fires on the push, the second 0.5 s
                // later, then intervals shrink from 0.2 s toward 0.01 s over 1.5 s.
                this.time += deltaTime;

                if (this.triggerCount == 1)
                {
                    // triggerCount is 1 only after the first event of a direction, so this branch
                    // is the FirstInterval wait.
                    if (this.time >= this.FirstInterval)
                    {
                        // Resetting time measures each interval from the last event and drops any
                        // overshoot, so at most one event fires per update even when the interval
                        // is shorter than a frame.
                        this.time = 0;
                        // Acceleration starts counting from the second event.
                        this.speedTime = 0;
                        this.Trigger();
                    }
                }
                else
                {
                    this.speedTime += deltaTime;
                    // Mathf.Lerp clamps its factor to 0..1, so after Speed seconds the interval
                    // stays at Interval.y; at speedTime 0.75 with defaults it is 0.105 s.
                    // Mathf.Max keeps the divisor at least 0.01.
                    var interval = Mathf.Lerp(this.Interval.x, this.Interval.y,
                        this.speedTime / Mathf.Max(this.Speed, 0.01f));
                    if (this.time >= interval)
                    {
                        this.time = 0;
                        this.Trigger();
                    }
                }
            }

            private void Trigger()
            {
                // The count is raised before the direction check, which may set it back to 1.
                this.triggerCount++;
                var eventArgs = this.actionBind.CreateEventArgs();

                // Horizontal and Vertical report only their axis; this handler always reports a
                // zero DeltaValue.
                switch (this.actionBind.CheckDirectionType)
                {
                    case CheckDirectionType.Horizontal:
                    {
                        var xValue = this.value.x;
                        eventArgs.Value = new Vector2(xValue, 0);
                        eventArgs.DeltaValue = Vector2.zero;
                        break;
                    }
                    case CheckDirectionType.Vertical:
                    {
                        var yValue = this.value.y;
                        eventArgs.Value = new Vector2(0, yValue);
                        eventArgs.DeltaValue = Vector2.zero;
                        break;
                    }
                    case CheckDirectionType.Full:
                    {
                        eventArgs.Value = this.value;
                        eventArgs.DeltaValue = Vector2.zero;
                        break;
                    }
                }

                // A change of dominant direction, including the very first event after None,
                // restarts the count at 1, so the next event waits FirstInterval again.
                if (eventArgs.DirectionType != this.directionType)
                {
                    this.directionType = eventArgs.DirectionType;
                    this.triggerCount = 1;
                }

                eventArgs.LifeCycle = EventLifeCycleType.Running;
                eventArgs.TriggerCount = this.triggerCount;
                this.actionBind.InternalTriggerEvent(eventArgs);
            }

            private void SetValue(Vector2 value)
            {
                // The default dead zone of 0.5 means an axis must be pushed at least halfway to
                // count.
                if (Mathf.Abs(value.x) < this.DeadZone)
                {
                    value.x = 0;
                }

                if (Mathf.Abs(value.y) < this.DeadZone)
                {
                    value.y = 0;
                }

                this.value = value;
                if (value == Vector2.zero)
                {
                    if (!this.isTrigger)
                    {
                        return;
                    }


                    // Releasing stops repetition without sending any event; this handler raises no
                    // End.
                    this.isTrigger = false;
                }
                else
                {
                    if (!this.isTrigger)
                    {
                        // In Horizontal or Vertical mode, a push only on the ignored axis does not
                        // start repetition; Full starts on any non-zero value.
                        switch (this.actionBind.CheckDirectionType)
                        {
                            case CheckDirectionType.Horizontal:
                                if (value.x == 0)
                                {
                                    return;
                                }

                                break;
                            case CheckDirectionType.Vertical:
                                if (value.y == 0)
                                {
                                    return;
                                }

                                break;
                        }

                        // Later changes while active only update value, which the next Trigger
                        // picks up.
                        this.isTrigger = true;
                        this.time = 0;
                        this.speedTime = 0;
                        this.triggerCount = 0;
                        this.directionType = DirectionType.None;
                        // The first event fires at once, with TriggerCount 1.
                        this.Trigger();
                    }
                }
            }

            private void Performed(InputAction.CallbackContext obj)
            {
                this.SetValue(obj.ReadValue<Vector2>());
            }

            private void Canceled(InputAction.CallbackContext obj)
            {
                this.SetValue(Vector2.zero);
            }
        }
    }
}
