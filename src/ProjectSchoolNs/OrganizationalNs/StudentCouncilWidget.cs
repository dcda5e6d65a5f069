/*
 * A widget that keeps the student council's job slots filled while auto-recruit is on. While the
 * widget is started, it listens for character removals and hour changes. At hour 12 it recruits
 * directly; a removal only sets a dirty flag, which the next OnUpdate turns into one recruit.
 * Recruiting fills the free places of each slot that can take members with the candidates of
 * highest managing ability. Candidates come from members of later slots and from students for whom
 * no Club job slot is found. The flag is saved through DataPO.
 */
namespace ProjectSchoolNs.OrganizationalNs
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FrameworkNs;
	using FrameworkNs.PoolNs;
	using Zennerix.CharacterSystem;
	using Zennerix.OrganizationSystem;
	using ProjectSchoolNs.CharacterNs;
	using ProjectSchoolNs.TimeNs;
	using ProjectSchoolNs.UINs;

	public class StudentCouncilWidget : OrganizationWidget<StudentCouncilWidget.DataPO>
	{
		[Serializable]
		public class DataPO : OrganizationWidgetPO
		{
			public bool AutoRecruitMember = false;
		}
		
		/// <summary>
		/// A new widget starts with this flag true, while DataPO's field defaults to false; loading
		/// replaces this value.
		/// </summary>
		private bool autoRecruitMember = true;

		private bool memberDirty = false;

		public bool AutoRecruitMember
		{
			get => autoRecruitMember;
			set => autoRecruitMember = value;
		}

		protected override void OnStart()
		{
			base.OnStart();
			// The handlers are subscribed in OnStart and removed in OnEnd, so events are handled
			// only while the widget is started.
			Module<CharacterModule>.Instance.OnCharacterRemove += OnCharacterRemove;
			Module<TimeModule>.Instance.OnHourChanged.AddListener(OnHourChange);
		}

		/// <summary>
		/// 每天12点检查一次是否需要自动招募成员
		/// </summary>
		/// <param name="pre"></param>
		/// <param name="cur"></param>
		private void OnHourChange(int pre, int cur)
		{
			// Only the change into hour 12 triggers recruiting; the previous hour is not checked.
			if (cur != 12)
			{
				return;
			}

			if (autoRecruitMember)
			{
				AutoRecruit();
			}
		}

		private void OnCharacterRemove(CharacterEntity obj)
		{
			// A removal is only flagged here, so several removals before the next OnUpdate lead to
			// a single recruit.
			if (autoRecruitMember)
			{
				memberDirty = true;
			}
		}

		protected override void OnEnd()
		{
			Module<CharacterModule>.Instance.OnCharacterRemove -= OnCharacterRemove;
			Module<TimeModule>.Instance.OnHourChanged.RemoveListener(OnHourChange);
			base.OnEnd();
		}

		protected override void OnUpdate(float deltaTime)
		{
			base.OnUpdate(deltaTime);
			if (memberDirty && autoRecruitMember)
			{
				memberDirty = false;
				AutoRecruit();
			}
		}

		private void AutoRecruit()
		{
			if (organization == null)
				return;

			var commonOrganization = organization as CommonOrganization;
			for (var i = 0; i < commonOrganization.JobSlots.Count; i++)
			{
				var jobSlot = commonOrganization.JobSlots[i];
				if (!jobSlot.CanAddMember)
				{
					continue;
				}

				// The pooled list is returned when its scope ends at the end of each iteration, so
				// every job slot starts with an empty candidate list.
				using var charactors = CollectionPool.GetCollectionScope<List<CharacterEntity>>(out var students);
				// Only members of later slots are candidates, so earlier slots can draw from later
				// ones but never the other way.
				for (var j = i + 1; j < commonOrganization.JobSlots.Count; ++j)
				{
					students.AddRange(commonOrganization.JobSlots[j].GetMembers());
				}

				foreach (var student in Module<CharacterModule>.Instance.StudentSubModule.studentList)
				{
					if (!student.Job.TryGetJobSlot(JobNumber.Club, out var slot))
					{
						students.Add(student);
					}
				}
				// When a slot has no candidates, the whole loop stops and the slots after it are
				// not filled either.
				if (students.Count <= 0)
				{
					break;
				}
				
				// Fills from MemberCount up to Capacity: a slot with 2 members out of 5 gets three
				// picks.
				for (int k = jobSlot.MemberCount; k < jobSlot.Capacity; k++)
				{
					// Each pick takes the candidate with the highest ManagingAbility, counting 0
					// for anyone without that ability, and removes that candidate so they are not
					// picked again. A null result ends the whole recruit.
					var active = students.OrderByDescending(t =>
						t.Job.TryGetAbility(StaffAbilityType.ManagingAbility, out var ability) ? ability.Value : 0)
						.FirstOrDefault();
					if (active == null)
					{
						return;
					}

					jobSlot.SetupCharacter(active, false);
					students.Remove(active);
				}
			}
		}


		public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
			inspectorWidgetProviders.Add(new InspectorWidgetProvider<StudentCouncilWidgetUI>(0)
			{
				OnCreated = t => { t.SetData(this); }
			});
		}
		

		protected override void OnLoadPO(DataPO persistentObject)
		{
			autoRecruitMember = persistentObject.AutoRecruitMember;
		}

		protected override void OnSavePO(out DataPO persistentObject)
		{
			persistentObject = new DataPO();
			persistentObject.AutoRecruitMember = autoRecruitMember;
		}

	}
}
