// Stand-in for the Unity Input System: InputAction, its callback context, bindings and rebinding (actions fire from the stand-in devices' buttons or when code triggers them).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding : IEquatable<InputBinding>
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name;
            id = null; overridePath = null; isComposite = false; isPartOfComposite = false;
        }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>True when every field set in this mask is matched by the binding (groups: any of the ';'-separated groups).</summary>
        public bool Matches(InputBinding binding)
        {
            if (path != null && !string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (id != null && id != binding.id) return false;
            if (groups != null)
            {
                if (binding.groups == null) return false;
                var have = binding.groups.Split(';');
                foreach (var g in groups.Split(';'))
                    if (Array.FindIndex(have, h => string.Equals(h, g, StringComparison.OrdinalIgnoreCase)) < 0) return false;
            }
            return true;
        }

        public string ToDisplayString(DisplayStringOptions options = 0)
        {
            var p = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            // Only IgnoreBindingOverrides is used and the other options are ignored; the control
            // name is just capitalized ("leftButton" reads "LeftButton"), where Unity uses the
            // layout's display names.
            return InputControlPath.ToHumanReadableString(p);
        }

        public bool Equals(InputBinding o) => path == o.path && overridePath == o.overridePath && groups == o.groups && action == o.action && name == o.name && id == o.id;
        public override bool Equals(object obj) => obj is InputBinding b && Equals(b);
        public override int GetHashCode() => (path ?? "").GetHashCode() ^ (groups ?? "").GetHashCode();
        public override string ToString() => $"{action}:{effectivePath}";
    }

    public static class InputControlPath
    {
        /// <summary>"&lt;Keyboard&gt;/space" reads "Space [Keyboard]"; OmitDevice leaves the device out.</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.OmitDevice)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            string device = null, control = path;
            int slash = path.IndexOf('/');
            if (slash >= 0) { device = path.Substring(0, slash).Trim('<', '>'); control = path.Substring(slash + 1); }
            control = control.Replace('/', ' ');
            if (control.Length > 0) control = char.ToUpperInvariant(control[0]) + control.Substring(1);
            // The device is left out by default in this stub; Unity's default options are None, so
            // there "<Keyboard>/space" reads "Space [Keyboard]".
            return device == null || (options & HumanReadableStringOptions.OmitDevice) != 0 ? control : $"{control} [{device}]";
        }

        [Flags]
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 2, UseShortNames = 4 }
    }

    public class InputAction : ICloneable, IDisposable
    {
        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputActionPhase m_Phase;
            internal object m_Value;
            internal double m_Time;
            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public double time => m_Time;
            /// <summary>
            /// Same as time in this stub; in Unity it is the time the action started.
            /// </summary>
            public double startTime => m_Time;
            /// <summary>
            /// Always null in this stub; in Unity it is the control that triggered the callback.
            /// </summary>
            public InputControl control => null;
            public TValue ReadValue<TValue>() where TValue : struct => InputAction.Convert<TValue>(m_Value);
            public object ReadValueAsObject() => m_Value;
            public override string ToString() => $"{{ action={m_Action} phase={m_Phase} time={m_Time} value={m_Value} }}";
        }

        internal List<InputBinding> m_Bindings = new List<InputBinding>();
        internal InputActionMap m_Map;
        private object m_Value;
        private int m_PressFrame = -1, m_ReleaseFrame = -1, m_PerformFrame = -1;

        public string name { get; private set; }
        public InputActionType type { get; private set; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public string expectedControlType { get; set; }
        /// <summary>
        /// Interactions and processors are stored but never applied in this stub, unlike Unity,
        /// where for example a hold interaction delays performed.
        /// </summary>
        public string interactions { get; set; }
        public string processors { get; set; }
        public InputActionMap actionMap => m_Map;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_Bindings.ToArray());
        /// <summary>
        /// Always empty in this stub; Unity lists the controls the bindings resolve to.
        /// </summary>
        public ReadOnlyArray<InputControl> controls => new ReadOnlyArray<InputControl>(Array.Empty<InputControl>());
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;
        public bool inProgress => phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        public bool triggered => WasPerformedThisFrame();
        /// <summary>
        /// Always null in this stub; Unity gives the control currently driving the action.
        /// </summary>
        public InputControl activeControl => null;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name; this.type = type; this.interactions = interactions; this.processors = processors; this.expectedControlType = expectedControlType;
            if (binding != null) m_Bindings.Add(new InputBinding(binding, name));
        }

        public void Enable() { if (phase == InputActionPhase.Disabled) { phase = InputActionPhase.Waiting; InputSystem.s_EnabledActions.Add(this); } }
        public void Disable()
        {
            if (phase == InputActionPhase.Disabled) return;
            if (inProgress) Raise(InputActionPhase.Canceled, null);
            phase = InputActionPhase.Disabled;
            InputSystem.s_EnabledActions.Remove(this);
        }

        /// <summary>True when a binding of this action, in the binding mask of its asset or map if one is set, names the control.</summary>
        internal bool IsBoundTo(ButtonControl control) => m_Bindings.Exists(b => Binds(b, control));

        bool Binds(InputBinding b, ButtonControl control)
        {
            var mask = m_Map?.bindingMask ?? m_Map?.asset?.bindingMask;
            return (mask == null || mask.Value.Matches(b)) && InputSystem.PathNames(b.effectivePath, control);
        }

        /// <summary>The action's value from its pressed bound controls: 1 for a button; a 2D vector composite adds its pressed
        /// up/down/left/right parts; null when none is pressed.</summary>
        internal object ValueOfBoundControls()
        {
            object value = null;
            foreach (var c in InputSystem.PressedButtons())
                foreach (var b in m_Bindings)
                {
                    if (!Binds(b, c)) continue;
                    if (!b.isPartOfComposite) { value ??= 1f; continue; }
                    var v = value is Vector2 v2 ? v2 : Vector2.zero;
                    switch (b.name?.ToLowerInvariant())
                    {
                        case "up": v.y += 1; break;
                        case "down": v.y -= 1; break;
                        case "left": v.x -= 1; break;
                        case "right": v.x += 1; break;
                    }
                    value = v;
                }
            return value;
        }
        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);
        public object ReadValueAsObject() => m_Value;
        public bool IsPressed() => inProgress && Convert<float>(m_Value) >= 0.5f;
        public bool WasPressedThisFrame() => m_PressFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => m_ReleaseFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => m_PerformFrame == Time.frameCount;

        /// <summary>Stand-in for device input: drives the action as a control actuated with value (started, then performed).</summary>
        public void Trigger(object value = null)
        {
            if (!enabled) return;
            value ??= type == InputActionType.Button ? 1f : null;
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed) { m_PressFrame = Time.frameCount; Raise(InputActionPhase.Started, value); }
            m_PerformFrame = Time.frameCount;
            Raise(InputActionPhase.Performed, value);
        }

        /// <summary>Stand-in for device input: the control goes back to rest (canceled).</summary>
        public void Release()
        {
            if (!inProgress) return;
            m_ReleaseFrame = Time.frameCount;
            Raise(InputActionPhase.Canceled, null);
        }

        private void Raise(InputActionPhase p, object value)
        {
            phase = p == InputActionPhase.Canceled ? InputActionPhase.Waiting : p;
            m_Value = p == InputActionPhase.Canceled ? null : value;
            var ctx = new CallbackContext { m_Action = this, m_Phase = p, m_Value = value, m_Time = Time.realtimeSinceStartup };
            (p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled)?.Invoke(ctx);
            m_Map?.OnTriggered(ctx);
        }

        internal static T Convert<T>(object v) where T : struct
        {
            if (v == null) return default;
            if (v is T t) return t;
            object r = default(T);
            // Value types are converted here, so a Vector2 read as float gives its magnitude,
            // where Unity throws InvalidOperationException when TValue does not match the
            // control's value type.
            if (r is float) r = v is bool b ? (b ? 1f : 0f) : v is Vector2 v2 ? v2.magnitude : System.Convert.ToSingle(v);
            else if (r is bool) r = v is float f ? f >= 0.5f : System.Convert.ToBoolean(v);
            else if (r is Vector2 && v is float f2) r = new Vector2(f2, 0);
            else if (r is int) r = System.Convert.ToInt32(v);
            else if (r is double) r = System.Convert.ToDouble(v);
            return (T)r;
        }

        public InputAction Clone()
        {
            var c = new InputAction(name, type, null, interactions, processors, expectedControlType) { id = id };
            c.m_Bindings.AddRange(m_Bindings);
            return c;
        }
        object ICloneable.Clone() => Clone();

        public int GetBindingIndex(InputBinding bindingMask)
        {
            for (int i = 0; i < m_Bindings.Count; i++)
                if (bindingMask.Matches(m_Bindings[i])) return i;
            return -1;
        }

        public string GetBindingDisplayString(int bindingIndex, InputBinding.DisplayStringOptions options = 0) => m_Bindings[bindingIndex].ToDisplayString(options);

        public string GetBindingDisplayString(InputBinding.DisplayStringOptions options = 0, string group = null)
        {
            var parts = new List<string>();
            var mask = group != null ? InputBinding.MaskByGroup(group) : default;
            for (int i = 0; i < m_Bindings.Count; i++)
                if (!m_Bindings[i].isPartOfComposite && (group == null || mask.Matches(m_Bindings[i]))) parts.Add(m_Bindings[i].ToDisplayString(options));
            return string.Join(" | ", parts);
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = m_Bindings[bindingIndex]; b.overridePath = path; m_Bindings[bindingIndex] = b;
        }

        public void ApplyBindingOverride(int bindingIndex, InputBinding bindingOverride) => ApplyBindingOverride(bindingIndex, bindingOverride.overridePath);

        public void ApplyBindingOverride(string path, string group = null, string bindingPath = null)
        {
            for (int i = 0; i < m_Bindings.Count; i++)
                if ((group == null || InputBinding.MaskByGroup(group).Matches(m_Bindings[i])) && (bindingPath == null || m_Bindings[i].path == bindingPath)) ApplyBindingOverride(i, path);
        }

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < m_Bindings.Count; i++) ApplyBindingOverride(i, null);
        }

        public InputActionRebindingExtensions.RebindingOperation PerformInteractiveRebinding(int bindingIndex = -1)
            => new InputActionRebindingExtensions.RebindingOperation { action = this, bindingIndex = bindingIndex };

        internal void AddBinding(InputBinding b) { b.action = name; m_Bindings.Add(b); }

        public override string ToString() => m_Map != null ? $"{m_Map.name}/{name}" : name;
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>An interactive rebind: it takes the next button pressed on a stand-in device, or code completes or cancels it.</summary>
        public class RebindingOperation : IDisposable
        {
            private Action<RebindingOperation, string> m_OnApply;
            private Action<RebindingOperation> m_OnCancel, m_OnComplete;
            public InputAction action { get; internal set; }
            public int bindingIndex { get; internal set; } = -1;
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }
            /// <summary>
            /// Always null in this stub; Unity gives the control the rebind picked.
            /// </summary>
            public InputControl selectedControl => null;

            public RebindingOperation OnApplyBinding(Action<RebindingOperation, string> callback) { m_OnApply = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { m_OnComplete = callback; return this; }
            public RebindingOperation WithBindingGroup(string group) => this;
            /// <summary>
            /// The path is ignored in this stub, so pressing the canceling control, such as Escape,
            /// completes the rebind with that control's path instead of canceling it as Unity does.
            /// </summary>
            public RebindingOperation WithCancelingThrough(string path) => this;
            /// <summary>Waits for the next button pressed on a device (or for code to complete or cancel it).</summary>
            public RebindingOperation Start() { started = true; completed = canceled = false; if (!InputSystem.s_Rebinds.Contains(this)) InputSystem.s_Rebinds.Add(this); return this; }

            public void Cancel()
            {
                if (!started || canceled || completed) return;
                canceled = true; started = false;
                InputSystem.s_Rebinds.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            /// <summary>Finishes the rebind as if the control at path had been actuated.</summary>
            public void Complete(string path)
            {
                if (!started) return;
                if (m_OnApply != null) m_OnApply(this, path);
                else action.ApplyBindingOverride(bindingIndex < 0 ? 0 : bindingIndex, path);
                if (canceled) return;
                completed = true; started = false;
                InputSystem.s_Rebinds.Remove(this);
                m_OnComplete?.Invoke(this);
            }

            public void Dispose() { started = false; InputSystem.s_Rebinds.Remove(this); m_OnApply = null; m_OnCancel = m_OnComplete = null; }
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var list = new List<Dictionary<string, string>>();
            foreach (var a in actions)
                foreach (var b in a.m_Bindings)
                    if (b.overridePath != null) list.Add(new Dictionary<string, string> { ["action"] = a.ToString(), ["id"] = b.id, ["binding"] = b.path, ["path"] = b.overridePath });
            return Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, object> { ["bindings"] = list });
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting) actions.RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            var root = Newtonsoft.Json.Linq.JObject.Parse(json);
            foreach (var o in root["bindings"] ?? new Newtonsoft.Json.Linq.JArray())
            {
                string id = (string)o["id"], act = (string)o["action"], path = (string)o["path"], original = (string)o["binding"];
                foreach (var a in actions)
                {
                    if (act != null && a.ToString() != act && a.name != act) continue;
                    // By binding id; bindings without one are told apart by their own path.
                    for (int i = 0; i < a.m_Bindings.Count; i++)
                        if (id != null ? a.m_Bindings[i].id == id : a.m_Bindings[i].path == original) a.ApplyBindingOverride(i, path);
                }
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (var a in actions) a.RemoveAllBindingOverrides();
        }
    }
}
