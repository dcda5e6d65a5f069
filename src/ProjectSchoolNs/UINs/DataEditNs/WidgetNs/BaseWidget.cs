/*
 * Shared base for edit widgets. It sets an optional label, icon and description, and keeps a
 * ConfigState that it shows through a sprite and announces with OnStateChanged. Subclasses answer
 * IsValid, and UpdateState turns that answer, plus whether the value has been configured, into
 * Normal, Error or Optional. The generic subclass holds a typed value and reports changes through
 * OnValueChanged.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public abstract class BaseWidget: MonoBehaviour, IValidWidget
    {
        [SerializeField] protected TMP_Text labelTxt;
        [SerializeField] protected Image labelIconTxt;
        [SerializeField] protected TMP_Text descTxt;
        [SerializeField] protected Image stateImg;

        public bool IsOptional { get; set; }
        public ConfigState State { get; private set; }
        public bool Visible
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public event Action OnStateChanged;

        protected abstract bool IsValid(out bool hasBeenConfigured);

        protected virtual void Awake()
        {
            
        }

        public void SetLabel(string label)
        {
            if (labelTxt)
            {
                labelTxt.text = label;
            }
        }

        public void SetLabelIcon(Sprite icon)
        {
            if (labelIconTxt)
            {
                labelIconTxt.sprite = icon;
            }
        }
        
        public void SetDesc(string desc)
        {
            if (descTxt)
            {
                descTxt.text = desc;
            }
        }

        /// <summary>
        /// False until the first SetState, so the first call always applies the state and sets the
        /// sprite, even if it equals the default State.
        /// </summary>
        private bool isInitState = false;
        
        public void SetState(ConfigState state, bool notify = true)
        {
            // Later calls with an unchanged state return early and raise no event.
            if (State == state && isInitState)
                return;
            
            isInitState = true;
            State = state;
            if (stateImg)
            {
                // The sprite is looked up by the enum's integer value, so the table's order has to
                // follow ConfigState.
                stateImg.sprite = Singleton<GameAssetManager>.Instance.SpriteTable.ModFieldConfigState[(int)state];
            }

            if (notify)
                OnStateChanged?.Invoke();
        }

        public void UpdateState(bool notify = true)
        {
            bool isValid = IsValid(out bool hasBeenConfigured);
            // Example: an optional widget that was never configured shows Optional whatever
            // IsValid says; once configured, it shows Normal or Error. A required widget ignores
            // hasBeenConfigured.
            if (IsOptional)
                SetState(hasBeenConfigured ? (isValid ? ConfigState.Normal : ConfigState.Error) : ConfigState.Optional,
                    notify);
            else
                SetState(isValid ? ConfigState.Normal : ConfigState.Error, notify);
        }

        bool IValidWidget.IsValid()
        {
            return IsValid(out _);
        }
    }

    public abstract class BaseWidget<T> : BaseWidget
    {
        public event Action<T> OnValueChanged;
        
        protected T data;
        public T Data => data;

        public void SetCallback(Action<T> onValueChanged)
        {
            // Assignment replaces every earlier subscriber with this single callback.
            OnValueChanged = onValueChanged;
        }
        
        public virtual void SetData(T data)
        {
            // Storing data raises no OnValueChanged; subclasses call NotifyValueChanged for that.
            this.data = data;
        }

        protected void NotifyValueChanged()
        {
            OnValueChanged?.Invoke(data);
        }
    }
}
