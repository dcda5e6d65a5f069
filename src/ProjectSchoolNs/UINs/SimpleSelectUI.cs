/*
 * A selectable list row that forwards its toggle's changes to a callback set by the owner. SetData
 * only fills the name and icon, and SetIsSelect lets the owner change the toggle with or without
 * firing that callback.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 列表中的一个可选项：名字、图标和一个开关；开关变化时回调（是否选中）
    /// </summary>
    public class SimpleSelectUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private Image icon;
        [SerializeField] private Toggle toggle;

        private ICallback<bool> callback;

        private void Awake()
        {
            // Unlike the other fields, toggle is used without a null check and must be assigned.
            toggle.onValueChanged.AddListener(OnValueChanged);
        }

        public void SetData(string elementName, Sprite sprite)
        {
            if (nameText)
            {
                nameText.text = elementName;
            }
            if (icon)
            {
                icon.sprite = sprite;
            }
        }

        public void SetCallback(ICallback<bool> callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// notify 为 false 时只改显示，不回调
        /// </summary>
        public void SetIsSelect(bool isOn, bool notify)
        {
            if (notify)
            {
                toggle.isOn = isOn;
            }
            else
            {
                toggle.SetIsOnWithoutNotify(isOn);
            }
        }

        private void OnValueChanged(bool isOn)
        {
            // Does nothing until SetCallback has been called.
            callback?.Invoke(isOn);
        }
    }
}
