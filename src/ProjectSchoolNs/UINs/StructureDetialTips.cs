/*
 * Fills a structure tip panel from a StructureStyle: its icon, localized name and description, a
 * buy price prefixed with the ￥ sign, and the style's sources block. Earlier children of
 * sourcesRoot are destroyed first, so repeated calls do not stack blocks.
 */
using Zennerix.Map.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StructureDetialTips:MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descText;
        public TextMeshProUGUI moneyText;
        public Transform sourcesRoot;

        public void SetData(StructureStyle style)
        {
            icon.sprite = style.icon;
            nameText.text = style.nameI18n.GetText();
            descText.text = style.descriptionI18n.GetText();
            moneyText.text = "￥" + style.GetBuyPrice;
            Helpers.DestroyAllChild(sourcesRoot);
            if(style.sources != null)
            {
                // The sources block is reparented under sourcesRoot, which is cleared first.
                var ui = style.sources.GetSourcesUIBlock();
                ui.transform.SetParent(sourcesRoot);
            }

        }
    }
}
