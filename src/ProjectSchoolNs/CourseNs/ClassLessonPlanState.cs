/*
 * Tracks the warning conditions of one class's lesson plan and mirrors each change into red-point
 * markers named by class Id plus slot or teacher Id. The conditions are: unset course, failed
 * exam, per-slot locked, no-teacher, no-facility and no-position sets, and teachers lacking
 * ability. Each setter touches a red point only when its flag or set actually changes and
 * useRedPoint is on. SetSlotCount prunes slot indexes at or above a new count through static
 * predicates that read static temp fields. IsNormal and HasError treat a class that has members
 * and no abnormal students, according to ClassCourseState, as fine whatever the slot warnings say.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;

namespace ProjectSchoolNs.CourseNs {
    public class ClassLessonPlanState {
        private HashSet<int> lockCourseSlot = new HashSet<int>();
        private bool unPassExam;
        private bool unsetCourse;
        private HashSet<int> unTeacherSlot = new HashSet<int>();
        private HashSet<int> unFacilitySlot = new HashSet<int>();
        private HashSet<int> noPositionSlot = new HashSet<int>();
        private HashSet<long> abilityDeficiency = new HashSet<long>();
        /// <summary>
        /// When false, flags and sets still change but no red points are added or cleared.
        /// SetUseRedPoint controls this.
        /// </summary>
        private bool useRedPoint = true;

        private ClassLessonPlan classLessonPlan;
        /// <summary>
        /// Both names are built on first use from the class Id and then reused.
        /// </summary>
        private string noScheduleRedPointName;
        private string unpassExamRedPointName;

        public bool UnsetCourse {
            get => unsetCourse;
            set {
                // Returning early when the value is unchanged stops the same warning from being
                // added or cleared twice.
                if (unsetCourse == value) return;
                unsetCourse = value;
                if (!useRedPoint) return;
                if (noScheduleRedPointName == null) {
                    noScheduleRedPointName = $"ClassSchedule.S.{classLessonPlan.CurClass.Id}.NoSchedule";
                }

                if (unsetCourse) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance, noScheduleRedPointName);
                }
                else {
                    Singleton<RedPointManager>.Instance.ClearAllRedPoint(noScheduleRedPointName);
                }
            }
        }

        public bool UnPassExam {
            get => unPassExam;
            set {
                if (unPassExam == value) return;
                unPassExam = value;
                if (!useRedPoint) return;
                if (unpassExamRedPointName == null) {
                    unpassExamRedPointName = $"ClassSchedule.S.{classLessonPlan.CurClass.Id}.UnPassExam";
                }

                if (unPassExam) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance, unpassExamRedPointName);
                }
                else {
                    Singleton<RedPointManager>.Instance.ClearAllRedPoint(unpassExamRedPointName);
                }
            }
        }

        public HashSet<int> LockCourseSlot => lockCourseSlot;

        public HashSet<int> UnTeacherSlot => unTeacherSlot;
        public HashSet<int> UnFacilitySlot => unFacilitySlot;
        public HashSet<int> NoPositionSlot => noPositionSlot;

        //能力不足的老师
        public HashSet<long> AbilityDeficiency => abilityDeficiency;

        /// <summary>
        /// Removes every tracked slot index at or above slotCount from the lock, teacher, facility
        /// and position sets, and clears its red point. Example: with count 20, slots 20 and 25 are
        /// dropped and 19 is kept. Ability deficiencies are not touched.
        /// </summary>
        public void SetSlotCount(int slotCount) {
            // These static fields are shared by every instance. They hold this instance's values
            // only for the duration of the RemoveWhere calls that follow.
            tempSlotCount = slotCount;
            tempClassLessonPlan = classLessonPlan;
            lockCourseSlot.RemoveWhere(lockCourseSlotMethod);
            unTeacherSlot.RemoveWhere(unTeacherSlotMethod);
            unFacilitySlot.RemoveWhere(unFacilitySlotMethod);
            noPositionSlot.RemoveWhere(noPositionSlotMethod);
        }

        private static int tempSlotCount;
        private static ClassLessonPlan tempClassLessonPlan;

        /// <summary>
        /// Returns true for indexes at or above tempSlotCount, clearing that slot's red point as it
        /// does so. This clearing does not check useRedPoint.
        /// </summary>
        private static readonly Predicate<int> lockCourseSlotMethod = t =>
        {
            if (t < tempSlotCount) {
                return false;
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                "ClassSchedule.S.{0}.{1}.Lock", tempClassLessonPlan.CurClass.Id, t);
            return true;
        };

        private static readonly Predicate<int> unTeacherSlotMethod = t =>
        {
            if (t < tempSlotCount) {
                return false;
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                "ClassSchedule.S.{0}.{1}.NoTeacher", tempClassLessonPlan.CurClass.Id, t);
            return true;
        };

        private static readonly Predicate<int> unFacilitySlotMethod = t =>
        {
            if (t < tempSlotCount) {
                return false;
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                "ClassSchedule.S.{0}.{1}.Facility.NoFacility", tempClassLessonPlan.CurClass.Id, t);
            return true;
        };

        private static readonly Predicate<int> noPositionSlotMethod = t =>
        {
            if (t < tempSlotCount) {
                return false;
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                "ClassSchedule.S.{0}.{1}.Facility.NoPosition", tempClassLessonPlan.CurClass.Id, t);
            return true;
        };

        /// <summary>
        /// Clears all warnings under the current setting before switching. Turning red points off
        /// therefore removes the ones already shown, and turning them on starts from an empty
        /// state.
        /// </summary>
        public void SetUseRedPoint(bool useRedPoint) {
            if (this.useRedPoint == useRedPoint) return;

            ClearRedPoint();
            this.useRedPoint = useRedPoint;
        }

        /// <summary>
        /// Empties every flag and set by going through the normal setters. SetSlotCount(0) drops
        /// all non-negative slots, and a null teacher set clears all deficiencies.
        /// </summary>
        private void ClearRedPoint() {
            SetSlotCount(0);
            SetAbilityDeficiency(null);
            UnPassExam = false;
            UnsetCourse = false;
        }

        public void SetSlotTeacherState(int slot, bool unTeacher) {
            if (unTeacher) {
                // HashSet.Add and Remove return true only on an actual change, so the red point is
                // touched only on a transition.
                if (unTeacherSlot.Add(slot) && useRedPoint) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance,
                        "ClassSchedule.S.{0}.{1}.NoTeacher", classLessonPlan.CurClass.Id, slot);
                }
            }
            else {
                if (unTeacherSlot.Remove(slot) && useRedPoint) {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "ClassSchedule.S.{0}.{1}.NoTeacher",
                        classLessonPlan.CurClass.Id, slot);
                }
            }
        }

        /// <summary>
        /// Clears all four slot warnings for a slot that passed.
        /// </summary>
        public void SetSlotIsPass(int slot) {
            SetSlotLockCourseState(slot, false);
            SetSlotFacilityState(slot, false);
            SetSlotPositionState(slot, false);
            SetSlotTeacherState(slot, false);
        }

        /// <summary>
        /// Locking a slot also clears its facility, position and teacher warnings, so a locked slot
        /// shows only the lock. Unlocking does not bring those warnings back.
        /// </summary>
        public void SetSlotLockCourseState(int slot, bool lockCourse) {
            if (lockCourse) {
                if (lockCourseSlot.Add(slot) && useRedPoint) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance, 
                        "ClassSchedule.S.{0}.{1}.Lock", classLessonPlan.CurClass.Id, slot);
                }

                SetSlotFacilityState(slot, false);
                SetSlotPositionState(slot, false);
                SetSlotTeacherState(slot, false);
            }
            else {
                if (lockCourseSlot.Remove(slot) && useRedPoint) {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, 
                        "ClassSchedule.S.{0}.{1}.Lock", classLessonPlan.CurClass.Id, slot);
                }
            }
        }

        public void SetSlotFacilityState(int slot, bool unFacility) {
            if (unFacility) {
                if (unFacilitySlot.Add(slot) && useRedPoint) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance,
                        "ClassSchedule.S.{0}.{1}.Facility.NoFacility", classLessonPlan.CurClass.Id, slot);
                }
            }
            else {
                if (unFacilitySlot.Remove(slot) && useRedPoint) {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                        "ClassSchedule.S.{0}.{1}.Facility.NoFacility", classLessonPlan.CurClass.Id, slot);
                }
            }
        }

        public void SetSlotPositionState(int slot, bool noPosition) {
            if (noPosition) {
                if (noPositionSlot.Add(slot) && useRedPoint) {
                    RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance,
                        "ClassSchedule.S.{0}.{1}.Facility.NoPosition", classLessonPlan.CurClass.Id, slot);
                }
            }
            else {
                if (noPositionSlot.Remove(slot) && useRedPoint) {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                        "ClassSchedule.S.{0}.{1}.Facility.NoPosition", classLessonPlan.CurClass.Id, slot);
                }
            }
        }

        /// <summary>
        /// Compares the old and new teacher sets. Red points are cleared for Ids that were dropped
        /// and added for Ids that are new, then the set is replaced. Example: old {1,2} and new
        /// {2,3} clear 1, add 3 and store {2,3}. Null clears everything.
        /// </summary>
        public void SetAbilityDeficiency(HashSet<long> newTeachers) {
            foreach (var id in abilityDeficiency) {
                if (newTeachers == null || !newTeachers.Contains(id)) {
                    if (useRedPoint) {
                        RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance,
                            "ClassSchedule.S.{0}.AbilityDeficiency.{1}", classLessonPlan.CurClass.Id, id);
                    }
                }
            }

            if (newTeachers != null) {
                foreach (var id in newTeachers) {
                    if (!abilityDeficiency.Contains(id) && useRedPoint) {
                        RedPointHelper.AddRedPointWarning(Singleton<RedPointManager>.Instance,
                            "ClassSchedule.S.{0}.AbilityDeficiency.{1}", classLessonPlan.CurClass.Id, id);
                    }
                }
            }

            abilityDeficiency.Clear();
            if (newTeachers == null) return;
            foreach (var id in newTeachers) {
                abilityDeficiency.Add(id);
            }
        }

        public bool IsNormal {
            get {
                // A class with members and no abnormal students counts as normal even if its
                // schedule has warnings.
                if (classLessonPlan.CourseState.MemberCount > 0 && classLessonPlan.CourseState.AbnormalCount <= 0)
                    return true;
                // Otherwise the plan is normal only when a course is set and no slot lacks a
                // teacher or facility. Exam, lock, position and ability warnings are ignored here.
                return !unsetCourse && unTeacherSlot.Count <= 0 && unFacilitySlot.Count <= 0;
            }
        }

        public bool HasError {
            get {
                if (classLessonPlan.CourseState.MemberCount > 0 && classLessonPlan.CourseState.AbnormalCount <= 0) 
                    return false;
                // Any single flag or non-empty set counts as an error.
                return unsetCourse || unPassExam ||
                       noPositionSlot.Count > 0 || lockCourseSlot.Count > 0 || abilityDeficiency.Count > 0 ||
                       unTeacherSlot.Count > 0 || unFacilitySlot.Count > 0;
            }
        }

        public bool UnsetTeacher => unTeacherSlot.Count > 0;

        public bool UnsetFacility => unFacilitySlot.Count > 0;

        public bool UnsetStudent => false;

        public ClassLessonPlanState(ClassLessonPlan classLessonPlan) {
            this.classLessonPlan = classLessonPlan;
        }

        /// <summary>
        /// Appends one entry per active warning kind in a fixed order, without clearing the list
        /// first. Unlike IsNormal and HasError, it does not apply the all-students-normal shortcut.
        /// </summary>
        public void GetCourseWarningTypes(List<CourseWarningType> courseWarningTypes) {
            if (unsetCourse) {
                courseWarningTypes.Add(CourseWarningType.UnsetCourse);
            }

            if (unPassExam) {
                courseWarningTypes.Add(CourseWarningType.UnPassExam);
            }

            if (abilityDeficiency.Count > 0) {
                courseWarningTypes.Add(CourseWarningType.InsufficientTeacherAbility);
            }

            if (noPositionSlot.Count > 0) {
                courseWarningTypes.Add(CourseWarningType.NoPosition);
            }

            if (unFacilitySlot.Count > 0) {
                courseWarningTypes.Add(CourseWarningType.UnFacility);
            }

            if (unTeacherSlot.Count > 0) {
                courseWarningTypes.Add(CourseWarningType.UnTeacher);
            }

            if (lockCourseSlot.Count > 0) {
                courseWarningTypes.Add(CourseWarningType.LockCourse);
            }
        }
    }
}
