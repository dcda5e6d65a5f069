/*
 * Builds a context menu for moving a selection of students between classes. The entries either
 * remove them from their class, move them into an existing class of a matching grade, or start
 * placing a new classroom. The three ShowMenu overloads differ only in where the menu is anchored.
 * Each fills a pooled list through GetStudentMenuElements, which adds the remove entry, then the
 * class entries, then the create entry, and shows nothing if the list stays empty. Clicked entries
 * call AssignedCharacterEntities, which checks each character again at click time.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.CharacterNs {
	public static class StudentUIUtil {
		public static void ShowMenu(IReadOnlyList<CharacterEntity> characterEntities) {
			if(characterEntities.IsNullOrEmpty()) {
				return;
			}

			// The list comes from a pool and goes back when this scope ends at method exit.
			using var _ = CollectionPool.GetCollectionScope(out List<CommonUIMenu.CommonUIMenuElement> menuElements);

			GetStudentMenuElements(characterEntities, menuElements);

			if(menuElements.Count <= 0)
				return;

			CommonUIMenu.NewMenu(Framework.I18nMgr.GetText("分配学生至"), menuElements);
		}

		public static void ShowMenu(Vector2 position, IReadOnlyList<CharacterEntity> characterEntities) {
			if(characterEntities.IsNullOrEmpty()) {
				return;
			}

			using var _ = CollectionPool.GetCollectionScope(out List<CommonUIMenu.CommonUIMenuElement> menuElements);

			GetStudentMenuElements(characterEntities, menuElements);

			if(menuElements.Count <= 0)
				return;

			CommonUIMenu.NewMenu(position, Framework.I18nMgr.GetText("分配学生至"), menuElements);
		}

		public static void ShowMenu(RectTransform target, IReadOnlyList<CharacterEntity> characterEntities) {
			if(characterEntities.IsNullOrEmpty()) {
				return;
			}

			using var _ = CollectionPool.GetCollectionScope(out List<CommonUIMenu.CommonUIMenuElement> menuElements);

			GetStudentMenuElements(characterEntities, menuElements);

			if(menuElements.Count <= 0)
				return;

			CommonUIMenu.NewMenu(target, Framework.I18nMgr.GetText("分配学生至"), menuElements);
		}

		private static void GetStudentMenuElements(
			IReadOnlyList<CharacterEntity> characterEntities, List<CommonUIMenu.CommonUIMenuElement> menuElements
		) {
			// The remove entry is added at most once, because of the break. It appears when at
			// least one student in the selection already has a class.
			foreach(var character in characterEntities) {
				if(character is null)
					continue;

				if(character.Job is not Student student || student.OwnerClass == null)
					continue;

				menuElements.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(
					"noClass", Framework.I18nMgr.GetText("移出当前班级"), () => {
						// The callback captures the whole selection, so a click removes every
						// valid student, not only the one that triggered the entry.
						AssignedCharacterEntities(null, characterEntities);
					}
				));
				break;
			}

			PushGradeSelectMenuItem(characterEntities, menuElements);

			PushCreateNewClassMenuItem(characterEntities, menuElements);
		}

		private static void PushCreateNewClassMenuItem(
			IReadOnlyList<CharacterEntity> characterEntities, List<CommonUIMenu.CommonUIMenuElement> menuElements
		) {
			if(characterEntities.IsNullOrEmpty()) {
				return;
			}

			var classRoomTemplete      = OrganizationModule.Instance.Config.classroom;
			// If no spot is free for a classroom, the entry is still shown, but disabled (null
			// action, false) and with a tooltip, instead of being left out.
			var tryGetCanPlaceResult = OrganizationModule.Instance.TryGetCanPlacedOrganization(classRoomTemplete, out var place);
			if(!tryGetCanPlaceResult) {
				menuElements.Add(
					new CommonUIMenu.CommonUIMenuElement(
						"I_icon_facilityCommon_00", Framework.I18nMgr.GetText("创建新的班级"), null, false,
						Framework.I18nMgr.GetText("创建新的班级")
					)
				);
				return;
			}

			menuElements.Add(
				CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(
					"I_icon_facilityCommon_00", Framework.I18nMgr.GetText("创建新的班级"), () => {
						// The state stack is cleared and the build panel pushed only when that
						// panel is not already current. Then the facility page opens and placement
						// of the classroom template begins.
						if(UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel) {
							UI_Main.Instance.PopAllStates();
							UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
						}

						UI_Main.Instance.BuildPanel.SetPage("设施面板");
						UI_Main.Instance.BuildPanel.facilityPartPage.TriggerBuild(classRoomTemplete);
					}
				)
			);
		}

		private static void PushGradeSelectMenuItem(
			IReadOnlyList<CharacterEntity> characterEntities, List<CommonUIMenu.CommonUIMenuElement> menuElements
		) {
			if(characterEntities.IsNullOrEmpty()) {
				return;
			}


			// Collects every grade present in the selection; only classes of those grades are
			// offered.
			using var _ = CollectionPool.GetHashSetScope(out HashSet<int> gradesHashSet);
			gradesHashSet.Clear();

			// Stays true while every student seen so far belongs to the same class. The class
			// everyone already shares is then left out of the list.
			var isHomogeneous = true;
			Class currentClass = null;
			foreach(var character in characterEntities) {
				if(character == null)
					continue;

				if(character.Job is not Student student)
					continue;

				gradesHashSet.Add(student.Level);

				if(!isHomogeneous)
					continue;

				if(currentClass == null) {
					currentClass = student.OwnerClass;
				} else if(currentClass != student.OwnerClass) {
					isHomogeneous = false;
				}
			}

			foreach(var curClass in OrganizationModule.Instance.ClassSubModule.ClassList) {
				if(!gradesHashSet.Contains(curClass.gridLevel))
					continue;

				var count    = curClass.ClassMember.MemberCount;
				var capacity = curClass.ClassMember.Capacity;
				// Skips the shared class, because moving students into the class they are already
				// in would do nothing.
				if(isHomogeneous && curClass == currentClass)
					continue;

				// Full classes still appear, disabled, with the counter shown, such as "(30/30)".
				if(count >= capacity) {
					// 标记为满编
					menuElements.Add(
						new CommonUIMenu.CommonUIMenuElement(
							curClass.GetIcon(), $"{curClass.GetName()}({count}/{capacity})", null, false
						)
					);
					continue;
				}

				menuElements.Add(
					CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(
						curClass.GetIcon(), $"{curClass.GetName()}({count}/{capacity})", () => {
							// Each pass has its own foreach variable, so every entry captures the
							// class it was built for.
							AssignedCharacterEntities(curClass, characterEntities);
						}
					)
				);
			}
		}

		private static void AssignedCharacterEntities(
			Class curClass, IReadOnlyList<CharacterEntity> characterEntities
		) {
			// A null curClass means remove from class; otherwise students are moved into curClass.
			foreach(var character in characterEntities) {
				// Validity is checked again because the click can come long after the menu was
				// built.
				if(!CharacterModule.Instance.IsValidCharacter(character))
					continue;

				if(character.Job is not Student student)
					continue;

				if(student.OwnerClass == curClass)
					continue;

				if(curClass == null) {
					if(student.OwnerClass != null)
						student.OwnerClass.ClassMember.RelieveCharacter(character);
					continue;
				}

				// With mixed grades selected, only students whose level matches the class grade
				// are moved.
				if(curClass.gridLevel != student.Level)
					continue;

				var count    = curClass.ClassMember.MemberCount;
				var capacity = curClass.ClassMember.Capacity;
				// This returns rather than skips: once the class is full, the remaining students
				// are left alone. Count and capacity are read again on each pass, so a class that
				// fills during the loop stops it.
				if(count >= capacity)
					return;

				curClass.ClassMember.SetupCharacter(character, false);
			}
		}
	}
}
