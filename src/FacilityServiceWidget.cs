/*
 * Lists the facility services an organization's room provides, with one toggle block per distinct
 * service and, inside each block, a count per furniture or store-item name. When the bound
 * organization changes, the store module's item-change event is moved from the old organization to
 * the new one so store changes trigger a redraw. RefreshUI takes pooled blocks through a scope and
 * rebuilds the service-to-block map from scratch each time. LateUpdate keeps each block's toggle
 * in step with the service layer the map is currently displaying.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

public class FacilityServiceWidget : DataUIBase<Organization>
{
	[SerializeField]
	private ToggleGroup container;

	/// <summary>
	/// Created on the first refresh that reaches it, not in Awake.
	/// </summary>
	private SimpleElementContainer<FacilityServiceBlock> facilityServiceBlocks;

	protected override void BeforeChangeData(Organization oldData)
	{
		base.BeforeChangeData(oldData);
		if (oldData == null)
		{
			return;
		}
		SchoolStoreModule schoolStoreModule = oldData.modules.FirstT<SchoolStoreModule>();
		if (schoolStoreModule != null)
		{
			schoolStoreModule.onItemChange -= RefreshUI;
		}
	}

	protected override void AfterChangeData(Organization newData)
	{
		base.AfterChangeData(newData);
		if (newData == null)
		{
			return;
		}
		SchoolStoreModule schoolStoreModule = newData.modules.FirstT<SchoolStoreModule>();
		if (schoolStoreModule != null)
		{
			schoolStoreModule.onItemChange += RefreshUI;
		}
	}
	protected override void RefreshUI(Organization org)
	{
		if (org==null)
		{
			return;
		}

		// Clubs hide the widget entirely and build no blocks.
		if (org.isClub)
		{
			gameObject.SetActive(false);
			return;
		}
		if (facilityServiceBlocks == null)
		{
			facilityServiceBlocks = new SimpleElementContainer<FacilityServiceBlock>(OnCreateNewElement);
		}
		// The map is rebuilt on every refresh, so services no longer present lose their block.
		serviceDict.Clear();

		FacilityServiceBlock firstBlock;
		var elementScope = facilityServiceBlocks.InitVisibleElementByScope();

		// The first source for a service takes a block and clears its counts; later sources only
		// add. Two desks named "Desk" with capacity 4 give "Desk" numerator 2, denominator 4; the
		// denominator is the last capacity seen.
		void AddBlock(FacilityService service, string name, int capacity)
		{
			if (!serviceDict.TryGetValue(service, out FacilityServiceBlock block))
			{
				block = elementScope.TakeOne();
				block.SetData(service);
				serviceDict.Add(service, block);
				block.sources.Clear();
				if (!firstBlock)
				{
					firstBlock = block;
				}
			}

			block.sources.TryGetValue(name, out var info);
			info.denominator = capacity;
			info.numerator++;
			// The updated entry is stored back under its name; a name not yet present starts from
			// the default value.
			block.sources[name]=info;
		}
		try
		{
			// Reset here because the local function reads it.
			firstBlock = null;

			foreach (var furnitureInstance in org.MapFacility.Room.FurnitureInstances)
			{
				var service = furnitureInstance.service;
				// Furniture counts if it has its own service, or if its addCapacityToService id
				// resolves to a service whose runtime data lists this instance as additional
				// capacity.
				if (service || FrameworkNs.Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(furnitureInstance.furniture.addCapacityToService, out service) && FrameworkNs.Module<FacilityServiceModule>.Instance.runtimeData.TryGetValue(service.Id, out var data) && data.additionalCapacitySet.Contains(furnitureInstance))
				{
					AddBlock(service, furnitureInstance.furniture.GetFurnitureName(), furnitureInstance.furniture.serviceCapacity);
				}
			}
			// A store module marks a classroom, which keeps the widget visible even with no
			// services.
			bool isClassroom = org.TryGetModule<SchoolStoreModule>(out var storeModule);
			if (isClassroom)
			{
				foreach (var slot in storeModule.slots)
				{
					var service = slot.service;
					if (service&&slot.interactiveSlot)
					{
						AddBlock(service, slot.item.GetName(), slot.bufferedServiceCapacity);
					}
				}
			}

			var active = serviceDict.Count > 0;
			gameObject.SetActive(active|| isClassroom);
		}
		finally
		{
			// Disposed in finally so the scope is closed even if building the blocks throws.
			elementScope.Dispose();
		}
	}

	private FacilityServiceBlock OnCreateNewElement()
	{
		// Parented without keeping world position and added to the toggle group so only one
		// service toggle is on.
		var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<FacilityServiceBlock>("", ProjectSchoolNs.UINs.UILayer.MiddleUI);
		block.transform.SetParent(container.transform, false);
		block.toggle.group = container;
		return block;
	}


	private void LateUpdate()
	{
		// Runs on frames 5, 11, 17 and so on, once every six frames.
		if (Time.frameCount % 6 == 5)
		{
			foreach (var (service, block) in serviceDict)
			{
				bool isDisplaying = FrameworkNs.Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == service;
				block.toggle.isOn = isDisplaying;
				if (isDisplaying)
				{
					// Select and deselect are called with null event data to drive the toggle's
					// visual state.
					block.toggle.OnSelect(null);
				}
				else
				{
					block.toggle.OnDeselect(null);
				}
			}
		}
	}

	private readonly Dictionary<FacilityService, FacilityServiceBlock> serviceDict = new Dictionary<FacilityService, FacilityServiceBlock>();
}
