/*
 * Shows a speech option's icon, name and description in a list cell, and a click on the cell's
 * button selects the cell.
 */
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class SpeechTopicCell : ListViewCell<object>
    {
        public Image icon;
        public TextMeshProUGUI name;
        public TextMeshProUGUI dis;
        public Button button;

        protected override void OnSetData(object itemData)
        {
            // Data that is not a SpeechOption leaves the cell's previous contents as they were.
            if (itemData is SpeechOption option)
            {
                icon.sprite = option.icon;
                name.text = option.textI18n.GetText();
                dis.text = option.descriptionI18n.GetText();
            }
        }

        private void Awake()
        {
            button.onClick.AddListener(SelectCell);
        }

    }

}
