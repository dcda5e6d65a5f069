/*
 * Shows one organization property as an icon, a tooltip and a score; SetData looks up the icon and
 * tooltip text for the type from shared tables and prints the score.
 */
using Zennerix.OrganizationSystem;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class OrganizationPorpertyBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI porpertyText;
        public TipsBlock tips;

        public void SetData(OrganizationPorpertyType type, int score)
        {
            icon.sprite = SpriteTable.GetOrganizationPorpertyTypeIcon(type);
            tips.OverrideTipsData = TextTable.GetOrganizationPorpertyTypeText(type);
            porpertyText.text     = score.ToString();
        }
    }
}
