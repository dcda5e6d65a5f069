// Stand-in for the Unity Input System: action collections (InputActionMap, InputActionAsset read from the .inputactions JSON) and control schemes.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputDevice>? devices { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        IEnumerable<InputBinding> bindings { get; }
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
        int FindBinding(InputBinding mask, out InputAction action);
    }

    public sealed class InputActionMap : IInputActionCollection2, IDisposable
    {
        internal List<InputAction> m_Actions = new List<InputAction>();
        internal InputActionAsset m_Asset;

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset => m_Asset;
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());
        public bool enabled => m_Actions.Exists(a => a.enabled);
        public InputBinding? bindingMask { get; set; }
        /// <summary>
        /// Stored but never consulted in this stub, so actions respond to their bound buttons
        /// whatever this holds; in Unity it limits which devices the bindings resolve to.
        /// </summary>
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public ReadOnlyArray<InputControlScheme> controlSchemes => m_Asset != null ? m_Asset.controlSchemes : default;
        public IEnumerable<InputBinding> bindings { get { foreach (var a in m_Actions) foreach (var b in a.m_Bindings) yield return b; } }
        public event Action<InputAction.CallbackContext> actionTriggered;

        public InputActionMap(string name = null) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null, string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            var a = new InputAction(name, type, null, interactions, processors, expectedControlType) { m_Map = this };
            if (binding != null) a.AddBinding(new InputBinding(binding, name, groups));
            m_Actions.Add(a);
            return a;
        }

        internal void OnTriggered(InputAction.CallbackContext ctx) { actionTriggered?.Invoke(ctx); m_Asset?.OnTriggered(ctx); }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = m_Actions.Find(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == actionNameOrId.Trim('{', '}'));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return a;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var a in m_Actions)
            {
                int i = a.GetBindingIndex(mask);
                if (i >= 0) { action = a; return i; }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action != null && action.m_Map == this;
        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal List<InputActionMap> m_Maps = new List<InputActionMap>();
        internal List<InputControlScheme> m_Schemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(m_Maps.ToArray());
        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_Schemes.ToArray());
        public InputBinding? bindingMask { get; set; }
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public bool enabled => m_Maps.Exists(m => m.enabled);
        public IEnumerable<InputBinding> bindings { get { foreach (var m in m_Maps) foreach (var b in m.bindings) yield return b; } }
        internal event Action<InputAction.CallbackContext> actionTriggered;

        internal void OnTriggered(InputAction.CallbackContext ctx) => actionTriggered?.Invoke(ctx);

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }

        /// <summary>Reads the .inputactions JSON: maps with their actions and bindings, and the control schemes.</summary>
        public void LoadFromJson(string json)
        {
            m_Maps.Clear(); m_Schemes.Clear();
            var root = JObject.Parse(json);
            name = (string)root["name"] ?? name;
            foreach (var jm in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)jm["name"]) { m_Asset = this };
                if (Guid.TryParse((string)jm["id"], out var mid)) map.id = mid;
                foreach (var ja in jm["actions"] ?? new JArray())
                {
                    Enum.TryParse((string)ja["type"] ?? "Value", true, out InputActionType t);
                    var a = map.AddAction((string)ja["name"], t, null, (string)ja["interactions"], (string)ja["processors"], null, (string)ja["expectedControlType"]);
                    if (Guid.TryParse((string)ja["id"], out var aid)) a.id = aid;
                }
                foreach (var jb in jm["bindings"] ?? new JArray())
                {
                    var a = map.FindAction((string)jb["action"] ?? "");
                    if (a == null) continue;
                    a.AddBinding(new InputBinding((string)jb["path"], a.name, (string)jb["groups"], (string)jb["processors"], (string)jb["interactions"], (string)jb["name"])
                    {
                        id = (string)jb["id"],
                        isComposite = (bool?)jb["isComposite"] ?? false,
                        isPartOfComposite = (bool?)jb["isPartOfComposite"] ?? false,
                    });
                }
                m_Maps.Add(map);
            }
            foreach (var js in root["controlSchemes"] ?? new JArray())
            {
                var reqs = new List<InputControlScheme.DeviceRequirement>();
                foreach (var jd in js["devices"] ?? new JArray())
                    reqs.Add(new InputControlScheme.DeviceRequirement { controlPath = (string)jd["devicePath"], isOptional = (bool?)jd["isOptional"] ?? false, isOR = (bool?)jd["isOR"] ?? false });
                m_Schemes.Add(new InputControlScheme((string)js["name"], reqs, (string)js["bindingGroup"]));
            }
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = m_Maps.Find(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId.Trim('{', '}'));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return m;
        }

        /// <summary>Finds "action", "map/action" or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction a = null;
            if (actionNameOrId != null)
            {
                int slash = actionNameOrId.IndexOf('/');
                if (slash >= 0) a = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
                else foreach (var m in m_Maps) if ((a = m.FindAction(actionNameOrId)) != null) break;
            }
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return a;
        }

        public InputControlScheme? FindControlScheme(string name)
        {
            foreach (var s in m_Schemes) if (string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (var m in m_Maps) { int i = m.FindBinding(mask, out action); if (i >= 0) return i; }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action?.actionMap?.asset == this;
        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() { foreach (var m in m_Maps) foreach (var a in m.m_Actions) yield return a; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;
        public InputActionAsset asset => m_Asset;
        public InputAction action => m_Asset?.FindAction(m_ActionId);
        public void Set(InputActionAsset asset, string mapName, string actionName) { m_Asset = asset; m_ActionId = mapName + "/" + actionName; }
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.Set(action.actionMap?.asset, action.actionMap?.name, action.name);
            return r;
        }
        public static implicit operator InputAction(InputActionReference r) => r?.action;
    }

    public struct InputControlScheme : IEquatable<InputControlScheme>
    {
        public struct DeviceRequirement
        {
            public string controlPath { get; set; }
            public bool isOptional { get; set; }
            public bool isOR { get; set; }
        }

        /// <summary>Devices picked for a scheme; holds no native memory here.</summary>
        public struct MatchResult : IDisposable
        {
            internal InputControlList<InputDevice> m_Devices;
            public bool isSuccessfulMatch { get; internal set; }
            public InputControlList<InputDevice> devices => m_Devices;
            public void Dispose() { }
        }

        private DeviceRequirement[] m_Requirements;
        public string name { get; }
        public string bindingGroup { get; set; }
        public ReadOnlyArray<DeviceRequirement> deviceRequirements => new ReadOnlyArray<DeviceRequirement>(m_Requirements ?? Array.Empty<DeviceRequirement>());

        public InputControlScheme(string name, IEnumerable<DeviceRequirement> devices = null, string bindingGroup = null)
        {
            this.name = name; this.bindingGroup = bindingGroup ?? name;
            m_Requirements = devices != null ? new List<DeviceRequirement>(devices).ToArray() : Array.Empty<DeviceRequirement>();
        }

        /// <summary>Each required device (an OR entry may stand in for the one before it) must be among the given devices.</summary>
        public MatchResult PickDevicesFrom<TDevices>(TDevices devices, InputDevice favorDevice = null) where TDevices : IReadOnlyList<InputDevice>
        {
            var picked = new InputControlList<InputDevice>(0);
            bool ok = true;
            var reqs = m_Requirements ?? Array.Empty<DeviceRequirement>();
            for (int i = 0; i < reqs.Length; i++)
            {
                InputDevice found = null;
                if (favorDevice != null && favorDevice.MatchesPath(reqs[i].controlPath)) found = favorDevice;
                for (int d = 0; found == null && d < devices.Count; d++)
                    if (devices[d].MatchesPath(reqs[i].controlPath)) found = devices[d];
                if (found != null) { if (picked.IndexOf(found) < 0) picked.Add(found); if (i + 1 < reqs.Length && reqs[i + 1].isOR) i++; continue; }
                if (reqs[i].isOptional || (i + 1 < reqs.Length && reqs[i + 1].isOR)) continue;
                ok = false;
            }
            return new MatchResult { m_Devices = picked, isSuccessfulMatch = ok && reqs.Length > 0 };
        }

        public static InputControlScheme? FindControlSchemeForDevices<TDevices, TSchemes>(TDevices devices, TSchemes schemes, InputDevice mustIncludeDevice = null, bool allowUnsuccesfulMatch = false)
            where TDevices : IReadOnlyList<InputDevice> where TSchemes : IEnumerable<InputControlScheme>
        {
            if (FindControlSchemeForDevices(devices, schemes, out var scheme, out var match, mustIncludeDevice, allowUnsuccesfulMatch)) return scheme;
            return null;
        }

        public static bool FindControlSchemeForDevices<TDevices, TSchemes>(TDevices devices, TSchemes schemes, out InputControlScheme controlScheme, out MatchResult matchResult, InputDevice mustIncludeDevice = null, bool allowUnsuccessfulMatch = false)
            where TDevices : IReadOnlyList<InputDevice> where TSchemes : IEnumerable<InputControlScheme>
        {
            // The first scheme that matches is taken, in the order given; Unity scores every
            // scheme and takes the best match.
            foreach (var s in schemes)
            {
                var m = s.PickDevicesFrom(devices, mustIncludeDevice);
                if ((m.isSuccessfulMatch || allowUnsuccessfulMatch) && (mustIncludeDevice == null || m.devices.IndexOf(mustIncludeDevice) >= 0))
                {
                    controlScheme = s; matchResult = m;
                    return true;
                }
            }
            controlScheme = default; matchResult = default;
            return false;
        }

        /// <summary>
        /// Only the name is compared, ignoring case; Unity also compares the binding group and the
        /// device requirements.
        /// </summary>
        public bool Equals(InputControlScheme other) => string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is InputControlScheme s && Equals(s);
        public override int GetHashCode() => (name ?? "").ToLowerInvariant().GetHashCode();
        public static bool operator ==(InputControlScheme a, InputControlScheme b) => a.Equals(b);
        public static bool operator !=(InputControlScheme a, InputControlScheme b) => !a.Equals(b);
        public override string ToString() => name;
    }
}
