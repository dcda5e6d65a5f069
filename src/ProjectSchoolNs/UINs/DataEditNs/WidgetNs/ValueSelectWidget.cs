/*
 * Shows a value chosen elsewhere: the select buttons only raise OnClickSelect, and the owner
 * supplies the value through SetData or SetNewData. Because the class is not generic, the empty
 * check and display function from SetDisplayMethod are stored as plain delegates and recovered in
 * Refresh by a type test. Meanwhile, isEmptyCheck captures the type so that IsValid can run
 * without one.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public class ValueSelectWidget : BaseWidget
    {
        public event Action<ValueSelectWidget> OnValueChanged;

        public event Action<ValueSelectWidget> OnClickSelect;

        [SerializeField]
        private GameObject emptyGo;

        [SerializeField]
        private GameObject contentGo;

        [SerializeField]
        private Image iconImg;

        [SerializeField]
        private TMP_Text nameTxt;

        [SerializeField]
        private Button[] selectBtn;

        private object selectValue;
        private Delegate emptyCheck;
        private Delegate displayMethod;
        private Func<bool> isEmptyCheck;

        /// <summary>
        /// The value is held as an object; a null value or a different T gives default, so a stored
        /// int 5 read as string gives null.
        /// </summary>
        public T GetCurrentSelectValue<T>()
        {
            if (selectValue is T v)
            {
                return v;
            }
            return default;
        }

        protected override void Awake()
        {
            base.Awake();
            foreach (var btn in selectBtn)
            {
                btn.onClick.AddListener(ClickSelect);
            }
        }

        private void ClickSelect()
        {
            OnClickSelect?.Invoke(this);
        }

        public void SetDisplayMethod<T>(Func<T, bool> emptyCheck, Func<T, ValueTuple<string, Sprite>> displayMethod)
        {
            this.emptyCheck = emptyCheck;
            this.displayMethod = displayMethod;
            // Without a custom check, the value is empty when it equals default(T). IsValid calls
            // this closure, so SetDisplayMethod has to run before validation.
            this.isEmptyCheck = () =>
            {
                var value = GetCurrentSelectValue<T>();
                return emptyCheck?.Invoke(value) ?? EqualityComparer<T>.Default.Equals(value, default(T));
            };
        }

        public virtual void SetData<T>(T currentSelect)
        {
            selectValue = currentSelect;
            Refresh<T>();
            UpdateState(true);
        }

        /// <summary>
        /// SetData stays silent, while this method also raises OnValueChanged once the display and
        /// validation are updated; because SetData is virtual, a subclass override runs here too.
        /// </summary>
        public void SetNewData<T>(T currentSelect)
        {
            SetData(currentSelect);
            OnValueChanged?.Invoke(this);
        }


        private void Refresh<T>()
        {
            var value = GetCurrentSelectValue<T>();
            bool empty = false;
            // If T differs from the type given to SetDisplayMethod, this test fails, emptiness
            // falls back to default(T) equality, and the name and icon are left unchanged.
            if (this.emptyCheck is Func<T, bool> f)
            {
                empty = f(value);
            }
            else
            {
                empty = EqualityComparer<T>.Default.Equals(value, default(T));
            }
            if (empty)
            {
                emptyGo.SetActive(true);
                contentGo.SetActive(false);
            }
            else
            {
                emptyGo.SetActive(false);
                contentGo.SetActive(true);
                if (this.displayMethod is Func<T, ValueTuple<string, Sprite>> f1)
                {
                    var (name, icon) = f1(value);
                    if (iconImg)
                    {
                        iconImg.sprite = icon;
                    }
                    if (nameTxt)
                    {
                        nameTxt.text = name;
                    }
                }
            }
        }

        protected override bool IsValid(out bool hasBeenConfigured)
        {
            hasBeenConfigured = !isEmptyCheck();
            return hasBeenConfigured;
        }
    }
}
