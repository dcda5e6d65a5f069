/*
 * Counts interactions with slots of the listed types, up to a target of NeedCount. Each
 * interaction event from the furniture submodule is compared with every entry in Types. The label
 * shows either the cover text or the facility's name.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class MissionCondition_FacilityUseCount : MissionSystem.ConditionNode
	{
		public int NeedCount = 1;

		public bool useCoverText;

		public I18nText coverTextI18n;

		public Facility Facility;

		public InteractiveSlotSelector[] Types;

		protected override string OnGetMissionText()
		{
			if (useCoverText)
			{
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务项：使用人次", "{0}使用人次{1}", coverTextI18n.GetText(), MissionSystem.ConditionNode.FormartProgress(CurrentValue, TargetValue));
			}
			return FrameworkNs.Framework.I18nMgr.GetFormartText("任务项：使用人次", "{0}使用人次{1}", Facility.GetFacilityName(), MissionSystem.ConditionNode.FormartProgress(CurrentValue, TargetValue));
		}

		protected override void OnStart()
		{
			base.OnStart();
			// Assigned after base.OnStart, so NeedCount is the target whatever the base set.
			TargetValue = NeedCount;
			Module<MapModule>.Instance.MapFurnitureSubModule.OnCharacterInteractiveFurniture += OnCharacterInteractiveFurniture;
			CheckCondition();
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			Module<MapModule>.Instance.MapFurnitureSubModule.OnCharacterInteractiveFurniture -= OnCharacterInteractiveFurniture;
		}

		private void OnCharacterInteractiveFurniture(FurnitureInstance currentFurniture, InteractiveSlot slot)
		{
			InteractiveSlotSelector[] types = Types;
			// The loop has no break, so a slot type listed twice in Types adds two per
			// interaction. The furniture instance itself is not checked.
			foreach (InteractiveSlotSelector y in types)
			{
				if (slot.Type == y)
				{
					IncrementAndCheck();
				}
			}
		}
	}
}
