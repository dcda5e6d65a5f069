/*
 * Estimates how each student in one class will gain knowledge from the lessons still scheduled,
 * and whether each student stays on track for the class's target major. Refresh runs the whole
 * pipeline. It first fills the shared per-category lists of upcoming courses.
 * RefreshEstimatedPoints then counts the remaining category slots and, for each usable lesson,
 * adds projected knowledge per student based on the teacher and facility. Last,
 * RefreshStudentState caps those sums by what the upcoming courses can still teach, computes
 * progress, counts students below 0.6 and records class-wide minimums. GetRequiredAbility reads
 * those minimums and slot counts, so its numbers mean something only after a Refresh.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.CourseNs {
    public class ClassCourseState {
        private Class curClass;
        private ClassLessonPlan classLessonPlan;
        /// <summary>
        /// Null until RefreshEstimatedPoints finds a major for the class. While it is null,
        /// GetStudentGetSpeed returns 0.
        /// </summary>
        private TargetMajorItem targetMajorItem; //目标专业, 所以学生都是这个专业

        /// <summary>
        /// Written only by RefreshStudentState, which raises OnAbnormalMemberChanged only when the
        /// new count differs from this one.
        /// </summary>
        private int abnormalCount;
        public int AbnormalCount => abnormalCount;

        /// <summary>
        /// 班级总人数
        /// </summary>
        public int MemberCount => curClass.ClassMember.MemberCount;

        /// <summary>
        /// 班级最大人数
        /// </summary>
        public int MaxMemberCount => curClass.ClassMember.Capacity;

        /// <summary>
        /// 学生课程状态, 和学生状态不要混为一谈
        /// </summary>
        public Dictionary<long, CharacterCourseState> CharacterCourseStates => characterCourseStates;

        /// <summary>
        /// OnAbnormalMemberChanged fires when the abnormal count changes. OnRefresh fires at the
        /// end of every Refresh, after all student states are rebuilt.
        /// </summary>
        public event Action OnAbnormalMemberChanged;
        public event Action OnRefresh;

        /// <summary>
        /// Keyed by character Id and cleared at the start of each Refresh, so students who have
        /// left the class drop out.
        /// </summary>
        private readonly Dictionary<long, CharacterCourseState> characterCourseStates = new();
        /// <summary>
        /// Counts the category-type lesson slots left from the current slot onward, indexed by
        /// category. RefreshEstimatedPoints fills it and GetRequiredAbility(CategoryType) reads it.
        /// </summary>
        private readonly int[] categoryRemainder = new int[5];

        /// <summary>
        /// 班里学生的最小技能点, 用来计算需要的能力值
        /// </summary>
        private readonly float[] minStudentAbilities = new float[4];

        /// <summary>
        /// 班里学生的最小知识值, 主要用来计算获得速度
        /// </summary>
        private readonly float[] minStudentKnowledges = new float[4];

        /// <summary>
        /// Takes the class from the plan. Nothing is computed until Refresh is called.
        /// </summary>
        public ClassCourseState(ClassLessonPlan classLessonPlan) {
            curClass = classLessonPlan.CurClass;
            this.classLessonPlan = classLessonPlan;
        }

        /// <summary>
        /// Drops all estimates, references and event subscribers. The object must not be refreshed
        /// or queried after this, because curClass is null.
        /// </summary>
        public void Release() {
            characterCourseStates.Clear();
            curClass = null;
            classLessonPlan = null;
            targetMajorItem = null;
            OnAbnormalMemberChanged = null;
            OnRefresh = null;
        }

        /// <summary>
        /// Returns the knowledge per remaining lesson that the least-advanced student needs. The
        /// target is the major's final requirement times min(smooth level, 3)/3. Example:
        /// requirement 90 at level 2 gives a target of 60. With a class minimum of 30 and 6 lessons
        /// left, speed = (60-30)/6 = 5. With no lessons left, the whole gap of 30 is returned.
        /// </summary>
        public float GetStudentGetSpeed(CategoryType categoryType, int gradeLevel, int numberRemaining) {
            if (targetMajorItem == null) {
                return 0f;
            }

            float lastKnowledge = minStudentKnowledges[(int)categoryType];
            float speed = 0;
            var changeRatio = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(gradeLevel);
            // Capping the level at 3 keeps the ratio at or below 1, so the target never exceeds
            // the final requirement.
            float targetPoint = targetMajorItem.FinalrequirementStruct.GetValueFromType(categoryType) * (Mathf.Min(changeRatio, 3) / 3);
            if (numberRemaining > 0) {
                speed = (targetPoint - lastKnowledge) / numberRemaining;
            }
            else {
                speed = targetPoint - lastKnowledge;
            }

            // If the class minimum is already past the target, the gap is negative and is clamped
            // to 0.
            speed = Mathf.Max(speed, 0);
            return speed;
        }

        /// <summary>
        /// 获取需要的技能点
        /// </summary>
        /// <param name="categoryType">类别</param>
        /// <param name="numberRemaining">剩余课程数</param>
        /// <param name="efficiency">有效系数</param>
        public int GetRequiredAbility(CategoryType categoryType, int gradeLevel, int numberRemaining, float efficiency) {
            float abilityPoint = Module<LessonModule>.Instance.CourseConfig.GetCourseDelta();
            float lastAbility = minStudentAbilities[(int)categoryType];
            float speed = GetStudentGetSpeed(categoryType, gradeLevel, numberRemaining);
            // This reduces to 0.06 × lastAbility / abilityPoint. Example: abilityPoint 1 and
            // lowest ability 50 give 3 per hour. A speed of 6 at efficiency 1 then needs 2, and
            // CeilToInt returns 2.
            float studyPerHour = (1 / abilityPoint) * 0.01f * lastAbility * 0.1f * 60;
            float time = speed / studyPerHour / efficiency;
            return Mathf.CeilToInt(time);
        }
        
        /// <summary>
        /// Convenience overload. It uses the cached remaining-slot count for the category, the
        /// class grid level and efficiency 1. Category other returns 1, and every result is at
        /// least 1.
        /// </summary>
        public int GetRequiredAbility(CategoryType category) {
            if (category == CategoryType.other) return 1;
            var remaining = categoryRemainder[(int)category];
            var required = GetRequiredAbility(category, curClass.gridLevel, remaining, 1);
            return Mathf.Max(1, required);
        }

        /// <summary>
        /// The order matters. The course cache must be filled before RefreshStudentState reads it,
        /// and the estimates must exist before student state clamps them.
        /// </summary>
        public void Refresh() {
            // 先清空缓存
            characterCourseStates.Clear();
            targetMajorItem = null;

            // The lists are static and shared by every instance, so they hold the courses of
            // whichever class was refreshed last. RefreshStudentState reads them within this same
            // call.
            for (int i = 0; i < 4; i++) {
                var curCourses = categoryNextCourseCache[i];
                curCourses.Clear();
                Module<LessonModule>.Instance.GetNextCategoryCoursesByClass(curClass, (CategoryType)i, curCourses, false, true);
            }


            RefreshEstimatedPoints();
            RefreshStudentState();

            OnRefresh?.Invoke();
        }

        /// <summary>
        /// Upcoming courses per category index 0 to 3, shared across all ClassCourseState
        /// instances.
        /// </summary>
        private static readonly List<Course>[] categoryNextCourseCache = {
            new(), new(), new(), new()
        };

        private static readonly float[] targetPoints = new float[4];

        /// <summary>
        /// 预计知识点
        /// </summary>
        private void RefreshEstimatedPoints() {
            // 先拿到每种分类的剩余课时
            Array.Clear(categoryRemainder, 0, categoryRemainder.Length);
            // Counts only slots from the current slot number to the end, and only layers set to a
            // category. Designated-course layers are not counted here.
            for (int i = Module<LessonModule>.Instance.CurLessonSlotNumber; i < classLessonPlan.LessonSlots.Length; i++) {
                var layer = classLessonPlan.LessonSlots[i].ActiveLayer;
                if (layer.IsCategory) {
                    categoryRemainder[(int)layer.CategoryType]++;
                }
            }

            // 获取班级专业和专业需求点
            if (!Module<LessonModule>.Instance.TryGetMaxMajor((List<CharacterEntity>)curClass.ClassMember.Characters, out _, out targetMajorItem)) {
                return;
            }

            for (int i = 0; i < targetPoints.Length; i++) {
                var changeRatio = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(curClass.gridLevel);
                targetPoints[i] = targetMajorItem.FinalrequirementStruct.GetValueFromType((CategoryType)i) * (changeRatio / 3);
            }

            // This second pass uses the in-week slot number that excludes recess, which is a
            // different measure from the counter used in the loop above.
            int minNumber = Module<LessonModule>.Instance.CurLessonSlotNumberInWeekWithoutRecess;
            foreach (var slot in classLessonPlan.LessonSlots) {
                var layer = slot.ActiveLayer;
                // 只计算上课时间插槽
                if (slot.SlotNumber < minNumber) {
                    continue;
                }

                // 只计算课程时间插槽
                if (slot.SlotType != ClassLessonSlotMask.Normal) {
                    continue;
                }

                // 只有设置了非未排课的课程才会计算
                if (!layer.IsSet) {
                    continue;
                }

                // 如果设置的是分类或指定课程
                if (layer.IsCategory || layer.DesignatedCourse != null) {
                    // A designated course contributes to its own category, the same way a category
                    // layer does.
                    CategoryType categoryType = layer.IsCategory ? layer.CategoryType : layer.DesignatedCourse.categoryType;
                    if (categoryType == CategoryType.other) {
                        continue;
                    }

                    // A slot contributes nothing unless it has an assigned character whose job is
                    // Teacher and a facility with an owner.
                    var entity = layer.GetTeacher();
                    if (entity == null) {
                        continue;
                    }

                    if (entity.Job is not Teacher teacher) {
                        continue;
                    }

                    var preview = layer.GetPreviewOrCourse();
                    var mapFacility = layer.GetFacility(preview);
                    if (mapFacility == null || mapFacility.Owner == null) {
                        continue;
                    }

                    var teacherFacility = mapFacility.Owner;
                    // The knowledge rate comes from the teacher's ability for the previewed
                    // course, a 60 argument and the owning facility's efficiency. It is then
                    // scaled per student by that student's ability for the course.
                    var studyCoefficient = GameMathTools.CalculateKnowledgePerSecondT1(GameMathTools.GetTeacherAbility(teacher, preview), 60f, teacherFacility.efficiency);
                    //求出当前课表下课程的学习效率(每节课每单位能力质量课知识点)
                    foreach (var character in curClass.ClassMember.Characters) {
                        //课表信息赋值知识点
                        characterCourseStates.TryGetValue(character.Id, out var constructor);
                        float difficultRatio = GameMathTools.GetStudentAbility(character, preview);
                        float addKnowledge = studyCoefficient * difficultRatio;
                        constructor[(int)categoryType] += addKnowledge;
                        // The struct copy has to be written back, or the addition is lost.
                        characterCourseStates[character.Id] = constructor;
                    }
                }
            }
        }

        /// <summary>
        /// 根据课表, 设置学生的知识点, 因为还没发生, 所以要标记为估计值
        /// </summary>
        private void RefreshStudentState() {
            // Used only to skip categories the major does not require. It has the same level/3
            // factor as the targets, but without the cap at 3.
            float yieldRatio = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(curClass.gridLevel) / 3;
            Array.Fill(minStudentAbilities, -1);
            Array.Fill(minStudentKnowledges, -1);

            int abnormalCount = 0;
            foreach (var character in curClass.ClassMember.Characters) {
                // Members without a Student job get no Progress or IsNormal and are not counted as
                // abnormal. Any estimates written for them above are left as they are.
                if (character.Job is Student student) {
                    SecondPropertyStruct max = student.TargetMajor.FinalrequirementStruct;
                    SecondProperty knowledge = student.SecondProperty;
                    characterCourseStates.TryGetValue(character.Id, out var state);
                    // Starts from the student's current knowledge. Capped gains are added to it
                    // below, and progress toward the major is measured on the result.
                    SecondPropertyStruct constructor = new SecondPropertyStruct(knowledge);
                    for (int i = 0; i < 4; i++) {
                        CategoryType categoryType = (CategoryType)i;
                        // The minimums are taken before the requirement check, so categories the
                        // major does not need still lower them.
                        var ability = character.CharacterInfo.baseProperty.GetValueFromType(categoryType);
                        if (minStudentAbilities[i] < 0 || ability < minStudentAbilities[i]) {
                            minStudentAbilities[i] = ability;
                        }

                        var needPoint = knowledge.GetValueFromType(categoryType);
                        if (minStudentKnowledges[i] < 0 || needPoint < minStudentKnowledges[i]) {
                            minStudentKnowledges[i] = needPoint;
                        }


                        // For a category the major does not require, state[i] keeps the raw
                        // estimate, not the current knowledge plus gain stored below.
                        if (max.GetValueFromType(categoryType) * yieldRatio <= 0) {
                            continue;
                        }

                        // 后续课程还能提供的知识上限
                        var cursCourses = categoryNextCourseCache[i];
                        float curMaxKnowledge = 0;
                        foreach (var course in cursCourses) {
                            if (course.IsInifiniteKnowledge) {
                                curMaxKnowledge = float.MaxValue;
                                break;
                            }

                            var curKnowledge = student.GetKnowledgeProgress(course, false);
                            var curKnowledgeRatioRemaining = curKnowledge?.Progress ?? 0;
                            var courseKnowledge = course.GetKnowledgeCapacity() * Mathf.Clamp01(1 - curKnowledgeRatioRemaining);
                            curMaxKnowledge += courseKnowledge;
                        }

                        //取能学习的最小知识点和学生剩余的最大知识点
                        var surplus = Mathf.Clamp(state[i], 0, curMaxKnowledge);
                        constructor.AddValueFromType(categoryType, surplus); //专业要求的知识点累加
                        // From here on, state[i] holds projected total knowledge (current plus
                        // capped gain) rather than only the gain.
                        state[i] = needPoint + surplus; //最终的知识点
                    }

                    state.Progress = student.GetMajorProgress(constructor);
                    // A student whose projected major progress is below 0.6 is abnormal.
                    var isNormal = state.Progress >= 0.6f;
                    if (!isNormal) {
                        abnormalCount++;
                    }

                    state.IsNormal = isNormal;
                    characterCourseStates[character.Id] = state;
                }
            }

            for (int i = 0; i < minStudentKnowledges.Length; i++) {
                if (minStudentKnowledges[i] < 0) {
                    minStudentKnowledges[i] = 0;
                }
            }

            for (int i = 0; i < minStudentAbilities.Length; i++) {
                if (minStudentAbilities[i] < 0) {
                    minStudentAbilities[i] = 0;
                }
            }

            // The event fires only on a change, so a Refresh that leaves the count the same raises
            // only OnRefresh.
            if (abnormalCount != this.abnormalCount) {
                this.abnormalCount = abnormalCount;
                OnAbnormalMemberChanged?.Invoke();
            }
        }
    }
}
