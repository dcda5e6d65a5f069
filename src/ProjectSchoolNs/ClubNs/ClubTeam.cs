/*
 * Keeps one team's fixed-size roster of students on a club court and keeps it consistent with each
 * student's club member state. Membership is checked against either the member's strategy court or
 * its club widget. The team score is the sum of the members' scoreFloat values multiplied by the
 * module's strategy proficiency factor. The roster is saved and loaded as character IDs through
 * TeamPO. ValidateMembers does nothing until SetClub has supplied a widget, so rosters restored by
 * LoadPO are reconciled only once SetClub is called.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.ClubNs;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubTeam
    {
        public readonly IClubCourt court;

        private ClubWidget clubWidget;

        public Student[] students;

        /// <summary>
        /// Only the court's first team uses the court's own strategy runtime. Every other team uses
        /// the club's default one.
        /// </summary>
        public IClubStrategyCategoryRuntime StrategyCategoryRuntime
        {
            get
            {
                if (this == court.Teams[0])
                {
                    return court.StrategyCategoryRuntime;
                }
                return court.Club.DefaultStrategyCategoryRuntime;
            }
        }

        public event Action onMemberChange;
        public ClubTeam(IClubCourt court)
        {
            this.court = court;
        }

        /// <summary>
        /// Validates against the widget rather than the court, which drops students whose member
        /// belongs to a different club widget. It then binds each remaining member to this court.
        /// </summary>
        public void SetClub(ClubWidget clubWidget)
        {
            this.clubWidget = clubWidget;
            ValidateMembers(false);
            for (int i = 0; i < students.Length; i++)
            {
                var member = students[i]?.clubMember;
                member?.SetStrategyCourt(court);
            }
        }

        public void SetMember(ClubMember member, int index)
        {
            students[index] = member.Student;
            member.SetStrategyCourt(court);

            onMemberChange?.Invoke();
        }

        /// <summary>
        /// This clears the occupant's strategy position but does not raise onMemberChange, unlike
        /// SetMember.
        /// </summary>
        public void RemoveMember(int index)
        {
            if (students != null && students[index] != null)
            {
                students[index]?.clubMember?.ClearStrategyPos();
                students[index] = null;
            }
        }

        public void ValidateMembers(bool checkCourt = true)
        {
            if(clubWidget == null)
            {
                return;
            }
            // A size mismatch replaces the array, which discards every current entry. For example,
            // a loaded roster of 4 on a court configured for 5 comes back as 5 empty slots.
            if (students?.Length != court.Config.ClubMemberCount)
            {
                students = new Student[court.Config.ClubMemberCount];
            }
            // During a match or while loading, the roster is kept as it is, apart from any resize
            // above.
            if (court.IsMatch)
            {
                return;
            }
            if (Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                return;
            }
            for (int i = 0; i < students.Length; i++)
            {
                // With checkCourt, a slot survives only if its member's strategy court is this
                // court. Otherwise it survives only if the member's widget matches. Empty slots
                // stay null either way.
                if (checkCourt)
                {
                    if (students[i]?.clubMember?.StrategyCourt != court)
                    {
                        students[i] = null;
                    }
                }
                else
                {
                    if (students[i]?.clubMember?.ClubWidget != clubWidget)
                    {
                        students[i] = null;
                    }
                }
            }
            onMemberChange?.Invoke();
        }

        public int GetScore()
        {
            // The cast truncates toward zero, while GetScoreV2 keeps the fractional score.
            return (int)(GetBaseScoreV2() * Module<ClubModule>.Instance.GetStrategyPowerProficiencyFactor(StrategyCategoryRuntime));
        }

        public float GetScoreV2()
        {
            return GetBaseScoreV2() * Module<ClubModule>.Instance.GetStrategyPowerProficiencyFactor(StrategyCategoryRuntime);
        }

        public float GetBaseScoreV2()
        {
            // Validating first stops members who have moved to another court from counting. Empty
            // slots add 0.
            ValidateMembers(true);
            if (students == null)
            {
                return 0;
            }
            float totalScore = 0f;
            foreach (var item in students)
            {
                totalScore += item?.clubMember?.scoreFloat ?? 0;
            }

            return totalScore;
        }

        public void SavePO(TeamPO po)
        {
            ValidateMembers(true);
            po.studentIDs = new long[students.Length];
            for (int i = 0; i < students.Length; i++)
            {
                // Empty slots are saved as ID 0. On load, any slot whose ID does not resolve to a
                // character entity is left null.
                po.studentIDs[i] = students[i]?.CharacterEntity.Id ?? 0;
            }
        }

        public void LoadPO(TeamPO po)
        {
            // Loading takes the saved array length as is and does no court or widget checks. Those
            // checks happen on the next ValidateMembers.
            students = new Student[po.studentIDs.Length];
            for (int i = 0; i < po.studentIDs.Length; i++)
            {
                if (Module<CharacterModule>.Instance.TryGetCharacterEntity(po.studentIDs[i], out var entity))
                {
                    students[i] = entity.Job as Student;
                }
            }
        }
    }

    [Serializable]
    public class TeamPO
    {
        public long[] studentIDs;
    }
}
