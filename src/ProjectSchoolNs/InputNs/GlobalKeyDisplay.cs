/*
 * Gathers action-bind holders registered under a string type and lets every GlobalKeyDisplay of
 * that type show their bindings. A static dictionary maps each type to a Config holding a set of
 * holders and a list of displays, and each display keeps a reference to its Config's holder set.
 * Adding or removing a holder refreshes every display of that type, and a display refreshes itself
 * when it registers. registerOnAwake ties a display's registration to Awake and OnDestroy instead
 * of OnEnable and OnDisable.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;
using ProjectSchoolNs.FocusNs;

namespace ProjectSchoolNs.InputNs
{
    public class GlobalKeyDisplay : MonoBehaviour, IActionBindHolder
    {
        [SerializeField]
        private string type = "Any";

        [SerializeField]
        private KeyDisplayFromActionBinds keyDisplayFromActionBinds;

        [SerializeField]
        private bool registerOnAwake;


        private HashSet<IActionBindHolder> actionBindHolders;

        public static void Register(string type, IActionBindHolder holder)
        {
            var key = type;
            // Displays are holders too; keeping them out of the sets stops a display's
            // GetActionBinds from forwarding into itself without end.
            if (holder is GlobalKeyDisplay) return;
            // The Config is created on demand, so holders may register before any display of that
            // type exists; a display registering later receives the same set.
            if (!dict.TryGetValue(key, out var config))
            {
                config = new Config();
                dict[key] = config;
            }

            // HashSet.Add returns false for a holder that is already present, so a repeated
            // registration triggers no second refresh.
            var isNew = config.ActionBindHolders.Add(holder);
            if (isNew)
            {
                config.Refresh();
            }
        }

        public static void Unregister(string type, IActionBindHolder holder)
        {
            var key = type;
            if (holder is GlobalKeyDisplay) return;
            if (!dict.TryGetValue(key, out var config))
            {
                return;
            }

            // Removing an absent holder returns false and refreshes nothing; a Config stays in the
            // dictionary even after it empties.
            var isRemove = config.ActionBindHolders.Remove(holder);
            if (isRemove)
            {
                config.Refresh();
            }
        }

        private static Dictionary<string, Config> dict = new Dictionary<string, Config>();

        class Config
        {
            public readonly HashSet<IActionBindHolder> ActionBindHolders = new HashSet<IActionBindHolder>(2);

            public readonly List<GlobalKeyDisplay> GlobalKeyDisplays = new List<GlobalKeyDisplay>(2);

            public void Refresh()
            {
                foreach (var globalKeyDisplay in GlobalKeyDisplays)
                {
                    globalKeyDisplay.Refresh();
                }
            }
        }

        private static void Register(GlobalKeyDisplay globalKeyDisplay)
        {
            var key = globalKeyDisplay.type;
            if (!dict.TryGetValue(key, out var config))
            {
                config = new Config();
                dict[key] = config;
            }

            config.GlobalKeyDisplays.Add(globalKeyDisplay);
            // Shares the set rather than copying it, so later holder registrations reach this
            // display without reassignment.
            globalKeyDisplay.actionBindHolders = config.ActionBindHolders;
            globalKeyDisplay.Refresh();
        }

        private static void Unregister(GlobalKeyDisplay globalKeyDisplay)
        {
            if (!dict.TryGetValue(globalKeyDisplay.type, out var config))
            {
                return;
            }

            config.GlobalKeyDisplays.Remove(globalKeyDisplay);
        }

        private void Awake()
        {
            if (!registerOnAwake) return;
            Register(this);
        }

        private void OnEnable()
        {
            if (registerOnAwake) return;
            Register(this);
        }

        private void OnDisable()
        {
            if (registerOnAwake) return;
            Unregister(this);
            // Dropping the set makes later Refresh or GetActionBinds calls on this instance behave
            // as if no holders exist.
            actionBindHolders = null;
        }

        private void OnDestroy()
        {
            if (!registerOnAwake) return;
            Unregister(this);
            actionBindHolders = null;
        }

        private void Refresh()
        {
            // A display with no holders, or one no longer registered, unsets its key display
            // instead of showing an empty binding list.
            if (actionBindHolders == null || actionBindHolders.Count <= 0)
            {
                keyDisplayFromActionBinds.UnsetData(this);
                return;
            }

            keyDisplayFromActionBinds.SetData(this);
        }

        /// <summary>
        /// Adds the binds of every registered holder into the same collection, passing the caller's
        /// device mask through unchanged.
        /// </summary>
        void IActionBindHolder.GetActionBinds(ICollection<ActionBind> actionBinds, InputDeviceMask inputDeviceMask)
        {
            if (actionBindHolders == null || actionBindHolders.Count <= 0) return;
            foreach (var actionBindHolder in actionBindHolders)
            {
                actionBindHolder.GetActionBinds(actionBinds, inputDeviceMask);
            }
        }
    }
}
