/*
 * Adds an exam-preparation detail panel to the organization inspector. As soon as the panel is
 * created, it receives this widget's organization cast to Class.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;

using Object = UnityEngine.Object;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public class ClassPerformanceDataWidget : OrganizationWidget
    {
        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<ExamPreparationDetialPanel>("OrganizationExamPreparationModule", 1)
            {
                OnCreated = t =>
                {
                    // For an organization that is not a Class, the `as` cast passes null to
                    // SetClass.
                    t.SetClass(organization as Class);
                }
            });
        }
    }
}
