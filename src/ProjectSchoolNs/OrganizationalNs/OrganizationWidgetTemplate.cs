/*
 * A minimal widget that shows a UI instance named Template in the inspector and saves an empty,
 * versioned data object. It overrides the base read and write hooks directly instead of using the
 * generic data-object base.
 */
namespace ProjectSchoolNs.OrganizationalNs
{

	using System;
	using System.Collections.Generic;
	using Zennerix;
	using ProjectSchoolNs.UINs;
	using ProjectSchoolNs.WorldNs;
	using UnityEngine;

	[Serializable]
	internal class OrganizationWidgetTemplate : OrganizationWidget
	{
		public override bool NeedSaveData => true;

		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			base.GetInspectorWidgetProviders(inspectorWidgetProviders);
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
			{
				// The Template UI is created on the MiddleUI layer with no data bound to it.
				return ObjectTable.GetUIDataInstance("Template", UILayer.MiddleUI);
			}));
		}

		/// <summary>
		/// Reads the saved JSON into a po; the template has no state to restore from it.
		/// </summary>
		public override void OnReadWidgetData(WidgetData widgetData)
		{
			if (string.IsNullOrEmpty(widgetData.Json))
			{
				return;
			}

			// The parsed object is not used after this line; a null or empty JSON returns before
			// any parsing.
			var po = JsonUtility.FromJson<TemplatePO>(widgetData.Json);
		}

		public override void OnWriteWidgetData(ref WidgetData widgetData)
		{
			// A new TemplatePO is written every time, so the saved JSON holds only Version 1.
			widgetData.Json = JsonUtility.ToJson(new TemplatePO());
		}

		[Serializable]
		class TemplatePO
		{
			public int Version = 1;
		}
	}
}
