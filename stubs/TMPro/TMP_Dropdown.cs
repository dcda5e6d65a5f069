// Stand-in for TextMesh Pro: TMPro.TMP_Dropdown (options, value, caption; Show clones the template into a "Dropdown List" of items).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(Sprite image) { m_Image = image; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] TMP_Text m_ItemText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] GameObject m_Dropdown;

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool IsExpanded => m_Dropdown != null;

        public int value { get => m_Value; set => SetValue(value, true); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            int v = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        /// <summary>The caption shows the selected option's text and image.</summary>
        public void RefreshShownValue()
        {
            var data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>Clones the template beside it as "Dropdown List", with one item (a clone of the template's toggle) an option.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null) return;
            // No blocker is created behind the list, unlike TextMesh Pro, so a click outside it
            // does not close it. Only picking an item, Hide or disabling the dropdown does.
            m_Dropdown = Instantiate(m_Template.gameObject, transform);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            var item = m_Dropdown.GetComponentInChildren<Toggle>(true);
            if (item == null) return;
            for (int i = 0; i < m_Options.Count; i++)
            {
                var toggle = Instantiate(item.gameObject, item.transform.parent).GetComponent<Toggle>();
                toggle.gameObject.SetActive(true);
                toggle.name = "Item " + i + ": " + (m_Options[i].text ?? "");
                // TextMesh Pro writes the clone's counterpart of m_ItemText. Here the label is the
                // first TMP_Text under the cloned toggle, m_ItemText only decides whether any
                // label is written, and no item image is set.
                var label = m_ItemText != null ? toggle.GetComponentInChildren<TMP_Text>(true) : null;
                if (label != null) label.text = m_Options[i].text ?? "";
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(on =>
                {
                    if (!on) return;
                    value = index;
                    Hide();
                });
            }
            item.gameObject.SetActive(false);
        }

        public void Hide()
        {
            if (m_Dropdown == null) return;
            Destroy(m_Dropdown);
            m_Dropdown = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();

        protected override void Start()
        {
            base.Start();
            if (m_Template != null) m_Template.gameObject.SetActive(false);
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
