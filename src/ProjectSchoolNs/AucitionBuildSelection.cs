/*
 * Shows one outside-block option as a selectable card with its name, icon and first effect
 * description. SetData caches the content, fills the card and hooks the button, so a click passes
 * that same content to whoever set onSelect.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OutsideBlock;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class AucitionBuildSelection : MonoBehaviour
    {
        public TextMeshProUGUI                    Name;
        public Image                              icon;
        public TextMeshProUGUI                    effect;
        public Button                             button;
        public Action<OutsideBlockContent> onSelect;
        OutsideBlockContent data;
        public void SetData(OutsideBlockContent data)
        {
            this.data = data;
            Name.text = data.contentName.GetText();
            // Only the first entry of the effect array is shown; a null or empty array gets a
            // fixed placeholder text instead.
            if (data.effect != null && data.effect.Length > 0)
            {
                effect.text = data.effect[0].describe2;
            }
            else
            {
                effect.text = "未配置效果";
            }
            icon.sprite = data.icon;
            // Each SetData call adds one more listener, and onSelect fires once per registration.
            button.onClick.AddListener(OnClickButton);
        }

        void OnClickButton()
        {
            onSelect?.Invoke(data);
        }
    }

}
