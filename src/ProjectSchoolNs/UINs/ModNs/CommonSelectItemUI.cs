/*
 * Row widget and its data record for the common select panel. CommonSelectItem wraps arbitrary
 * data with a selection flag, a search-text function and an UpdateUI delegate that fills the row.
 * RefreshUI runs that delegate, then shows or hides the selection decoration. Clicking the row
 * raises OnSelect with the widget itself. The SetData overloads fill only the text and images that
 * are assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class CommonSelectItemUI : DataUIWidgetBase<CommonSelectItem>
    {
        public Button SelectBtn;
        public Image Bg; // 背景
        public Image Icon;
        public TMP_Text NameTxt;
        public GameObject SelectGo; // 选中装饰
        public Action<CommonSelectItemUI> OnSelect;

        private void Awake()
        {
            // The button is optional; a row without one never raises OnSelect.
            if(SelectBtn)
            {
                SelectBtn.onClick.AddListener(Select);
            }
        }

        private void Select()
        {
            OnSelect?.Invoke(this);
        }

        protected override void RefreshUI(CommonSelectItem data)
        {
            data.UpdateUI?.Invoke(this);
            // This runs after UpdateUI, so the decoration follows IsSelect whatever the delegate
            // did.
            SelectGo.SetActive(data.IsSelect);
        }

        public void SetData(string content)
        {
            if(NameTxt != null)
            {
                NameTxt.text = content;
            }
        }

        public void SetData(Sprite icon)
        {
            if(Icon != null)
            {
                Icon.sprite = icon;
                // The sprite's implicit bool conversion hides the image when the sprite is null or
                // destroyed.
                Icon.gameObject.SetActive(icon);
            }
        }

        public void SetData(string content, Sprite icon)
        {
            if(NameTxt != null)
            {
                NameTxt.text = content;
            }

            if(Icon != null)
            {
                Icon.sprite = icon;
                Icon.gameObject.SetActive(icon);
            }
        }

        public void SetData(string content, Sprite icon, Sprite bg)
        {
            if(NameTxt != null)
            {
                NameTxt.text = content;
            }

            if(Icon != null)
            {
                Icon.sprite = icon;
                Icon.gameObject.SetActive(icon);
            }

            if(Bg != null)
            {
                Bg.sprite = bg;
                // The background follows the same rule: no sprite, no visible background.
                Bg.gameObject.SetActive(bg);
            }
        }
    }

    // 外部传入，用于显示、选择和搜索
    public class CommonSelectItem : ISearchFilterable
    {
        public object Data;
        public bool IsSelect;
        public Func<CommonSelectItem, string> GetMatchStringFunc;
        public Action<CommonSelectItemUI> UpdateUI;

        public bool IsMatch(string searchString)
        {
            // A missing function or null result becomes "", which matches only an empty search; an
            // empty search string matches every item, compared case-insensitively with the
            // invariant culture.
            var matchStr = GetMatchStringFunc?.Invoke(this) ?? "";
            return matchStr.Contains(searchString, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
