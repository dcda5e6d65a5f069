/*
 * Teacher staff type whose subject CategoryType drives its map mark, job name, job icon,
 * backgrounds and teaching bonuses. The constructor registers the three ability properties in the
 * inherited abilityDict under their ability types, so that type-based lookups such as
 * GetAbilityValueFromType reach these exact Property instances. Race falls back to the character
 * module's default teacher race when the field has no usable value. OnAcknowledge first applies
 * the effects of unlocked certificates, then adds teaching ability in full or at half, depending
 * on whether the course's base property maps to the teacher's subject. Job-name overrides show the
 * organization and slot for the main job and fixed localized texts when there is no organization.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 教师
    /// </summary>
    public class Teacher : Staff
    {
        /// <summary>
        /// Teacher's subject; it is also part of the icon keys and the basis for bonus matching.
        /// </summary>
        public CategoryType CategoryType;


        private TeacherRaceConfig race = null;

        public TeacherRaceConfig Race
        {
            // The conditional tests the stored race for truthiness and uses the generator config's
            // default teacher race when that test fails.
            get => race ? race : Module<CharacterModule>.Instance.CharacterGeneratorConfig.defaultTeacherRace;
            set => race = value;
        }

        public override StaffRaceConfig staffRace => Race;
        public override StaffRecruitSubModuleBase recruitSubModule => Module<CharacterModule>.Instance.teacherRecruitSubModule;
        #region 属性
        public float CultivateAbility => CultivatingAbility.Value;
        public Property<float> TeachingAbility { get; } = new();
        public Property<float> ResearchingAbility { get; } = new();
        public override Property<float> ManagingAbility { get; } = new();
        #endregion
        #region Effect
        public readonly List<GiveLessonEffect> giveLessonEffects = new();
        #endregion
        /// <summary>
        /// Registration happens at construction, before any lookup by ability type can run.
        /// </summary>
        public Teacher()
        {
            abilityDict[StaffAbilityType.TeachingAbility] = TeachingAbility;
            abilityDict[StaffAbilityType.ResearchingAbility] = ResearchingAbility;
            abilityDict[StaffAbilityType.ManagingAbility] = ManagingAbility;
        }
        public override StaffAbilityType defaultAbilityType => StaffAbilityType.TeachingAbility;
        public override bool UseGenericSerialization => false;

        #region 显示
        /// <summary>
        /// Icon key is the category name plus "StarMark" for great teachers, otherwise plus "Mark";
        /// for example, science gives "scienceStarMark". The icon is raised by 0.25 units.
        /// </summary>
        public override SceneIconElementGroup GetDefualtMark()
        {
            if (characterEntity.CharacterInfo.isGreat)
                return SceneIconElementGroup.CreateSingleIcon(CategoryType.ToString() + "StarMark", null, null, Vector3.up * 0.25f, -1);
            else
                return SceneIconElementGroup.CreateSingleIcon(CategoryType.ToString() + "Mark", null, null, Vector3.up * 0.25f, -1);
        }
        public Class ownerClass
        {
            // Yields null unless the main organization exists and is a Class.
            get { return MainOrganization != null && MainOrganization.Organization != null && MainOrganization.Organization is Class ? (Class)MainOrganization.Organization : default; }
        }

        public override string JobName => TextTable.GetCategoryTypeText(CategoryType);
        public override Sprite GetJobIcon(SpriteTable.Size size = SpriteTable.Size.small) => SpriteTable.GetCatgoryIcon(CategoryType, size);


        public override Sprite typeBG => Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(CategoryType);

        public override Sprite portraitBG => Singleton<GameAssetManager>.Instance.SpriteTable.GetTeacherBGDict(CategoryType);




        /// <summary>返回最终的显示的名字</summary>
        protected override string GetDisplayJobName(JobNumber jobNumber, JobSlot jobSlot)
        {
            // For the main job with an organization, the result is "<organization name> <slot
            // name>". Every other case goes to the base implementation.
            if (jobNumber == JobNumber.Main)
            {
                if (jobSlot.Organization != null)
                    return jobSlot.Organization.GetName() + " " + jobSlot.GetJobSlotName();
            }
            return base.GetDisplayJobName(jobNumber, jobSlot);
        }
        /// <summary>实体无组织时就会调用</summary>
        protected override string GetDefaultJobName(JobNumber jobNumber)
        {
            // Main and club jobs get dedicated "unassigned" texts; other job numbers use the base
            // text.
            switch (jobNumber)
            {
                case JobNumber.Main:
                    return FrameworkNs.Framework.I18nMgr.GetText("未分配职位");
                case JobNumber.Club:
                    return FrameworkNs.Framework.I18nMgr.GetText("未担任顾问");
                default:
                    return base.GetDefaultJobName(jobNumber);
            }
        }
        #endregion

        #region 增益
        /// <summary>
        /// Adds a flat +10 only when the tag's secondary type is perceive and the tag's category
        /// equals this teacher's.
        /// </summary>
        public void OnStuffRemediation(ValueModifier input, CharacterTagItem tag)
        {
            if (tag.Tag.tagType2 == Tag.TagType2.perceive && tag.Tag.categoryType == CategoryType)
                input.AppendAdditionTerm(10)?.AddHistory(FrameworkNs.Framework.I18nMgr.GetText("教师学科加成"));
        }
        /// <summary>
        /// Maps each base property to a subject. Types with no mapping default to arts, the same
        /// result as Perceptivity.
        /// </summary>
        public static CategoryType Base2SecondPropertyType(BasePropertyType BPT)
        {
            switch (BPT)
            {
                case BasePropertyType.Intelligence:
                    return CategoryType.science;
                case BasePropertyType.Memory:
                    return CategoryType.culture;
                case BasePropertyType.Corporeity:
                    return CategoryType.sports;
                case BasePropertyType.Perceptivity:
                    return CategoryType.arts;
                default:
                    return CategoryType.arts;
            }
        }
        /// <summary>
        /// Certificates come first: each unlocked one whose data is found adds its own term for the
        /// course's subject. Then teaching ability is added: at 40 ability, an Intelligence course
        /// taught by a science teacher adds 40, while an arts teacher adds 20.
        /// </summary>
        public void OnAcknowledge(ValueModifier input, BasePropertyType Type, Course course)
        {
            //再使用证书的Effect给效果
            foreach (System.Collections.Generic.KeyValuePair<long, CertificateNs.CertificateItem> item in certificates)
            {
                if (item.Value.State == CertificateNs.CertificateState.Unlock && Module<CertificateNs.CultivationModule>.Instance.TryGetCertificateData(item.Value.CertificateId, out var data))
                    data.OnAcknowledge(input, course.SubjectType);
            }
            float teachingAbility = this.GetAbilityValueFromType(StaffAbilityType.TeachingAbility) * 1;
            if (CategoryType == Base2SecondPropertyType(Type))
            {
                input.AppendAdditionTerm(teachingAbility)?.AddHistory(FrameworkNs.Framework.I18nMgr.GetText("教师教学能力"));
            }
            else
            {
                input.AppendAdditionTerm(teachingAbility * 0.5f)?.AddHistory(FrameworkNs.Framework.I18nMgr.GetText("专业不对口的教师教学能力"));
            }
        }
        #endregion

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => CharacterJobType.teacher;
        }

        /// <summary>
        /// All three teacher abilities count as recommended for cultivation; any other ability type
        /// does not.
        /// </summary>
        public override bool IsCultivationRecommended(StaffAbilityType type)
        {
            return type == StaffAbilityType.TeachingAbility ||
                   type == StaffAbilityType.ResearchingAbility ||
                   type == StaffAbilityType.ManagingAbility;
        }
    }
}
