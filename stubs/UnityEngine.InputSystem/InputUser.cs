// Stand-in for the Unity Input System: InputUser (device pairing and control scheme of a player) and PlayerInput.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { Added, Removed, DevicePaired, DeviceUnpaired, DeviceLost, DeviceRegained, AccountChanged, AccountNameChanged, AccountSelectionInProgress, AccountSelectionCanceled, AccountSelectionComplete, ControlSchemeChanged, ControlsChanged }

    [Flags]
    public enum InputUserPairingOptions { None = 0, ForcePlatformUserAccountSelection = 1, ForceNoPlatformUserAccountSelection = 2, UnpairCurrentDevicesFromUser = 8 }

    public struct InputUser : IEquatable<InputUser>
    {
        private class Data
        {
            public readonly List<InputDevice> devices = new List<InputDevice>();
            public InputControlScheme? scheme;
        }

        private static readonly Dictionary<uint, Data> s_Users = new Dictionary<uint, Data>();
        private static uint s_NextId = 1;
        private readonly uint m_Id;
        private InputUser(uint id) { m_Id = id; }

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;
        /// <summary>Raised, while listened for, when a control of a device that no user has paired is pressed.</summary>
        public static event Action<InputControl, InputEventPtr> onUnpairedDeviceUsed;
        public static int listenForUnpairedDeviceActivity { get; set; }

        internal static void NotifyIfUnpaired(InputControl control)
        {
            if (listenForUnpairedDeviceActivity <= 0) return;
            foreach (var u in s_Users.Values) if (u.devices.Contains(control.device)) return;
            // The event pointer passed is always default, unlike the real InputUser, which hands
            // over the input event that carried the activity.
            onUnpairedDeviceUsed?.Invoke(control, default);
        }

        private Data D => s_Users.TryGetValue(m_Id, out var d) ? d : null;
        public bool valid => D != null;
        public uint id => m_Id;
        public InputControlScheme? controlScheme => D?.scheme;
        public ReadOnlyArray<InputDevice> pairedDevices => new ReadOnlyArray<InputDevice>(D?.devices.ToArray() ?? Array.Empty<InputDevice>());

        /// <summary>True when the active scheme requires a device that isn't paired with this user.</summary>
        public bool hasMissingRequiredDevices
        {
            get
            {
                var d = D;
                if (d?.scheme == null) return false;
                return !d.scheme.Value.PickDevicesFrom(new InputControlList<InputDevice>(d.devices)).isSuccessfulMatch;
            }
        }

        public static InputUser CreateUserWithoutPairedDevices()
        {
            var u = new InputUser(s_NextId++);
            s_Users[u.m_Id] = new Data();
            onChange?.Invoke(u, InputUserChange.Added, null);
            return u;
        }

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = default, InputUserPairingOptions options = InputUserPairingOptions.None)
        {
            if (!user.valid) user = CreateUserWithoutPairedDevices();
            var d = user.D;
            if ((options & InputUserPairingOptions.UnpairCurrentDevicesFromUser) != 0) user.UnpairDevices();
            if (device != null && !d.devices.Contains(device))
            {
                // Pairing here removes the device from every other user, and those users get no
                // DeviceUnpaired event, whereas the real Input System lets one device be paired to
                // several users at once.
                foreach (var other in s_Users.Values) other.devices.Remove(device);
                d.devices.Add(device);
                onChange?.Invoke(user, InputUserChange.DevicePaired, device);
            }
            return user;
        }

        public static InputControlList<InputDevice> GetUnpairedInputDevices()
        {
            var list = new InputControlList<InputDevice>(InputSystem.devices.Count);
            foreach (var dev in InputSystem.devices)
            {
                bool paired = false;
                foreach (var u in s_Users.Values) paired |= u.devices.Contains(dev);
                if (!paired) list.Add(dev);
            }
            return list;
        }

        public ControlSchemeChangeSyntax ActivateControlScheme(string schemeName)
        {
            if (schemeName == null) return SetScheme(null);
            // The scheme is built from the name alone, unlike the real API, which looks the name
            // up in the actions associated with the user and fails when none are associated.
            return SetScheme(new InputControlScheme(schemeName));
        }

        public ControlSchemeChangeSyntax ActivateControlScheme(InputControlScheme scheme) => SetScheme(scheme);

        private ControlSchemeChangeSyntax SetScheme(InputControlScheme? scheme)
        {
            var d = D;
            if (d == null) throw new InvalidOperationException("Invalid user");
            bool changed = d.scheme.HasValue != scheme.HasValue || (scheme.HasValue && d.scheme.Value != scheme.Value);
            d.scheme = scheme;
            if (changed) onChange?.Invoke(this, InputUserChange.ControlSchemeChanged, null);
            return new ControlSchemeChangeSyntax { m_User = this };
        }

        public void UnpairDevices()
        {
            var d = D;
            if (d == null) return;
            var old = d.devices.ToArray();
            d.devices.Clear();
            foreach (var dev in old) onChange?.Invoke(this, InputUserChange.DeviceUnpaired, dev);
        }

        public struct ControlSchemeChangeSyntax
        {
            internal InputUser m_User;

            /// <summary>Pairs the unpaired devices that the active scheme asks for.</summary>
            public ControlSchemeChangeSyntax AndPairRemainingDevices()
            {
                var scheme = m_User.controlScheme;
                if (scheme == null) return this;
                var match = scheme.Value.PickDevicesFrom(GetUnpairedInputDevices());
                foreach (var dev in match.devices) PerformPairingWithDevice(dev, m_User);
                return this;
            }
        }

        public bool Equals(InputUser other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is InputUser u && Equals(u);
        public override int GetHashCode() => (int)m_Id;
        public static bool operator ==(InputUser a, InputUser b) => a.m_Id == b.m_Id;
        public static bool operator !=(InputUser a, InputUser b) => a.m_Id != b.m_Id;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Forwards every action of its asset to onActionTriggered while its input is active.</summary>
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        private bool m_Active;
        public event Action<InputAction.CallbackContext> onActionTriggered;
        public InputActionAsset actions { get => m_Actions; set { DeactivateInput(); m_Actions = value; } }
        public bool inputIsActive => m_Active;

        private void Forward(InputAction.CallbackContext ctx) => onActionTriggered?.Invoke(ctx);

        public void ActivateInput()
        {
            if (m_Active || m_Actions == null) { m_Active = m_Actions != null; return; }
            m_Active = true;
            m_Actions.actionTriggered += Forward;
            m_Actions.Enable();
        }

        public void DeactivateInput()
        {
            if (!m_Active) return;
            m_Active = false;
            m_Actions.actionTriggered -= Forward;
            m_Actions.Disable();
        }

        private void OnEnable() => ActivateInput();
        private void OnDisable() => DeactivateInput();
    }
}
