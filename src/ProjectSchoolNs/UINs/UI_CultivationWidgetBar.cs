/*
 * Shows a cultivation widget's plans as one instantiated block each under planRoot, with a counter
 * of plans now cultivating against the widget's plan count. ShowName swaps the base group for a
 * title showing the facility's icon and name.
 */
using System.Collections.Generic;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UI_CultivationWidgetBar : UIInfoWidget<ProjectSchoolNs.OrganizationalNs.CultivationWidget>
    {
        public Transform planRoot;
        public List<UI_CultivationPlanBlock> block;
        public TextMeshProUGUI counter;
        public GameObject baseGroup;
        public GameObject facilityTitleGroup;
        public TextMeshProUGUI facilityName;
        public Image image;

        public override void SetData(ProjectSchoolNs.OrganizationalNs.CultivationWidget data)
        {
            base.SetData(data);

            foreach (ProjectSchoolNs.CertificateNs.CultivationPlan plan in data.CultivationPlans)
            {
                UI_CultivationPlanBlock ui_CultivationPlanBlock = Zennerix.ObjectTable.GetUIDataInstanceComponment<UI_CultivationPlanBlock>("UI_CultivationPlanBlock", UILayer.MiddleUI);
                ui_CultivationPlanBlock.SetData(plan);
                // Each block gets a reference back to this bar.
                ui_CultivationPlanBlock.parent = this;
                ui_CultivationPlanBlock.transform.SetParent(planRoot);
                ui_CultivationPlanBlock.transform.localScale = Vector3.one;
            }

            RefreshCounter();
        }
        /// <summary>
        /// Reads the data set by SetData, so it must be called afterwards.
        /// </summary>
        public void ShowName()
        {
            baseGroup.SetActive(false);
            facilityTitleGroup.gameObject.SetActive(true);
            image.sprite = data.organization.GetIcon(false);
            facilityName.text = data.organization.GetName();
        }
        public void RefreshCounter()
        {
            int cultivatingCount = 0;
            foreach (ProjectSchoolNs.CertificateNs.CultivationPlan cultivationPlan in data.CultivationPlans)
            {

                if (cultivationPlan.State == CertificateNs.CultivationPlanState.cultivating)
                {
                    cultivatingCount++;
                }
            }
            // Counts plans in the cultivating state against CultivationPlansCount, so for example
            // 2 cultivating among 5 plans gives "2/5".
            counter.text = cultivatingCount.ToString() + "/" + data.CultivationPlansCount.ToString();
        }

    }
}
