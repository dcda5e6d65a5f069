/*
 * A specific teacher in a trade. The relation threshold comes from the teacher's own config when
 * that config overrides the panel's. The value is the config's trade value, scaled by the panel
 * multipliers when the partner offers the teacher. Deal acts only on the partner's teacher: the
 * teacher leaves the partner's list, and for staff professions a character is built from the
 * config and added to the character module. The icon comes from the config, or is generated once
 * and cached.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TradableTeacher : Tradable
    {
        public override string getName => teacher.CharacterConfig.CharacterNameI18n.GetText();
        public override Sprite getIcon => Icon;
        public override int getCount => 1;
        public override int subOrder => teacher.CharacterConfig.Age;
        public override BlockUIType uiType => BlockUIType.cell;
        public override BlockGroupType groupType => BlockGroupType.teacher;

        public SecificCharacterAsset teacher;
        public float RelationNeed;
        private Sprite icon;

        public TradableTeacher(bool self, FriendlySchoolInstance target) : base(self, target)
        {
        }

        public override void CalculateTradable()
        {
            // A per-teacher override takes precedence, and the comparison is strict like the other
            // tradables.
            if (teacher.CharacterConfig.overwrideTradableRelation)
            {
                tradable = target.config.Relation > teacher.CharacterConfig.TradableRelation;
                RelationNeed = teacher.CharacterConfig.TradableRelation;
            }
            else
            {
                tradable = target.config.Relation > panel.config.teacherTradableRelation;
                RelationNeed = panel.config.teacherTradableRelation;
            }
        }

        public override void CalculateValue()
        {
            if (teacher == null)
            {
                return;
            }
            if(self)
            {
                Value = teacher.CharacterConfig.TradeValue;
            }
            else
            {
                Value = teacher.CharacterConfig.TradeValue * panel.SchoolRelationMul*panel.SchoolScoreGapMul;
            }
        }

        public override void Deal()
        {
            if (!self)
            {
                // The teacher is removed from the partner even when the profession is not staff,
                // in which case no character is created.
                target.teachers.Remove(teacher);
                if (teacher.CharacterConfig.Profession is StaffConfigBase)
                {
                    Character t = Character.CreateCharacterFromConfig(teacher?.CharacterConfig);
                    // An id of 0 is treated as unassigned and replaced with a new unique long id.
                    if (t.Id == 0)
                    {
                        t.Id = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId();
                    }

                    // Staff jobs get their generated custom properties before the character is
                    // added.
                    if(t.Job is Staff staff)
                    {
                        CharacterGeneratorConfig.GenStaffCustomProperty(t);
                    }

                    // The character is added to the character module first, then woken.
                    Module<CharacterModule>.Instance.AddCharacterInstance(t).WakeUp(false);
                }
            }
        }

        public Sprite Icon
        {
            get 
            {
                // A configured icon always wins and is never stored in the cached field.
                if(teacher.CharacterConfig.Icon != null)
                {
                    return teacher.CharacterConfig.Icon;
                }
                // An icon is generated only in play mode, only while the cached field is empty,
                // and only when the generator exists. Otherwise the cached field, possibly null,
                // is returned.
                if (Application.isPlaying && icon == null && SingletonMonoBehaviour<CharacterIconGenerator>.Instance != null)
                {
                    Texture2D texture = SingletonMonoBehaviour<CharacterIconGenerator>.Instance.GenIcon(teacher.CharacterConfig.Appearance);
                    // The sprite covers a 128×128 region with a centred pivot. The texture and
                    // sprite are then registered with the character module's CharacterIconDAP when
                    // it exists.
                    icon = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
                    Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(texture);
                    Module<CharacterModule>.Instance?.CharacterIconDAP?.Register(icon);
                }
                return icon;

            }
            set
            {
                // Setting this replaces the cached icon, but a configured icon still takes
                // precedence in the getter.
                icon = value;
            }
        }
    }
}
