/*
 * Non-teaching staff profession driven by a race config. A null race falls back to the generator's
 * default race. The type, type definition, main ability, name, icons and backgrounds all derive
 * from Race. The type also selects the overhead mark, and setup makes sure the main ability
 * exists.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.WorldNs;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class OtherStaff : Staff
    {
        /// <summary>
        /// Five staff types in a fixed display order, listed here independently of the enum's own
        /// order.
        /// </summary>
        public static readonly OtherStaffType[] orderedStaffTypes = new OtherStaffType[] {
            OtherStaffType.chef,
            OtherStaffType.salesman,
            OtherStaffType.security,
            OtherStaffType.doctor,
            OtherStaffType.manager
        };

        private OtherStaffRaceConfig race;
        public OtherStaffRaceConfig Race
        {
            // Reading Race never returns null unless the default race is null too. Setting null
            // restores the fallback.
            get => race == null ? Module<CharacterModule>.Instance.CharacterGeneratorConfig.defaultOtherStaffRace : race;
            set => race = value;
        }

        public OtherStaffType otherStaffType => Race.type;

        public override StaffRaceConfig staffRace => Race;

        public override StaffRecruitSubModuleBase recruitSubModule => Module<CharacterModule>.Instance.otherStaffRecruitSubModule;

        public OtherStaffTypeDefinition typeDefinition => Race.typeDefinition;

        public StaffAbilityType mainAbilityType => typeDefinition.abilityType;

        public override StaffAbilityType defaultAbilityType => mainAbilityType;

        public override string JobName => typeDefinition.GetName();

        public override Property<float> ManagingAbility => GetOrCreateAbility(StaffAbilityType.ManagingAbility);

        public override UnityEngine.Sprite GetJobIcon(SpriteTable.Size size = SpriteTable.Size.small) => typeDefinition.GetIcon(size);
        public override UnityEngine.Sprite typeBG => typeDefinition.typeBG;
        public override UnityEngine.Sprite portraitBG => typeDefinition.portraitBG;

        public override CharacterJobType JobType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return CharacterJobType.otherStaff; }
        }

        /// <summary>
        /// Picks the icon key for the staff type. Types outside the five listed pass an empty key.
        /// The icon floats a quarter unit above the character.
        /// </summary>
        public override SceneIconElementGroup GetDefualtMark()
        {
            string iconNameKey;
            switch (otherStaffType)
            {
                case OtherStaffType.security:
                    iconNameKey = nameof(SustemIconIndex.securityMark);
                    break;
                case OtherStaffType.chef:
                    iconNameKey = nameof(SustemIconIndex.cookMark);
                    break;
                case OtherStaffType.salesman:
                    iconNameKey = nameof(SustemIconIndex.salemark);
                    break;
                case OtherStaffType.doctor:
                    iconNameKey = nameof(SustemIconIndex.medicalMark);
                    break;
                case OtherStaffType.manager:
                    iconNameKey = nameof(SustemIconIndex.manageMark);
                    break;
                default:
                    iconNameKey = "";
                    break;
            }

            return SceneIconElementGroup.CreateSingleIcon(iconNameKey, null, null, Vector3.up * 0.25f);
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // Ensures the main ability exists, so later reads of it have a value.
            GetOrCreateAbility(typeDefinition.abilityType);
        }

        public override bool IsCultivationRecommended(StaffAbilityType type)
        {
            // && binds tighter than ||. The main ability is always recommended, and
            // ManagingAbility is recommended for security staff as well.
            return type == mainAbilityType || type == StaffAbilityType.ManagingAbility && otherStaffType == OtherStaffType.security;
        }
    }
}
