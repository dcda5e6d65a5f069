/*
 * Counts occurrences of one configured kind of game event toward a mission target. OnStart
 * attaches a single handler, chosen by eventType, to the matching module event. It then resets
 * progress and reads the target from the count port. Each handler filters the event by item,
 * furniture template, event circle or another fixed criterion and then calls AddOne. OnEnd
 * detaches that same handler, so eventType must not change between start and end. The target is
 * also written to and restored from node state data.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.EventCircleNs;
using EventCircle;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.InteractiveNs;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(300)]
	public class MissionCondition_EventCount : MissionSystem.ConditionNode
	{
		/// <summary>
		/// Each value selects one module event in OnStart. SellCertainItem, AddItemToCharacter and
		/// PlayerUserItem filter on itemID, BuildFurniture filters on furnitureId and EventCircle
		/// filters on EventCircleId; the other types ignore these fields.
		/// </summary>
		public enum EventType
		{
			Dispatch,
			BigClean,
			WatchStatue,
			SellCertainItem,
			AddItemToCharacter,
			PlayerUserItem,
			BuildFurniture,
			EventCircle
		}

		public MissionCondition_EventCount.EventType eventType;

		/// <summary>
		/// Fallback for the count input port. OnStart casts it to int, which drops the fraction, so
		/// 2.7 gives a target of 2.
		/// </summary>
		public float count;

		[ProjectSchoolNs.GameItemNs.ItemSelector]
		public long itemID;

		[ProjectSchoolNs.WorldNs.FurnitureSelector]
		public long furnitureId;

		[ProjectSchoolNs.EventCircleNs.EventCircleSelector]
		public long EventCircleId;

		/// <summary>
		/// Compared with the completion flag of an ended event circle. An end counts only when the
		/// flags are equal, so setting this to false counts ends reported as not completed.
		/// </summary>
		public bool IsCompleted;

		/// <summary>
		/// These three properties map eventType to the selector field that its handler filters on.
		/// </summary>
		private bool showItem => (eventType == MissionCondition_EventCount.EventType.SellCertainItem || eventType == MissionCondition_EventCount.EventType.AddItemToCharacter || eventType == MissionCondition_EventCount.EventType.PlayerUserItem) ? true : false;

		private bool showFurniture => eventType == MissionCondition_EventCount.EventType.BuildFurniture;

		private bool showEventCircle => eventType == MissionCondition_EventCount.EventType.EventCircle;

		protected override void OnStart()
		{
			base.OnStart();
			// Attaches exactly one handler, paired with the single detach in OnEnd. Two starts
			// without an end between them would attach the delegate twice, and each event would
			// then count twice.
			switch (eventType)
			{
			case MissionCondition_EventCount.EventType.Dispatch:
				FrameworkNs.Module<ProjectSchoolNs.DispatchNs.DispatchModule>.Instance.onDispatchFinish += AddOne;
				break;
			case MissionCondition_EventCount.EventType.BigClean:
				FrameworkNs.Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnEndLesson += OnEndLesson;
				break;
			case MissionCondition_EventCount.EventType.WatchStatue:
				FrameworkNs.Module<ProjectSchoolNs.InteractiveNs.InteractiveModule>.Instance.OnEndInteractive += OnEndInteractive;
				break;
			case MissionCondition_EventCount.EventType.SellCertainItem:
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.onSellItem += CheckItem;
				break;
			case MissionCondition_EventCount.EventType.AddItemToCharacter:
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.onAddItemToCharacter += OnAddItemToCharacter;
				break;
			case MissionCondition_EventCount.EventType.PlayerUserItem:
				FrameworkNs.Module<SchoolBagModule>.Instance.onRemoveItem += CheckItem;
				break;
			case MissionCondition_EventCount.EventType.BuildFurniture:
				FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.OnBuildFurniture += OnBuildFurniture;
				break;
			case MissionCondition_EventCount.EventType.EventCircle:
				FrameworkNs.Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance.OnEndEvent += OnEndEvent;
				break;
			}
			// Progress restarts at zero on every start; after a load ConditionNode puts the saved count back.
			CurrentValue = 0;
			// Each start forgets which characters were already counted, so AddItemToCharacter
			// counts every character afresh.
			characterSet.Clear();
			// XNode returns the connected port's value, or the count field when the port is
			// unconnected, and the int cast truncates it.
			TargetValue = (int)GetInputValue("count", count);
			// Evaluates once straight after the reset, so the node reflects the new target before
			// any event arrives.
			CheckCondition();
		}

		protected override void OnEnd()
		{
			base.OnEnd();
			switch (eventType)
			{
			case MissionCondition_EventCount.EventType.Dispatch:
				FrameworkNs.Module<ProjectSchoolNs.DispatchNs.DispatchModule>.Instance.onDispatchFinish -= AddOne;
				break;
			case MissionCondition_EventCount.EventType.BigClean:
				FrameworkNs.Module<ProjectSchoolNs.CourseNs.LessonModule>.Instance.OnEndLesson -= OnEndLesson;
				break;
			case MissionCondition_EventCount.EventType.WatchStatue:
				FrameworkNs.Module<ProjectSchoolNs.InteractiveNs.InteractiveModule>.Instance.OnEndInteractive -= OnEndInteractive;
				break;
			case MissionCondition_EventCount.EventType.SellCertainItem:
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.onSellItem -= CheckItem;
				break;
			case MissionCondition_EventCount.EventType.AddItemToCharacter:
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.onAddItemToCharacter -= OnAddItemToCharacter;
				break;
			case MissionCondition_EventCount.EventType.PlayerUserItem:
				FrameworkNs.Module<SchoolBagModule>.Instance.onRemoveItem -= CheckItem;
				break;
			case MissionCondition_EventCount.EventType.BuildFurniture:
				FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.OnBuildFurniture -= OnBuildFurniture;
				break;
			case MissionCondition_EventCount.EventType.EventCircle:
				FrameworkNs.Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance.OnEndEvent -= OnEndEvent;
				break;
			}
		}

		/// <summary>
		/// Shared tail of every handler: each matching event adds exactly one to CurrentValue, and
		/// the base check then decides completion.
		/// </summary>
		private void AddOne()
		{
			CurrentValue++;
			CheckCondition();
		}

		private void OnEndLesson(Lesson lesson)
		{
			// Only lessons of one specific course count; all other lessons are ignored.
			if (lesson.Course.Id == 5065306256075260769L)
			{
				AddOne();
			}
		}

		private void OnEndInteractive(ProjectSchoolNs.InteractiveNs.IInteractor interactor, ProjectSchoolNs.InteractiveNs.IInteractable interactable)
		{
			InteractiveSlot interactiveSlot = interactable as InteractiveSlot;
			// Interactables that are not an InteractiveSlot, and slots with any other type ID, are
			// ignored.
			if ((object)interactiveSlot != null && interactiveSlot.Type.InteractiveSlotTypeID == 22L)
			{
				AddOne();
			}
		}

		private void CheckItem(ProjectSchoolNs.GameItemNs.GameItem item)
		{
			// Serves both selling and bag removal. A null item has no id and never matches;
			// otherwise the id must equal itemID.
			long? id = ((item != null) ? new long?(item.Id) : null);
			if (id.GetValueOrDefault() == itemID && id.HasValue)
			{
				AddOne();
			}
		}

		private void OnBuildFurniture(FurnitureInstance item)
		{
			// Matches on the template id, so any instance built from the selected template counts.
			// Null furniture is ignored.
			long? templateId = item?.TempleteId;
			if (templateId.GetValueOrDefault() == furnitureId && templateId.HasValue)
			{
				AddOne();
			}
		}

		private void OnEndEvent(EventCircleInstanceV2 eventCircle, bool isCompleted)
		{
			long endedId = eventCircle?.Id ?? 0;
			// Both the circle id and the completion flag must match for the end to count.
			if (EventCircleId == endedId && IsCompleted == isCompleted)
			{
				AddOne();
			}
		}

		/// <summary>
		/// Characters counted since the last OnStart. HashSet.Add returns false for a repeat, so
		/// each character counts at most once.
		/// </summary>
		private HashSet<CharacterSystem.CharacterEntity> characterSet = new HashSet<CharacterSystem.CharacterEntity>();

		private void OnAddItemToCharacter(GameItem item, CharacterSystem.CharacterEntity character)
		{
			// The item id is tested first, so a character is recorded only when the item matches.
			if (!(item.Id != itemID) && characterSet.Add(character))
			{
				AddOne();
			}
		}

		protected override string OnGetMissionText()
		{
			// For most types the target, not the progress, fills {0}. EventCircle instead appends
			// a current/target progress string to the event's name.
			switch (eventType)
			{
			case MissionCondition_EventCount.EventType.Dispatch:
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：外出派遣", "外出派遣{0}次", TargetValue);
			case MissionCondition_EventCount.EventType.BigClean:
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：进行大扫除", "进行{0}次大扫除", TargetValue);
			case MissionCondition_EventCount.EventType.WatchStatue:
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：看学科雕像", "学生观摩学科雕像{0}次", TargetValue);
			case MissionCondition_EventCount.EventType.SellCertainItem:
			{
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.TryGetGameItemById(itemID, out var soldItem);
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：售出X个商品", "售出{0}个{1}", TargetValue, soldItem.GetName());
			}
			case MissionCondition_EventCount.EventType.AddItemToCharacter:
			{
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.TryGetGameItemById(itemID, out var item);
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：派发物品", "给{0}名学生派发{1}", TargetValue, item.GetName());
			}
			case MissionCondition_EventCount.EventType.PlayerUserItem:
			{
				FrameworkNs.Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.TryGetGameItemById(itemID, out var usedItem);
				return FrameworkNs.Framework.I18nMgr.GetFormartText("任务：使用背包道具", "使用{0}个{1}", TargetValue, usedItem.GetName());
			}
			case MissionCondition_EventCount.EventType.BuildFurniture:
			{
				FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureId, out var furnitureTemplateBase);
				return FrameworkNs.Framework.I18nMgr.GetFormartText("建造X个家具", "建造{0}个{1}", TargetValue, furnitureTemplateBase.GetFurnitureName());
			}
			case MissionCondition_EventCount.EventType.EventCircle:
			{
				FrameworkNs.Module<ProjectSchoolNs.EventCircleNs.EventCircleModule>.Instance.TryGetBehaviourTemplate(EventCircleId, out EventCircleInstanceV2 eventCircleInstanceV);
				return eventCircleInstanceV.GetName() + MissionSystem.ConditionNode.FormartProgress(CurrentValue, TargetValue);
			}
			// Any unlisted type yields null text.
			default:
				return null;
			}
		}

		/// <summary>
		/// The target is stored with the count (ConditionNode stores the count); a configured count
		/// is kept across save and load even if the input later changes.
		/// </summary>
		protected override void OnWriteToStateData()
		{
			base.OnWriteToStateData();
			NodeStateData.SetValue("TargetValue", TargetValue);
		}

		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			// A missing saved target falls back to 1.
			TargetValue = NodeStateData.GetValue("TargetValue", 1);
		}
	}
}
