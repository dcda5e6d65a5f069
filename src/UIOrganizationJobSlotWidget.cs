/*
 * Rebuilds one slot UI per job slot of the organization under SlotRoot after destroying the old
 * children. Group slots use MutiplyJobSlotUI and single slots use UI_JobSlot_SingleV2. On the
 * first refresh after a non-null data change, it also schedules a delayed call that opens
 * character UIs anchored to the slot's members. It adds one red point name per job slot for the
 * inspector.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using UnityEngine;
using UnityEngine.UI;
using CydaLin;

public class UIOrganizationJobSlotWidget : DataUIBase<Organization>, IInspectorWidget<Organization>
{
	public Transform SlotRoot;
	
	/// <summary>
	/// Set by AfterChangeData for non-null data and cleared at the end of RefreshUI, so the delayed
	/// character UIs are only scheduled on the first refresh after a data change.
	/// </summary>
	bool isNewOpen = false;
	
	protected override void AfterChangeData(Organization newData)
	{
		base.AfterChangeData(newData);
		if (newData == null)
		{
			return;
		}

		isNewOpen = true;
	}

	protected override void RefreshUI(Organization data)
	{
		if (data == null)
		{
			return;
		}

		SlotRoot.DestoryAllChild();

		foreach (var (slotID, jobSlot) in data.JobSlotDict)
		{
			if (jobSlot is MutiplyJobSlot muti)
			{
				var CharacterGroupSlotUI = ObjectTable.GetUIDataInstanceComponment<MutiplyJobSlotUI>(
					"MutiplyJobSlotUI", UILayer.MiddleUI);
				CharacterGroupSlotUI.SetData(muti);
				CharacterGroupSlotUI.transform.SetParent(SlotRoot, false);
				CharacterGroupSlotUI.transform.localScale = Vector3.one;

				if (isNewOpen)
				{
					
					// After 0.2 seconds the task stops if the slot UI has been destroyed or has no
					// members. Each member's anchor is a function that returns the current
					// position of its list cell, or (-10000, -10000, -10000) when no cell is
					// found. The pooled list is returned to the pool when the lambda ends, after
					// OpenCharactersUI has returned.
					TaskRunner.Instance.RunDelayTask(0.2f, true, () => {
						if (CharacterGroupSlotUI == null)
						{
							return;
						}
						if (muti.MemberCount<=0)
						{
							return;
						}

						using var scope = CollectionPool.GetCollectionScope<List<(CharacterEntity, I_FollowableTarget)>>();
						foreach (CharacterEntity characterEntity in muti.GetMembers())
						{
							scope.Collection.Add((characterEntity, new FuncAgent(() =>
							{
								if (CharacterGroupSlotUI.TableBox.TryGetListViewCell(characterEntity,
									    out CharacterListViewCellProxy listViewCell))
								{
									return listViewCell.transform.position;
								}
								return new Vector3(-10000,-10000,-10000);
							})));
						}
						Module<CharacterTalkModule>.Instance.OpenCharactersUI(  CharacterGroupSlotUI,
							scope.Collection);
					});
				}
			}

			if (jobSlot is SingleJobSlot single)
			{
				var CharacterGroupSlotUI =
					ObjectTable.GetUIDataInstanceComponment<UI_JobSlotSingleV2>("UI_JobSlot_SingleV2", UILayer.MiddleUI);
				CharacterGroupSlotUI.SetData(single);
				CharacterGroupSlotUI.transform.SetParent(SlotRoot, false);
				CharacterGroupSlotUI.transform.localScale = Vector3.one;
				// Only scheduled when the slot UI holds a job slot. The delayed task skips an
				// empty slot, and the character follows the slot UI's own transform.
				if (CharacterGroupSlotUI.CurrentJobSlot != null && isNewOpen)
				{
					TaskRunner.Instance.RunDelayTask(0.2f, true, () =>
					{
						if (single.Character != null)
						{
							if (CharacterGroupSlotUI == null)
							{
								return;
							}
							Module<CharacterTalkModule>.Instance.OpenCharactersUI(CharacterGroupSlotUI,
								new List<(CharacterEntity, I_FollowableTarget)>()
								{
									(single.Character, new TransformAgent(CharacterGroupSlotUI.transform)),
								});
						}
					});
				}
			}
		}

		isNewOpen = false;
	}

	/// <summary>
	/// Adds one name per job slot. For organization Id 12 and slot Id 3 the name is
	/// "Organization.State.12.1.NoMember.3".
	/// </summary>
	void IInspectorWidget<Organization>.GetRedPointFullNames(Organization data, ICollection<string> fullNames)
	{
		if (data == null)
		{
			return;
		}

		foreach (var jobSlotKeyValuePair in data.JobSlotDict)
		{
			fullNames.Add($"Organization.State.{data.Id}.1.NoMember.{jobSlotKeyValuePair.Value.Id}");
		}
	}
}
