/*
 * Holds one character's state: identity, appearance, job, relationships, tags, buffs, custom
 * properties, satisfaction and extended body properties. It ties that state to the wider game
 * modules. CreateCharacterFromConfig builds a character from a config asset and calls SetJob near
 * the end, so that the satisfaction refresh sees the job. Setup later binds the custom properties,
 * job, buffs and tags to a runtime CharacterEntity and activates them. Satisfaction selects a
 * config band that adds a modifier to ManagementDifficulty, while height, weight and muscle values
 * reshape Appearance and toggle matching tags. Custom properties are updated per frame through an
 * inPropertyUpdate flag that turns removals during the loop into deferred marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectSchoolNs.CharacterNs
{
    // 编写Character内置类的时候主要依据以原则：
    //  数据状态要能重复利用，因为这个Character资源是被迭代器重复读写的，所以必须要能数据重置
    //  合并两个具有相似含义的状态量，最好能找到状态量之间的脱离依赖。
    //  类内！慎！用！引！用！类型！
    //  非必须不use类，个人对use的使用观点，就是快捷导入类以及扩展类方法，类本身使用csName.ClassName来引入。
    //  原子化，拆分一个类成不同的单一功能类，但方法需要要总集，以及对应的.切分出来的必要的母类功能。
    //  状态数据更新使用函数化更新，手动管理回调，而不是自动化，因为这导致大量的数据。

    // 在C#中，声明一个类的时候，需要考虑到使用者，不然你能写出什么玩意。
    // 重写属性时发现返回一个值的简洁性，但是原本的后台获取属性名并非数值，导致代替方法。
    // 住宿系统也开始考虑数值化。

    /// <summary>
    /// 角色类
    /// </summary>
    public class Character
    {
        #region 数据状态
        // ID:角色的唯一标识
        public Int64 Id;

        // 是否是特殊角色:角色系统剥离的属性
        public bool IsSpecial;

        // 是否是Mod角色:角色系统剥离的属性(仅定义是否是mod，无特殊功能)
        public bool IsModCharacter;

        // 是否是实况角色:角色系统剥离的属性
        public bool IsLiveCharacter;

        // 是否是超进化体
        public bool isGreat;

        // 是否是卡死的控制器

        public bool IsStuck;

        // 名字
        public I18nText Name;
        /// <summary>
        /// Re-reads the localized text on every access, so it follows later changes to Name,
        /// including the Name.Value overwrite done by SetPlatformUser.
        /// </summary>
        public String CharacterName => Name.GetText();

        // 年龄
        public int Age;

        // 生理性别
        public Sex Sex;

        // 性取向
        public Sex SexualOrientation;

        // 性格
        [Obsolete]
        public Vector2 Nature;

        [Obsolete]
        public Vector2 NaturePro;
        
        //用于决德系统粗粒度决定角色初始性格
        //要注意，决德系统不会影响到角色性格，也不会实时反应角色性格
        public MoralityType MoralityType;

        // 文钱
        public Int32 Money;

        // 社交属性相关数值 始终保存结交朋友角色的好感和值
        public List<Relationship> RelationshipLink = new();

        // 羁绊处失去朋友计数器
        public Int32 loseFriendCounter = 0;

        // 纯爱战士 接受校长 输出矫正系数 用过一次+0.1 10次自动调教
        public Int32 confessFailCounter = 0;

        public bool hasLover => RelationshipLink.Any(r => r.isLover);

        /// <summary>
        /// Only relationships with relation of 0 or more count toward the cap; negative ones are
        /// ignored. For example, with maxFriendCount 5, four non-negative links and two negative
        /// ones, 4 &lt; 5 gives true.
        /// </summary>
        public bool CanMakeNewFriend()
        {
            return RelationshipLink.Count(r => r.relation >= 0.0f) < maxFriendCount.Value;
        }

        // 角色资料来源平台
        public PlatformUser platformUser { get; private set; }

        /// <summary>
        /// A character cannot change clothes in three cases: it is linked to a platform user, it is
        /// flagged isGreat, or it is a special character whose job is student. All other characters
        /// can.
        /// </summary>
        public bool CanChangeClothes()
        {
            // 有平台不能换衣服
            if (platformUser != null)
            {
                return false;
            }

            // 超进化体不能换衣服
            if (isGreat)
            {
                return false;
            }

            if (Job.JobType == CharacterJobType.student && IsSpecial)
            {
                return false;
            }

            return true;
        }

        #region 新工资

        /// <summary>
        /// The raw value comes from the config GiveStress or from SetMoralityType. Modifiers are
        /// added on top: the satisfaction-band modifier and, for staff, the global staff modifier
        /// registered in SetJob.
        /// </summary>
        public readonly Property<float> ManagementDifficulty = new Property<float>();

        /// <summary>
        /// Starts with raw value 1, so the result is neutral until modifiers are registered on it.
        /// </summary>
        public readonly Property<float> payFactor = new Property<float>()
            { RawValue = 1f };

        /// <summary>
        /// The raw value is read from the relationship module config in the field initializer, so
        /// that config must be loadable before any Character is constructed.
        /// </summary>
        public readonly Property<int> maxFriendCount =
            new Property<int>() { RawValue = Framework.ConfigMgr.GetConfig<RelationshipModuleConfig>().defaultMaxFriendCount };

        /// <summary>
        /// Raw satisfaction, read by normalizedSatisfaction on an assumed -100 to 100 scale.
        /// </summary>
        private float satisfaction;
        /// <summary>
        /// Cached satisfaction band. It stays null until RefreshSatisfactionManagement first runs,
        /// and the Satisfaction setter and the SatisfactionConfig getter both treat null as not
        /// resolved yet.
        /// </summary>
        private SchoolLoopConfig.SatisfactionConfig satisfactionConfig;

        /// <summary>
        /// A blank id, or a Job that is not a Student, returns without changing anything. Without a
        /// platform on the student's source, a bare PlatformUser holding only the id is stored.
        /// Otherwise the id is resolved through the platform, and a null result is dropped by the
        /// other overload.
        /// </summary>
        public void SetPlatformUser(string userID)
        {
            if (string.IsNullOrWhiteSpace(userID))
            {
                return;
            }

            Student studnet = Job as Student;
            if (studnet == null)
            {
                return;
            }

            Platform platform = studnet.studentSource?.platform;
            if (platform == null)
            {
                
                platformUser = new PlatformUser()
                {
                    id = userID
                };
            }
            else
            {
                SetPlatformUser(platform.GetUser(userID));
            }
        }

        /// <summary>
        /// A null user is ignored. Otherwise the user is stored, a non-blank user name replaces the
        /// character's name text, and a non-blank icon URL starts an asynchronous texture download
        /// that later replaces Icon.
        /// </summary>
        public void SetPlatformUser(PlatformUser user)
        {
            if (user == null)
            {
                return;
            }
            
            platformUser = user;
            if (!string.IsNullOrWhiteSpace(user.name))
            {
                Name.Value = user.name;
            }

            if (!string.IsNullOrWhiteSpace(platformUser.iconURL))
            {
                // The request is captured by the callback below, which reads result and
                // downloadHandler from it once the operation completes.
                UnityWebRequest request = UnityWebRequestTexture.GetTexture(platformUser.iconURL);
                var handle = request.SendWebRequest();
                // On success the texture becomes a sprite covering the whole image, with its pivot
                // at the bottom-left corner (0,0). The character's entry is then removed from the
                // pending-request dictionary. On failure the callback returns early and leaves
                // Icon as it was.
                handle.completed += (AsyncOperation _) =>
                {
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        return;
                    }

                    Texture2D texture2D = ((DownloadHandlerTexture)request.downloadHandler).texture;
                    Sprite sprite = Sprite.Create(texture2D,
                        new Rect(0, 0, texture2D.width, texture2D.height),
                        new Vector2(0, 0));
                    Icon = sprite;
                    Module<CharacterModule>.Instance.platformUserSubmodule?.requestDict.Remove(this);
                };

                // The pending handle is keyed by this character, so a second call for the same
                // character overwrites the earlier entry. Unlike the callback, this line does not
                // null-check the submodule.
                Module<CharacterModule>.Instance.platformUserSubmodule.requestDict[this] = handle;
            }
        }

        /// <summary>
        /// The setter skips only when the value is approximately unchanged and a band is already
        /// cached. The first assignment therefore always resolves the band, even when the value is
        /// the same.
        /// </summary>
        public float Satisfaction
        {
            get => satisfaction;
            set
            {
                if (Mathf.Approximately(satisfaction, value) && satisfactionConfig != null)
                {
                    return;
                }

                satisfaction = value;
                RefreshSatisfactionManagement();
            }
        }

        /// <summary>
        /// Maps -100..100 onto 0..1. For example, -100 gives 0, 0 gives 0.5 and 50 gives
        /// (50+100)/200 = 0.75. The result is not clamped, so values outside that range give
        /// results below 0 or above 1.
        /// </summary>
        public float normalizedSatisfaction
        {
            get => (satisfaction + 100f) / 200f;
        }

        /// <summary>
        /// Looks up the band for the current satisfaction and stops if it matches the cached band,
        /// unless ignoreCheck forces a rebuild. Staff use the teacher difficulty and students use
        /// the student difficulty. Any other job, including a null Job, returns before any modifier
        /// work or event.
        /// </summary>
        private void RefreshSatisfactionManagement(bool ignoreCheck = false)
        {
            var curConfig = Zennerix.ResourcesLoader.schoolLoopConfig.GetSatisfactionConfig(satisfaction);
            if (satisfactionConfig == curConfig && !ignoreCheck)
            {
                return;
            }

            satisfactionConfig = curConfig;
            int modifyer = 0;
            if (Job is Staff)
            {
                modifyer = satisfactionConfig.TeacherManagementDifficulty;
            }
            else if (Job is Student)
            {
                modifyer = satisfactionConfig.StudentManagementDifficulty;
            }
            else
            {
                return;
            }

            if (SatisfactionManagementModifier == null)
            {
                SatisfactionManagementModifier = new FrameworkNs.PlusFloatPropertyModifier();
            }

            // Unregistering before changing the value keeps the single reused modifier from being
            // registered twice. A zero difficulty is left unregistered.
            ManagementDifficulty.UnregisterModifier(SatisfactionManagementModifier);
            SatisfactionManagementModifier.Value = modifyer;
            if (SatisfactionManagementModifier.Value != 0)
            {
                ManagementDifficulty.RegisterModifier(SatisfactionManagementModifier);
            }

            OnSatisfactionChanged?.Invoke();
        }

        #endregion

        /// <summary>
        /// Lazily resolves the band on first read, then returns the cached value.
        /// </summary>
        public SchoolLoopConfig.SatisfactionConfig SatisfactionConfig
        {
            get
            {
                if (satisfactionConfig == null)
                {
                    RefreshSatisfactionManagement();
                }

                return satisfactionConfig;
            }
        }

        /// <summary>
        /// Ensures the modifier dictionary exists, then returns the value computed by the
        /// satisfaction submodule for this character.
        /// </summary>
        public float SatisfactionSurplus
        {
            get
            {
                if (satisfactionModifyer == null)
                {
                    satisfactionModifyer = new Dictionary<long, (float value, float duration)>();
                }

                return Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfaction(this);
            }
        }

        public FrameworkNs.PlusFloatPropertyModifier SatisfactionManagementModifier;

        #endregion

        #region 外貌信息

        /// <summary>
        /// When AppearanceProxy is set, reads and writes go through it instead of the local field.
        /// Every assignment rebuilds FinalAppearance through ApplySuit.
        /// </summary>
        public Zennerix.CharacterSystem.Appearance Appearance
        {
            get
            {
                if (AppearanceProxy != null)
                {
                    return AppearanceProxy.Value;
                }
                
                return appearance;
            }
            set
            {
                if (AppearanceProxy != null)
                {
                    AppearanceProxy.Value = value;
                }
                else
                {
                    appearance = value;
                }

                ApplySuit();
            }
        }

        [ItemSelector]
        public long jobSuitID { get; private set; }

        private Zennerix.CharacterSystem.Appearance appearance = new Zennerix.CharacterSystem.Appearance();

        private Zennerix.CharacterSystem.Appearance finalAppearance = new Zennerix.CharacterSystem.Appearance();

        /// <summary>
        /// An optional redirect for the Appearance property; when it is null the private appearance
        /// field is used.
        /// </summary>
        public FrameworkNs.IValueProxy< Zennerix.CharacterSystem.Appearance> AppearanceProxy;
        
        public Zennerix.CharacterSystem.Appearance FinalAppearance
        {
            get
            {
                return finalAppearance;
            }
        }

        /// <summary>
        /// Records the suit item id and rebuilds FinalAppearance right away.
        /// </summary>
        public void SetSuit(long id)
        {
            jobSuitID = id;
            ApplySuit();
        }

        /// <summary>
        /// FinalAppearance starts from Appearance. The suit is applied to it only when the game
        /// item module exists and the id resolves to a CharacterPartGroup. Otherwise
        /// FinalAppearance is left equal to Appearance.
        /// </summary>
        private void ApplySuit()
        {
            finalAppearance = Appearance;
            if (Module<GameItemModule>.Instance == null)
            {
                return;
            }
            
            if (Module<GameItemModule>.Instance.TryGetGameItemById(jobSuitID, out GameItem eGameItem))
            {
                if (eGameItem is CharacterPartGroup characterPartGroup)
                {
                    AppearanceUtil.SetSuit(ref finalAppearance, characterPartGroup);
                }
            }
        }

        #endregion

        #region 岗位信息

        /// <summary>
        /// An override set through OverrideCommutingType takes priority over the raw type chosen by
        /// SetCommutingType.
        /// </summary>
        public CommutingType CommutingType
        {
            get
            {
                if (overwrideCommutingType.HasValue)
                {
                    return overwrideCommutingType.Value;
                }

                return rawCommutingType;
            }
        }

        private CommutingType? overwrideCommutingType = null;

        public CommutingType rawCommutingType { get; private set; }

        /// <summary>
        /// Recruit condition looked up for the raw commuting type. It keeps its previous value when
        /// no condition is registered for that type.
        /// </summary>
        public RecruitCondition condition;


        // 角色自定义属性

        // 基础属性配置
        public BaseProperty baseProperty = new BaseProperty();

        /// <summary>
        /// 角色自定义属性数组
        /// </summary>
        [NonSerialized] private Dictionary<Int32, ICharacterCustomProperty> characterCustomProperties = new();

        /// <summary>
        /// 角色自定义属性类型缓存
        /// </summary>
        public Dictionary<Int32, ICharacterCustomProperty> CharacterCustomProperties => characterCustomProperties;

        /// <summary>
        /// Custom property types listed here are refused by both AddCharacterCustomProperty
        /// overloads.
        /// </summary>
        [NonSerialized]
        [CharacterCustomPropertyType]
        public HashSet<Int32> BanPropertyTypes = new HashSet<Int32>();

        /// <summary>
        /// A removal request for a type listed here does not remove the property. It only clears
        /// the property's isDestroy mark, which also cancels a removal deferred by
        /// UpdateCharacterCustomProperty.
        /// </summary>
        [NonSerialized]
        [CharacterCustomPropertyType]
        public HashSet<Int32> KeepPropertyTypes = new HashSet<Int32>();


        // 角色属性1
        private CharacterProfession awn;

        /// <summary>
        /// Only SetJob assigns the job, so the staff modifier and satisfaction refresh always run
        /// together with the assignment.
        /// </summary>
        public CharacterProfession Job
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return awn; }
            private set { awn = value; }
        }

        // 标签-字典数据
        public Dictionary<long, CharacterTagItem> Tags = new Dictionary<long, CharacterTagItem>();

        // 角色状态3
        public List<CharacterBuffItem> Buffs = new List<CharacterBuffItem>();

        public bool disallowFire = false;

        public readonly float[] statueBuff = new float[4];

        /// <summary>
        /// Builds the icon lazily, only in play mode and only when an icon generator exists. The
        /// result is a 128x128 sprite with a centered pivot, and both the texture and the sprite
        /// are registered with the module's CharacterIconDAP. Assigning a value replaces the icon
        /// without registering it.
        /// </summary>
        public Sprite Icon
        {
            get
            {
                if (Application.isPlaying && icon == null && CharacterIconGenerator.Instance != null)
                {
                    var texture = CharacterIconGenerator.Instance.GenIcon(this);
                    icon = Sprite.Create(texture,
                        new Rect(0, 0, 128, 128),
                        new Vector2(0.5f, 0.5f));
                    Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(texture);
                    Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(icon);
                }

                return icon;
            }
            set => icon = value;
        }

        private Sprite icon;

        /// <summary>
        /// Same generation as the Icon getter but without the play-mode check. It does nothing when
        /// an icon is already present, for example one copied from the config.
        /// </summary>
        public void GenerateIcon()
        {
            if (icon == null && CharacterIconGenerator.Instance != null)
            {
                var texture = CharacterIconGenerator.Instance.GenIcon(this);
                icon = Sprite.Create(texture,
                    new Rect(0, 0, 128, 128),
                    new Vector2(0.5f, 0.5f));
                Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(texture);
                Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(icon);
            }
        }

        // 视图相关角色数据
        public FamilyCircumstancesType FamilyCircumstancesType;

        /// <summary>
        /// ExtendedProperty receives this character at construction; the field is readonly and
        /// never replaced afterwards.
        /// </summary>
        public Character(Int64 id)
        {
            this.Id = id;
            extendedProperty = new ExtendedProperty(this);
        }

        /// <summary>
        /// Staff jobs register the module-wide staff modifier on ManagementDifficulty. The forced
        /// refresh then rebuilds the satisfaction modifier for the new job type even when the band
        /// is unchanged.
        /// </summary>
        public void SetJob(CharacterProfession characterProfession)
        {
            Job = characterProfession;
            if (Job is Staff)
            {
                ManagementDifficulty.RegisterModifier(Module<CharacterModule>.Instance.StaffSubModule.globalManagementModifier);
            }

            RefreshSatisfactionManagement(true);
        }

        public static Character CreateCharacterFromConfig(SecificCharacterAsset asset)
        {
            return CreateCharacterFromConfig(asset?.CharacterConfig);
        }

        /// <summary>
        /// Returns null for a null config. Characters built here are always marked IsSpecial.
        /// </summary>
        public static Character CreateCharacterFromConfig(CharacterConfig characterConfig)
        {
            if (characterConfig == null)
            {
                return null;
            }

            Character character = new Character(characterConfig.UniqueId);
            character.IsSpecial = true;
            character.IsModCharacter = characterConfig.IsModCharacter;
            character.Name = characterConfig.CharacterNameI18n;
            character.Age = characterConfig.Age;
            character.Sex = characterConfig.Sex;
            character.SexualOrientation = characterConfig.SexualOrientation;
            character.isGreat = characterConfig.isGreat;
            // Appearance must be set before CalculateInternalExtendedPropertyFromAppearence, which
            // reads Physique and fat from it.
            character.Appearance = characterConfig.Appearance;
            character.Icon = characterConfig.Icon;
            character.ManagementDifficulty.RawValue = characterConfig.GiveStress;
            character.FamilyCircumstancesType = characterConfig.FamilyCircumstancesType;
            if (characterConfig.CommutingType.Enable)
            {
                character.SetCommutingType(characterConfig.CommutingType.Value);
            }

            character.disallowFire = characterConfig.disallowFire;
            var extendedProperties = characterConfig.ExtendedProperties;
            if (extendedProperties != null && extendedProperties.Length > 0)
            {
                foreach (var item in extendedProperties)
                {
                    character.ExtendedProperty[item.Id] = item.Value;
                }
            }

            // Runs after the config's extended properties are copied, so the Height and Weight
            // values derived from appearance overwrite any config values for those two.
            character.CalculateInternalExtendedPropertyFromAppearence();
            characterConfig.BaseProperty.SetTo(character.baseProperty);
            for (int i = 0; i < characterConfig.Buff.Length; i++)
            {
                character.AddBuff(characterConfig.Buff[i]);
            }

            // Duplicate tag ids in the config are skipped, so only the first occurrence of each id
            // is added.
            for (int i = 0; i < characterConfig.Tags.Length; i++)
            {
                long tagId = characterConfig.Tags[i];
                if (!character.Tags.ContainsKey(tagId))
                {
                    character.AddTag(tagId);
                }
            }

            // The job is set only after tags, buffs and properties are in place. The forced
            // satisfaction refresh in SetJob then applies to the final job type.
            character.SetJob(characterConfig.Profession.CreateProfession());
            character.GenerateIcon();
            return character;
        }

        /// <summary>
        /// Refreshes the satisfaction band, then binds custom properties, the job, buffs and tags
        /// to the runtime entity. Each buff and tag is activated after it receives the entity.
        /// </summary>
        public void Setup(CharacterEntity characterEntity)
        {
            RefreshSatisfactionManagement();
            foreach (var (_, property) in characterCustomProperties)
            {
                property?.Setup(characterEntity);
            }

            Job?.Setup(characterEntity);

            foreach (var buff in Buffs)
            {
                buff.SetCharacterEntity(characterEntity);
                buff.ActiveBuff();
            }

            foreach (var (_, tagItem) in Tags)
            {
                tagItem.SetCharacterEntity(characterEntity);
                tagItem.Active();
            }
        }

        /// <summary>
        /// Immediate-mode debug panel. It draws nothing until an icon exists, and prints "无" for
        /// each organization slot the job does not fill.
        /// </summary>
        private void DrawCharacter()
        {
            if (icon == null)
            {
                return;
            }

            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(icon.texture);
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label("姓名：" + CharacterName);
            GUILayout.Label("年龄：" + Age);
            GUILayout.Label("性别：" + Sex);
            if (Job != null)
            {
                GUILayout.Label("职业：" + Job.JobType);
                if (Job.MainOrganization != null)
                {
                    GUILayout.Label("职位：" + Job.MainOrganization.Organization.InstanceName + Job.MainOrganization.JobSlotNameI18n.Value);
                }
                else
                {
                    GUILayout.Label("职位：无");
                }

                if (Job.ClubOrganization != null)
                {
                    GUILayout.Label("社团职位：" + Job.ClubOrganization.Organization.InstanceName + Job.ClubOrganization.JobSlotNameI18n.Value);
                }
                else
                {
                    GUILayout.Label("社团职位：无");
                }

                if (Job.SubOrganization != null)
                {
                    GUILayout.Label("副业职位：" + Job.SubOrganization.Organization.InstanceName + Job.SubOrganization.JobSlotNameI18n.Value);
                }
                else
                {
                    GUILayout.Label("副业职位：无");
                }
            }

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Overwrites the raw management difficulty with the morality config base value, replacing
        /// any value taken from a config's GiveStress. Registered modifiers stay in place.
        /// </summary>
        public void SetMoralityType(MoralityType moralityType)
        {
            MoralityType = moralityType;
            var dealConfig = MoralityConfig.instance.Get(moralityType);
            ManagementDifficulty.RawValue = dealConfig.baseManagementDifficulty;
        }

        /// <summary>
        /// Sets the raw commuting type. The recruit condition is replaced only when the recruit
        /// submodule has an entry for this type.
        /// </summary>
        public void SetCommutingType(CommutingType type)
        {
            rawCommutingType = type;
            if (Module<CharacterModule>.Instance.commonRecruitSubModule.commutingConditionDict.TryGetValue(
                    type, out RecruitCondition value))
            {
                condition = value;
            }
        }

        /// <summary>
        /// Passing null clears the override. With a live entity, a Stay override triggers a
        /// dormitory search. Any other value, including null, releases the character from its
        /// sub-organization, but only when the raw type is not Stay.
        /// </summary>
        public void OverrideCommutingType(CommutingType? type)
        {
            overwrideCommutingType = type;
            if (Module<CharacterModule>.Instance.TryGetCharacterEntity(Id, out var characterEntity))
            {
                if (type == CommutingType.Stay)
                {
                    Module<CharacterModule>.Instance.commutingSubModule.AutoFindDormitory(characterEntity);
                }
                else if (rawCommutingType != CommutingType.Stay)
                {
                    var fixedOrganization = Job?.SubOrganization;
                    fixedOrganization?.RelieveCharacter(characterEntity);
                }
            }
        }

        #endregion

        #region PP使用接口

        /// <summary>
        /// add=true registers the modifier on the chosen base property and false unregisters it.
        /// Types outside the four handled cases change nothing.
        /// </summary>
        public void SetBasePropertyModifiable(BasePropertyType type, bool add, IPropertyModifier<float> modifier)
        {
            void SetData(IProperty<IPropertyModifier<float>, float> value, bool add, IPropertyModifier<float> modifier)
            {
                if (add)
                {
                    value.RegisterModifier(modifier);
                }
                else
                {
                    value.UnregisterModifier(modifier);
                }
            }

            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    SetData(baseProperty.perceptivity, add, modifier);
                    break;
                case BasePropertyType.Intelligence:
                    SetData(baseProperty.intelligence, add, modifier);
                    break;
                case BasePropertyType.Memory:
                    SetData(baseProperty.memory, add, modifier);
                    break;
                case BasePropertyType.Corporeity:
                    SetData(baseProperty.corporeity, add, modifier);
                    break;
            }
        }


        /// <summary>
        /// Adds value to the raw base property and reports the values before and after through the
        /// ref parameters. For example, intelligence 10 with value 2.5 gives oldValue 10 and
        /// newValue 12.5. An unhandled type leaves both refs as passed but still fires
        /// OnBasePropertyChanged.
        /// </summary>
        public void ModifyBaseProperty(float value, BasePropertyType type,
            ref float oldValue, ref float newValue)
        {
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    oldValue = baseProperty.perceptivity.RawValue;
                    baseProperty.perceptivity.RawValue += value;
                    newValue = baseProperty.perceptivity.RawValue;
                    break;
                case BasePropertyType.Intelligence:
                    oldValue = baseProperty.intelligence.RawValue;
                    baseProperty.intelligence.RawValue += value;
                    newValue = baseProperty.intelligence.RawValue;
                    break;
                case BasePropertyType.Memory:
                    oldValue = baseProperty.memory.RawValue;
                    baseProperty.memory.RawValue += value;
                    newValue = baseProperty.memory.RawValue;
                    break;
                case BasePropertyType.Corporeity:
                    oldValue = baseProperty.corporeity.RawValue;
                    baseProperty.corporeity.RawValue += value;
                    newValue = baseProperty.corporeity.RawValue;
                    break;
            }

            OnBasePropertyChanged?.Invoke();
        }

        /// <summary>
        /// Any category outside the four handled cases falls back to Corporeity.
        /// </summary>
        public static Zennerix.CharacterSystem.BasePropertyType Second2BasePropertyType(CategoryType secondPropertyType)
        {
            switch (secondPropertyType)
            {
                case CategoryType.science:
                    return BasePropertyType.Intelligence;
                case CategoryType.culture:
                    return BasePropertyType.Memory;
                case CategoryType.sports:
                    return BasePropertyType.Corporeity;
                case CategoryType.arts:
                    return BasePropertyType.Perceptivity;
            }

            return BasePropertyType.Corporeity;
        }

        #endregion

        #region event

        public Action OnBuffChanged;
        public Action OnStressChanged;
        public Action OnAttitudeChanged;
        public Action OnBeahviourSort;

        #endregion

        #region tag buff

        /// <summary>
        /// Items with BuffId 0 are ignored. Accepted items are appended and activated at once, with
        /// no duplicate check.
        /// </summary>
        public void AddBuff(CharacterBuffItem buffItem)
        {
            if (buffItem.BuffId == 0)
            {
                return;
            }

            Buffs.Add(buffItem);
            buffItem.ActiveBuff();
           
        }

        /// <summary>
        /// Wraps the buff definition with a duration of -1 and appends it without calling
        /// ActiveBuff. Unknown ids are ignored.
        /// </summary>
        public void AddBuff(long buffId)
        {
            if (Module<TagAndBuffModule>.Instance.TryGetBuff(buffId, out Buff buff))
            {
                Buffs.Add(new(buff, -1f));
            }
        }

        /// <summary>
        /// Deactivates and removes only the first buff with a matching id, returning whether one
        /// was found.
        /// </summary>
        public bool RemoveBuff([BuffSelecter] long buffId)
        {
            for (int i = 0; i < Buffs.Count; i++)
            {
                if (Buffs[i].BuffData.id == buffId)
                {
                    Buffs[i].DeActiveBuff();
                    Buffs.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by the buff's localized name text, so the result depends on the active language;
        /// only the first match is removed.
        /// </summary>
        public bool RemoveBuff(string buffname)
        {
            for (int i = 0; i < Buffs.Count; i++)
            {
                if (Buffs[i].BuffData.buffNameI18n.Value.Equals(buffname))
                {
                    Buffs[i].DeActiveBuff();
                    Buffs.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deactivates every buff before clearing the list.
        /// </summary>
        public void CleanBuff()
        {
            foreach (var buff in Buffs)
            {
                buff.DeActiveBuff();
            }

            Buffs.Clear();
        }

        public Action OnTagChanged;
        public Action OnBasePropertyChanged;
        public Action OnCustomPropertyChanged;

        /// <summary>
        /// Rejects tags with id 0 and ids already present, returning false for both. The item is
        /// stored but not activated here.
        /// </summary>
        public bool AddTag(CharacterTagItem tagItem)
        {
            if (tagItem.Tag.id == 0)
            {
                return false;
            }

            CharacterTagItem currentItem;

            if (Tags.TryGetValue(tagItem.TagId, out currentItem))
            {
                //相同id
                return false;
            }

            Tags[tagItem.TagId] = tagItem;

            return true;
        }

        /// <summary>
        /// Resolves the id through the tag module. Ids already present or unknown to the module are
        /// ignored.
        /// </summary>
        public void AddTag(long id)
        {
            if (Tags.ContainsKey(id))
            {
                return;
            }
            if (Module<TagAndBuffModule>.Instance.TryGetTag(id, out ProjectSchoolNs.TagBuffNs.Tag tag))
            {
                AddTag(new CharacterTagItem(tag));
            }
        }

        public void AddTag(ProjectSchoolNs.TagBuffNs.Tag tag)
        {
            if(tag == null)
            {
                return;
            }
            if (Tags.ContainsKey(tag.id))
            {
                return;
            }
            AddTag(new CharacterTagItem(tag));
        }

        /// <summary>
        /// Unknown ids are ignored. A removed tag is deactivated after it leaves the dictionary.
        /// </summary>
        public void RemoveTag(long id)
        {
            if (!Tags.Remove(id, out CharacterTagItem value))
            {
                return;
            }

            value.DeActive();
        }

        #endregion

        #region character property

        /// <summary>
        /// While true, UpdateCharacterCustomProperty is enumerating characterCustomProperties. The
        /// add and remove methods check it so the dictionary is not changed during that loop.
        /// </summary>
        private bool inPropertyUpdate = false;

        /// <summary>
        /// Needs a live entity and a non-null config. A known modifier id gets its stored value and
        /// duration replaced. A new id is added and registered with the satisfaction submodule. An
        /// optional duration overrides the config duration.
        /// </summary>
        public void SatSatisfactionModifyer(SatisfactionModifyerConfig modifyer, float value = 0,
            float? overwrideDuration = null)
        {
            if (Module<CharacterModule>.Instance.GetCharacterEntity(Id) == null)
            {
                return;
            }

            if (modifyer == null)
            {
                return;
            }

            if (satisfactionModifyer == null)
            {
                satisfactionModifyer = new Dictionary<long, (float value, float duration)>();
            }

            var duration = modifyer.duration;
            if (overwrideDuration.HasValue)
            {
                duration = overwrideDuration.Value;
            }

            if (satisfactionModifyer.TryGetValue(modifyer.Id, out var tuple))
            {
                satisfactionModifyer[modifyer.Id] = (value, duration);
                if (modifyer.Instantaneous)
                {
                    // For an existing instantaneous modifier only the raw difference is applied.
                    // For example, a stored 10 replaced by 15 adds 5 to Satisfaction, while a new
                    // entry applies GetmModifyValue(value) instead.
                    var deta = value - tuple.value;
                    Satisfaction += deta;
                }
            }
            else
            {
                satisfactionModifyer.Add(modifyer.Id, (value, duration));
                Module<CharacterModule>.Instance.SatisfactionSubModule.RegisterSatisfactionModifyer(
                    modifyer.Id, Module<CharacterModule>.Instance.GetCharacterEntity(Id));
                if (modifyer.Instantaneous)
                {
                    var valueF = modifyer.GetmModifyValue(value);
                    Satisfaction += valueF;
                }
            }

            OnSatisfactionChanged?.Invoke();
        }

        /// <summary>
        /// Unlike SatSatisfactionModifyer, this accumulates into an existing entry and resets its
        /// duration to the config duration. Only a new entry registers with the submodule and
        /// applies an instantaneous change.
        /// </summary>
        public void AddSatisfactionModifyer(SatisfactionModifyerConfig modifyer, float value = 0)
        {
            if (modifyer == null)
            {
                return;
            }

            if (!Module<CharacterModule>.Instance.IsValidCharacter(Id))
            {
                return;
            }

            if (satisfactionModifyer == null)
            {
                satisfactionModifyer = new Dictionary<long, (float value, float duration)>();
            }

            if (satisfactionModifyer.TryGetValue(modifyer.Id, out var tuple))
            {
                satisfactionModifyer[modifyer.Id] = (tuple.value + value, modifyer.duration);
            }
            else
            {
                satisfactionModifyer.Add(modifyer.Id, (value, modifyer.duration));
                Module<CharacterModule>.Instance.SatisfactionSubModule.RegisterSatisfactionModifyer(
                    modifyer.Id, Module<CharacterModule>.Instance.GetCharacterEntity(Id));
                if (modifyer.Instantaneous)
                {
                    var valueF = modifyer.GetmModifyValue(value);
                    Satisfaction += valueF;
                }
            }

            OnSatisfactionChanged?.Invoke();
        }


        /// <summary>
        /// Maps a modifier config id to its current value and remaining duration.
        /// </summary>
        public Dictionary<long, (float value, float duration)> satisfactionModifyer = new();

        /// <summary>
        /// Works only for valid characters and ids that are actually stored. The removal is then
        /// mirrored by unregistering from the satisfaction submodule for the given entity.
        /// </summary>
        public void RemoveSatisfactionModifyer(CharacterEntity characterEntity, SatisfactionModifyerConfig modifyer)
        {
            if (modifyer == null)
            {
                return;
            }

            if (!Module<CharacterModule>.Instance.IsValidCharacter(Id))
            {
                return;
            }

            if (!satisfactionModifyer.Remove(modifyer.Id))
            {
                return;
            }

            Module<CharacterModule>.Instance.SatisfactionSubModule.UnregisterSatisfactionModifyer(modifyer.Id,
                characterEntity);
            OnSatisfactionChanged?.Invoke();
        }

        public void RemoveSatisfactionModifyer(CharacterEntity characterEntity, long id)
        {
            if (!Module<CharacterModule>.Instance.IsValidCharacter(Id))
            {
                return;
            }

            if (!satisfactionModifyer.Remove(id))
            {
                return;
            }

            Module<CharacterModule>.Instance.SatisfactionSubModule.UnregisterSatisfactionModifyer(id, characterEntity);
            OnSatisfactionChanged?.Invoke();
        }

        public Action OnSatisfactionChanged;

        /// <summary>
        /// Existing and banned types are skipped. During an update pass the property created by the
        /// module is not stored.
        /// </summary>
        public void AddCharacterCustomProperty(CharacterCustomPropertyType propertyType)
        {
            var propertyTypeInt = (int)propertyType;
            if (characterCustomProperties.ContainsKey(propertyTypeInt))
            {
                return;
            }

            if (BanPropertyTypes.Contains(propertyTypeInt))
            {
                return;
            }

            var cp = Module<CharacterPropertyModule>.Instance.CreateProperty(propertyType);
            if (inPropertyUpdate)
            {
                return;
            }

            characterCustomProperties[propertyTypeInt] = cp;
            OnCustomPropertyChanged?.Invoke();
        }

        /// <summary>
        /// Same rules as the enum overload, but stores the given instance. The key comes from the
        /// instance's own PropertyType.
        /// </summary>
        public void AddCharacterCustomProperty(ICharacterCustomProperty characterCustomProperty)
        {
            if (characterCustomProperties == null)
            {
                return;
            }

            var propertyTypeInt = (int)characterCustomProperty.PropertyType;
            if (characterCustomProperties.ContainsKey(propertyTypeInt))
            {
                return;
            }

            if (BanPropertyTypes.Contains(propertyTypeInt))
            {
                return;
            }

            if (inPropertyUpdate)
            {
                return;
            }

            characterCustomProperties[propertyTypeInt] = characterCustomProperty;
            OnCustomPropertyChanged?.Invoke();
        }

        /// <summary>
        /// During an update pass the property is only marked for destruction and removed once the
        /// pass ends. Kept types have the mark cleared instead of being removed. Otherwise the
        /// property is removed and shut down.
        /// </summary>
        public void RemoveCharacterCustomProperty(CharacterCustomPropertyType propertyType)
        {
            var propertyTypeInt = (int)propertyType;

            if (inPropertyUpdate)
            {
                if (characterCustomProperties.TryGetValue(propertyTypeInt, out var property))
                {
                    property.isDestroy = true;
                }
                return;
            }

            if (KeepPropertyTypes.Contains(propertyTypeInt))
            {
                if (characterCustomProperties.TryGetValue(propertyTypeInt, out var property))
                {
                    property.isDestroy = false;
                }
                return;
            }

            if (characterCustomProperties.Remove(propertyTypeInt, out var cp))
            {
                cp.Shutdown();
                OnCustomPropertyChanged?.Invoke();
            }
        }

        public void RemoveCharacterCustomProperty(int type)
        {
            if (inPropertyUpdate)
            {
                if (characterCustomProperties.TryGetValue(type, out var property))
                {
                    property.isDestroy = true;
                }
                return;
            }

            if (KeepPropertyTypes.Contains(type))
            {
                if (characterCustomProperties.TryGetValue(type, out var property))
                {
                    property.isDestroy = false;
                }
                return;
            }

            if (characterCustomProperties.Remove(type, out var cp))
            {
                cp.Shutdown();
                OnCustomPropertyChanged?.Invoke();
            }
        }

        public bool HaveProperty(CharacterCustomPropertyType propertyType)
        {
            return characterCustomProperties.ContainsKey((int)propertyType);
        }

        public bool HaveProperty(int propertyType)
        {
            return characterCustomProperties.ContainsKey(propertyType);
        }

        /// <summary>
        /// The stored property is cast to T, so a type mismatch throws InvalidCastException rather
        /// than returning false.
        /// </summary>
        public bool TryGetCharacterCustomProperty<T>(CharacterCustomPropertyType propertyType,
            out T characterCustomProperty) where T : ICharacterCustomProperty
        {
            if (characterCustomProperties.TryGetValue((int)propertyType, out var icharacterCustomProperty))
            {
                characterCustomProperty = (T)icharacterCustomProperty;
                return true;
            }

            characterCustomProperty = default;
            return false;
        }

        public void CharacterCustomPropertyOnDayStart()
        {
            foreach (var (_, property) in characterCustomProperties)
            {
                property.DayStart();
            }
        }

        public void CharacterCustomPropertyOnDayEnd()
        {
            foreach (var (_, property) in characterCustomProperties)
            {
                property.DayEnd();
            }
        }

        /// <summary>
        /// Sets the update flag so that changes requested by properties during Update become
        /// isDestroy marks. Marked ids are collected in a pooled list and removed once the flag is
        /// cleared.
        /// </summary>
        public void UpdateCharacterCustomProperty(float deltaTime)
        {
            inPropertyUpdate = true;
            List<int> destryList = null;

            try
            {
                foreach (var (id, customProperty) in characterCustomProperties)
                {
                    customProperty.Update(deltaTime);
                    if (customProperty.isDestroy)
                    {
                        destryList ??= CollectionPool.GetCollection<List<int>>();
                        destryList.Add(id);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is logged and ends the loop early; the properties not yet visited
                // are skipped for this pass.
                Debug.LogException(e);
            }

            // The flag must be cleared before the removals below, otherwise
            // RemoveCharacterCustomProperty would only re-mark the properties instead of removing
            // them.
            inPropertyUpdate = false;
            if (destryList == null)
            {
                return;
            }

            // Each removal goes through RemoveCharacterCustomProperty, so a kept type has its mark
            // cleared and stays in the dictionary.
            for (int i = 0; i < destryList.Count; i++)
            {
                RemoveCharacterCustomProperty(destryList[i]);
            }

            CollectionPool.Recycle(destryList);
            OnCustomPropertyChanged?.Invoke();
        }

        #endregion

        #region 扩展属性

        private readonly ExtendedProperty extendedProperty;

        public ExtendedProperty ExtendedProperty => extendedProperty;

        /// <summary>
        /// Stores any id. Ids strictly between 0 and 999 are also applied as internal types. For
        /// example, id 3 is stored and applied, while id 1000 is only stored.
        /// </summary>
        public void SetExtendedProperty(Int64 id, float value)
        {
            extendedProperty[id] = value;
            if (id is > 0 and < 999)
            {
                ApplyInternalExtendedProperty((InternalExtendedPropertyType)(Int32)id, value);
            }
        }

        /// <param name="type">只使用内部扩展属性</param>
        public void SetExtendedProperty(InternalExtendedPropertyType type, float value)
        {
            extendedProperty[type] = value;
            ApplyInternalExtendedProperty(type, value);
        }

        /// <summary>
        /// Saves without Items leave the current extended values in place. Loaded values are
        /// re-applied to appearance and tags.
        /// </summary>
        public void LoadExtendedProperty(in ExtendedProperty_PO po)
        {
            if (po.Items == null)
            {
                // 不兼容旧存档
                return;
            }

            extendedProperty.Load(po);
            ApplyAllInternalExtendedProperty();
        }

        [Obsolete("Use LoadExtendedProperty")]
        public void LoadOtherProperty(in OtherProperty_PO po)
        {
            if (po.values == null)
            {
                return;
            }

            // Copies entries from index 1 onward, so index 0 of the old array is never read.
            for (var i = 1; i < po.values.Length; i++)
            {
                extendedProperty[i] = po.values[i];
            }

            ApplyAllInternalExtendedProperty();
        }

        /// <summary>
        /// Characters with the cat job are skipped entirely. The Undefined and Max enum values are
        /// passed over as non-properties.
        /// </summary>
        public void ApplyAllInternalExtendedProperty()
        {
            if (Job?.JobType == CharacterJobType.cat)
            {
                return;
            }

            foreach (InternalExtendedPropertyType property in Enum.GetValues(typeof(InternalExtendedPropertyType)))
            {
                switch (property)
                {
                    case InternalExtendedPropertyType.Undefined:
                    case InternalExtendedPropertyType.Max:
                        break;
                    default:
                        ApplyInternalExtendedProperty(property, extendedProperty[property]);
                        break;
                }
            }
        }

        /// <summary>
        /// Values outside the definition's inclusive range, and types without a definition, are
        /// ignored. The extended value itself stays stored either way.
        /// </summary>
        public void ApplyInternalExtendedProperty(InternalExtendedPropertyType type, float value)
        {
            var id = (long)type;
            var config = Module<CharacterModule>.Instance.InternalExtendedPropertyConfig;
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(id,
                    out IExtendedPropertyDefinition definition))
            {
                return;
            }

            if (!value.IsWithinIncluded(definition.Range.x, definition.Range.y))
            {
                return;
            }

            switch (type)
            {
                case InternalExtendedPropertyType.Height:
                {
                    var shortTagId = config.shortTag;
                    var tallTagId = config.tallTag;
                    var appearance = Appearance;
                    appearance.Physique = Mathf.Clamp01(config.heightModelMap.Evaluate(value));
                    Appearance = appearance;
                    // Compares height with the age curve. For example, with a tagThreshold of 5,
                    // an expected 150 and a value of 140, the difference of -10 is below -5, which
                    // swaps the tall tag for the short tag. A difference within ±5 removes both
                    // tags.
                    var deltaHeight = value - config.heightAgeCurve.Evaluate(Age);
                    if (deltaHeight < -config.tagThreshold)
                    {
                        RemoveTag(tallTagId);
                        AddTag(shortTagId);
                    }
                    else if (deltaHeight > config.tagThreshold)
                    {
                        RemoveTag(shortTagId);
                        AddTag(tallTagId);
                    }
                    else
                    {
                        RemoveTag(shortTagId);
                        RemoveTag(tallTagId);
                    }
                }
                    break;
                case InternalExtendedPropertyType.Weight:
                {
                    var thinTagId = config.thinTag;
                    var fatTagId = config.fatTag;
                    var appearance = Appearance;
                    // fat is capped just below 1. Values outside normalWeightRange toggle the thin
                    // or fat tag, and values inside the range remove both.
                    appearance.fat = Mathf.Min(0.999f, value);
                    Appearance = appearance;
                    if (value < config.normalWeightRange.x)
                    {
                        RemoveTag(fatTagId);
                        AddTag(thinTagId);
                    }
                    else if (value > config.normalWeightRange.y)
                    {
                        RemoveTag(thinTagId);
                        AddTag(fatTagId);
                    }
                    else
                    {
                        RemoveTag(thinTagId);
                        RemoveTag(fatTagId);
                    }
                }
                    break;
                case InternalExtendedPropertyType.Muscle:
                {
                    // For staff the muscle value changes neither appearance nor tags.
                    if (Job is Staff)
                    {
                        return;
                    }

                    var appearance = Appearance;

                    // Maps the value onto muscleModelRange and floors it. For example, range
                    // (0,10) with value 0.55 gives Lerp 5.5 and Stature 5; Lerp clamps the value
                    // to 0..1.
                    appearance.Stature = Mathf.FloorToInt(Mathf.Lerp(config.muscleModelRange.x,
                        config.muscleModelRange.y, value));
                    Appearance = appearance;
                    var strongTagId = config.strongTag;

                    if (value >= config.strongThreashold)
                    {
                        AddTag(strongTagId);
                    }
                    else
                    {
                        RemoveTag(strongTagId);
                    }
                }
                    break;
                // Only students copy this value into their managing ability.
                case InternalExtendedPropertyType.Management:
                {
                    if (Job is Student student)
                    {
                        student.ManagingAbility.RawValue = value;
                    }

                    break;
                }
                case InternalExtendedPropertyType.Attractive:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The delta is stored even when the new total falls outside the definition range. In that
        /// case only the apply step is skipped.
        /// </summary>
        public void ModifyInternalExtendedProperty(InternalExtendedPropertyType type, float delta)
        {
            extendedProperty[type] += delta;
            ApplyInternalExtendedProperty(type, extendedProperty[type]);
        }

        public void CalculateInternalExtendedPropertyFromAppearence()
        {
            var config = Module<CharacterModule>.Instance.InternalExtendedPropertyConfig;
            // Searches whole heights from 0 to 250 inclusive and stores the first whose mapped
            // model value exceeds the current Physique. If none exceeds it, Height keeps its
            // previous value.
            for (int i = 0; i <= 250; i++)
            {
                if (config.heightModelMap.Evaluate(i) > Appearance.Physique)
                {
                    extendedProperty[InternalExtendedPropertyType.Height] = i;
                    break;
                }
            }

            extendedProperty[InternalExtendedPropertyType.Weight] = Appearance.fat;
        }

        #endregion
    }
}
