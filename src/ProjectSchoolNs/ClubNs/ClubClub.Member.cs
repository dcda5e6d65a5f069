/*
 * ClubMember ties a student to one club widget, reading that student's per-club data when it is
 * built. It tracks where the member trains: a furniture slot, a strategy court or a match court.
 * The job index comes from the member's position on the current court, and the score is derived
 * from that job's conditional power additions. The recommend level is the highest entry whose
 * point requirement the member meets.
 */
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using static ProjectSchoolNs.ClubNs.StudentClubData;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubMember
    {
        [HideInInspector] public readonly Student Student;
        [HideInInspector] public readonly ClubWidget ClubWidget;
        public readonly StudentClubData data;

        public int freeTrainDay;
        public float todayFreeTrainValue;
        public float clubJobPowerAdd;

        /// <summary>
        /// Recomputed from the club config and the character's info on every read.
        /// </summary>
        public float talent => ClubWidget.Club.ClubConfig.CalculateTalent(Student.CharacterEntity.CharacterInfo);
        public ClubAbilityPlus ability => data.ability;

        public InteractiveSlot slot { get; private set; }
        public IClubCourt StrategyCourt { get; private set; }
        public IClubCourt MatchCourt { get; private set; }
        /// <summary>
        /// While a match court is set it hides the strategy court.
        /// </summary>
        public IClubCourt CurrentCourt => MatchCourt ?? StrategyCourt;

        public int JobIndex
        {
            get
            {
                if (CurrentCourt == null) return ClubWidget.Club.ClubConfig.defaultJobIndex;
                // Only the first team's students are searched, so a member not found there gets
                // the default job.
                int i = System.Array.IndexOf(CurrentCourt.Teams[0].students, Student);
                if (i < 0) return ClubWidget.Club.ClubConfig.defaultJobIndex;
                // A student's array index is used as their index into the strategy's Positions.
                return CurrentCourt.StrategyCategoryRuntime.GetStrategyRuntime().Positions[i].jobIndex;
            }
        }

        public int score => (int)CalculateAbilityScoreOnJobV3(JobIndex, ability.power);
        public float scoreFloat => CalculateAbilityScoreOnJobV3(JobIndex, ability.power);
        public MemberJobDefinition job => ClubWidget.Club.ClubConfig.jobDefinitions.GetValueSafe(JobIndex);
        public float lowestScoreFloat => CalculateAbilityScoreOnJobV3(-1, ability.power);
        public bool hasFurnitureTrainSlot => slot;
        public bool HasStrategyPos => StrategyCourt != null;
        public bool hasTrainPos => hasFurnitureTrainSlot || HasStrategyPos;

        public ClubMember(Student student, ClubWidget clubWidget)
        {
            this.Student = student;
            ClubWidget = clubWidget;
            this.data = student.GetClubData(ClubWidget.Club);
        }

        /// <summary>
        /// Clears the strategy court but leaves any match court in place.
        /// </summary>
        public void SetTrainingSlot(InteractiveSlot slot)
        {
            StrategyCourt = null;
            this.slot = slot;
        }

        /// <summary>
        /// Clears the furniture slot. A match court goes to MatchCourt, and any other court
        /// replaces StrategyCourt.
        /// </summary>
        public void SetStrategyCourt(IClubCourt court)
        {
            this.slot = null;
            if (court.IsMatch)
            {
                MatchCourt = court;
            }
            else StrategyCourt = court;
        }

        /// <summary>
        /// Clears only one court per call, the match court first, so a member holding both needs
        /// two calls to drop the strategy court.
        /// </summary>
        public void ClearStrategyPos()
        {
            if (MatchCourt != null)
            {
                MatchCourt = null;
            }
            else StrategyCourt = null;
        }

        /// <summary>
        /// Every matching PAC addition is summed, and a non-zero bonus is at least 1. For example,
        /// a score of 100 with additions 0.05 and 0.1 gives 100 + 15 = 115, while a score of 3 with
        /// 0.1 gives 3 + 1 = 4. The call also overwrites clubJobPowerAdd, so the last score read,
        /// lowestScoreFloat included, decides that field.
        /// </summary>
        public float CalculateAbilityScoreOnJobV3(int jobIndex, float score)
        {
            var defs = ClubWidget.Club.ClubConfig.jobDefinitions;
            // Out-of-range indexes, such as the -1 that lowestScoreFloat passes, fall back to the
            // default job.
            if (jobIndex < 0 || jobIndex >= defs.Length)
                jobIndex = ClubWidget.Club.ClubConfig.defaultJobIndex;
            clubJobPowerAdd = 0;
            if (Student != null)
            {
                foreach (var pac in defs[jobIndex].PAC)
                {
                    if (pac.CheckCondition(Student.CharacterEntity.CharacterInfo))
                    {
                        clubJobPowerAdd += pac.Addition;
                    }
                }
            }
            var calc = clubJobPowerAdd == 0 ? 0 : Mathf.Max(1, score * clubJobPowerAdd);
            return Mathf.Floor(score + calc);
        }

        public bool TryGetRecommendSchool(out ClubRecommendSchool school, out int level)
        {
            // Scanning from the end returns the highest index that qualifies. With pointNeeded
            // values 10, 30 and 60 and a recommendPoint of 40, i is 1 and the level is 2.
            for (int i = ClubWidget.Club.ClubConfig.recommendSchools.Length - 1; i >= 0; i--)
            {
                var recommendSchool = ClubWidget.Club.ClubConfig.recommendSchools[i];
                if (recommendSchool.pointNeeded <= ability.recommendPoint)
                {
                    level = i + 1;
                    school = recommendSchool;
                    return true;
                }
            }
            level = 0;
            school = null;
            return false;
        }

        public void AddRecommendPoint(float value)
        {
            ability.recommendPoint += value;
        }
    }
}
