/*
 * Tracks the count of one furniture type in three modes: have reaches needCount built, nothave
 * removes from the count seen at start, and rebuild builds needCount more beyond a low-water mark.
 * Build events re-check directly. Remove events go through OnFurnitureRemove, which lets rebuild
 * mode lower its mark first. startCount is saved and restored only in rebuild mode. The trace
 * action either opens the build panel or steps through existing pieces to remove.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class MissionCondition_FurnitureCount : MissionSystem.ConditionNode
	{
		public enum Compare
		{
			have,
			nothave,
			rebuild
		}

		public FurnitureTypeSelector type;

		public MissionCondition_FurnitureCount.Compare compare;

		public int needCount;

		/// <summary>
		/// Low-water count for rebuild mode: set at start, lowered on removal and never raised.
		/// </summary>
		private int startCount;

		/// <summary>
		/// Index of the next piece to focus in the removal trace. It is not saved.
		/// </summary>
		private int lastFocusFurniture;

		public override bool ShowProgressText => true;

		protected override string OnGetMissionText()
		{
			return compare switch
			{
				MissionCondition_FurnitureCount.Compare.have => FrameworkNs.Framework.I18nMgr.GetFormartText("建造X个家具", "建造{0}个{1}", TargetValue, type.furnitureTypeBlock.GetText()), 
				MissionCondition_FurnitureCount.Compare.nothave => FrameworkNs.Framework.I18nMgr.GetFormartText("拆除X个家具", "拆除{0}个{1}", TargetValue, type.furnitureTypeBlock.GetText()), 
				MissionCondition_FurnitureCount.Compare.rebuild => FrameworkNs.Framework.I18nMgr.GetFormartText("再建造X个家具", "再建造{0}个{1}", TargetValue, type.furnitureTypeBlock.GetText()), 
				_ => FrameworkNs.Framework.I18nMgr.GetText("建造") + type.ToString(), 
			};
		}

		protected override void OnStart()
		{
			base.OnStart();
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureBuild += CheckCondition;
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove += OnFurnitureRemove;
			int furnitureTypeCount = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeCount(type);
			if (compare == MissionCondition_FurnitureCount.Compare.rebuild)
			{
				startCount = furnitureTypeCount;
			}
			CurrentValue = 0;
			// The count at start becomes the nothave baseline target; have and rebuild replace it
			// with needCount on the first check.
			TargetValue = furnitureTypeCount;
			CheckCondition();
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureBuild -= CheckCondition;
			Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove -= OnFurnitureRemove;
		}

		private void OnFurnitureRemove()
		{
			if (compare == MissionCondition_FurnitureCount.Compare.rebuild)
			{
				int furnitureTypeCount = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeCount(type);
				// For example, 4 at start with two removed lowers the mark to 2, so one piece
				// rebuilt then gives 3 - 2 = 1.
				if (furnitureTypeCount < startCount)
				{
					startCount = furnitureTypeCount;
				}
			}
			CheckCondition();
		}

		protected override void OnCheckCondition()
		{
			base.OnCheckCondition();
			int furnitureTypeCount = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeCount(type);
			switch (compare)
			{
			case MissionCondition_FurnitureCount.Compare.have:
				TargetValue = needCount;
				// Counts every existing piece, including those present before start.
				CurrentValue = furnitureTypeCount;
				break;
			case MissionCondition_FurnitureCount.Compare.nothave:
				// Baseline minus what remains, floored at 0: 5 at start with 3 left gives 2 of 5.
				CurrentValue = Mathf.Max(TargetValue - furnitureTypeCount, 0);
				break;
			case MissionCondition_FurnitureCount.Compare.rebuild:
				TargetValue = needCount;
				CurrentValue = furnitureTypeCount - startCount;
				break;
			}
		}

		protected override void OnTrace()
		{
			switch (compare)
			{
			case MissionCondition_FurnitureCount.Compare.have:
				UI_Main.Instance.PopAllStates();
				UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
				UI_Main.Instance.BuildPanel.SetPage("家具面板.全部页");
				CommonUIToolKit.AddPrompt(CommonUIToolKit.GetPromptBox("家具按钮"), ProjectSchoolNs.UINs.PromptInfoTips.EViewAushHorizonalPos.Right, ProjectSchoolNs.UINs.PromptInfoTips.EViewAushVerticalPos.MidLine);
				break;
			case MissionCondition_FurnitureCount.Compare.nothave:
			{
				using FrameworkNs.PoolNs.CollectionPool.Scope<List<FurnitureInstance>> collectionScope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var exValue);
				// The pooled list returns to the pool when the using scope ends at the close of
				// this case.
				Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(type, exValue);
				CommonUIToolKit.AddPrompt(CommonUIToolKit.GetPromptBox("拆除按钮"), ProjectSchoolNs.UINs.PromptInfoTips.EViewAushHorizonalPos.Right, ProjectSchoolNs.UINs.PromptInfoTips.EViewAushVerticalPos.MidLine);
				// Wraps to the first piece once the index passes the end, which also covers a list
				// that has shrunk.
				if (lastFocusFurniture >= exValue.Count)
				{
					lastFocusFurniture = 0;
				}
				if (exValue.Count > 0)
				{
					// Each trace call selects and focuses the next piece, cycling through them
					// over successive calls.
					Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(exValue[lastFocusFurniture]);
					exValue[lastFocusFurniture].Focus();
				}
				// Advances even when the list is empty; the wrap above resets it on the next call.
				lastFocusFurniture++;
				break;
			}
			}
		}

		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			if (compare == MissionCondition_FurnitureCount.Compare.rebuild)
			{
				// A missing saved value restores 0.
				startCount = NodeStateData.GetValue("startCount", 0);
			}
		}

		protected override void OnWriteToStateData()
		{
			base.OnWriteToStateData();
			if (compare == MissionCondition_FurnitureCount.Compare.rebuild)
			{
				NodeStateData.SetValue("startCount", startCount);
			}
		}
	}
}
