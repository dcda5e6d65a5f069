/*
 * Creates either a teacher or an other-staff character, registers it with the character module,
 * and places it visibly at the invoke position with an attendance login in every case. Each class
 * first settles a race config, taken from its own field or drawn at random from the recruit
 * sub-module's data. It then hands sex and that config to the character generator. As in the
 * student effect, a configured male suit replaces the outfit of male characters and the female
 * suit that of any other sex. Neither class reads the range argument.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using System;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
namespace Zennerix.MissionSystem
{
    public class GenTeacherCharacter : PositionEventEffect
    {
        public Sex? sex;
        /// <summary>
        /// Passed as is, possibly null, to GenerateTeacherV2 together with sex.
        /// </summary>
        public CategoryType? categoryType;

        public CharacterPartGroup maleSuit;
        public CharacterPartGroup FemaleSuit;

        public TeacherRaceConfig Config;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(Vector3 position, float range)
        {
            UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % int.MaxValue));
            if (Config == null)
            {
                // The randomly drawn race is written back into Config, so every later Invoke on
                // this same effect instance reuses it instead of drawing again.
                Config = ProbabilityTool.GetRandomOne(Module<CharacterModule>.Instance.teacherRecruitSubModule.currentGenerationLevel.races);
            }
            var character = Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateTeacherV2(sex, categoryType, Config);
            var entity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            entity.WakeUp();
            // Unlike the student effect, a teacher always goes out, becomes visible, is moved to
            // the position and logs in.
            entity.IsGoOut = true;
            entity.SetVisable(true);
            entity.SetPosition(position);
            Module<CharacterModule>.Instance.AttendanceLogin(entity);

            //男生衣服
            if (maleSuit != null)
            {
                if (character.Sex == Sex.male)
                {
                    var appearance = character.Appearance;
                    AppearanceUtil.SetSuit(ref appearance, maleSuit);
                    character.Appearance = appearance;
                }
            }

            ////女生衣服
            if (FemaleSuit != null)
            {
                if (character.Sex != Sex.male)
                {
                    var appearance = character.Appearance;
                    AppearanceUtil.SetSuit(ref appearance, FemaleSuit);
                    character.Appearance = appearance;
                }
            }
        }
    }

    public class GenOtherStaffCharacter : PositionEventEffect
    {
        public Sex? sex;

        //男生衣服
        public CharacterPartGroup maleSuit;
        //女生衣服
        public CharacterPartGroup FemaleSuit;

        [NonSerialized]
        public CharacterEntity temp = null;

        /// <summary>
        /// Candidate races for this effect; when null or empty, Invoke falls back to the recruit
        /// config's first generation level.
        /// </summary>
        public OtherStaffRaceConfig[] races;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(Vector3 position, float range)
        {
            UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % int.MaxValue));
            OtherStaffRaceConfig otherStaffRaceConfig = null;
            if (races.IsNullOrEmpty())
            {
                // This fallback is drawn fresh on each call and not stored, unlike
                // GenTeacherCharacter's Config; it indexes generationLevels[0], so that array
                // needs at least one entry.
                otherStaffRaceConfig = ProbabilityTool.GetRandomOne(Module<CharacterModule>.Instance.teacherRecruitSubModule.config.otherStaffRecruitConfig
                    .generationLevels[0].races);
            }
            else
            {
				// Picks one entry from races through the Random extension rather than through
				// ProbabilityTool.
				otherStaffRaceConfig = races.Random();
            }
            var character = Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateOtherStaff(sex, otherStaffRaceConfig);
            var entity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            entity.WakeUp();
            entity.IsGoOut = true;
            entity.SetVisable(true);
            entity.SetPosition(position);
            Module<CharacterModule>.Instance.AttendanceLogin(entity);

            // Holds the most recently created entity; the field is not serialized.
            temp = entity;

            //男生衣服
            if (maleSuit != null)
            {
                if (character.Sex == Sex.male)
                {
                    var appearance = character.Appearance;
                    AppearanceUtil.SetSuit(ref appearance, maleSuit);
                    character.Appearance = appearance;
                }
            }

            //女生衣服
            if (FemaleSuit != null)
            {
                if (character.Sex != Sex.male)
                {
                    var appearance = character.Appearance;
                    AppearanceUtil.SetSuit(ref appearance, FemaleSuit);
                    character.Appearance = appearance;
                }
            }
        }
    }
}
