/*
 * Completes once any facility of the selected type is open, re-checking on each facility or
 * furniture change. Progress is all or nothing: it is either zero or the full target.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class MissionCondition_FacilityIsOpen : MissionSystem.ConditionNode
	{
		public int overrideIndex;

		public FacilityTypeSelector type;

		protected override string OnGetMissionText()
		{
			string text = type.FacilityTypeBlock.GetText();
			return FrameworkNs.Framework.I18nMgr.GetFormartText("建造并使设施处于开启状态", "建造并使{0}处于开启状态", text);
		}

		protected override void OnTrace()
		{
			UI_Main.Instance.PopAllStates();
			UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
			UI_Main.Instance.BuildPanel.SetPage("设施面板");
			CommonUIToolKit.AddPromptBox("设施按钮");
		}

		protected override void OnStart()
		{
			// Reads the overrideIndex port with -1 as the fallback, so the field's own value is
			// unused when the port is unconnected. A result of -1 keeps the configured type.
			int inputValue = GetInputValue("overrideIndex", -1);
			if (inputValue != -1)
			{
				// Set before base.OnStart, so the start logic sees the overridden type.
				type.FacilityTypeID = inputValue;
			}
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
			CurrentValue = 0;
			foreach (MapFacility item in collection)
			{
				if (item.IsOpen)
				{
					// TargetValue is not set in this class; whatever value the base holds counts
					// as done.
					CurrentValue = TargetValue;
					break;
				}
			}
			CollectionPool.Recycle(collection);
		}
	}
}
