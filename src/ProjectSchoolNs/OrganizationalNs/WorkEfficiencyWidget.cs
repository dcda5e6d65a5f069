/*
 * Shows an organization's work efficiency as a localized title and a whole percentage. When a
 * tooltip is requested, it builds an attribute tooltip that reuses those two texts and lists the
 * facility star bonus as its one factor.
 */
using FrameworkNs;
using Helpers2;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class WorkEfficiencyWidget : UIInfoWidget<Organization>, I_Tipsable
    {
        public TextMeshProUGUI WorkEfficiency_txt;
        public TextMeshProUGUI Title;


        public bool Tipsable => true;
        
        /// <summary>
        /// The tooltip object made by `GetTipsData` is destroyed here when the tooltip closes.
        /// </summary>
        public void DestoryTipsData(GameObject destoryObject)
        {
            destoryObject.DestroySelf();
        }

        /// <summary>
        /// Reads the title and value from the labels that `SetData` filled, so `SetData` must have
        /// run first.
        /// </summary>
        public GameObject GetTipsData()
        {
            var v = ObjectTable.GetUIDataInstanceComponment<UIOrganizationAttributeTips>("UIOrganizationAttributeTips", UILayer.MiddleUI);
            List<ValueTuple<string,string>> pairs = new();
            pairs.Add((Framework.I18nMgr.GetText("key设施星级加成", "设施星级加成"), $"+{data.efficiencyBuff.PercentNoSignInt()}%"));
            v.SetData(Title.text, WorkEfficiency_txt.text, data.efficiencyDescription, pairs);
            return v.gameObject;
        }
        
        
        public override void SetData(Organization data)
        {
            base.SetData(data);
            Title.text = Framework.I18nMgr.GetText(data.efficiencyTitle);
            // The factor is scaled to percent and rounded with the "0" format, so 0.856 reads
            // "86%".
            WorkEfficiency_txt.text = (data.efficiencyResualt * 100).ToString("0") + "%";
        }
    }
}
