/*
 * An organization widget that manages slotCount slots, each holding a game item and its function
 * instances, and links to a named job slot of the owning organization. OnInit builds the slots and
 * subscribes to the job slot's member changes. OnStart and OnEnd call OnEnable or OnDisable on
 * every slot's instances, and OnRelease disables the slots and unsubscribes. Saving writes, for
 * each slot, the item id and each instance's type name and JSON. Loading rebuilds the slots,
 * places the items again and writes the saved JSON over the slots' instances.
 */
namespace ProjectSchoolNs.OrganizationalNs
{

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FrameworkNs;
	using FrameworkNs.UtilitiesNs;
	using Zennerix;
	using Zennerix.OrganizationSystem;
	using Zennerix.School.CertificateSystem;
	using ProjectSchoolNs.CharacterNs;
	using ProjectSchoolNs.GameItemNs;
	using ProjectSchoolNs.Management;
	using ProjectSchoolNs.UINs;
	using ProjectSchoolNs.WorldNs;
	using UnityEngine;
	using UnityEngine.Serialization;

	/// <summary>
	/// 管理Widget
	/// </summary>
	[Serializable]
	public class ManagementWidget : OrganizationWidget<ManagementWidget.ManagementWidgetPO>
	{
		/// <summary>
		/// 职位槽名
		/// </summary>
		[FormerlySerializedAs("jobSlotId")]
		public string jobSlotName;

		/// <summary>
		/// 槽数量
		/// </summary>
		public int slotCount;

		/// <summary>
		/// 职位槽
		/// </summary>
		[NonSerialized]
		public SingleJobSlot jobSlot;

		/// <summary>
		/// 管理组件的事件
		/// </summary>
		public event Action onItemChange;

		/// <summary>
		/// 第一次创建管理组件木柜型event
		/// </summary>
		public static Action OnFirstTimeCreateManagementWidget;

		/// <summary>
		/// 设置给职位槽不为Null则，修改的是对应的职位槽的Overwrite
		/// </summary>
		public string JobName
		{
			get { return jobSlot?.GetJobSlotName(); }
			// The setter does nothing when no job slot was found in OnInit; in that case the
			// getter returns null.
			set
			{
				if (jobSlot != null)
					jobSlot.SetOverwrideName(value);
			}
		}

		/// <summary>
		/// 管理栏
		/// </summary>
		[NonSerialized]
		public List<ManagementCoreSlot> slots;

		/// <summary>
		/// 认证
		/// </summary>
		public CertificateData[] Certificate;

		protected override void OnInit()
		{
			base.OnInit();
			// 尝试获取对应的JobSlot
			organization.TryGetJobSlot(jobSlotName, out jobSlot);

			// 创建AssignSlot
			slots = new List<ManagementCoreSlot>();
			// Slots get indexes 0 to slotCount-1 and each keeps its own index, which the save data
			// uses to match entries back to slots.
			for (var j = 0; j < slotCount; j++)
			{
				var slot = new ManagementCoreSlot(this);
				slot.index = j;
				slots.Add(slot);
			}

			if (jobSlot != null)
			{
				// Removing the handler before adding it leaves exactly one subscription, even if
				// OnInit runs again on the same widget.
				jobSlot.OnMemberChanged -= OnJobMemberChanged;
				jobSlot.OnMemberChanged += OnJobMemberChanged;
			}
		}

		/// <summary>
		/// Forwards changes to the job slot's members as item changes, so UI listening to
		/// onItemChange refreshes for both.
		/// </summary>
		private void OnJobMemberChanged()
		{
			onItemChange?.Invoke();
		}
		protected override void OnStart()
		{
			base.OnStart();
			foreach (var slot in slots)
			{
				// 调用ManagementInstance的生命周期
				if (slot.instanceDatas != null)
					foreach (var instance in slot.instanceDatas)
					{
						// Each instance is enabled in its own try block, so an instance that
						// throws is logged and the remaining instances are still enabled.
						try
						{
							if (instance != null)
								instance.OnEnable();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
			}
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			foreach (var slot in slots)
			{
				// 调用ManagementInstance的生命周期
				if (slot.instanceDatas != null)
					foreach (var instance in slot.instanceDatas)
					{
						// Uses the same per-instance isolation as OnStart, here for OnDisable.
						try
						{
							if (instance != null)
								instance.OnDisable();
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
			}
		}

		/// <summary>
		/// 让UI调用的Command 注意！ 这里会修改效果。！
		/// </summary>
		/// <param name="item"></param>
		/// <param name="index"></param>
		public void SetItem(GameItem item, int index)
		{
			// An out-of-range index is logged and ignored without raising onItemChange; for
			// slotCount 3, the valid indexes are 0 to 2.
			if (index < 0 || index >= slots.Count)
			{
				Debug.LogError("设置的Index超出范围");
				return;
			}

			// Any item that tests false, including null, empties the slot by passing null.
			if (item)
			{
				slots[index].SetItem(item);
			}
			else
			{
				slots[index].SetItem(null);
			}

			onItemChange?.Invoke();
		}

		/// <summary>
		/// 检查道具是否可以放入
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public bool CheckItemCanSet(GameItem item)
		{
			// An item whose required furniture list is null or empty can always be placed.
			// Otherwise at least one listed id must be present in the organization's room:
			// required {5, 9} passes if the room holds furniture 9.
			bool canSet = item.requiredFurnitureIds == null || item.requiredFurnitureIds.Length == 0;

			if (!canSet)
			{
				foreach (var furnitureId in item.requiredFurnitureIds)
				{
					// The |= keeps canSet true once any id matches; the loop still checks the
					// remaining ids.
					canSet |= organization.MapFacility.Room.FurnitureInstances.Any(fi => fi.furniture.Id == furnitureId);
				}
			}

			return canSet;
		}
		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			base.GetInspectorWidgetProviders(inspectorWidgetProviders);
			// The bar UI is created only when the inspector calls the provider, and is then bound
			// to this widget.
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
			{
				var ui = ObjectTable.GetUIDataInstanceComponment<UI_ManagerWidgetBar>("UI_ManagerWidgetBar", UILayer.MiddleUI);
				ui.SetData(this);
				return ui.gameObject;
			}));
		}

		protected override void OnRelease()
		{
			base.OnRelease();
			// slots can be null here if OnInit never ran.
			if (slots != null)
			{
				foreach (var managementCoreSlot in slots)
				{
					managementCoreSlot.OnDisable();
				}
			}

			if (jobSlot != null)
			{
				jobSlot.OnMemberChanged -= OnJobMemberChanged;
			}
		}

		[Serializable]
		public class ManagementWidgetPO : OrganizationWidgetPO
		{
			/// <summary>
			/// 保存放入插槽的道具。如果槽是空的那么
			/// 定义为-1
			/// </summary>
			public long[] itemId;
			/// <summary>
			/// 一个槽的描述。
			/// </summary>
			public ManagementSlotPO[] slot;
		}

		/// <summary>
		/// Because this is a struct, entries of a new array start with index 0, isEmpty false and
		/// null arrays, and OnSavePO fills them in from there.
		/// </summary>
		[Serializable]
		public struct ManagementSlotPO
		{
			public int index;

			/// <summary>
			/// 这里的意思是这个没放任何道具，
			/// 只有funcation instance
			/// </summary>
			public bool isEmpty;

			/// <summary>
			/// 各个Funcation instance的类型
			/// </summary>
			public string[] types;
			/// <summary>
			/// 按索引排。和types一一对应。保存ManagementCoreInstance各个派生
			/// </summary>
			public string[] funcations;
		}


		/// <summary>
		/// Existing slots are disabled and dropped before being rebuilt, so instances from the
		/// previous state do not stay enabled.
		/// </summary>
		protected override void OnLoadPO(ManagementWidgetPO po)
		{
			// 释放FunctionInstances
			if (slots != null)
			{
				foreach (var managementCoreSlot in slots)
				{
					managementCoreSlot?.OnDisable();
				}
			}

			// 创建AssignSlot
			slots = new List<ManagementCoreSlot>();
			for (var j = 0; j < slotCount; j++)
			{
				var slot = new ManagementCoreSlot(this);
				slot.index = j;
				slots.Add(slot);
			}


			// Entry i is read together with itemId[i]. Entries marked empty, or whose index has no
			// slot under the current slotCount, are skipped: an index of 4 is dropped when
			// slotCount is 3.
			for (var i = 0; i < po.slot.Length; i++)
			{
				var active = po.slot[i];
				if (active.isEmpty || !slots.TryGetValue(active.index, out var coreSlot))
				{
					continue;
				}

				// 依据 JsonUtil 重新加载对象。
				Module<GameItemModule>.Instance.TryGetGameItemById(po.itemId[i], out GameItem item);
				// instanceDatas is read only after SetItem, so the restore works on the instances
				// the slot holds for the loaded item; a failed id lookup passes null.
				coreSlot.SetItem(item);
				if (coreSlot.instanceDatas != null)
				{
					// Restoring happens only when both arrays have entries; types[j] and
					// funcations[j] describe the instance at index j.
					if (active.types is {Length: > 0} && active.funcations is {Length: > 0})
					{
						for (int j = 0; j < active.types.Length; j++)
						{
							// An entry whose type name no longer resolves is skipped. The resolved
							// type is only checked: the JSON is written onto the existing instance
							// at that index, and no new object is created.
							Type t = Type.GetType(active.types[j]);
							if (t == null)
							{
								continue;
							}

							if (coreSlot.instanceDatas.TryGetValue(j, out var instance))
							{
								// 浅覆盖结构
								JsonUtility.FromJsonOverwrite(active.funcations[j], instance);
							}

							// Each restored instance is enabled in its own try block, so a failure
							// is logged and loading continues.
							try
							{
								if (instance != null)
									instance.OnEnable();
							}
							catch (Exception ex)
							{
								Debug.LogException(ex);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The arrays are sized to slots.Count; a null slot is saved as empty with index -1, so
		/// loading skips it.
		/// </summary>
		protected override void OnSavePO(out ManagementWidgetPO po)
		{
			po = new ManagementWidgetPO();
			po.Version = 1;
			po.itemId = new long[slots.Count];
			po.slot = new ManagementSlotPO[slots.Count];
			for (var i = 0; i < slots.Count; i++)
			{
				// 根据存档更新已经创建的协议实例
				var active = slots[i];
				if (active == null)
				{
					po.slot[i].isEmpty = true;
					po.slot[i].index = -1;
					continue;
				}

				po.slot[i].index = active.index;

				// A slot without an item leaves itemId[i] at its default of 0.
				if (active.item != null)
				{
					// When a slot holds an item, its id is saved alongside the function instance
					// state.
					po.itemId[i] = active.item.Id;
				}

				if (active.instanceDatas != null)
				{
					po.slot[i].funcations = new string[active.instanceDatas.Count];
					po.slot[i].types = new string[active.instanceDatas.Count];
					for (var j = 0; j < active.instanceDatas.Count; j++)
					{
						var instance = active.instanceDatas[j];
						if (instance != null)
						{
							// The assembly-qualified name is stored so that Type.GetType can
							// resolve it on load; a null instance leaves both entries at that
							// index null.
							po.slot[i].types[j] = instance.GetType().AssemblyQualifiedName;
							po.slot[i].funcations[j] = JsonUtility.ToJson(instance);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// UI调用
		/// 通知地图按钮 << 职位 << 对应Item。 然后UI高亮
		/// </summary>
		/// <param name="index"></param>
		public void HeightLightItem(int index)
		{
			// Selects the organization on the map and opens the inspector's info page before
			// raising OnHightLightItem with the slot index.
			Module<MapModule>.Instance.MapSelecterSubModule
				.SetSelectObject(organization);
			
			ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.InfoPageIndex);
			OnHightLightItem?.Invoke(index);
		}

		/// <summary>
		/// 第一个参数是ManagementSlot的index
		/// 只有UI ManagementWidget<<UI_ManagerWidgetBar使用
		/// </summary>
		public event Action<int> OnHightLightItem;
	}
}
