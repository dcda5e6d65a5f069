/*
 * Helpers for the school simulation's numbers: researching and teaching gains, per-student
 * knowledge and side effects during a lesson, contribution rewards, ability ranks and map
 * distances. ModifyLessonEffect is the main path. It checks the slot and teacher, then works out a
 * knowledge rate for each student using GetTeacherAbility, GetStudentAbility and
 * CalculateKnowledgePerSecond. It applies that rate through the lesson module and can carry
 * leftover knowledge into a student's next course. Milestone rewards go through AddContribution,
 * which changes school currency and shows a delayed icon. The other methods are small formulas
 * that callers use on their own.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using System;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using CydaLin;
using Object = UnityEngine.Object;

// 所有数值计算相关的帮助方法
public static class GameMathTools
{
    /// <summary>
    /// Adds up value^power over the list and skips, with a warning, any element that is negative
    /// when the power is also negative. An empty list gives 0.
    /// </summary>
    public static float ArrayDotPower(IReadOnlyList<float> values, float power)
    {
        float sum = 0;
        foreach (var value in values)
        {
            if (value < 0 && power < 0)
            {
                Debug.LogWarning("Array 中的元素和 Power 不能同时为负数。");
                continue;
            }

            // Mathf.Pow works on each element by itself, so with power 2 the elements [1, 2, 3]
            // give 1 + 4 + 9 = 14.
            sum += Mathf.Pow(value, power);
        }

        return sum;
    }

    /// <summary>
    /// Sum of squares, not a product of two vectors.
    /// </summary>
    public static float DotProducts(IReadOnlyList<float> values) => ArrayDotPower(values, 2);

    /// <summary>
    /// 两个数组各项相乘后求和
    /// </summary>
    public static float DotProducts(float[] A, float[] B)
    {
        // A length mismatch is reported and gives 0, so a caller can't tell it apart from a true
        // zero sum.
        if (A.Length != B.Length)
        {
            Debug.LogWarning("数组A和数组B长度不同，无法计算，将返回0");
            return 0;
        }

        float sum = 0;
        for (var i = 0; i < A.Length; i++)
        {
            sum += A[i] * B[i];
        }

        return sum;
    }

    /// <summary>
    /// Both values are cut to whole numbers toward zero before subtracting. For example, 2.7 to 3.1
    /// gives 3 - 2 = 1, and 0.4 to 0.9 gives 0.
    /// </summary>
    public static int IntegerPartChange(float previous, float current)
    {
        int ceilPrev = (int)previous;
        int ceilCurr = (int)current;

        // 返回前后值的整数部分差异
        return ceilCurr - ceilPrev;
    }

    /// <summary>
    /// Adds researching ability each tick. The rate is cultivating ability × the configured
    /// research value, plus 0.0001 × (15 - current researching ability), and it is never below
    /// 0.001.
    /// </summary>
    public static void ModifyTeacherProperty_Research(Teacher teacher, float deltaTime)
    {
        float corporeityValue = teacher.CultivatingAbility.Value;
        float environmentValue = Module<CharacterModule>.Instance.TeacherSubModule.TeacherSubModuleConfig.ResearchPropertyValue;
        float extraValue = 0;
        float teacherAbility = teacher.GetAbilityValueFromType(StaffAbilityType.ResearchingAbility);
        // extraValue is always 0 here. Example: cultivating 2, config 0.01, researching 5 gives
        // 0.02 + 0.001 = 0.021 per second. At researching 25 the second term becomes -0.001.
        var knowledgePerSec = Mathf.Max(corporeityValue * (environmentValue + extraValue) + 0.0001f * (15 - teacherAbility),0.001f);
        // The per-second rate is scaled by deltaTime before it is applied, so the gain follows
        // game time and not the frame count.
        teacher.ModifyStaffAbility(knowledgePerSec * deltaTime, StaffAbilityType.ResearchingAbility);
    }

    /// <summary>
    /// 计算一名学生每秒从教师获取的知识量
    /// </summary>
    public static float CalculateKnowledgePerSecond(float teachingAbility, float studentAbility,
        float deltaTime, float efficiency)
    {
        // The result is teachingAbility / courseDelta × 0.01 × studentAbility × deltaTime ×
        // efficiency. Example: 50 / 2 × 0.01 × 3 × 1 × 1 = 0.75.
        var courseDelta = Module<LessonModule>.Instance.CourseConfig.GetCourseDelta();

        //教学能力 / (课程时长系数 * 100*假定总课程时间)
        return teachingAbility / courseDelta * 0.01f * studentAbility * deltaTime * efficiency;
    }

    /// <summary>
    /// 计算一名学生每秒从教师获取的知识量(T1)
    /// </summary>
    public static float CalculateKnowledgePerSecondT1(float teachingAbility, float deltaTime, float efficiency)
    {
        // Same formula as CalculateKnowledgePerSecond, but without the student ability factor.
        var courseDelta = Module<LessonModule>.Instance.CourseConfig.GetCourseDelta();

        //教学能力 / (课程时长系数 * 100*假定总课程时间)
        return teachingAbility / courseDelta * 0.01f * deltaTime * efficiency;
    }

    /// <summary>
    /// 独立的课程修改函数，输入教师和学生以及修改的功能，然后确定能力是多少来修改
    /// </summary>
    public static bool ModifyLessonEffect(LessonSlot.Layer lessonSlotLayer, IReadOnlyList<CharacterEntity> students,
        CharacterEntity teacher, float deltaTime, MapFacility place)
    {
        // Returns false, with no effect, for slots that have no category. A false result also
        // follows when there is no teacher, the job is not Teacher, the list is empty, the course
        // has zero capacity, deltaTime is not positive, or the category is "other".
        if (!lessonSlotLayer.IsCategory)
        {
            return false;
        }

        // course may be null. In that case no knowledge is given, but block counters are still
        // updated for every student.
        var type = lessonSlotLayer.CategoryType;
        var course = lessonSlotLayer.GetCourseUnsafe();

        //增加对教师为null的处理
        Teacher teacherJob;
        if (teacher != null)
        {
            teacherJob = teacher.Job as Teacher;
            if (teacherJob == null || students.IsNullOrEmpty() || (course && course.GetKnowledgeCapacity() == 0) ||
                deltaTime <= 0 || type == CategoryType.other)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        // Worked out once, because both loops below branch on it.
        var isNullCourse = course == null;

        //注意：用数组可以节省掉多次GetHashCode，能提升一些性能
        int studentCount = students.Count;
        // Each slot lines up with students by index. After the first loop it holds the knowledge
        // per tick, and in later passes the leftover knowledge that was not absorbed. Non-students
        // and students with no course stay at 0.
        float[] abilities = new float[studentCount];
        for (var i = 0; i < studentCount; i++)
        {
            var student = students[i];
            if (!(student.Job is Student studentJob))
            {
                continue;
            }

            // Looks up the course the student is currently on in this category. This can differ
            // from the slot's own course.
            var courseTemp = Module<LessonModule>.Instance.GetStudentStudyCategoryCourse(studentJob, type);

            if (courseTemp == null)
            {
                continue;
            }

            var subjectProgress = studentJob.GetKnowledgeProgress(courseTemp, true);
            // A student is blocked when the slot has no course, or when the current course is full
            // (progress ≥ 1) but the exam is not passed. For a blocked student the block property
            // grows; otherwise it is cleared and removed.
            if (isNullCourse || (subjectProgress.Progress >= 1 && !studentJob.ExaminationResult.IsPass))
            {
                var courseBlockProperty =
                    student.GetCharacterCustomProperty<CourseBlockProperty>(CharacterCustomPropertyType
                        .CourseBlockProperty);
                var previous = courseBlockProperty.Value;
                courseBlockProperty.AddValue(deltaTime * courseBlockProperty.FinalValueRate);
                // The icon appears only when the counter crosses a whole number, for example 0.9
                // to 1.05, so it shows once per unit and not every tick.
                if (IntegerPartChange(previous, courseBlockProperty.Value) > 0 && student.IsVisible)
                {
                    SceneIconElementGroup.CreateSingleIconAndBG(type.ToString(), "ProhibitionSymbol", student,
                        "event:/Receiving/StudentsBlockSign", default);
                }
            }
            else
            {
                if (student.TryGetCharacterCustomProperty<CourseBlockProperty>(CharacterCustomPropertyType.CourseBlockProperty,
                        out var courseBlockProperty))
                {
                    courseBlockProperty.SetValue(0);
                    student.RemoveCharacterCustomProperty(CharacterCustomPropertyType.CourseBlockProperty);
                }
            }

            // Starts from the facility owner's efficiency, which the no-seat factor below can
            // lower.
            float gainRate = place.Owner.efficiency;

            //如果学生当前行为是上课，且没有课位，特殊增加调料
            if (student.currentBehaviour != null)
            {
                var noSeat = student.currentBehaviour.Memory.GetPorpertyValue<bool>("NoSeat");
                var noSeatModifier = Framework.ConfigMgr.GetConfig<CommonModuleConfig>().noClassSeatModifier;
                // The satisfaction modifier is removed when the behaviour finishes only if
                // AddSatisfactionMdify reported it as newly added. A student who has a seat has it
                // removed at once.
                if (noSeat)
                {
                    
                    if (student.AddSatisfactionMdify(noSeatModifier, 0))
                    {
                        student.currentBehaviour.OnBehaviourFinish += () => student.RemoveSatisfactionModifyer(noSeatModifier);
                    }

                    gainRate *= Module<LessonModule>.Instance.CourseConfig.noSeatKnowledgeFactor;
                }
                else
                {
                    student.RemoveSatisfactionModifyer(noSeatModifier);
                }
            }

            // Blocked students still get a rate here as long as the slot has a course. Only a null
            // course skips the rate.
            if (!isNullCourse)
            {
                // 计算实际知识
                var teachingAbility = GetTeacherAbility(teacherJob, courseTemp);
                var studentAbility = GetStudentAbility(student, courseTemp);
               var knowledgePerSec = CalculateKnowledgePerSecond(teachingAbility, studentAbility, deltaTime,
                   gainRate);
                abilities[i] = knowledgePerSec;
            }
        }

        // With no course, only the block counters changed, so the caller is told the lesson had no
        // effect.
        if (isNullCourse)
        {
            return false;
        }

        // 已上满的课有可能给其他的课补上进度
        int loopCount = 3;
        // Makes up to 3 passes. A pass repeats only when some student filled a course and the
        // lesson module now returns a different next course. The leftover knowledge is then added
        // to that course unchanged, without working out ability again.
        bool finishedAnotherCourse;
        do
        {
            finishedAnotherCourse = false;

            for (var i = 0; i < studentCount; i++)
            {
                // In the second and third passes this is the leftover from the previous pass, so
                // students with nothing left are skipped.
                float knowledgePerSec = abilities[i];
                if (knowledgePerSec <= 0)
                {
                    continue;
                }

                var student = students[i];
                if (!(student.Job is Student studentJob))
                {
                    continue;
                }

                var courseTemp =
                    Module<LessonModule>.Instance.GetStudentStudyCategoryCourse(studentJob, type);
                if (courseTemp == null)
                {
                    continue;
                }

                var subjectProgress = studentJob.GetKnowledgeProgress(courseTemp);
                var lastProgressValue = subjectProgress.Progress;
                // Adds the knowledge and returns what the course could not take. That leftover
                // replaces the slot value and feeds the next pass.
                var knowledgeSurplus = studentJob.AddKnowledgeAndShowIcon(courseTemp, knowledgePerSec);
                abilities[i] = knowledgeSurplus;

                if (knowledgeSurplus > 0)
                {
                    // 还有知识值 表示课程已上满 检查后续课程
                    var follow = Module<LessonModule>.Instance.GetStudentStudyCategoryCourse(studentJob, type);
                    if (follow != null && follow != courseTemp)
                    {
                        finishedAnotherCourse = true;
                    }
                }

                // Sets the change to StudyNumbness and StudyDizzy from the course category.
                // Science lowers the first by 0.7× the amount and raises the second by the full
                // amount. Culture does the reverse. Arts and sports lower both by the full amount.
                var knumbnessValue = 0f;
                var numbnessValue = 0f;
                //根据课程类型增加不同的状态 科学 文化 艺术 体育
                switch (courseTemp.categoryType)
                {
                    case CategoryType.science:
                        knumbnessValue = -knowledgePerSec * 0.7f;
                        numbnessValue = knowledgePerSec;
                        break;
                    case CategoryType.culture:
                        knumbnessValue = knowledgePerSec;
                        numbnessValue = -knowledgePerSec * 0.7f;
                        break;
                    case CategoryType.arts:
                        knumbnessValue = -knowledgePerSec;
                        numbnessValue = -knowledgePerSec;
                        break;
                    case CategoryType.sports:
                        knumbnessValue = -knowledgePerSec;
                        numbnessValue = -knowledgePerSec;
                        break;
                }
                // Only students who already have the property are affected. The change is scaled
                // by the property's own rates and by 8.
                if (student.TryGetCharacterCustomProperty<StudyNumbness>(CharacterCustomPropertyType.StudyNumbness,
                        out var numbness) && knumbnessValue != 0)
                    numbness.AddValue(knumbnessValue * numbness.multipRate * numbness.FinalValueRate *
                                     8); //只有课堂上课的时候才出现

                // Works like the StudyNumbness block above, using the dizzy property's rates.
                if (student.TryGetCharacterCustomProperty<StudyDizzy>(CharacterCustomPropertyType.StudyDizzy,
                        out var dizzy) && numbnessValue != 0)
                    dizzy.AddValue(numbnessValue * dizzy.multipRate * dizzy.FinalValueRate * 8);

                // 里程碑收益
                var currentProgressValue = subjectProgress.Progress;
                if (!courseTemp.finishMilestones.IsNullOrEmpty())
                {
                    for (var j = 0; j < courseTemp.finishMilestones.Length; j++)
                    {
                        var config = courseTemp.finishMilestones[j];
                        // A milestone pays out only when this tick's progress crosses its
                        // threshold. With a threshold of 0.5, going from 0.45 to 0.52 pays; going
                        // from 0.52 to 0.6 does not.
                        if (lastProgressValue < config.Progress && currentProgressValue >= config.Progress)
                        {
                            student.ModifyBaseProperty(config.corporeity, BasePropertyType.Corporeity);
                            student.ModifyBaseProperty(config.intelligence, BasePropertyType.Intelligence);
                            student.ModifyBaseProperty(config.memory, BasePropertyType.Memory);
                            student.ModifyBaseProperty(config.perceptivity, BasePropertyType.Perceptivity);

                            AddContribution(CurrencyType.CultureScore, config.CultureScore, student);
                            AddContribution(CurrencyType.ScienceScore, config.ScienceScore, student);
                            AddContribution(CurrencyType.ArtsScore, config.ArtsScore, student);
                            AddContribution(CurrencyType.SportsScore, config.SportsScore, student);
                        }
                    }
                }
            }
        } while (finishedAnotherCourse && --loopCount > 0);

        return true;
    }

    /// <summary>
    /// Adds count to the school currency at once. For a visible character it also shows a count
    /// icon after a 3-second game-time delay.
    /// </summary>
    private static void AddContribution(CurrencyType type, int count, CharacterEntity character)
    {
        // A zero amount does nothing, so milestones with unset scores add no currency and show no
        // icon.
        if (count == 0)
        {
            return;
        }

        Module<SchoolModule>.Instance.
            ModifyCurrency(type, count, MoneyUseType.other);

        // Picks the icon text from the currency type. Any other type gives an empty string.
        string text = type switch
        {
            CurrencyType.ArtsScore => "ContributionArt艺术贡献",
            CurrencyType.ScienceScore => "ContributionScience理科贡献",
            CurrencyType.CultureScore => "ContributionCulture文科贡献",
            CurrencyType.SportsScore => "ContributionSports体育贡献",
            _ => ""
        };

        // The currency is already applied when this check runs, so only the icon is skipped.
        if (!character.IsVisible)
        {
            return; // 不可见的角色完全放弃此图标
        }

        // 修改显示时间请在 SceneIconElementGroup.defaultDuration
        // 修改Alpha时间请在 SceneIconElementGroup.defaultStayTime
        Singleton<TimerManager>.Instance.AddDelayCall(3f, TimeMode.GameTime, () =>
        {
            // Checked again when the timer fires, because the character may have become hidden
            // during the 3-second delay.
            if (!character.IsVisible)
            {
                return;
            }

            SceneIconElementGroup.CreateIconCount(text, count, character,
                Singleton<AudioManager>.Instance.AudioConfig.SecondPropertyGetAudioEffect,
                _ => ColorPlatteUtil.GlobalTable.CourseColor_comprehensive);
        });
    }

    // 计算一门课程的学习
    public static void CalculateKnowledgeGain(ValueModifier modifier, CharacterEntity teacher, Course course,
        float deltaTime, BasePropertyType type)
    {
        // Lets the teacher's job add its terms to the modifier. The job is cast straight to
        // Teacher.
        if (teacher != null)
            ((Teacher)teacher.CharacterInfo.Job).OnAcknowledge(modifier, type, course);
        // The deltaTime is set last. Until then, the modifier's Result logs an error and gives 0.
        modifier.SetDeltaTime(deltaTime);
    }

    // 计算教师补习获得教学能力的影响
    public static float CalculateRemediationGain(Teacher teacher, CharacterEntity student, CharacterTagItem tag,
        float deltaTime)
    {
        // Uses the pool that has no history, so Init returns null and the ?. below skips
        // AddHistory. The using statement disposes the scope when it exits, including on the
        // return.
        using (var scope = ValueModifierPool.Pool.TakeScope())
        {
            scope.Object.Init(teacher.TeachingAbility.Value)?.AddHistory(Framework.I18nMgr.GetText("教学能力"), "");
            teacher.OnStuffRemediation(scope.Object, tag);
            scope.Object.SetDeltaTime(deltaTime);
            // Result already includes deltaTime. The extra factor scales the modifier's output
            // into teaching-ability gain.
            return scope.Object.Result *
                   0.0033333334f; //包含deltaTime
        }
    }

    /// <summary>
    /// Splits a rate into five bands. Exactly 0.2 is verylow, while 0.4, 0.6 and 0.8 each fall into
    /// the band above them. For example, 0.4 is middle and 0.8 is veryhigh.
    /// </summary>
    public static LevelRank GetLevelRank(float abilityRate)
    {
        // Only the first band is inclusive (≤). The others use <.
        if (abilityRate <= 0.2f)
            return LevelRank.verylow;
        else if (abilityRate < 0.4f)
            return LevelRank.low;
        else if (abilityRate < 0.6f)
            return LevelRank.middle;
        else if (abilityRate < 0.8f)
            return LevelRank.high;
        else
            return LevelRank.veryhigh;
    }

    /// <summary>
    /// Starts from teaching ability. If the course's subject has a certificate entry, it adds the
    /// bonus of each unlocked, supported certificate, then halves the total when the teacher's
    /// category differs from the course's.
    /// </summary>
    public static float GetTeacherAbility(Teacher teacherJob, Course course)
    {
        var abilityValue = teacherJob.GetAbilityValueFromType(StaffAbilityType.TeachingAbility);
        // With a null course, or a subject that has no entry, the raw ability is returned and no
        // halving happens.
        if (course && Module<CultivationModule>.Instance.CertificateSupportSubjectTypes.TryGetValue(course.SubjectType,
                out var certificateIdSet))
        {
            foreach (var pair in teacherJob.Certificates)
            {
                // Certificates must be unlocked, listed for the subject, and have data that
                // resolves. Example: 40 + 10 = 50, which a category mismatch halves to 25.
                if (pair.Value.State == CertificateState.Unlock && certificateIdSet.Contains(pair.Key) &&
                    Module<CultivationModule>.Instance.TryGetCertificateData(pair.Value.CertificateId,
                        out CertificateData certificateData))
                {
                    abilityValue += certificateData.SubjectCertificateAblity;
                }
            }

            if (teacherJob.CategoryType != course.categoryType)
            {
                abilityValue *= 0.5f;
            }
        }

        return abilityValue;
    }

    // 计算学生所学课程影响的能力
    public static float GetStudentAbility(CharacterEntity student, Course course)
    {
        // Example: category ability 30 gives 3, which is used as the student ability factor in
        // CalculateKnowledgePerSecond.
        var categoryAbility = student.GetCategoryAbility(course.categoryType);
        return categoryAbility * 0.1f;
    }

// 返回距离（越小越近）
    public static float GetP2PDistance(Vector3 p1, Vector3 p2)
    {
        //计算生成逻辑
        int p1Y = Mathf.RoundToInt(p1.y);
        // Heights are rounded to whole levels before being compared, so small vertical offsets
        // within a level add no distance.
        int p2Y = Mathf.RoundToInt(p2.y);
        double xDelta = p1.x - p2.x; // 量纲是方块 
        double zDelta = p1.z - p2.z; // 量纲是方块
        // Flat x/z distance plus 10 per level of height difference. (0, 0, 0) to (3, 1.4, 4) gives
        // 5 + 1 × 10 = 15.
        return (float)Math.Sqrt(xDelta * xDelta + zDelta * zDelta) + Math.Abs(p2Y - p1Y) * 10;
    }
}
