/*
 * Raises OnActiveStateChanged whenever the component is enabled or disabled, in edit mode as well
 * as play mode, and updates IsEnabled before listeners run. GetOrAdd attaches it to a transform,
 * and only one is allowed per GameObject.
 */
using System;
using FrameworkNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class FocusActiveNotify : MonoBehaviour
    {
        public event Action OnActiveStateChanged;

        public bool IsEnabled { get; private set; }

        private void OnEnable()
        {
            this.IsEnabled = true;
            this.OnActiveStateChanged?.Invoke();
        }

        private void OnDisable()
        {
            this.IsEnabled = false;
            this.OnActiveStateChanged?.Invoke();
        }

        public static FocusActiveNotify GetOrAdd(Transform transform)
        {
            return transform.GetOrAddComponent<FocusActiveNotify>();
        }
    }
}
