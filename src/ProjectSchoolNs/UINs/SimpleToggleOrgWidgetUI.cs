/*
 * Wraps a settings toggle. SetData sets the title and state without firing the callback, then
 * stores the callback. The listener added in Awake forwards each later change to that callback,
 * and does nothing while none is stored.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{

    public class SimpleToggleOrgWidgetUI : MonoBehaviour
    {
        public SettingElement_toggle toggle;
        private Action<bool> onValueChanged;

        private void Awake()
        {
            toggle.settoggle.onValueChanged.AddListener((bool b) =>
            {
                onValueChanged?.Invoke(b);
            });
        }

        public void SetData(string title, bool currentValue, Action<bool> onValueChanged)
        {
            toggle.title.text = title;
            toggle.settoggle.SetIsOnWithoutNotify(currentValue);
            this.onValueChanged = onValueChanged;
        }

    }
}
