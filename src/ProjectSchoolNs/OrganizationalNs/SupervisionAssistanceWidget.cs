/*
 * A widget for a supervision group that stores an integer modifier and saves it through its PO.
 * Whenever the modifier is set, it is pushed into the owning organization's ManagePoint.
 * CalculateMaxPoint derives a cap from the parent organization's stress ability minus its
 * difficulty, plus the modifier.
 */
namespace ProjectSchoolNs.OrganizationalNs
{
	using System;
	using System.Collections.Generic;
	using ProjectSchoolNs.UINs;
	using ProjectSchoolNs.WorldNs;
	using UnityEngine;

	/// <summary>
	/// 监督团
	/// </summary>
	[Serializable]
	public class SupervisionAssistanceWidget : OrganizationWidget<SupervisionAssistanceWidget.SupervisionAssistanceWidgetPO>
	{
		[Serializable]
		public class SupervisionAssistanceWidgetPO : OrganizationWidgetPO
		{
			public int modifyValue;
		}

		[NonSerialized] public int modifyValue;

		/// <summary>
		/// 目前不计算职位能力。
		/// </summary>
		/// <returns></returns>
		public int CalculateMaxPoint()
		{
			// The organization's parent must be an Organization. For example, ability 7.6 and
			// difficulty 5 give 2.6, and adding modifyValue 1 gives 3.6, floored to 3. When
			// difficulty exceeds ability the base is 0, so the result is just modifyValue.
			Organization parentDepartment = (Organization) organization.parent;
			return Mathf.FloorToInt(Mathf.Max(parentDepartment.BearStress.Ability - parentDepartment.BearStress.Difficulty, 0)
				+ modifyValue);
		}
		
		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			base.GetInspectorWidgetProviders(inspectorWidgetProviders);
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<UI_SupervisionAssistanceWidgetBar>(1)
			{
				OnCreated = t => { t.SetData(this); }
			});
		}

		public void SetNewValue(int pointHandlerCurPoint)
		{
			// Replaces the value instead of adding to it, and overwrites the organization's
			// ManagePoint with the modifier alone. Loading goes through this method, so
			// ManagePoint matches the save.
			this.modifyValue = pointHandlerCurPoint;
			organization.ManagePoint = modifyValue;
		}

		protected override void OnLoadPO(SupervisionAssistanceWidgetPO po)
		{
			SetNewValue(po.modifyValue);
		}

		protected override void OnSavePO(out SupervisionAssistanceWidgetPO po)
		{
			po = new SupervisionAssistanceWidgetPO();
			po.modifyValue = modifyValue;
		}
	}
}
