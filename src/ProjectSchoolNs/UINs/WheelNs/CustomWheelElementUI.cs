/*
 * Wheel element whose label comes from a serialized I18nText and whose action is an
 * inspector-wired UnityEvent. Both are exposed as properties so code can replace them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.WheelNs
{
    public class CustomWheelElementUI : WheelElementUI
    {
        [SerializeField] private I18nText nameText;
        [SerializeField] private UnityEvent onTrigger;
        public I18nText NameText
        {
            get => nameText;
            set => nameText = value;
        }

        public UnityEvent OnTriggerEvent
        {
            get => onTrigger;
            set => onTrigger = value;
        }

        protected override string OnInternalGetName()
        {
            return nameText.GetText();
        }

        protected override void OnInternalTrigger()
        {
            // The null-conditional skips the call when the event was set to null through
            // OnTriggerEvent.
            onTrigger?.Invoke();
        }
    }
}
