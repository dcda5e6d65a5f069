/*
 * Fills an item info panel. A null item hides the panel; otherwise the icon, name and comment text
 * are shown and the empty-icon placeholder is hidden. A second overload reuses the same panel for
 * speech options and reads their localized text. That overload neither calls the base SetData nor
 * stores data.
 */
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.GameItemNs
{
    public class GameItemDataWidget : UIInfoWidget<GameItem>
    {
        public GameObject panel;
        public Image ItemIcon;
        public Image nullIcon;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Info;

        public override void SetData(GameItem currentItem)
        {
            base.SetData(currentItem);
            // The base call runs first, also for null, and only then is the panel hidden.
            if (currentItem == null)
            {
                panel.gameObject.SetActive(false);
                return;
            }
            panel.gameObject.SetActive(true);
            data = currentItem;
            ItemIcon.sprite = currentItem.Icon;
            ItemIcon.gameObject.SetActive(true);
            nullIcon.gameObject.SetActive(false);
            Name.text = data.GetName();
            Info.text = data.GetComments();
        }
        public void SetData(SpeechOption currentItem)
        {
            if (currentItem == null)
            {
                panel.gameObject.SetActive(false);
                return;
            }
            panel.gameObject.SetActive(true);
            ItemIcon.sprite = currentItem.icon;
            ItemIcon.gameObject.SetActive(true);
            nullIcon.gameObject.SetActive(false);
            Name.text = currentItem.textI18n.GetText();
            Info.text = currentItem.descriptionI18n.GetText();
        }
        
    }
}
