/*
 * Bar that appears only when the shown organization has at least one leader job slot with members,
 * and binds a point handler to the widget's value. It subscribes to the organization module's
 * job-change event after each data change and unsubscribes before the next one. When hidden, its
 * layout heights are set to zero so it takes no space.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

public class UI_SupervisionAssistanceWidgetBar : DataUIBase<SupervisionAssistanceWidget>
{
	public PointHandler pointHandler;
	public GameObject Root;
	public LayoutElement element;

	private void Awake()
	{
	}

	protected override void BeforeChangeData(SupervisionAssistanceWidget oldData)
	{
		base.BeforeChangeData(oldData);
		Module<OrganizationModule>.Instance.OnJobChanged -= RefreshUI;
	}

	protected override void AfterChangeData(SupervisionAssistanceWidget newData)
	{
		base.AfterChangeData(newData);
		Module<OrganizationModule>.Instance.OnJobChanged += RefreshUI;
	}

	protected override void RefreshUI(SupervisionAssistanceWidget data)
	{
		// Unity's overloaded null check is true for a destroyed component, so the handler
		// unsubscribes itself instead of touching destroyed UI.
		if (this == null)
		{
			Module<OrganizationModule>.Instance.OnJobChanged -= RefreshUI;
			return;
		}

		if (data == null || data.organization == null)
		{
			Root.SetActive(false);
			element.flexibleHeight = 0;
			element.preferredHeight = 0;
			element.minHeight = 0;
			return;
		}

		// The pooled list is returned when the scope is disposed at the end of the method.
		using var scope = CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
		data.organization.GetLeaderJobSlots(jobSlots);

		// One leader slot with any member is enough to show the bar at a fixed height of 40.
		if (jobSlots.Any(t => t.GetMembers().Count > 0))
		{
			Root.SetActive(true);
			element.flexibleHeight = 40;
			element.preferredHeight = 40;
			element.minHeight = 40;
		}
		else
		{
			Root.SetActive(false);
			element.flexibleHeight = 0;
			element.preferredHeight = 0;
			element.minHeight = 0;
			return;
		}


		
		// Bound only on the visible path; hidden bars return earlier without binding.
		pointHandler.SetData(data.modifyValue, GetMaxPoint, OnValueChanged);
	}

	private void OnValueChanged()
	{
		GenericData.SetNewValue(pointHandler.CurPoint);
	}


	public int GetMaxPoint()
	{
		return GenericData.CalculateMaxPoint();
	}
}
