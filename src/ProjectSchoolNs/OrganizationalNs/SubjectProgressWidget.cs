/*
 * A marker organization widget with no state. Its inspector override only calls the base, so it
 * adds no panels of its own.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 学科进度部件
    /// </summary>
    [Serializable]
    public class SubjectProgressWidget : OrganizationWidget
    {
        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
        }
    }
}
