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
				return ObjectTable.GetUIDataInstance("Template", UILayer.MiddleUI);
			}));
		}

		/// <summary>
		/// This reads JSON on write and writes on read; the parsed po goes unused.
		/// </summary>
		public override void OnWriteWidgetData(ref WidgetData widgetData)
		{
			if (string.IsNullOrEmpty(widgetData.Json))
			{
				return;
			}

			var po = JsonUtility.FromJson<TemplatePO>(widgetData.Json);
		}

		public override void OnReadWidgetData(WidgetData widgetData)
		{
			// Assigns to a by-value copy, so the result does not reach the caller.
			widgetData.Json = JsonUtility.ToJson(new TemplatePO());
		}

		[Serializable]
		class TemplatePO
		{
			public int Version = 1;
		}
	}
}
