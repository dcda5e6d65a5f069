/*
 * Loads and edits mod characters, moving between the JSON data (CharacterModData) and the runtime
 * CharacterConfig. ReadFromSerializeData turns the saved data into a config, loading the portrait
 * and building the profession. The nested Creator edits the saved data: it fills in defaults on
 * reset, gives new ids and unlock codes on clone, and writes the portrait and profession on save.
 * Each ProfessionModData subclass builds its runtime profession from the saved fields.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.CharacterSystem;
using FrameworkNs.Serializtion;
using FrameworkNs.UtilitiesNs;
using ModFrameworkNs.Publish;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UtilitiesNs;
using System.Linq;
using System.Reflection;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.MissionNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public sealed class CharacterModAsset : ModAssetBase<CharacterConfig, CharacterModData, ModAssetBasicMetadata>
    {
        public const string TypeString = "Character";
        public const string DataPathConst = "Character.json";
        public const string PortraitPathConst = "Portrait.png";
        public override string DataPath => DataPathConst;
        /// <summary>
        /// Maps saved fields onto a new CharacterConfig marked as a mod character; Sex is parsed
        /// ignoring case, so "MALE" gives male, and text that cannot be parsed also falls back to
        /// male.
        /// </summary>
        protected override CharacterConfig ReadFromSerializeData(CharacterModData serializeData)
        {
            var assetData = new CharacterConfig
            {
                UniqueId = serializeData.CharacterId,
                IsModCharacter = true,
                CharacterNameI18n = serializeData.Name,
                Sex = Enum.TryParse(serializeData.Sex, true, out Sex sex) ? sex : Sex.male,
                Appearance = serializeData.Appearance,
                BaseProperty = serializeData.BaseProperty,
                ExtendedProperties = serializeData.ExtendedProperties,
                FamilyCircumstancesType = serializeData.FamilyCircumstancesType,
                CommutingType = serializeData.CommutingType,
                Tags = serializeData.Tags?.ToArray()
            };
            // The icon file name comes from the member name, giving "Icon.png", loaded as a 128 by
            // 128 sprite.
            assetData.Icon = LoadFixedSizeSprite(nameof(assetData.Icon) + ".png", 128, 128);
            assetData.codeI18n = new I18nText(null, serializeData.UnlockConfig.Code);
            assetData.Profession = ProfessionModDataUtil.GetProfessionModData(this,serializeData);
    
            return assetData;
        }
        public sealed class Creator : ModAssetCreatorTSM<CharacterModAsset>
        {
            public override string AssetType => CharacterModAsset.TypeString;

            public string PortraitPath { get; set; }

            private ProfessionModData professionModData;
            public ProfessionModData ProfessionModData
            {
                get => professionModData;
                // Job is first set from the utility; known subtypes then overwrite it with a fixed
                // string. For any other subtype, the stored value is set to null, so the getter
                // returns null while Job keeps the utility's string.
                set
                {
                    if(professionModData == value) return;
                    professionModData = value;
                    SerializeData.Job = ProfessionModDataUtil.GetProfessionTypeString(professionModData);
                    switch (value)
                    {
                        case StudentModData _:
                            SerializeData.Job = "Student";
                            break;
                        case TeacherModData _:
                            SerializeData.Job = "Teacher";
                            break;
                        case StaffModData _:
                            SerializeData.Job = "Staff";
                            break;
                        default:
                            professionModData = null;
                            break;
                    }   
                }
            }
            /// <summary>
            /// 返回与T相同类型的职业信息对象
            /// </summary>
            public T GetProfession<T>() where T : ProfessionModData=>ProfessionModData as T;
            

            /// <summary>
            /// Fills in a fresh record with the default appearance and an unlock code like
            /// "Character" plus a seven-digit number from 1000000 to 9999999. A missing id (0) gets
            /// a new unique id. If no profession can be read, it falls back to a default Student.
            /// </summary>
            protected override void OnReset()
            {
                base.OnReset();
                if (SerializeData == null)
                {
                    SerializeData = new CharacterModData();
                    SerializeData.Appearance = ResourcesLoader.characterConfig.characterPartConfigV2.DefaultCharacterAppearance;
                    SerializeData.UnlockConfig.Code =
                        $"Character{new System.Random().Next(1000000, 10000000)}";
                }

                if (SerializeData.CharacterId == 0)
                {
                    SerializeData.CharacterId = Utilities.NewUniqueLongId();
                }

                PortraitPath = GetExistFileNameOrDefault(CharacterModAsset.PortraitPathConst);
                
                professionModData = ProfessionModDataUtil.GetProfessionModData(modAsset,SerializeData);
                if (professionModData == null)
                {
                    // 创建默认值
                    SerializeData.Job = "Student";
                    professionModData = ProfessionModDataUtil.CreateDefaultProfessionModData(SerializeData.Job);
                }
            }
            /// <summary>
            /// Copies the chosen portrait into the mod folder under Portrait.png and keeps the
            /// returned path, then writes the profession back into the saved data.
            /// </summary>
            protected override void OnSave()
            {
                base.OnSave();
                PortraitPath = CopyFileToLocal(PortraitPath, CharacterModAsset.PortraitPathConst);
                ProfessionModDataUtil.SetProfessionModData(modAsset,SerializeData,professionModData);
            }

            /// <summary>
            /// A clone gets its own id and unlock code, so it does not clash with the record it was
            /// copied from.
            /// </summary>
            protected override void OnClone()
            {
                if(SerializeData != null)
                {
                    SerializeData.CharacterId = Utilities.NewUniqueLongId();
                    SerializeData.UnlockConfig.Code =
                        $"Character{new System.Random().Next(1000000, 10000000)}";
                }
            }
        }
    }

    [Serializable]
    public class CharacterModData
    {
        public long CharacterId;
        public I18nText Name;
        public string Sex;

        [TagBuffNs.TagSelecter] public long[] Tags = System.Array.Empty<long>();

        public Appearance Appearance;

        public string Job;
        public BasePropertyConfig BaseProperty;
        public ExtendedPropertyItem_PO[] ExtendedProperties = System.Array.Empty<ExtendedPropertyItem_PO>();
        public CommutingType CommutingType;
        public FamilyCircumstancesType FamilyCircumstancesType;
        public CharacterUnlockConfig UnlockConfig;
    }

    [Serializable]
    public abstract class ProfessionModData : ProfessionConfig
    {
        protected ProfessionModData()
        {
        }
    }
    [Serializable]
    public class StudentModData : ProfessionModData
    {
        public override CharacterJobType JobType => CharacterJobType.student;

        public SecondPropertyStruct SecondProperty;
        public int Grade = 1;
        /// <summary>
        /// Grade sets the level, but never below 1: a Grade of 0 or less gives level 1.
        /// </summary>
        protected override CharacterProfession InternalCreateProfession()
        {
            return new Student()
            {
                Level = Mathf.Max(Grade,1)
            };
        }

    }

    [Serializable]
    public abstract class StaffBaseModData : ProfessionModData
    {
        public int Salary;
        public int Commission;
        public SerializableValueTuple<StaffAbilityType, float>[] Abilities;
        public long[] Certifications;
        /// <summary>
        /// Salary is scaled by the game preset's factor and cut to an int, for example 3001 times
        /// 1.25 gives 3751.25, stored as 3751; the expected salary starts equal to it. Each ability
        /// pair sets that ability's value, so a repeated type keeps the last value. Each
        /// certification id is unlocked with false passed.
        /// </summary>
        protected void InitJob(Staff staff)
        {
            staff.RawSalary = (int)(Salary * (float) Module<GameModeModule>.Instance.GameStartParameter.Preset.salaryFactor);
            staff.RawexpectSalary = staff.RawSalary;
            staff.Commission = Commission;
            if (Abilities != null)
            {
                foreach (var valueTuple in Abilities)
                {
                    staff.GetOrCreateAbility(valueTuple.Item1).RawValue = valueTuple.Item2;
                }
            }
            if (Certifications != null)
            {
                for (int i = 0; i < Certifications.Length; i++)
                {
                    var cid = Certifications[i];
                    staff.UnlockCertificate(cid,false);
                }
            }
        }
    }
    [Serializable]
    public class TeacherModData : StaffBaseModData
    {
        public override CharacterJobType JobType => CharacterJobType.teacher;
        public CategoryType CategoryType;
        public long RaceId;
        protected override CharacterProfession InternalCreateProfession()
        {
            var profession = new Teacher();
            InitJob(profession);
            profession.CategoryType = CategoryType;
            // An unknown RaceId gives the dictionary's default value instead of throwing.
            profession.Race = Module<CharacterModule>.Instance.TeacherSubModule.raceDict.GetValueOrDefault(RaceId);
            return profession;
        }


    }
    [Serializable]
    public class StaffModData : StaffBaseModData
    {

        public override CharacterJobType JobType => CharacterJobType.otherStaff;
        public long RaceId;
        protected override CharacterProfession InternalCreateProfession()
        {
            var profession = new OtherStaff();
            InitJob(profession);
            profession.Race = Module<CharacterModule>.Instance.OtherStaffSubModule.raceDict.GetValueOrDefault(RaceId);
            return profession;
        }
    }
}
