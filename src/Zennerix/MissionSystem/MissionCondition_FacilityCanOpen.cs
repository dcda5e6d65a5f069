/*
 * Tracks whether any facility of the selected type has its necessary furniture in place, and shows
 * facility operation progress as the count. It re-evaluates on every facility or furniture change.
 * Its trace action points the player at the first class's furniture page.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class MissionCondition_FacilityCanOpen : MissionSystem.ConditionNode
	{
		public FacilityTypeSelector type;

		protected override string OnGetMissionText()
		{
			string text = type.FacilityTypeBlock.GetText();
			return FrameworkNs.Framework.I18nMgr.GetFormartText("建造并放置设施必要的家具", "建造并放置{0}必要的家具", text);
		}

		protected override void OnTrace()
		{
			// Does nothing when no class exists. Otherwise it selects the first class and, if the
			// inspector panel exists, opens its furniture page.
			if (Module<OrganizationModule>.Instance.ClassSubModule.ClassList.Count > 0)
			{
				Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(Module<OrganizationModule>.Instance.ClassSubModule.ClassList[0]);
				if ((bool)ProjectSchoolNs.UINs.ObjectInspectorPanel.Instance)
				{
					ProjectSchoolNs.UINs.ObjectInspectorPanel.Instance.organizationInspector.SelectPage(ProjectSchoolNs.UINs.OrganizationInspector.FurniturePageIndex);
				}
				CommonUIToolKit.AddPromptBox("04_FurniturePage");
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged += CheckCondition;
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged += CheckCondition;
			CheckCondition();
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged -= CheckCondition;
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged -= CheckCondition;
		}

		protected override void OnCheckCondition()
		{
			base.OnCheckCondition();
			List<MapFacility> collection = CollectionPool.GetCollection<List<MapFacility>>();
			Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(type, collection);
			// With no matching facility, the result stays at 0 of 1.
			Vector2Int vector2Int = new Vector2Int(0, 1);
			foreach (MapFacility item in collection)
			{
				// Each facility overwrites the progress, so when none passes, the last one scanned
				// is shown: (2,5) then (3,4) gives 3 of 4. The first facility without a necessary
				// problem is forced complete (x set to y) and ends the scan.
				vector2Int = item.OperationProgress;
				if (!item.HaveNecessaryProblem)
				{
					vector2Int.x = vector2Int.y;
					break;
				}
			}
			// The list goes back to the pool before the values are applied, so it must not be used
			// after this line.
			CollectionPool.Recycle(collection);
			CurrentValue = vector2Int.x;
			TargetValue = vector2Int.y;
		}
	}
}
