/*
 * A group of students from one student source in a trade. Only the school's own students get a
 * value or a deal. The value sums, per student, a star factor from the major's difficulty times a
 * level factor, then applies interestingness and divides by the panel multipliers. Dealing removes
 * each student character and adds their number to the partner's student count.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TradableStudent : Tradable
    {
        public override string getName => scource.config.siteNameI18n.GetText();
        public override Sprite getIcon => scource.config.characterPost;
        public override int getCount => students.Count;
        /// <summary>
        /// Sorted by the target major's difficulty within the student group.
        /// </summary>
        public override int subOrder => scource.targetMajor.difficulty;
        public override BlockUIType uiType => BlockUIType.cell;
        public override BlockGroupType groupType => BlockGroupType.student;


        public StudentSourceInstance scource;
        public HashSet<CharacterEntity> students;
        public float RelationNeed;

        public TradableStudent(bool self, FriendlySchoolInstance target) : base(self, target)
        {
            // The set is created here so getCount and the loops work on an empty group.
            students = new HashSet<CharacterEntity>();
        }

        public override void CalculateTradable()
        {
            tradable = target.config.Relation > panel.config.studentTradableRelation;
            RelationNeed = panel.config.studentTradableRelation;
        }

        public override void CalculateValue()
        {
            if (scource == null)
            {
                return;
            }

            if (self)
            {
                // The star factor depends only on the source, so it is evaluated once outside the
                // loop. A factor of 2 with level factors 1.0 and 1.5 gives 5 before
                // interestingness.
                float starMul = panel.config.StudentStarMulCurve.Evaluate(scource.targetMajor.difficulty);
                Value = 0;
                foreach (var item in students)
                {
                    // Each character in students is expected to have a Student job; the cast
                    // throws otherwise.
                    Student student = ((Student)item.Job);
                    Value += starMul * panel.config.StudentLevelMulCurve.Evaluate(student.Level);
                }
                InterestingnessConfig interestingness = scource.config.Interestingness * target.config.InterestingnessConfig;
                Value *= interestingness.total;
                Value /= panel.SchoolRelationMul;
                Value /= panel.SchoolScoreGapMul;
            }
        }

        public override void Deal()
        {
            if (self)
            {
                foreach (var item in students)
                {
                    Module<CharacterModule>.Instance.RemoveCharacterInstance(item);
                }
                // getCount counts the set, which the loop above doesn't change, so the partner
                // gains exactly the number of removed characters.
                target.studentCount += getCount;
            }
        }
    }
}
