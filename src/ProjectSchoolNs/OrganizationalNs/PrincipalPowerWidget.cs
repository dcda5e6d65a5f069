/*
 * A widget that stores the principal's own adjustment as an integer and saves it through
 * PrincipalPowerWidgetPO. AddValue adds a delta and notifies OnChanged. Loading resets the value
 * to 0 and then adds the saved value, so listeners are notified on load as well.
 */
namespace ProjectSchoolNs.OrganizationalNs
{

	using System;
	using System.Collections.Generic;
	using ProjectSchoolNs.UINs;
	using UnityEngine;


	/// <summary>
	///校长理论权限决定了校长所拥有的管理指权。
	///校长理论权限应当由人事部决定。
	///学校组织决定了校长的权利，校长本人也由一部分权利。
	///记录校长本人决定的部分
	/// </summary>
	[Serializable]
	[I18nText]
	public class PrincipalPowerWidget : OrganizationWidget<PrincipalPowerWidget.PrincipalPowerWidgetPO>
	{
		[Serializable]
		public class PrincipalPowerWidgetPO : OrganizationWidgetPO
		{
			public int modifyValue;
		}

		[NonSerialized] public int modifyValue;

		public Action OnChanged;

		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			base.GetInspectorWidgetProviders(inspectorWidgetProviders);
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<UI_PrincipalPowerWidgetBar>(1)
			{
				OnCreated = t => { t.SetData(this); }
			});
		}

		public void AddValue(int pointHandlerCurPoint)
		{
			// Adds a delta instead of setting the value: adding 3 and then -1 leaves 2.
			modifyValue += pointHandlerCurPoint;
			OnChanged?.Invoke();
		}
		protected override void OnLoadPO(PrincipalPowerWidgetPO po)
		{
			// Resetting first means the loaded value replaces the current one instead of adding to
			// it, and OnChanged fires once.
			modifyValue = 0;
			AddValue(po.modifyValue);
		}

		protected override void OnSavePO(out PrincipalPowerWidgetPO po)
		{
			po = new PrincipalPowerWidgetPO();
			po.modifyValue = modifyValue;
		}
	}
}
