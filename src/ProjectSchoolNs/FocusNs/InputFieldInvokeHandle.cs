/*
 * Wraps the text-field operations the focus element needs, so one component can drive either a
 * legacy InputField or a TMP_InputField. Each concrete handle forwards its field's onSubmit to the
 * shared OnSubmit event. Init adds that listener and Release removes it, so the two are meant to
 * be called as a pair. Text returns null and ignores writes when no field is assigned, while the
 * other operations use the field directly.
 */
using System;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    [Serializable]
    public abstract class InputFieldInvokeHandle
    {
        public abstract string Text { get; set; }
        
        /// <summary>
        /// Raised through TriggerSubmit after the wrapped field reports a submit.
        /// </summary>
        public event Action OnSubmit;

        public abstract void Init();

        public abstract void ActivateInputField();
        
        public abstract void DeactivateInputField();

        public abstract void Submit(PointerEventData pointerEventData);
        
        public abstract void Release();

        public abstract void Clear();

        /// <summary>
        /// Lets subclasses raise the event, because a C# event can only be invoked from inside its
        /// declaring class.
        /// </summary>
        protected void TriggerSubmit()
        {
            OnSubmit?.Invoke();
        }
    }
    
    [Serializable]
    public class DefaultInputFieldInvokeHandle : InputFieldInvokeHandle
    {
        [SerializeField, InitComponent(InitComponentAttribute.FindType.Child)]
        private InputField inputField;

        public InputField InputField
        {
            get => inputField;
            set => inputField = value;
        }

        public override string Text
        {
            get => inputField ? inputField.text : null;
            set
            {
                if (inputField)
                {
                    inputField.text = value;
                }
            }
        }

        public override void Init()
        {
            inputField.onSubmit.AddListener(TriggerSubmit);
        }

        /// <summary>
        /// Adapts the field's string-carrying onSubmit to the parameterless event; the submitted
        /// string is dropped, and callers read Text instead.
        /// </summary>
        private void TriggerSubmit(string arg0)
        {
            TriggerSubmit();
        }

        public override void ActivateInputField()
        {
            // OnSelect with null event data puts the field in its selected state before
            // ActivateInputField starts editing; DeactivateInputField performs the same two steps
            // in reverse order.
            inputField.OnSelect(null);
            inputField.ActivateInputField();
        }

        public override void DeactivateInputField()
        {
            inputField.DeactivateInputField();
            inputField.OnDeselect(null);
        }

        public override void Submit(PointerEventData pointerEventData)
        {
            inputField.OnSubmit(pointerEventData);
        }

        public override void Clear()
        {
            inputField.text = "";
        }

        public override void Release()
        {
            // Removes the same method group that Init added; delegates built from the same method
            // and target compare equal, so this undoes Init.
            inputField.onSubmit.RemoveListener(TriggerSubmit);
        }
    }
    
    [Serializable]
    public class TMP_InputFieldInvokeHandle : InputFieldInvokeHandle
    {
        [SerializeField, InitComponent(InitComponentAttribute.FindType.Child)]
        private TMP_InputField inputField;
        
        public TMP_InputField InputField
        {
            get => inputField;
            set => inputField = value;
        }
        
        public override string Text
        {
            get => inputField ? inputField.text : null;
            set
            {
                if (inputField)
                {
                    inputField.text = value;
                }
            }
        }

        public override void Init()
        {
            inputField.onSubmit.AddListener(TriggerSubmit);
        }

        private void TriggerSubmit(string arg0)
        {
            TriggerSubmit();
        }

        public override void ActivateInputField()
        {
            inputField.OnSelect(null);
            inputField.ActivateInputField();
        }

        public override void DeactivateInputField()
        {
            // The argument is TMP's clearSelection flag; false leaves the current text selection
            // as it is.
            inputField.DeactivateInputField(false);
            inputField.OnDeselect(null);
        }

        public override void Submit(PointerEventData pointerEventData)
        {
            inputField.OnSubmit(pointerEventData);
        }

        public override void Clear()
        {
            inputField.text = "";
        }

        public override void Release()
        {
            inputField.onSubmit.RemoveListener(TriggerSubmit);
        }
    }
}
