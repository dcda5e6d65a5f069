using System;
using UnityEngine.Events;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// Events of a tab title or page: OnOpened when it opens, OnClosed when it closes, and
    /// OnStateChanged with the new state on both.
    /// </summary>
    [Serializable]
    public class TabEvents
    {
        public UnityEvent OnOpened = new UnityEvent();
        public UnityEvent OnClosed = new UnityEvent();
        public UnityEvent<bool> OnStateChanged = new UnityEvent<bool>();

        internal void Notify(bool isOn)
        {
            if (isOn)
            {
                OnOpened.Invoke();
            }
            else
            {
                OnClosed.Invoke();
            }
            OnStateChanged.Invoke(isOn);
        }
    }
}
