/*
 * Checks either that at least one facility of a type exists, or that the facilities of that type
 * present at start have been removed. The type can come from the type input port, and the check
 * re-runs on each facility change. In removal mode, the number present at start is the target, and
 * progress is how many have gone since then.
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
	public class MissionCondition_FacilityCondition : MissionSystem.ConditionNode
	{
		public enum Compare
		{
			have,
			nothave
		}

		public FacilityTypeSelector type;

		public MissionCondition_FacilityCondition.Compare compare;

		/// <summary>
		/// The base does not show progress here; the removal text appends its own progress instead.
		/// </summary>
		public override bool ShowProgressText => false;

		protected override string OnGetMissionText()
		{
			return compare switch
			{
				MissionCondition_FacilityCondition.Compare.have => FrameworkNs.Framework.I18nMgr.GetText("拥有1间") + FrameworkNs.Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", type.FacilityTypeBlock.GetText()), 
				MissionCondition_FacilityCondition.Compare.nothave => FrameworkNs.Framework.I18nMgr.GetText("拆除所有的") + FrameworkNs.Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", type.FacilityTypeBlock.GetText()) + MissionSystem.ConditionNode.FormartProgress(CurrentValue, TargetValue), 
				_ => FrameworkNs.Framework.I18nMgr.GetText("拥有1间"), 
			};
		}

		protected override void OnStart()
		{
			// Read before base.OnStart, so the base and the count below both use the port value
			// when the port is connected.
			type = GetInputValue("type", type);
			base.OnStart();
			Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged += CheckCondition;
			List<MapFacility> collection = CollectionPool.GetCollection<List<MapFacility>>();
			Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(type, collection);
			// Baseline for removal mode. Have mode overwrites it with 1 on the first check.
			TargetValue = collection.Count;
			CollectionPool.Recycle(collection);
			CheckCondition();
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged -= CheckCondition;
		}

		protected override void OnCheckCondition()
		{
			base.OnCheckCondition();
			CurrentValue = 0;
			switch (compare)
			{
			case MissionCondition_FacilityCondition.Compare.have:
				TargetValue = 1;
				CurrentValue = (Module<MapModule>.Instance.FacilitySubModule.HasMapFacilityType(type, false) ? 1 : 0);
				break;
			case MissionCondition_FacilityCondition.Compare.nothave:
			{
				List<MapFacility> collection = CollectionPool.GetCollection<List<MapFacility>>();
				Module<MapModule>.Instance.FacilitySubModule.GetMapFacilitysByType(type, collection);
				// For example, 3 at start and 1 left gives 2 of 3. With none present at start, the
				// target is 0.
				CurrentValue = TargetValue - collection.Count;
				CollectionPool.Recycle(collection);
				break;
			}
			}
		}

		protected override void OnTrace()
		{
			// Have mode opens the build panel on its all-facilities page and highlights the
			// facility button; removal mode only highlights the remove button.
			switch (compare)
			{
			case MissionCondition_FacilityCondition.Compare.have:
				UI_Main.Instance.PopAllStates();
				UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
				UI_Main.Instance.BuildPanel.SetPage("设施面板.全部页");
				CommonUIToolKit.AddPromptBox("设施按钮");
				break;
			case MissionCondition_FacilityCondition.Compare.nothave:
				CommonUIToolKit.AddPromptBox("拆除按钮");
				break;
			}
		}
	}
}
