/*
 * Base class for wheel entries: the public Focus, LostFocus, Trigger, GetName and CanDisplay
 * methods call protected hooks that subclasses override. Focus and LostFocus run the hook, then
 * the inspector UnityEvent, then the C# event. Trigger has no UnityEvent step. Subclasses must
 * supply the name and the trigger action, and by default an entry can be shown whenever the
 * inspector display flag is set.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs.UINs.WheelNs
{
    public abstract class WheelElementUI : MonoBehaviour
    {
        [SerializeField]
        private bool display = true;
        [SerializeField]
        private UnityEvent onFocus;
        [SerializeField]
        private UnityEvent onLostFocus;

        public event Action<WheelElementUI> OnTrigger;
        public event Action<WheelElementUI> OnFocus;
        public event Action<WheelElementUI> OnLostFocus;

        protected virtual void Awake()
        {
        }

        public string GetName()
        {
            return OnInternalGetName();
        }

        public void Focus()
        {
            OnInternalFocus();
            this.onFocus?.Invoke();
            OnFocus?.Invoke(this);
        }

        public void LostFocus()
        {
            OnInternalLostFocus();
            this.onLostFocus?.Invoke();
            OnLostFocus?.Invoke(this);
        }

        public void Trigger()
        {
            OnInternalTrigger();
            this.OnTrigger?.Invoke(this);
        }

        public bool CanDisplay()
        {
            return OnInternalCanDisplay();
        }

        protected abstract string OnInternalGetName();

        protected virtual void OnInternalFocus()
        {
        }
        protected virtual void OnInternalLostFocus()
        {
        }
        protected abstract void OnInternalTrigger();
        /// <summary>
        /// WheelPanel reads this on every Show to decide which entries to activate.
        /// </summary>
        protected virtual bool OnInternalCanDisplay()
        {
            return display;
        }
    }
}
