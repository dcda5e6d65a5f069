using System;
using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// A behaviour that passes its engine messages on to a plain object: OnUpdate each frame,
    /// OnAppFocus when the application gains or loses focus, OnObjectDestroy when its object is
    /// destroyed; it also runs coroutines for it.
    /// </summary>
    public class MonoProxy : MonoBehaviour
    {
        public event Action OnUpdate;

        public event Action<bool> OnAppFocus;

        public event Action OnObjectDestroy;

        private void Update()
        {
            OnUpdate?.Invoke();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            OnAppFocus?.Invoke(hasFocus);
        }

        private void OnDestroy()
        {
            OnObjectDestroy?.Invoke();
        }
    }
}
