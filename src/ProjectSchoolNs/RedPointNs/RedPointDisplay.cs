/*
 * A MonoBehaviour that binds one red point name, or a group of names, to a display handler. While
 * enabled, it registers a listener with RedPointManager, passes the returned holder to the handler
 * at once, and forwards later change notifications to it. Disabling the object, or changing its
 * target, unregisters first. FullName switches to single mode, while SetFullNames and RefreshGroup
 * switch to group mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using FrameworkNs.RedPointNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.RedPointNs
{
    public class RedPointDisplay : MonoBehaviour
    {
        /// <summary>
        /// Serialized by reference, so any IRedPointDisplayHandler implementation can be chosen per
        /// instance. It defaults to the number handler.
        /// </summary>
        [SerializeReference] private IRedPointDisplayHandler redPointDisplayHandler = new RedPointNumberDisplayHandler();
        [SerializeField] private bool useGroup;
        [SerializeField] private string fullName;
        [SerializeField] private List<string> fullNames;

        /// <summary>
        /// Created lazily on first use and reused for every AddListener and RemoveListener call.
        /// </summary>
        private OnPointChanged onPointNumChanged;

        private IRedPointHolder GetShowRedPointHolder()
        {
            if (!useGroup) {
                return Singleton<RedPointManager>.Instance.GetRedPointHolder(fullName);
            }

            return Singleton<RedPointManager>.Instance.GetRedPointHolder(fullNames);
        }

        private void OnDestroy()
        {
            fullName = null;
            fullNames = null;
            onPointNumChanged = null;
        }

        public string FullName
        {
            get => fullName;
            set {
                if (fullName == value) return;

                // Unregistering has to happen before the field changes, because UnRegister uses
                // the current name and mode to find the old listener.
                UnRegister();
                if (useGroup) {
                    useGroup = false;
                }

                fullName = value;
                Register();
            }
        }

        public void SetFullNames(List<string> value)
        {
            // This is a reference comparison, so passing the same list instance after editing it
            // returns early and does not re-register; RefreshGroup handles that case.
            if (fullNames == value) return;

            UnRegister();
            if (!useGroup) {
                useGroup = true;
            }

            fullNames = value;
            Register();
        }

        /// <summary>
        /// The returned scope unregisters and clears the group now, and the caller adds names to
        /// it. Calling Dispose, for example through a using block, registers again with the new
        /// names.
        /// </summary>
        public GroupScope RefreshGroup()
        {
            return new GroupScope(this);
        }

        public void UpdateImmediate()
        {
            // Reads fullName even when useGroup is set, and does nothing while fullName is empty.
            if (string.IsNullOrEmpty(fullName)) {
                return;
            }

            redPointDisplayHandler.UpdateState(Singleton<RedPointManager>.Instance.GetRedPointHolder(fullName));
        }

        private void OnEnable()
        {
            Register();
        }

        private void OnDisable()
        {
            UnRegister();
        }

        private void Register()
        {
            // Skips while inactive, so names set on a disabled object take effect later in
            // OnEnable.
            if (!gameObject.activeInHierarchy || !isActiveAndEnabled) {
                return;
            }

            if (redPointDisplayHandler == null) {
                return;
            }

            if (useGroup) {
                if (fullNames == null || fullNames.Count <= 0) {
                    // An empty target sends a null holder, which every handler in this code
                    // renders as hidden or zero.
                    redPointDisplayHandler.UpdateState(null);
                    return;
                }

                redPointDisplayHandler.UpdateState(Singleton<RedPointManager>.Instance.AddListener(fullNames, onPointNumChanged ?? (onPointNumChanged = OnPointNumChanged)));
            }
            else {
                if (string.IsNullOrEmpty(fullName)) {
                    redPointDisplayHandler.UpdateState(null);
                    return;
                }

                redPointDisplayHandler.UpdateState(Singleton<RedPointManager>.Instance.AddListener(fullName, onPointNumChanged ?? (onPointNumChanged = OnPointNumChanged)));
            }
        }

        private void UnRegister()
        {
            if (redPointDisplayHandler == null) {
                return;
            }

            if (useGroup) {
                // Nothing was registered for an empty target, so there is nothing to remove.
                if (fullNames == null || fullNames.Count <= 0) {
                    return;
                }

                Singleton<RedPointManager>.Instance.RemoveListener(fullNames, onPointNumChanged ?? (onPointNumChanged = OnPointNumChanged));
            }
            else {
                if (string.IsNullOrEmpty(fullName)) {
                    return;
                }

                Singleton<RedPointManager>.Instance.RemoveListener(fullName, onPointNumChanged ?? (onPointNumChanged = OnPointNumChanged));
            }
        }

        private void OnPointNumChanged(IRedPointHolder node)
        {
            redPointDisplayHandler.UpdateState(node);
        }

        public struct GroupScope : IDisposable
        {
            private RedPointDisplay redPointDisplay;

            public GroupScope(RedPointDisplay redPointDisplay)
            {
                this.redPointDisplay = redPointDisplay;

                // Creates the list if needed and empties it only after unregistering, so the
                // listener is removed with the old names before they are dropped.
                redPointDisplay.fullNames ??= new List<string>();
                redPointDisplay.UnRegister();
                redPointDisplay.fullNames.Clear();

                if (!redPointDisplay.useGroup) {
                    redPointDisplay.useGroup = true;
                }
            }

            public void Add(string fullName)
            {
                if (string.IsNullOrEmpty(fullName)) {
                    return;
                }

                redPointDisplay.fullNames.Add(fullName);
            }

            public void Add(string format, params object[] objects)
            {
                if (string.IsNullOrEmpty(format)) {
                    return;
                }

                var fullName = string.Format(format, objects);
                redPointDisplay.fullNames.Add(fullName);
            }

            public void Dispose()
            {
                // Registers with the names collected since the scope was created.
                redPointDisplay.Register();
                redPointDisplay = null;
            }
        }
    }
}
