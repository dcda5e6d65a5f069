using System;
using UnityEngine;
using UnityEngine.Events;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// Reports the visual state of the TabTitle on its object: each state event gets true when
    /// the title enters that state and false when it leaves it. Only the normal and selected
    /// states follow the title here (on is selected, off is normal).
    /// </summary>
    [RequireComponent(typeof(TabTitle))]
    public class TabTitleTransition : MonoBehaviour
    {
        [Serializable]
        public class StateEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private StateEvent onNormalStateChanged = new StateEvent();
        [SerializeField] private StateEvent onSelectedStateChanged = new StateEvent();

        private void Awake()
        {
            GetComponent<TabTitle>().Events.OnStateChanged.AddListener(OnStateChanged);
        }

        private void OnStateChanged(bool isOn)
        {
            onNormalStateChanged.Invoke(!isOn);
            onSelectedStateChanged.Invoke(isOn);
        }
    }
}
