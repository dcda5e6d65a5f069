/*
 * Turns a 2D navigation action into a stream of Start, Running and End events, each carrying the
 * current value and its change since the last event. The started, performed and canceled callbacks
 * set the held value and the isStarted flag. While isStarted is true, OnUpdate re-sends the held
 * value as Running on every update, so listeners see continuous input even when the device reports
 * no change. OnEnable and OnDisable attach and detach the callbacks, and disabling clears the held
 * state.
 */
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.InputSystem;
using InputAction = UnityEngine.InputSystem.InputAction;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class FreeNavAB : ActionBind<FreeNavEventArgs>
    {
        public AxisActionType NavActionType;
        public CheckDirectionType CheckDirectionType;
        private InputAction inputAction;
        private Vector2 value;
        /// <summary>
        /// True from the first started or performed callback until canceled or disabled; it drives
        /// the per-update Running events.
        /// </summary>
        private bool isStarted;
        public void Init(KeyConfigRef<AxisKeyConfig> keyConfig)
        {
            Init(keyConfig.GetKeyConfig());
            Flag = keyConfig.Flag;
        }
        public void Init(AxisKeyConfig axisKeyConfig)
        {
            this.NavActionType = axisKeyConfig.AxisActionType;
            this.CheckDirectionType = axisKeyConfig.DirectionType;
            actionDescriptionInfo = axisKeyConfig.ActionDescriptionInfo;
        }

        public virtual FreeNavAB SetCheckDirectionType(CheckDirectionType checkDirectionType)
        {
            // Changes are ignored while the bind is enabled; the bind is returned either way so
            // calls can be chained.
            if (IsEnabled) return this;
            this.CheckDirectionType = checkDirectionType;
            return this;
        }

        /// <summary>
        /// 获取绑定的InputAction
        /// 返回的对象引用禁止修改
        /// </summary>
        public InputAction BindInputAction => inputAction;
        public override void GetInputActions(System.Collections.Generic.ICollection<InputAction> inputActions)
        {
            // Adds the action even when OnInit found no mapping, in which case the entry is null.
            inputActions.Add(inputAction);
        }

        protected override void OnInit()
        {
            switch (NavActionType)
            {
                case AxisActionType.LeftAll: inputAction = playerInputControl.StaticUIBind.LeftNavigate; break;
                case AxisActionType.LeftStick: inputAction = playerInputControl.StaticUIBind.LeftStickNavigate; break;
                case AxisActionType.LeftDPad: inputAction = playerInputControl.StaticUIBind.DPadNavigate; break;
                case AxisActionType.RightStick: inputAction = playerInputControl.StaticUIBind.RightStickNavigate; break;
                default: inputAction = null; break;
            }
        }
        protected override void OnEnable()
        {
            inputAction.started += OnStarted;
            inputAction.performed += OnPerformed;
            inputAction.canceled += OnCanceled;
        }
        protected override void OnDisable()
        {
            inputAction.started -= OnStarted;
            inputAction.performed -= OnPerformed;
            inputAction.canceled -= OnCanceled;
            // Resetting here means a re-enabled bind begins with Start and a zero previous value
            // instead of sending stale Running events.
            isStarted = false;
            value = default;
        }
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            // 如果isStarted, 那么需要触发Running事件
            if (isStarted)
            {
                var eventArgs = CreateEventArgs();
                eventArgs.Value = value;
                // Per-update Running events report zero change, since only the input callbacks
                // move the value.
                eventArgs.DeltaValue = Vector2.zero;
                eventArgs.Type = FreeNavEventArgs.EventType.Running;

                InternalTriggerEvent(eventArgs);
            }
        }
        private void OnPerformed(InputAction.CallbackContext obj)
        {
            var newValue = obj.ReadValue<Vector2>();
            // Horizontal keeps x and Vertical keeps y, so (0.8, 0.3) under Horizontal becomes
            // (0.8, 0); an unlisted mode yields zero.
            newValue = CheckDirectionType switch
            {
                CheckDirectionType.Full => newValue,
                CheckDirectionType.Horizontal => new Vector2(newValue.x, 0),
                CheckDirectionType.Vertical => new Vector2(0, newValue.y),
                _ => Vector2.zero
            };

            var eventArgs = CreateEventArgs();
            eventArgs.Value = newValue;
            // Delta is measured against the last sent value: going from (0.5, 0) to (0.8, 0) gives
            // (0.3, 0).
            eventArgs.DeltaValue = newValue - value;
            // A performed callback that arrives before any started callback is reported as Start.
            eventArgs.Type = isStarted ? FreeNavEventArgs.EventType.Running : FreeNavEventArgs.EventType.Start;

            // isStarted is set here as well as in OnStarted, so Running updates begin either way.
            isStarted = true;
            value = newValue;

            InternalTriggerEvent(eventArgs);
        }

        private void OnStarted(InputAction.CallbackContext obj)
        {
            // 输入第一帧
            value = obj.ReadValue<Vector2>();
            value = CheckDirectionType switch
            {
                CheckDirectionType.Full => value,
                CheckDirectionType.Horizontal => new Vector2(value.x, 0),
                CheckDirectionType.Vertical => new Vector2(0, value.y),
                _ => Vector2.zero
            };
            var eventArgs = CreateEventArgs();
            eventArgs.Value = value;
            // The first value is measured from zero, so its delta equals the value itself.
            eventArgs.DeltaValue = value;
            eventArgs.Type = FreeNavEventArgs.EventType.Start;
            isStarted = true;
            InternalTriggerEvent(eventArgs);
        }

        private void OnCanceled(InputAction.CallbackContext obj)
        {
            isStarted = false;
            var newValue = Vector2.zero;
            var eventArgs = CreateEventArgs();
            eventArgs.Value = newValue;
            // End reports the last value negated as its delta, for example (-0.8, 0) after (0.8,
            // 0), so the deltas from Start to End sum to zero.
            eventArgs.DeltaValue = newValue - value;
            eventArgs.Type = FreeNavEventArgs.EventType.End;
            value = Vector2.zero;

            InternalTriggerEvent(eventArgs);
        }
    }

    public class FreeNavEventArgs : InputActionEventArgs
    {
        public Vector2 Value; // 当前值
        public Vector2 DeltaValue; // 值的增量
        public EventType Type;

        public enum EventType
        {
            Start, // 开始输入, 值非0
            Running, // 输入持续中
            End, // 结束输入, 值归零

        }
    }

}
