/*
 * Creates one student of a chosen sex and grade from the local student source and registers it as
 * a character. It can also bring the student straight into the scene at the given position. After
 * creation the student's outfit can be replaced: the male suit goes to male students and the
 * female suit to every other sex. The range argument is not read.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using System;
using UnityEngine;
using FrameworkNs;
namespace Zennerix.MissionSystem
{
    public class GenStudentCharacter : PositionEventEffect
    {
        public Sex? sex;

        //想要生成的年级 0-5: 2-1到行政班
        //总生成要减1
        public int grade;

        //男生衣服
        public CharacterPartGroup maleSuit;
        //女生衣服
        public CharacterPartGroup FemaleSuit;

        public CommutingType commutingType = CommutingType.Unset;

        /// <summary>
        /// When true, the new student goes out, is made visible at the invoke position and is
        /// logged in for attendance; otherwise it is only created and woken.
        /// </summary>
        public bool attendanceLogin = false;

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

        [NonSerialized]
        public CharacterEntity temp = null;

        public override void Invoke(Vector3 position, float range)
        {
            // Reseeds UnityEngine.Random from the clock ticks, folded into the int range by the
            // modulo, so each invocation starts from a time-based seed.
            UnityEngine.Random.InitState((int)(DateTime.Now.Ticks % int.MaxValue));
            var character = Module<StudentSourcesModule>.Instance.localStudentSource.GenerateOneStudent(sex, grade);
            var entity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            entity.CharacterInfo.SetCommutingType(commutingType);
            entity.WakeUp();
            //有魂上线
            if (attendanceLogin)
            {
                entity.IsGoOut = true;
                entity.SetVisable(true);
                entity.SetPosition(position);
                Module<CharacterModule>.Instance.AttendanceLogin(entity);
            }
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

            ////女生衣服
            if (FemaleSuit != null)
            {
                // Any sex other than male, not only female, receives FemaleSuit.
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
