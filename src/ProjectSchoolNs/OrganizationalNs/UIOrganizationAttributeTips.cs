/*
 * Fills an attribute tooltip with a localized title and description, a value shown as given, and
 * one row per factor pair of reason and number text.
 */
using FrameworkNs;
using Zennerix;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UILayer = ProjectSchoolNs.UINs.UILayer;

namespace ProjectSchoolNs.OrganizationalNs
{
    public class UIOrganizationAttributeTips : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public TextMeshProUGUI value;
        public TextMeshProUGUI description;
        

        public RectTransform factorRoot;
        
        public void SetData(string title, string value, string description, IEnumerable<ValueTuple<string, string>> factors)
        {
            this.title.text = Framework.I18nMgr.GetText(title);
            this.value.text = value;
            this.description.text = Framework.I18nMgr.GetText(description);
            
            // Old rows are destroyed first, so calling this again replaces the list instead of
            // adding to it.
            Helpers.DestroyAllChild(factorRoot);
            // Each pair is shown as passed in; unlike the title and description, the reason and
            // number text are not localized here.
            foreach (var (reason, numberText) in factors)
            {
                var cell = ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Tips>("", UILayer.MiddleUI, factorRoot);
                cell.SetData(reason, null, numberText, new Color(0f, 0.5f, 0f));
            }
        }
    }
}
