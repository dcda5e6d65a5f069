/*
 * Fills a festival tooltip with the icon, main colour and localized title and description of the
 * given festival config. When no festival is given, the previous contents stay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FestivalTips : MonoBehaviour
    {
        public Image icon;
        public Image background;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descText;

        public void SetData(FestivalConfig festival)
        {
            if (!festival)
            {
                return;
            }

            icon.sprite = festival.icon;
            background.color = festival.mainColor;
            nameText.text = festival.titleI18n.GetText();
            descText.text = festival.descI18n.GetText();
        }
    }
}
