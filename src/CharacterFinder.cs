/*
 * Selects characters from the roster lists of the character module, and splits character lists
 * into named groups with icons for display. FindCharacter and FindCharacterHash get a source list
 * from GetSuitableGroup, test each character against an optional condition group and stop once
 * enough have matched. ClassifyCharacter dispatches on a classify type to a private method. That
 * method buckets characters in a pooled dictionary keyed by an id, enum or level, then copies the
 * buckets into a new list. CharacterGroup is the bucket type: a list that fires a change callback
 * from its own add, remove and clear methods, and CharacterGroupPriorityComparer orders buckets by
 * Priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterFinder
{
	/// <summary>
	/// Shared stateless instance used by ClassClassify and GridClassify to sort groups by ascending
	/// Priority.
	/// </summary>
	public static CharacterGroupPriorityComparer CharacterGroupPriorityComparer = new CharacterGroupPriorityComparer();

	/// <param name="count">查找数量</param>
	/// <param name="condition">查找条件</param>
	/// <param name="suitableGroupType">在哪个组查找内</param>
	/// <param name="blackList">排除的角色，查找过的角色会加入其中</param>
	public static List<CharacterEntity> FindCharacter(int count, CharacterConditionGroup condition = null, SuitableGroupType suitableGroupType = SuitableGroupType.All, HashSet<CharacterEntity> blackList = null)
	{
		var selectedCharacters = GetSuitableGroup(suitableGroupType);

		// Counts matches and is tested after each character is examined. With count 2 and a roster
		// of match, miss, match, the loop stops after the third character with two results.
		var quantity = 0;
		List<CharacterEntity> totalResult = new List<CharacterEntity>();

		foreach (CharacterEntity character in selectedCharacters)
		{
			//身份条件过滤非学生
			if (suitableGroupType == SuitableGroupType.Students && character.Job is not Student)
			{
				// With the Students group, characters whose Job is not a Student are skipped
				// before they reach the blacklist, so they are never recorded in it.
				continue;
			}

			// HashSet.Add returns false for a character already present, so characters blacklisted
			// by the caller or by an earlier call are skipped. Every character that gets this far
			// is added, whether or not it then passes the condition, so repeated calls with one
			// set do not revisit a character.
			if (blackList != null && !blackList.Add(character))
			{
				continue;
			}

			// A null condition accepts everyone; otherwise only the first item of the tuple
			// returned by CheckCondition decides the match.
			var result = condition == null ? (true, null) : condition.CheckCondition(character);

			if (result.Item1)
			{
				totalResult.Add(character);
				quantity++;
			}

			if (quantity >= count)
			{
				break;
			}
		}

		return totalResult;
	}

	/// <summary>
	/// Same selection as FindCharacter but into a set, with no blacklist and no Student job filter
	/// for the Students group.
	/// </summary>
	public static HashSet<CharacterEntity> FindCharacterHash(int count, CharacterConditionGroup condition = null, SuitableGroupType suitableGroupType = SuitableGroupType.All)
	{
		var selectedCharacters = GetSuitableGroup(suitableGroupType);

		var quantity = 0;
		HashSet<CharacterEntity> totalResult = new HashSet<CharacterEntity>();

		foreach (CharacterEntity character in selectedCharacters)
		{
			if (condition == null || condition.CheckCondition(character).Item1)
			{
				totalResult.Add(character);
				quantity++;
			}

			if (quantity >= count)
			{
				break;
			}
		}

		return totalResult;
	}

	/// <summary>
	/// Maps the group type to a roster held by the character module and returns that reference
	/// itself. An enum value not handled by the switch leaves rosterGroup null, so null is
	/// returned.
	/// </summary>
	public static List<CharacterEntity> GetSuitableGroup(SuitableGroupType suitableGroupType = SuitableGroupType.All)
	{
		CharacterGroup rosterGroup = null;
		switch (suitableGroupType)
		{
			case SuitableGroupType.All:
				rosterGroup = Module<CharacterModule>.Instance.characterList;
				break;

			case SuitableGroupType.Students:
				rosterGroup = Module<CharacterModule>.Instance.StudentSubModule.studentList;
				break;

			case SuitableGroupType.Teachers:
				rosterGroup = Module<CharacterModule>.Instance.TeacherSubModule.teacherList;
				break;

			case SuitableGroupType.OtherStaff:
				rosterGroup = Module<CharacterModule>.Instance.OtherStaffSubModule.staffList;
				break;
			// AllStaff returns the staff submodule's list directly instead of going through
			// rosterGroup.
			case SuitableGroupType.AllStaff:
				return Module<CharacterModule>.Instance.StaffSubModule.allStaffList;
		}

		//列表
		return rosterGroup;
	}

	/// <summary>
	/// None wraps all input characters in one group with no name, icon or callback; an unhandled
	/// classify type yields an empty list.
	/// </summary>
	public static List<CharacterGroup> ClassifyCharacter(IReadOnlyList<CharacterEntity> characters, ClassifyType classifyType)
	{
		var list = new List<CharacterGroup>();

		switch (classifyType)
		{
			case ClassifyType.None:
				list.Add(new CharacterGroup(null, null, null, characters));
				return list;

			case ClassifyType.Job:
				return JobClassify(characters);

			case ClassifyType.JobSlotType:
				return JobSlotClassify(characters);

			case ClassifyType.Class:
				return ClassClassify(characters);

			case ClassifyType.Grade:
				return GridClassify(characters);

			case ClassifyType.Club:
				return ClubClassify(characters);

			case ClassifyType.TeacherCategory:
				return TracherCatgoryClassify(characters);

			case ClassifyType.Organization:
				return OrganizationClassify(characters);

			case ClassifyType.OtherStaffType:
				return OtherStaffTypeClassify(characters);

			case ClassifyType.Major:
				return MajorClassify(characters);

			case ClassifyType.Dormitory:
				return DormitoryClassify(characters);

			default:
				return list;
		}
	}

	/// <summary>
	/// Groups by the organization of the job's sub-organization and tolerates a null job or
	/// sub-organization. Key 0 is reserved for characters with none and holds the localized
	/// no-dormitory group; an organization whose Id is 0 would land in the same bucket.
	/// </summary>
	private static List<CharacterGroup> DormitoryClassify(IReadOnlyList<CharacterEntity> characters)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (var character in characters)
			{
				var dormitory = character.CharacterInfo.Job?.SubOrganization?.Organization;
				if (dormitory != null)
				{
					if (!groups.TryGetValue(dormitory.Id, out var dormitoryGroup))
					{
						dormitoryGroup = new CharacterGroup(dormitory.GetName(), dormitory.GetIcon(false));
						groups.Add(dormitory.Id, dormitoryGroup);
					}
					dormitoryGroup.Add(character);
				}
				else
				{
					if (!groups.TryGetValue(0, out var dormitoryGroup))
					{
						dormitoryGroup = new CharacterGroup(Framework.I18nMgr.GetText("keyfilter无宿舍", "未安排宿舍"), SpriteTable.GetSprite("noClass"));
						groups.Add(0, dormitoryGroup);
					}
					dormitoryGroup.Add(character);
				}
			}

			// Copied into a fresh list inside the using block so the result does not hold the
			// scoped dictionary. The key-0 group is inserted at the front, and the rest keep the
			// dictionary's enumeration order.
			var list = new List<CharacterGroup>(groups.Count);
			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Students are keyed by the id of their TargetMajor. Every non-Student character, not only
	/// unassigned ones, goes to the key-0 group, which is placed first.
	/// </summary>
	private static List<CharacterGroup> MajorClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				var student = character.CharacterInfo.Job as Student;
				if (student != null)
				{
					if (!groups.TryGetValue(student.TargetMajor.id, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup(student.TargetMajor.GetName(), null);
						groups.Add(student.TargetMajor.id, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
				else
				{
					if (!groups.TryGetValue(0, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup(Framework.I18nMgr.GetText("未分配职位"), null);
						groups.Add(0, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
			}

			var list = new List<CharacterGroup>(groups.Count);
			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Keyed by the Id of the job's MainOrganization, so Job must be non-null here. The group name
	/// joins the organization name with the job slot name, taken from the first character seen for
	/// that key.
	/// </summary>
	private static List<CharacterGroup> JobSlotClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				if (character.CharacterInfo.Job.MainOrganization != null)
				{
					if (!groups.TryGetValue(character.CharacterInfo.Job.MainOrganization.Id, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup($"{character.CharacterInfo.Job.MainOrganization.Organization.GetName()}{character.CharacterInfo.Job.MainOrganization.GetJobSlotName()}",
							null);

						groups.Add(character.CharacterInfo.Job.MainOrganization.Id, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
				else
				{
					if (!groups.TryGetValue(0, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup(Framework.I18nMgr.GetText("未分配职位"), null);
						groups.Add(0, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
			}

			var list = new List<CharacterGroup>(groups.Count);
			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Keyed by the organization of the main job slot, with null-conditionals, so a missing job or
	/// slot sends the character to the key-0 group placed first.
	/// </summary>
	private static List<CharacterGroup> OrganizationClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				var organization = character.CharacterInfo.Job?.MainJobSlot?.Organization;
				if (organization != null)
				{
					if (!groups.TryGetValue(organization.Id, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup(organization.GetName(),
							null);

						groups.Add(organization.Id, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
				else
				{
					if (!groups.TryGetValue(0, out var roleGroupStaffs))
					{
						roleGroupStaffs = new CharacterGroup(Framework.I18nMgr.GetText("未分配职位"), null);
						groups.Add(0, roleGroupStaffs);
					}

					roleGroupStaffs.Add(character);
				}
			}

			var list = new List<CharacterGroup>(groups.Count);
			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Only Teacher jobs are grouped, by category type. Other characters are dropped and there is
	/// no catch-all group, so a list without teachers gives an empty result.
	/// </summary>
	private static List<CharacterGroup> TracherCatgoryClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<CategoryType, CharacterGroup>>(out var groups))
		{
			foreach (var character in input)
			{
				var teacher = character.CharacterInfo.Job as Teacher;
				if (teacher != null)
				{
					if (!groups.TryGetValue(teacher.CategoryType, out var teacherGroup))
					{
						teacherGroup = new CharacterGroup(TextTable.CategoryTypeText(teacher.CategoryType),
							SpriteTable.GetCatgoryIcon(teacher.CategoryType, SpriteTable.Size.small));
						groups.Add(teacher.CategoryType, teacherGroup);
					}

					teacherGroup.Add(character);
				}
			}

			return new List<CharacterGroup>(groups.Values);
		}
	}

	/// <summary>
	/// Only OtherStaff jobs are grouped, one group per staff type, named and given an icon from the
	/// first staff member of that type; other characters are dropped. The result is ordered by each
	/// type's position in OtherStaff.orderedStaffTypes, and OrderBy is stable, so equal positions
	/// keep dictionary order.
	/// </summary>
	private static List<CharacterGroup> OtherStaffTypeClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<OtherStaffType, CharacterGroup>>(out var groups))
		{
			foreach (var character in input)
			{
				var staff = character.CharacterInfo.Job as OtherStaff;
				if (staff != null)
				{
					if (!groups.TryGetValue(staff.otherStaffType, out var group))
					{
						group = new CharacterGroup(staff.JobName, staff.GetJobIcon(SpriteTable.Size.small));
						groups.Add(staff.otherStaffType, group);
					}

					group.Add(character);
				}
			}

			//这里用列表是为了固定顺序
			return new List<CharacterGroup>(groups.OrderBy(pair => OtherStaff.orderedStaffTypes.IndexOf(pair.Key)).Convert(pair => pair.Value));
		}
	}

	/// <summary>
	/// Only students are grouped, by the Id of their club widget's organization. Students without a
	/// widget or organization go to the literal, unlocalized no-club group under key 0, which is
	/// placed first.
	/// </summary>
	private static List<CharacterGroup> ClubClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				if (character.CharacterInfo.Job is Student student)
				{
					var clubWidget = student.ClubWidget;
					if (clubWidget != null && clubWidget.organization)
					{
						if (!groups.TryGetValue(clubWidget.organization.Id, out var clubGroup))
						{
							clubGroup = new CharacterGroup(clubWidget.organization.GetName());
							groups.Add(clubWidget.organization.Id, clubGroup);
						}

						clubGroup.Add(character);
					}
					else
					{
						if (!groups.TryGetValue(0, out var clubGroup))
						{
							clubGroup = new CharacterGroup("未加入社团");
							groups.Add(0, clubGroup);
						}

						clubGroup.Add(character);
					}
				}
			}

			var list = new List<CharacterGroup>(groups.Count);

			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}

			return list;
		}
	}

	/// <summary>
	/// Students are grouped by class and non-students are dropped. Priority is gridLevel * 100 +
	/// InstanceNumber, so class 3 of level 2 gets 203 and sorts after every level-1 class whose
	/// instance number is below 100.
	/// </summary>
	private static List<CharacterGroup> ClassClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<long, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				if (character.CharacterInfo.Job is Student student)
				{
					var ownerClass = student.OwnerClass;
					if (ownerClass != null)
					{
						if (!groups.TryGetValue(ownerClass.Id, out var classGroup))
						{
							classGroup = new CharacterGroup(ownerClass.GetName(), ownerClass.GetIcon(false))
							{
								Priority = ownerClass.gridLevel * 100 + (int)ownerClass.InstanceNumber
							};
							groups.Add(ownerClass.Id, classGroup);
						}

						classGroup.Add(character);
					}
					else
					{
						// The unassigned group keeps the default Priority 0, so after the sort it
						// stays ahead of classes as long as their priorities are positive.
						// List.Sort is not stable, so the earlier Insert(0) alone does not fix its
						// place.
						if (!groups.TryGetValue(0, out var classGroup))
						{
							classGroup = new CharacterGroup(Framework.I18nMgr.GetText("未分配班级"), SpriteTable.GetSprite("noClass"));
							groups.Add(0, classGroup);
						}

						classGroup.Add(character);
					}
				}
			}
			
			var list = new List<CharacterGroup>(groups.Count);
			foreach (var keyValuePair in groups)
			{
				if (keyValuePair.Key == 0)
				{
					list.Insert(0, keyValuePair.Value);
				}
				else
				{
					list.Add(keyValuePair.Value);
				}
			}
			
			list.Sort(CharacterGroupPriorityComparer);
			return list;
		}
	}

	/// <summary>
	/// Students are grouped by Level, with Priority set to the level so the sort returns grades in
	/// ascending order; levels seen as 3, 1, 2 come out as 1, 2, 3.
	/// </summary>
	private static List<CharacterGroup> GridClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<int, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				if (character.CharacterInfo.Job is Student student)
				{
					if (!groups.TryGetValue(student.Level, out var gridGroup))
					{
						gridGroup = new CharacterGroup(Framework.I18nMgr.GetFormartText("几年级", "{0}年级",
							student.Level), SpriteTable.GetStudentGradeSprite(student.Level))
						{
							Priority = student.Level
						};
						groups.Add(student.Level, gridGroup);
					}

					gridGroup.Add(character);
				}
			}

			var list = new List<CharacterGroup>(groups.Values);
			list.Sort(CharacterGroupPriorityComparer);
			return list;
		}
	}

	/// <summary>
	/// Groups by job type and names each group with the enum's ToString, so Job must be non-null.
	/// There is no icon, priority or sort, so order follows the dictionary.
	/// </summary>
	private static List<CharacterGroup> JobClassify(IReadOnlyList<CharacterEntity> input)
	{
		using (CollectionPool.GetCollectionScope<Dictionary<CharacterJobType, CharacterGroup>>(out var groups))
		{
			foreach (CharacterEntity character in input)
			{
				var key = character.CharacterInfo.Job.JobType;
				if (!groups.TryGetValue(key, out var roleGroupStaffs))
				{
					roleGroupStaffs = new CharacterGroup(key.ToString());
					groups.Add(key, roleGroupStaffs);
				}

				roleGroupStaffs.Add(character);
			}

			return new List<CharacterGroup>(groups.Values);
		}
	}
}

public class CharacterGroupPriorityComparer : IComparer<CharacterGroup>
{
	/// <summary>
	/// Orders by ascending Priority. A null group sorts before any non-null one, and two nulls
	/// compare equal through the reference check.
	/// </summary>
	public int Compare(CharacterGroup x, CharacterGroup y)
	{
		if (ReferenceEquals(x, y))
		{
			return 0;
		}

		if (ReferenceEquals(null, y))
		{
			return 1;
		}

		if (ReferenceEquals(null, x))
		{
			return -1;
		}

		return x.Priority.CompareTo(y.Priority);
	}
}

//适合查找的角色分组
public class CharacterGroup : List<CharacterEntity>, I_ElementGroup
{
	public string GroupName;        //名称
	public Sprite Icon;             //图标
	public Action OnElementChanged; //改变元素时调用
	/// <summary>
	/// Sort key used by CharacterGroupPriorityComparer; it stays 0 unless the creator sets it.
	/// </summary>
	public int Priority;

	/// <summary>
	/// The callback is assigned before the initial data is added, so it fires once per element
	/// copied from data.
	/// </summary>
	public CharacterGroup(string groupName = null, Sprite icon = null, Action onElementChanged = null, IReadOnlyList<CharacterEntity> data = null)
	{
		GroupName = groupName;
		Icon = icon;
		OnElementChanged = onElementChanged;
		
		if (data != null)
		{
			foreach (var character in data)
			{
				Add(character);
			}
		}
	}

	#region 列表方法

	/// <summary>
	/// These methods hide, not override, the List members, so the callback fires only when they are
	/// called through a CharacterGroup reference. Calls through List&lt;CharacterEntity&gt; or its
	/// interfaces skip it.
	/// </summary>
	public new void Add(CharacterEntity item)
	{
		base.Add(item);
		OnElementChanged?.Invoke();
	}

	/// <summary>
	/// Fires only when an element was actually removed.
	/// </summary>
	public new bool Remove(CharacterEntity item)
	{
		var result = base.Remove(item);
		if (result)
		{
			OnElementChanged?.Invoke();
		}

		return result;
	}

	/// <summary>
	/// Fires once for the whole range, even an empty one.
	/// </summary>
	public new void AddRange(IEnumerable<CharacterEntity> item)
	{
		base.AddRange(item);
		OnElementChanged?.Invoke();
	}

	/// <summary>
	/// An empty group returns early, so clearing it does not fire the callback.
	/// </summary>
	public new void Clear()
	{
		if (Count <= 0)
		{
			return;
		}

		base.Clear();
		OnElementChanged?.Invoke();
	}

	#endregion

	#region I_ElementGroup接口

	public string groupName => GroupName;

	public Sprite icon => Icon;

	/// <summary>
	/// Appends every character to the caller's collection without clearing it first.
	/// </summary>
	public void GetElements(ICollection<object> collection)
	{
		foreach (var character in this)
		{
			collection.Add(character);
		}
	}

	/// <summary>
	/// The accessors forward to the public OnElementChanged field, so subscribers through the
	/// interface and direct assignments share one delegate.
	/// </summary>
	public event Action onElementChanged
	{
		add => OnElementChanged += value;
		remove => OnElementChanged -= value;
	}

	#endregion
}
