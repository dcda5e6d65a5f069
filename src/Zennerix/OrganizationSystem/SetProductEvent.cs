/*
 * Game event that unlocks or locks one product candidate in an organization's producer module.
 * GetOrganization resolves the template to a registered organization. Invoke finds that
 * organization's first ProducerModule and the candidate whose config matches, then sets its unlock
 * flag. The display members show the product's icon, title, colour and tooltip.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class SetProductEvent : GameEvent
    {
        public bool unlock = true;
        public Organization organizationTemplate;
        public ProductConfig product;

        private Organization GetOrganization()
        {
            // Prefers a registered organization created from the template, matched by TemplateId
            // against the template's Id.
            var organization =
                FrameworkNs.Module<OrganizationModule>.Instance.OrganizationDict.Values
                            .FirstOrDefault(o => o.TemplateId == organizationTemplate.Id) as Organization;
            
            // Falls back to the template itself when it is registered directly.
            if(!organization && FrameworkNs.Module<OrganizationModule>.Instance.OrganizationDict.Values.Contains(organizationTemplate))
            {
                organization = organizationTemplate;
            }
            
            return organization;
        }
        public override void Invoke()
        {
            var organization = GetOrganization();
            var module = organization?.modules.FirstT<ProducerModule>();
            var candidate =  module?.candidates?.FirstOrDefault(c => c.product == product);
            // If any lookup finds nothing, the event does nothing.
            if (candidate != null) candidate.unlock = unlock;
        }

        public override Sprite GetIcon()
        {
            return product.icon;
        }

        public override string GetText()
        {
            return product.titleI18n.GetText();
        }

        public override Color GetBackgroundColor()
        {
            return product.backgroundColor;
        }

        public override GameObject GetTipsData()
        {
            var organization = GetOrganization();
            var gameObject = ObjectTable.GetUIDataInstanceComponment<ProductTips>(product.tipsKey, UILayer.MiddleUI, null);
            gameObject.SetData(organization?.modules.FirstT<ProducerModule>(), product);
            // Passing false lets the cost colour follow the real requirement.
            gameObject.CheckCondition(false);

            return gameObject.gameObject;
        }
    }
}
