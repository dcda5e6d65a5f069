/*
 * Shows a facility blueprint's name, description, organization type, occupied area, star rating
 * and price.
 */
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.WorldNs
{
    public class BlueprintInfoUI : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descText;
        public TextMeshProUGUI typeText;
        public TextMeshProUGUI areaText;
        public TextMeshProUGUI starText;
        public TextMeshProUGUI priceText;

        public void SetData(PlayerFacilityBlueprint blueprint)
        {
            // Nothing is updated when the blueprint is missing or its organization template can't
            // be found, so the previous texts stay.
            if (!blueprint) return;
            if (!Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(blueprint.typeOrgID,
                out Organization result)) return;
            if (nameText) nameText.text = blueprint.name;
            if (descText) descText.text = blueprint.desc;
            if (typeText) typeText.text = result.GetOrganizationTemplateName();
            // The area is the number of occupied cells followed by a localized unit, so a
            // blueprint occupying 12 cells shows 12 followed by that unit.
            areaText.text = blueprint.occupy.Length + Framework.I18nMgr.GetText("格");
            if (starText) starText.text = blueprint.star.ToString();
            priceText.text = TextTable.GetMoneyText(Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(blueprint));
        }
    }
}
