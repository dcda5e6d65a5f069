/*
 * Builds new students, teachers and other staff as Character objects from this ScriptableObject
 * asset. It rolls sex, name, family circumstances, appearance, base properties, abilities, tags,
 * custom properties and starting knowledge. Student generation in GenerateStudentV2 takes most
 * inputs from a StudentSourceInstance and may first try to produce an elite student from weighted
 * candidate configs; when that returns null it falls back to random generation. Staff generation
 * runs in a fixed order: GenerateStaff builds the shared parts, the caller sets the job,
 * GenerateStaffAfterJob adds appearance and custom properties, an ability step follows, and
 * PostGenerateStaff adds certificates, salary and icon. Many values scale with the school level
 * read through SchoolLv and SchoolLvfloat. Several steps read global modules and change their
 * state, such as the generated-elite list, the forced tag and the last teacher category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.Core.GameLoop;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.RelationshipNs;
using static ProjectSchoolNs.RelationshipNs.Relationship;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.CharacterNs.GenerateNs
{
    /// <summary>
    /// Holds the curves, probabilities and default race configs used for generation. Unity creates
    /// the asset through the asset menu, and the instance methods read its fields. The static
    /// helpers read only global modules, SchoolLoopConfig and the static school-level properties.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "CharacterGenerator", menuName = "DataTable/Character/CharacterGeneratorConfig")]
    public class CharacterGeneratorConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// GenSex checks this first. A hit makes the character Sex.other, so
        /// MaleAndFemaleProbability applies only to the draws that miss here.
        /// </summary>
        public CharacterGeneratorConfig.ProbabilityAttribute OtherSexProbability;
        /// <summary>
        /// A hit gives male and a miss gives female. The width of the range therefore sets the male
        /// share among characters who are not Sex.other.
        /// </summary>
        public CharacterGeneratorConfig.ProbabilityAttribute MaleAndFemaleProbability;

        /// <summary>
        /// GetGradeManagementDifficulty indexes this by grade minus one, so grade 1 reads element 0
        /// and the array needs one entry for each grade in use.
        /// </summary>
        public float[] PerGradeBaseManageDifficulty;

        /// <summary>
        /// Evaluated at the smooth school level to give the centre value of each of the four base
        /// properties in GenBaseProperty. FormerlySerializedAs keeps values that were saved under
        /// the old field name.
        /// </summary>
        [FormerlySerializedAs("BasePropertyReputationCurve")] public AnimationCurve BasePropertyBySchoolLevel;
        /// <summary>
        /// Passed as the first argument of the Gaussian helper once per property, so each of the
        /// four base properties gets its own independent offset.
        /// </summary>
        public float BasePropertyOffset;

        /// <summary>
        /// GenAppearance uses this for male students. Female and other-sex students use
        /// studentAppearance_female.
        /// </summary>
        public CharacterAppearanceGenerationConfig studentAppearance_male;
        public CharacterAppearanceGenerationConfig studentAppearance_female;

        /// <summary>
        /// These four obsolete curves are hidden in the Inspector, but GetStudentBasicAbility still
        /// reads them, one curve per category.
        /// </summary>
        [HideInInspector, Obsolete] public AnimationCurve SVBSL_SBP_Memony;
        [HideInInspector, Obsolete] public AnimationCurve SVBSL_SBP_Intelligence;
        [HideInInspector, Obsolete] public AnimationCurve SVBSL_SBP_Perceptivity;
        [HideInInspector, Obsolete] public AnimationCurve SVBSL_SBP_Corporeity;
        /// <summary>
        /// GenerateStudentV2 uses this race when the student source's current level has no race.
        /// </summary>
        public StudentRaceConfig defaultStudentRace;

        /// <summary>
        /// Integer school level. When no SchoolModule instance exists, for example outside a
        /// running game, it truncates testSmoothLv, so a value of 1.9 gives 1.
        /// </summary>
        public static int SchoolLv
        {
            get
            {
                if (Module<SchoolModule>.Instance == null)
                    return (int) testSmoothLv;
                return Module<SchoolModule>.Instance.schoolLv;
            }
        }

        /// <summary>
        /// Fractional school level used for curve lookups. It falls back to testSmoothLv when no
        /// SchoolModule exists.
        /// </summary>
        public static float SchoolLvfloat
        {
            get
            {
                if (Module<SchoolModule>.Instance == null)
                    return testSmoothLv;
                return Module<SchoolModule>.Instance.SmoothLv;
            }
        }

        /// <summary>
        /// Because the field is static, Unity does not serialize it and every asset shares one
        /// value. It is read only when SchoolModule is absent.
        /// </summary>
        public static float testSmoothLv = 1f;

        /// <summary>
        /// Links the new character to a random existing student through a special relation chosen
        /// by an int roll from 0 to 149. Roll 0 gives family feud, 1 benefactor, 2–9 parent, 10–19
        /// eldest sibling, 20–39 younger sibling and 40–44 childhood. From 45 upward no relation is
        /// set, so for example a roll of 25 makes a younger sibling. The method returns at once
        /// when there are no students.
        /// </summary>
        private void GenRelation(Character cur)
        {
            if (Module<CharacterModule>.Instance.StudentSubModule.studentList.Count <= 0)
                return;
            int roll = UnityEngine.Random.Range(0, 150);
            // The int overload of Random.Range excludes its upper bound, so the index is drawn
            // from 0 to Count − 2, and it is 0 when only one student exists.
            Zennerix.CharacterSystem.CharacterEntity characterEntity = Module<CharacterModule>.Instance.StudentSubModule.studentList[UnityEngine.Random.Range(0, Module<CharacterModule>.Instance.StudentSubModule.studentList.Count - 1)];
            if (roll < 1)
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.familyFeud);
            else if (roll < 2)
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.benefactor);
            else if (roll < 10)
            {
                // The existing student becomes a parent only when more than ten years older. Ages
                // 30 and 16 differ by 14 and pass, while 25 and 16 differ by 9 and the method
                // returns with no relation set.
                if (characterEntity.CharacterInfo.Age - cur.Age <= 10)
                    return;
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.parent);
                if (characterEntity.CharacterInfo.CharacterName.Length <= 0)
                    return;
                // The relative's first character replaces the first character of the new name, so
                // a relative named "Xyz" and a new name "Abc" give "Xbc". The new name must be
                // non-empty here, because Substring(1, Length − 1) throws on an empty string.
                cur.Name.Value = characterEntity.CharacterInfo.CharacterName.Substring(0, 1) + cur.CharacterName.Substring(1, cur.CharacterName.Length - 1);
            }
            else if (roll < 20)
            {
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.eldestbrotherSister);
                if (characterEntity.CharacterInfo.CharacterName.Length <= 0)
                    return;
                cur.Name.Value = characterEntity.CharacterInfo.CharacterName.Substring(0, 1) + cur.CharacterName.Substring(1, cur.CharacterName.Length - 1);
            }
            else if (roll < 40)
            {
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.youngerbrotherSister);
                if (characterEntity.CharacterInfo.CharacterName.Length <= 0)
                    return;
                cur.Name.Value = characterEntity.CharacterInfo.CharacterName.Substring(0, 1) + cur.CharacterName.Substring(1, cur.CharacterName.Length - 1);
            }
            else
            {
                // Rolls of 45 and above, 105 of the 150 values, leave the character with no
                // relation at all.
                if (roll >= 45)
                    return;
                Module<RelationshipModule>.Instance.SetSpecialRelation(cur, characterEntity.CharacterInfo, SpecialRelation.childhood);
            }
        }

        /// <summary>
        /// Picks family circumstances from one Gaussian draw compared against fixed thresholds.
        /// Only the tails of the draw give the non-normal outcomes.
        /// </summary>
        private void GenFamily(Character cur)
        {
            PList.Clear();
            float roll = CydaLin.Kit.RandomGaussian(0.0f, 100f);
            // The thresholds give: below 0.1 SuperPoor, below 1 Poor, below 99 Normal, below 99.9
            // Rich, otherwise SuperRich. A roll of 50 gives Normal and a roll of 99.5 gives Rich.
            // Any negative roll counts as below 0.1 and gives SuperPoor.
            if ((double) roll < 0.100000001490116)
                cur.FamilyCircumstancesType = FamilyCircumstancesType.SuperPoor;
            else if ((double) roll < 1.0)
                cur.FamilyCircumstancesType = FamilyCircumstancesType.Poor;
            else if ((double) roll < 99.0)
                cur.FamilyCircumstancesType = FamilyCircumstancesType.Normal;
            else if ((double) roll < 99.9000015258789)
                cur.FamilyCircumstancesType = FamilyCircumstancesType.Rich;
            else
                cur.FamilyCircumstancesType = FamilyCircumstancesType.SuperRich;
        }

        /// <summary>
        /// Sets Nature to two uniform values in [−0.5, 0.5]. It sets NaturePro to a uniform angle
        /// in [0, 180] plus a Gaussian-helper value. GenCareerPlan later reads NaturePro.x and
        /// NaturePro.y as the character's sector.
        /// </summary>
        [Obsolete]
        private void GenNature(Character cur)
        {
            cur.Nature = new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f));
            cur.NaturePro = new Vector2(UnityEngine.Random.Range(0f, 180f), CydaLin.Kit.RandomGaussian(45f, 90f));
        }

        /// <summary>
        /// Students get the sex-specific student generator followed by the school uniform. A
        /// Sex.other student takes the female branch. Staff get the teacher generators, where
        /// female uses the female config and male or other use the male config.
        /// </summary>
        private void GenAppearance(Character cur)
        {
            if (cur.Job is Student)
            {
                if (cur.Sex == Sex.male)
                {
                    Zennerix.CharacterSystem.Appearance appearance = this.studentAppearance_male.GenAppearance();
                    // The school's uniform suit replaces whatever suit the generator chose.
                    appearance.Suit = Module<SchoolModule>.Instance.maleSuitID;
                    cur.Appearance = appearance;
                }
                else
                {
                    Zennerix.CharacterSystem.Appearance appearance = studentAppearance_female.GenAppearance();
                    appearance.Suit = Module<SchoolModule>.Instance.femaleSuitID;
                    cur.Appearance = appearance;
                }
            }
            else
            {
                // A character whose job is neither Student nor Staff keeps its current appearance.
                if (!(cur.Job is Staff))
                    return;
                if (cur.Sex == Sex.female)
                    cur.Appearance = this.teacherAppearance_female.GenAppearance();
                else
                    cur.Appearance = this.teacherAppearance_male.GenAppearance();
            }
        }

        /// <summary>
        /// Draws Count uniform samples in [min, max] and returns the largest, which skews the
        /// result toward max. With Count 3 on [0, 1] the expected result is 0.75 rather than 0.5.
        /// </summary>
        public float DistributionRandom(int Count, float min, float max)
        {
            float[] samples = new float[Count];
            for (int index = 0; index < Count; ++index)
                samples[index] = UnityEngine.Random.Range(min, max);
            // The running maximum starts at 0, so the method returns 0 when Count is 0 or when
            // every sample is negative.
            float highest = 0.0f;
            for (int index = 0; index < Count; ++index)
            {
                highest = Mathf.Max(highest, samples[index]);
            }
            return highest;
        }

        /// <summary>
        /// Does nothing outside play mode. Otherwise it takes a name for the character's sex from
        /// the current random-name library, so GenSex should run first.
        /// </summary>
        public void GenName(Character cur)
        {
            if (!Application.isPlaying)
                return;
            // When GetCurrent returns null, the null-conditional operator sets the name to null.
            cur.Name.Value = Module<RandomNameLibraryModule>.Instance.GetCurrent()?.GetCharacter(cur.Sex);
        }

        /// <summary>
        /// Sets sex from the two probability attributes and then assigns an orientation. Male and
        /// female characters are set to the opposite sex, and other-sex characters are set to male
        /// or female at random.
        /// </summary>
        public void GenSex(Character cur)
        {
            if (this.OtherSexProbability.GetRandomValue())
                cur.Sex = Sex.other;
            else
                cur.Sex = !this.MaleAndFemaleProbability.GetRandomValue() ? Sex.female : Sex.male;
            switch (cur.Sex)
            {
                case Sex.male:
                    cur.SexualOrientation = Sex.female;
                    break;
                case Sex.female:
                    cur.SexualOrientation = Sex.male;
                    break;
                case Sex.other:
                    // The int Range(0, 2) returns 0 or 1, so each orientation has an even chance.
                    if (UnityEngine.Random.Range(0, 2) > 0)
                    {
                        cur.SexualOrientation = Sex.male;
                        break;
                    }
                    cur.SexualOrientation = Sex.female;
                    break;
            }
        }

        /// <summary>
        /// Older student path that derives everything from the school level instead of a student
        /// source. Sex must be set before GenName and GenAppearance, because both branch on it, and
        /// the job must be set before GenAppearance, which checks for Student.
        /// </summary>
        [Obsolete]
        public Character GenerateStudent(
            Sex? sex,
            int grade = 1,
            bool haveRecruitCondition = true,
            bool haveCustomProperty = true,
            bool knowledgeable = true)
        {
            Character cur = new Character(Utilities.NewUniqueLongId());
            // Grade must be 1 or higher, because it indexes PerGradeBaseManageDifficulty at grade
            // − 1.
            cur.ManagementDifficulty.RawValue = GetGradeManagementDifficulty(grade);
            Student job = new Student();
            job.Level = grade;
            cur.SetJob(job);
            // Age comes from the Kit random-range helper with bounds 15 and 16.
            cur.Age = CydaLin.Kit.GetRandomRange(15, 16);
            if (sex.HasValue)
                cur.Sex = sex.Value;
            else
                GenSex(cur);
            GenName(cur);
            GenBaseProperty(cur);
            GenNature(cur);
            GenFamily(cur);
            GenAppearance(cur);
            GenStudentTag(cur);
            if (haveCustomProperty)
                GenStudentCustomProperty(cur);
            // The Student overload reads student.TargetMajor, which this path never sets on the
            // new job.
            if (knowledgeable)
                GenKnowledgeable(job);
            cur.GenerateIcon();
            return cur;
        }

        /// <summary>
        /// Each of the four base properties is the school-level curve value plus its own Gaussian
        /// offset. The curve is evaluated at the same point four times, so only the offsets differ
        /// between properties.
        /// </summary>
        public void GenBaseProperty(Character cur)
        {
            cur.baseProperty.corporeity.RawValue = BasePropertyBySchoolLevel.Evaluate(SchoolLvfloat) + CydaLin.Kit.GenGaussianDistribution(BasePropertyOffset, 0.0f);
            cur.baseProperty.intelligence.RawValue = BasePropertyBySchoolLevel.Evaluate(SchoolLvfloat) + CydaLin.Kit.GenGaussianDistribution(BasePropertyOffset, 0.0f);
            cur.baseProperty.memory.RawValue = BasePropertyBySchoolLevel.Evaluate(SchoolLvfloat) + CydaLin.Kit.GenGaussianDistribution(BasePropertyOffset, 0.0f);
            cur.baseProperty.perceptivity.RawValue = BasePropertyBySchoolLevel.Evaluate(SchoolLvfloat) + CydaLin.Kit.GenGaussianDistribution(BasePropertyOffset, 0.0f);
        }

        /// <summary>
        /// Characters whose job is not Student are left unchanged.
        /// </summary>
        public static void GenKnowledgeable(Character character)
        {
            if (!(character.Job is Student job))
                return;
            GenKnowledgeable(job);
        }

        /// <summary>
        /// Gives a student starting knowledge in every category they need, so that they are not
        /// behind their peers. Each category gets the larger of two values: the average knowledge
        /// of students in grid1 with the same target major, and the knowledge expected from the
        /// student's grade and the game-loop progress.
        /// </summary>
        public static void GenKnowledgeable(Student student)
        {
            // The list is borrowed from the collection pool and returned when the using scope ends
            // at the end of the method.
            using var _ = CollectionPool.GetCollectionScope<List<CategoryTypeValuePair>>(out var list);
            var targetMajor = student.TargetMajor;
            SecondProperty otherKnowledge = new SecondProperty();
            int sameMajorCount = 0;
            // Sums SecondProperty over every student in grid1 with the same target major. The
            // student being generated is counted too if it is already in grid1.
            foreach (var characterEntity in Module<CharacterModule>.Instance.StudentSubModule.grid1)
            {
                if (characterEntity.Job is Student student1 && student1.TargetMajor == targetMajor)
                {
                    otherKnowledge += student1.SecondProperty;
                    ++sameMajorCount;
                }
            }

            // The weekly count of normal lessons divided by 20, so 10 lessons a week give 0.5.
            float lessonRatio = Module<LessonModule>.Instance.NormalLessonCountInWeek / 20f;
            // Casts the indices 0–3 to CategoryType, which relies on the enum holding the four
            // categories at those values.
            for (int index = 0; index < 4; ++index)
            {
                var type = (CategoryType) index;

                if (student.NeedCategory(type))
                {
                    // The major's final requirement is split evenly over three years, and earlier
                    // grades count as complete years. For a requirement of 300, perYear is 100. At
                    // Level 2 previousYears is 100. With lessonRatio 0.5, subLevel 0.5 and
                    // LoopWeek 4, expected = 1.0 / 4 × 100 + 100 = 125.
                    int yearCount = 3;
                    float requirement = targetMajor.FinalrequirementStruct.GetValueFromType(type);
                    // With no same-major students the average is 0, so the expected value alone
                    // decides the result.
                    float averageKnowledge = sameMajorCount == 0 ? 0.0f : otherKnowledge.GetValueFromType(type) / sameMajorCount;
                    float perYear = requirement / yearCount;
                    float previousYears = (student.Level - 1) * perYear;
                    float expected = (lessonRatio + Module<GameLoopSpeedModule>.Instance.subLevel) / Module<GameLoopSpeedModule>.Instance.LoopWeek * perYear + previousYears;
                    // Continuing the example, a same-major average of 140 beats 125 and gives 140,
                    // while an average of 90 gives 125.
                    list.Add(new CategoryTypeValuePair(type, Mathf.Max(averageKnowledge, expected)));
                }
            }

            // All categories are added in a single call. The false flag is passed through to
            // AddKnowledge unchanged.
            student.AddKnowledge(list, false);
        }

        /// <summary>
        /// Walks the custom-property groups from level 0 up to the current school level, limited to
        /// the last group in the list. It rolls each element marked UseNewCharcter that
        /// CharacterModule has not locked. With SchoolLv 2 and five groups, levels 0, 1 and 2 are
        /// visited.
        /// </summary>
        public static void GenStudentCustomProperty(Character cur)
        {
            int maxLevel = Mathf.Min(SchoolLoopConfig.GlobalConfig.StudentCustomPropertyList.Count - 1, SchoolLv);
            for (int level = 0; level <= maxLevel; ++level)
            {
                var customPropertyGroup = SchoolLoopConfig.GlobalConfig.StudentCustomPropertyList[level];
                if (customPropertyGroup.CharacterCustomPropertyList2 != null)
                {
                    foreach (var item in customPropertyGroup.CharacterCustomPropertyList2)
                    {
                        if (item.UseNewCharcter && !Module<CharacterModule>.Instance.LockPropertyType.Contains(item.PropertyType))
                        {
                            // Groups below the current level are evaluated at t = 1. The group at
                            // the current level uses the progress through that level, so its odds
                            // grow as the school nears the next level.
                            float t = SchoolLv == level ? Module<SchoolModule>.Instance.LevelProgress : 1f;
                            float chance = item.Curve.Evaluate(t);
                            // A chance of zero or less, or one approximately equal to zero, never
                            // adds the property. A chance of 1 or more always adds it. Any value
                            // in between is compared against a uniform draw, so 0.3 adds the
                            // property about 30% of the time.
                            if (!(chance <= 0) && !Mathf.Approximately(chance, 0))
                            {
                                if (chance >= 1.0 || chance >= UnityEngine.Random.Range(0.0f, 1f))
                                    cur.AddCharacterCustomProperty(item.PropertyType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk and odds as the Character overload, but applied to a CharacterEntity through
        /// GetCharacterCustomProperty with true.
        /// </summary>
        public static void GenStudentCustomProperty(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            int maxLevel = Mathf.Min(SchoolLoopConfig.GlobalConfig.StudentCustomPropertyList.Count - 1, SchoolLv);
            for (int level = 0; level <= maxLevel; ++level)
            {
                SchoolLoopConfig.CharacterCustomPropertyGroup customPropertyGroup = SchoolLoopConfig.GlobalConfig.StudentCustomPropertyList[level];
                if (customPropertyGroup.CharacterCustomPropertyList2 != null)
                {
                    foreach (SchoolLoopConfig.CharacterCustomPropertyGroup.CharacterCustomPropertyGroupElement gel in customPropertyGroup.CharacterCustomPropertyList2)
                    {
                        // Only elements with UseNewCharcter false are handled here, the opposite
                        // of the Character overload. Each element therefore belongs to exactly one
                        // of the two paths.
                        if (!gel.UseNewCharcter && !Module<CharacterModule>.Instance.LockPropertyType.Contains(gel.PropertyType))
                        {
                            float t = SchoolLv == level ? Module<SchoolModule>.Instance.LevelProgress : 1f;
                            float chance = gel.Curve.Evaluate(t);
                            if (!(chance <= 0) && !Mathf.Approximately(chance, 0) && (chance >= 1.0 || chance >= UnityEngine.Random.Range(0.0f, 1f)))
                                characterEntity.GetCharacterCustomProperty(gel.PropertyType, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A grade of 0 or less, or one above the array length, throws an index exception.
        /// </summary>
        public float GetGradeManagementDifficulty(int grade) => PerGradeBaseManageDifficulty[grade - 1];

        /// <summary>
        /// Builds count recruit conditions. The floor of level selects the config entry, and the
        /// full fractional level is passed to GenCondition, so level 2.7 uses entry 2 with
        /// GenCondition(2.7).
        /// </summary>
        public List<RecruitCondition> TestStudentCondition(int count, float level)
        {
            List<RecruitCondition> recruitConditionList = new List<RecruitCondition>();
            for (int index = 0; index < count; ++index)
                recruitConditionList.Add(Framework.ConfigMgr.GetConfig<RecruitConditionConfig>().config[Mathf.FloorToInt(level)].GenCondition(level));
            return recruitConditionList;
        }

        /// <summary>
        /// Removes all existing tags and then adds at most one tag, chosen by TagAndBuffModule from
        /// the smooth school level. TryAdd keyed by tag id means an id already present is not added
        /// again.
        /// </summary>
        private void GenStudentTag(Character cur)
        {
            cur.Tags.Clear();
            Tag tag = Module<TagAndBuffModule>.Instance.Evaluate(SchoolLvfloat);
            if (!(tag != null))
                return;
            cur.Tags.TryAdd(tag.id, new CharacterTagItem(tag));
        }

        /// <summary>
        /// Maps each category to its obsolete base-property curve at the given level. Science uses
        /// intelligence, culture uses memory, sports uses corporeity and arts uses perceptivity.
        /// Any other category returns 0.
        /// </summary>
        public float GetStudentBasicAbility(CategoryType categoryType, int level)
        {
            switch (categoryType)
            {
                case CategoryType.science:
                    return this.SVBSL_SBP_Intelligence.Evaluate(level);
                case CategoryType.culture:
                    return this.SVBSL_SBP_Memony.Evaluate(level);
                case CategoryType.sports:
                    return this.SVBSL_SBP_Corporeity.Evaluate(level);
                case CategoryType.arts:
                    return this.SVBSL_SBP_Perceptivity.Evaluate(level);
                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Builds a student from an elite CharacterConfig. It returns null when the config is null,
        /// when its profession is missing or not a student, or when the recruit submodule refuses
        /// this elite's id. GenerateStudentV2 falls back to random generation whenever this returns
        /// null.
        /// </summary>
        public Character GenerateSpecialStudent(CharacterConfig eliteConfig, StudentSourceInstance studentSource)
        {
            if (eliteConfig == null)
                return null;
            var profession = eliteConfig.Profession;
            if (profession == null || profession.JobType != CharacterJobType.student)
                return null;
            if (!Module<CharacterModule>.Instance.StudentRecruitSubModule.CanRecruitEliteStudent(eliteConfig.UniqueId))
                return null;
            // The elite id is added to generatedEliteStudents as soon as the checks pass, before
            // the character is built.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.generatedEliteStudents.Add(eliteConfig.UniqueId);
            Character cur = Character.CreateCharacterFromConfig(eliteConfig);

            // Job is cast with as and used without a null check, so the config must produce a
            // Student job, which the profession check above requires.
            GenStudentCustomProperty(cur);
            Student curStudent = cur.Job as Student;
            curStudent.SetRace(studentSource.currentLevel.race);
            curStudent.TargetMajor = studentSource.targetMajor;
            curStudent.studentSourceID = studentSource.id;
            curStudent.RawFee = studentSource.dailyFee;
            // Mod characters keep the base properties from their config. All other characters get
            // the rolls from the student source.
            if (!cur.IsModCharacter)
                GenBasePropertyV2(cur, curStudent, studentSource);
            GenKnowledgeable(curStudent);

            // The elite config's commuting type wins when it is enabled. Otherwise the source's
            // override is used, as for ordinary students.
            if (eliteConfig.CommutingType.Enable)
                cur.SetCommutingType(eliteConfig.CommutingType.Value);
            else
                cur.SetCommutingType(studentSource.overwrideCommutingType);
            return cur;
        }

        /// <summary>
        /// Main student path. A null source falls back to the local source, and a missing race
        /// falls back to defaultStudentRace. When the source has no platform and allowSpecial is
        /// true, it first tries an elite student. It then rolls appearance, name, family, base
        /// properties, knowledge, race, family and group tags, and custom properties.
        /// </summary>
        public Character GenerateStudentV2(Sex? sex, int grade, StudentSourceInstance studentSource, bool allowSpecial)
        {
            if (studentSource == null)
                studentSource = Module<StudentSourcesModule>.Instance.localStudentSource;
            StudentRaceConfig race = studentSource.currentLevel.race;
            if (race == null)
                race = defaultStudentRace;
            // Elites are considered only for sources without a platform and only when the caller
            // allows them.
            if (studentSource.platform == null && allowSpecial)
            {
                using (CollectionPool.GetCollectionScope<List<RandomListItem<CharacterConfig>>>(out var list))
                {
                    // Race elites keep their configured chance. An elite entry with no item adds a
                    // null config, and picking it makes GenerateSpecialStudent return null, which
                    // leads to ordinary generation.
                    list.AddRange(race.elites.Select(t => new RandomListItem<CharacterConfig>(t.chance, t.item ? t.item.CharacterConfig : null)));
                    // Specified student elites from CharacterModule join the pool with a fixed
                    // weight of 5 each.
                    list.AddRange(Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.Elites.Where(t => t.Profession.JobType == CharacterJobType.student).Select(t => new RandomListItem<CharacterConfig>(5f, t)));
                    var eliteConfig = list.GetRandomOne();
                    var character = GenerateSpecialStudent(eliteConfig, studentSource);
                    if (character != null)
                        return character;
                }
            }
            Character cur = new Character(Utilities.NewUniqueLongId());
            Student curStudent = new Student();
            cur.SetJob(curStudent);

            // studentSource is dereferenced before and after this point, so it must be non-null.
            // The localStudentSource fallback above covers a null argument.
            cur.SetMoralityType(studentSource.moralityType);
            
            curStudent.TargetMajor = studentSource?.targetMajor;
            curStudent.RawFee = studentSource.dailyFee;

            curStudent.studentSourceID = studentSource != null ? studentSource.id : 0;
            // Level must be set before GenKnowledgeable, which counts (Level − 1) completed years.
            curStudent.Level = grade;
            curStudent.SetRace(race);
            // Age is a Kit random value from 14 to 16 plus the grade, so a higher grade gives an
            // older student.
            cur.Age = CydaLin.Kit.GetRandomRange(14, 16) + grade;
            if (sex.HasValue)
                cur.Sex = sex.Value;
            else
                GenSex(cur);
            // The source config chooses how appearance is made: copied from a fixed appearance,
            // generated from per-sex configs, built from the student generators plus clothing
            // parts, or, in the default case, built from the student generators alone.
            StudentSourceConfigV2.StudentRaceAppearanceConfig raceAppearanceConfig = studentSource.config.studentRaceAppearanceConfig;
            switch (raceAppearanceConfig)
            {
                case StudentSourceConfigV2.StudentRaceAppearanceConfig.Static:
                    cur.Appearance = studentSource.config.appearance;
                    break;
                case StudentSourceConfigV2.StudentRaceAppearanceConfig.GenConfig:
                    // Males use the male config when one exists. Everyone else, and males without
                    // a male config, use the female config when one exists. When neither applies,
                    // the appearance stays unchanged.
                    if (cur.Sex == Sex.male && studentSource.config.maleAppearanceGenerationConfig != null)
                        cur.Appearance = studentSource.config.maleAppearanceGenerationConfig.GenAppearance();
                    else if (studentSource.config.femaleAppearanceGenerationConfig != null)
                        cur.Appearance = studentSource.config.femaleAppearanceGenerationConfig.GenAppearance();
                    break;
                // The student generator appearance is built first. Each listed part is then
                // applied as clothing in list order, so a later part can override an earlier one.
                case StudentSourceConfigV2.StudentRaceAppearanceConfig.CharacterPart:
                    GenAppearance(cur);
                    if (studentSource.config.characterPartList != null)
                    {
                        foreach (long id in studentSource.config.characterPartList)
                        {
                            CharacterPartSubModule.GetPart(id, out CharacterPart characterPart);
                            // The appearance is read into a local, changed through ref, and
                            // assigned back, so the change is stored on the character.
                            Zennerix.CharacterSystem.Appearance appearance = cur.Appearance;
                            AppearanceUtil.SetCloth(ref appearance, characterPart);
                            cur.Appearance = appearance;
                        }
                    }
                    break;
                default:
                    GenAppearance(cur);
                    break;
            }

            // Sources without a platform wear the school uniform. Male students get the male suit
            // and all others get the female suit, replacing any suit chosen above.
            if (studentSource.platform == null)
            {
                if (cur.Sex == Sex.male)
                {
                    Zennerix.CharacterSystem.Appearance appearance = cur.Appearance;
                    appearance.Suit = Module<SchoolModule>.Instance.maleSuitID;
                    cur.Appearance = appearance;
                }
                else
                {
                    Zennerix.CharacterSystem.Appearance appearance = cur.Appearance;
                    appearance.Suit = Module<SchoolModule>.Instance.femaleSuitID;
                    cur.Appearance = appearance;
                }
            }

            var familyDetail = studentSource.familyDetail;
            // Runs after sex is set, because GenName picks the name by sex.
            GenName(cur);
            cur.FamilyCircumstancesType = familyDetail.type;
            GenBasePropertyV2(cur, curStudent, studentSource);
            GenKnowledgeable(curStudent);
            // The candidate tags come from the source config's randomTags. The race supplies only
            // the range that limits how many are picked.
            GenInitialTag(cur, race, studentSource.config.randomTags);
            // Each internal extended-property range of the race gives a uniform value between its
            // x and y.
            if (race)
            {
                foreach (var range in race.InternalExtendedPropertyRanges)
                    cur.ExtendedProperty[range.Type] = UnityEngine.Random.Range(range.Range.x, range.Range.y);
            }
            cur.ApplyAllInternalExtendedProperty();
            // Each family tag is added independently when Random.value is below its chance, so a
            // chance of 0.25 adds the tag about a quarter of the time.
            if (familyDetail.tags != null)
                foreach (var t in familyDetail.tags)
                    if (UnityEngine.Random.value < t.chance)
                    {
                        Tag tag = Module<TagAndBuffModule>.Instance.GetTag(t.tag);
                        if (tag)
                            cur.AddTag(tag);
                    }

            // Group tags are skipped when the entry is null, when its tag cannot be found, or when
            // it matches the recruit submodule's disabled tag.
            if (studentSource.groupTags != null)
                foreach (var tags in studentSource.groupTags)
                {
                    if (tags == null)
                        continue;
                    var tag = Module<TagAndBuffModule>.Instance.GetTag(tags.tag);
                    if (tag == null)
                        continue;
                    if (tags.tag == Module<CharacterModule>.Instance.StudentRecruitSubModule.disabledTag)
                        continue;
                    // The forced tag is always added. forceAddTag is then reset to 0, so only the
                    // next generated student with that group tag gets it.
                    if (tags.tag == Module<CharacterModule>.Instance.StudentRecruitSubModule.forceAddTag)
                    {
                        cur.AddTag(tag);
                        Module<CharacterModule>.Instance.StudentRecruitSubModule.forceAddTag = 0;
                    }
                    else
                    {
                        FakeRandomRecord record = null;
                        // Negative tags share a per-tag record in fakeTags. total is raised each
                        // time the tag is considered and positive each time it is added. When the
                        // record's frequency has reached the effect chance, the tag is skipped
                        // without a roll.
                        if (tag.tagType == Tag.TagType.Negative)
                        {
                            record = Module<CharacterModule>.Instance.StudentRecruitSubModule.fakeTags.GetOrAddNew(tag);
                            record.total += 1;
                            if (record.frequency >= tags.effectChance)
                                continue;
                        }

                        // Positive and neutral tags have no record, so record stays null and only
                        // the plain roll applies.
                        if (UnityEngine.Random.value < tags.effectChance)
                        {
                            cur.AddTag(tag);
                            if (record != null)
                                record.positive += 1;
                        }
                    }
                }

            // Runs after the tags above are added.
            GenStudentCustomProperty(cur);
            cur.SetCommutingType(studentSource.overwrideCommutingType);
            // Sources without a platform pass null as the platform user.
            cur.SetPlatformUser(studentSource.platform?.GetRandomUser());
            cur.GenerateIcon();
            return cur;
        }

        /// <summary>
        /// Copies the source's four Roll properties into the base properties, reading each property
        /// once, and returns the same Student it was given.
        /// </summary>
        public Student GenBasePropertyV2(Character cur, Student curStudent, StudentSourceInstance config)
        {
            cur.baseProperty.memory.RawValue = config.RollMemoryProperty;
            cur.baseProperty.intelligence.RawValue = config.RollIntelligenceProperty;
            cur.baseProperty.perceptivity.RawValue = config.RollPerceptivityProperty;
            cur.baseProperty.corporeity.RawValue = config.RollCorporeityProperty;
            return curStudent;
        }

        /// <summary>
        /// Picks tags from additionalTags, weighted by each tag's chance. The number of picks is
        /// the race's inclusive random count, limited to the number of candidates. The list is
        /// copied first, so the caller's list is never modified.
        /// </summary>
        private void GenInitialTag(Character cur, StudentRaceConfig curConfig, IList<StudentRandomTag> additionalTags)
        {
            List<StudentRandomTag> tags = new List<StudentRandomTag>();
            if (additionalTags != null)
                tags.AddRange(additionalTags);
            if (tags.Count > 0)
            {
                // With five candidates and a rolled count of 3, three picks are made. With two
                // candidates, at most two picks are made.
                int count = Mathf.Min(tags.Count, CydaLin.Kit.RandomVector2IntEndInclusive(curConfig.randomTagCountRange));
                for (int index = 0; index < count; ++index)
                {
                    // Picks are not removed from the list, so the same tag can be chosen more than
                    // once. Tags missing from TagAndBuffModule are skipped.
                    int curOneIndex = ProbabilityTool.GetCurOneIndex(tags, srt => srt.chance);
                    StudentRandomTag elem = tags[curOneIndex];
                    var tag = Module<TagAndBuffModule>.Instance.GetTag(elem.tag);
                    if (tag != null)
                        cur.AddTag(tag);
                }
            }
        }

        /// <summary>
        /// Same level walk as GenStudentCustomProperty, but over TeacherCustomPropertyList and for
        /// elements with UseNewCharcter true. An element is added when its chance is 1 or more, or
        /// when its chance is at least a uniform draw in [0, 1].
        /// </summary>
        public static void GenStaffCustomProperty(Character cur)
        {
            int maxLevel = Mathf.Min(SchoolLoopConfig.GlobalConfig.TeacherCustomPropertyList.Count - 1, SchoolLv);
            for (int level = 0; level <= maxLevel; ++level)
            {
                SchoolLoopConfig.CharacterCustomPropertyGroup customPropertyGroup = SchoolLoopConfig.GlobalConfig.TeacherCustomPropertyList[level];
                if (customPropertyGroup.CharacterCustomPropertyList2 != null)
                {
                    foreach (SchoolLoopConfig.CharacterCustomPropertyGroup.CharacterCustomPropertyGroupElement gel in customPropertyGroup.CharacterCustomPropertyList2)
                    {
                        if (gel.UseNewCharcter && !Module<CharacterModule>.Instance.LockPropertyType.Contains(gel.PropertyType))
                        {
                            float t = SchoolLv == level ? Module<SchoolModule>.Instance.LevelProgress : 1f;
                            float chance = gel.Curve.Evaluate(t);
                            if (chance >= 1.0 || chance >= UnityEngine.Random.Range(0.0f, 1f))
                                cur.AddCharacterCustomProperty(gel.PropertyType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CharacterEntity version of the staff roll for elements with UseNewCharcter false,
        /// applied through GetCharacterCustomProperty with true.
        /// </summary>
        public static void GenStaffCustomProperty(Zennerix.CharacterSystem.CharacterEntity cur)
        {
            int maxLevel = Mathf.Min(SchoolLoopConfig.GlobalConfig.TeacherCustomPropertyList.Count - 1, SchoolLv);
            for (int level = 0; level <= maxLevel; ++level)
            {
                SchoolLoopConfig.CharacterCustomPropertyGroup customPropertyGroup = SchoolLoopConfig.GlobalConfig.TeacherCustomPropertyList[level];
                if (customPropertyGroup.CharacterCustomPropertyList2 != null)
                {
                    foreach (SchoolLoopConfig.CharacterCustomPropertyGroup.CharacterCustomPropertyGroupElement gel in customPropertyGroup.CharacterCustomPropertyList2)
                    {
                        if (!gel.UseNewCharcter && !Module<CharacterModule>.Instance.LockPropertyType.Contains(gel.PropertyType))
                        {
                            float t = SchoolLv == level ? Module<SchoolModule>.Instance.LevelProgress : 1f;
                            float chance = gel.Curve.Evaluate(t);
                            if (chance >= 1.0 || chance >= UnityEngine.Random.Range(0.0f, 1f))
                                cur.GetCharacterCustomProperty(gel.PropertyType, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One curve per category index 0–3, evaluated at the smooth school level as weights in
        /// RandomCatgory. The array needs at least four entries.
        /// </summary>
        public AnimationCurve[] TeacherCatgoryCurve;


        /// <summary>
        /// Picks a teacher category weighted by the category curves, with the ignored category's
        /// weight set to 0.
        /// </summary>
        private CategoryType RandomCatgory(CategoryType ignoreCategoryType)
        {
            float[] p = new float[4];
            for (int index = 0; index < 4; ++index)
            {
                if (ignoreCategoryType == (CategoryType) index)
                    p[index] = 0;
                else
                    p[index] = TeacherCatgoryCurve[index].Evaluate(SchoolLvfloat);
            }

            int curOne = ProbabilityTool.GetCurOne(p);
            // When the pick falls outside 0–3, the result is the index after the ignored one,
            // wrapping round. Ignoring index 3 gives (3 + 1) % 4 = 0.
            if (curOne < 0 || curOne >= 4)
                return (CategoryType) (((int) ignoreCategoryType + 1) % 4);
            return (CategoryType) curOne;
        }

        public CharacterAppearanceGenerationConfig teacherAppearance_male;
        public CharacterAppearanceGenerationConfig teacherAppearance_female;

        /// <summary>
        /// Category of the last teacher whose category was rolled. It is private and not
        /// serialized, so it starts at the enum's default value on each load.
        /// </summary>
        private CategoryType lastCateGory;


        [FormerlySerializedAs("SVBSL_TeachingAbility")]
        public AnimationCurve TVBSL_TeachingAbility;
        [FormerlySerializedAs("SVBSL_ResearchingAbilityRange")]
        public AnimationCurve TVBSL_ResearchingAbilityRange;
        [FormerlySerializedAs("SVBSL_CultivatingAbilityRange")]
        public AnimationCurve TVBSL_CultivatingAbilityRange;
        [FormerlySerializedAs("SVBSL_ManagingAbilityRange")]
        public AnimationCurve TVBSL_ManagingAbilityRange;
        [FormerlySerializedAs("SVBSL_ManagingAbilityRange")]
        public AnimationCurve TVBSL_StaffMainAbilityRange;

        /// <summary>
        /// Fallback race used by GenerateTeacherV2 when no race is passed.
        /// </summary>
        public TeacherRaceConfig defaultTeacherRace;
        /// <summary>
        /// Fallback race used by GenerateOtherStaff when no race is passed.
        /// </summary>
        public OtherStaffRaceConfig defaultOtherStaffRace;

        /// <summary>
        /// Among the career plans for the teacher's category, returns the one whose sector
        /// intersection with the character's NaturePro has the largest end value. Returns null when
        /// there are no plans.
        /// </summary>
        private CertificateGraph GenCareerPlan(Character character, Teacher curTeacher)
        {
            IReadOnlyList<CertificateGraph>
                careerPlanningByCatgory = Module<CultivationModule>.Instance.GetCareerPlanningByCatgory(curTeacher.CategoryType);
            float value = float.NegativeInfinity;
            CertificateGraph certificateGraph = null;
            foreach (var item in careerPlanningByCatgory)
            {
                CydaLin.Kit.GetSectorIntersection(item.natureCovers.x, item.natureCovers.y, character.NaturePro.x, character.NaturePro.y, out var _, out float end, out var _, out var _);
                if (end > value)
                {
                    value = end;
                    certificateGraph = item;
                }
            }

            return certificateGraph;
        }

        /// <summary>
        /// Builds the job-independent part of a staff member: management difficulty and age from
        /// the race ranges, sex, name, family circumstances and commuting type. The job is not set
        /// here, so callers must set it before GenerateStaffAfterJob.
        /// </summary>
        private Character GenerateStaff(Sex? sex, StaffRaceConfig race)
        {
            Character character = new Character(Utilities.NewUniqueLongId());
            character.ManagementDifficulty.RawValue = UnityEngine.Random.Range(race.ManagementDifficultyRange.x, race.ManagementDifficultyRange.y);
            character.Age = CydaLin.Kit.GetRandomRange(race.AgeRange.x, race.AgeRange.y);
            if (sex.HasValue)
                character.Sex = sex.Value;
            else
                GenSex(character);
            GenName(character); // 姓名
            GenFamily(character);// 家境
            // The commuting type comes from the teacher recruit level config that matches the race
            // rank.
            character.SetCommutingType(Module<CharacterModule>.Instance.teacherRecruitSubModule.GetLevelConfig(race.Rank).GetRandomCommutingType());
            return character;
        }

        /// <summary>
        /// Must run after SetJob, because GenAppearance gives teacher appearances only to Staff
        /// jobs. Internal extended properties are then derived from that appearance.
        /// </summary>
        private void GenerateStaffAfterJob(Character cur)
        {
            GenAppearance(cur);
            GenStaffCustomProperty(cur);
            cur.CalculateInternalExtendedPropertyFromAppearence();
        }

        /// <summary>
        /// Unlocks the starting certificates and sets the starting salary with a random offset from
        /// the race range. The icon is generated last so that it reflects the finished character.
        /// </summary>
        private void PostGenerateStaff(Character cur, Staff staff, StaffRaceConfig race)
        {
            GenInitialCertification(cur, staff, race);
            staff.GenInitialSalary(CydaLin.Kit.RandomVector2(race.InitialSalaryOffsetRange), false);

            cur.GenerateIcon();
        }

        /// <summary>
        /// A missing race, including a destroyed Unity object, falls back to defaultOtherStaffRace.
        /// </summary>
        public Character GenerateOtherStaff(Sex? sex = null, OtherStaffRaceConfig race = null)
        {
            if (!race)
                race = this.defaultOtherStaffRace;

            var character = GenerateStaff(sex, race);
            OtherStaff otherStaff = new OtherStaff();
            character.SetJob(otherStaff);

            otherStaff.Race = race;

            GenerateStaffAfterJob(character);
            GenOtherStaffAbility(otherStaff, race);

            PostGenerateStaff(character, otherStaff, race);
            return character;
        }

        /// <summary>
        /// A missing race falls back to defaultTeacherRace. Passing categoryType fixes the
        /// category; otherwise it is rolled so that it differs from the previous teacher's.
        /// </summary>
        public Character GenerateTeacherV2(Sex? sex = null, CategoryType? categoryType = null, TeacherRaceConfig race = null)
        {
            if (!race)
                race = this.defaultTeacherRace;

            var character = GenerateStaff(sex, race);
            Teacher teacher = new Teacher();
            character.SetJob(teacher);

            teacher.Race = race;

            GenerateStaffAfterJob(character);
            GenBasePropertyV2(teacher, race, categoryType);

            PostGenerateStaff(character, teacher, race);
            return character;
        }

        /// <summary>
        /// Each ability is its curve evaluated at the race rank plus the fraction of the current
        /// level elapsed, multiplied by the race's roll. For rank 2 at half way through the level,
        /// the curves are evaluated at 2.5.
        /// </summary>
        public Teacher GenBasePropertyV2(Teacher curteacher, TeacherRaceConfig race, CategoryType? categoryType)
        {
            float rank = race.Rank;
            float perc = Module<SchoolModule>.Instance.dayInLevel / Module<CharacterModule>.Instance.teacherRecruitSubModule.currentGenerationLevel.maxDayInLevel;
            // The elapsed fraction is capped at 0.99, so the rank stays below the next whole rank.
            // Rank 2 can reach 2.99 but never 3.
            perc = Mathf.Min(0.99f, perc);
            rank += perc;

            curteacher.CultivatingAbility.RawValue = TVBSL_CultivatingAbilityRange.Evaluate(rank) * race.RollCultivatingAbility;
            curteacher.ManagingAbility.RawValue = TVBSL_ManagingAbilityRange.Evaluate(rank) * race.RollManagingAbility;
            curteacher.ResearchingAbility.RawValue = TVBSL_ResearchingAbilityRange.Evaluate(rank) * race.RollResearchingAbility;
            curteacher.TeachingAbility.RawValue = TVBSL_TeachingAbility.Evaluate(rank) * race.RollTeachingAbility;
            if (categoryType.HasValue)
                curteacher.CategoryType = categoryType.Value;
            else
            {
                // Rerolls only while the teacher's category equals the last one, and RandomCatgory
                // excludes the last category. A new teacher whose category already differs keeps
                // it.
                while (curteacher.CategoryType == this.lastCateGory)
                {
                    curteacher.CategoryType = RandomCatgory(this.lastCateGory);
                }

                // Stored so that the next teacher with a random category avoids this one.
                this.lastCateGory = curteacher.CategoryType;
            }
            return curteacher;
        }

        /// <summary>
        /// Uses the same rank-plus-progress scaling as the teacher version. It sets cultivating
        /// ability, then the main ability type defined by the race, and managing ability for
        /// managers only.
        /// </summary>
        public void GenOtherStaffAbility(OtherStaff otherStaff, OtherStaffRaceConfig race)
        {
            float rank = race.Rank;
            float perc = Module<SchoolModule>.Instance.dayInLevel / Module<CharacterModule>.Instance.teacherRecruitSubModule.currentGenerationLevel.maxDayInLevel;
            perc = Mathf.Min(0.99f, perc);
            rank += perc;

            otherStaff.CultivatingAbility.RawValue = TVBSL_CultivatingAbilityRange.Evaluate(rank) * race.RollCultivatingAbility;
            otherStaff.GetOrCreateAbility(race.typeDefinition.abilityType).RawValue = TVBSL_StaffMainAbilityRange.Evaluate(rank) * race.RollMainAbility;
            if(race.type == OtherStaffType.manager)
                otherStaff.GetOrCreateAbility(StaffAbilityType.ManagingAbility).RawValue = TVBSL_ManagingAbilityRange.Evaluate(rank) * race.RollManagingAbility;
        }

        /// <summary>
        /// Each certificate slot may yield no data; those slots are skipped. The rest are unlocked
        /// by id with false.
        /// </summary>
        private void GenInitialCertification(Character cur, Staff curteacher, StaffRaceConfig curConfig)
        {
            if (curConfig.certificateSlots != null)
            {
                foreach (CertificateRandomConfig cert in curConfig.certificateSlots)
                {
                    CertificateData data = cert.GetData();
                    if (data != null)
                        curteacher.UnlockCertificate(data.Id, false);
                }
            }
        }

        /// <summary>
        /// Cleared at the start of GenFamily.
        /// </summary>
        private List<(CommutingType, float)> PList = new List<(CommutingType, float)>();

        /// <summary>
        /// A true or false chance defined by an open interval within [0, 1]. Its width sets how
        /// likely a true result is.
        /// </summary>
        [Serializable]
        public struct ProbabilityAttribute
        {
            public Vector2 range;

            public bool GetRandomValue()
            {
                // The integer draw is divided by 1000, so the roll moves in steps of 0.001. Both
                // bounds are strict: with range (0, 0.05) a roll of 0.03 gives true, while a roll
                // of exactly 0 or 0.05 gives false.
                float roll = CydaLin.Kit.GetRandomRange(0, 1000) / 1000f;
                if (roll > (double) range.x && roll < (double) range.y)
                    return true;
                return false;
            }
        }
    }
}
