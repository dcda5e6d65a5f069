/*
 * Fills a tooltip for a facility service with its localized name, description and icon. It then
 * adds one row per source in the service block, each row showing the source's reason, factor and
 * count.
 */
using FrameworkNs;
using Zennerix;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UILayer = ProjectSchoolNs.UINs.UILayer;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class UIFacilityServiceTips : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private Image icon;
        
        public RectTransform factorRoot;
        public void SetData(FacilityService service, FacilityServiceBlock block)
        {
            this.title.text = service.NameI18n.GetText();
            this.description.text = service.descriptionI18n.GetText();
            this.icon.sprite = service.icon;
            
            // Sources are listed by total contribution, factor × count, largest first: factor 2
            // with count 3 (6) comes before factor 5 with count 1 (5).
            foreach (var (reason, (factor,count)) in block.sources.OrderByDescending(pair=>pair.Value.Item1*pair.Value.Item2))
            {
                var cell = ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Tips>("", UILayer.MiddleUI, factorRoot);
                var numberText = factor.ToString();
                // The count is shown only when it exceeds 1, e.g. "2(×3)".
                if (count > 1)
                {
                    numberText += $"(×{count})";
                }
                cell.SetData(reason, null, numberText, new Color(0f, 0.5f, 0f));
            }
        }
    }
}
