/*
 * A config asset built on Odin's SerializedScriptableObject, so its dictionaries are serialized.
 * It holds mission ids and rewards for the star character events and one back-to-school setup for
 * each way of leaving. It also holds the leave-reason texts, chosen by whether the character is a
 * student.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 明星角色（学生会、社团请愿、离校学生回校…）的任务与奖励配置
    /// </summary>
    [I18nText]
    public class StarCharacterSubModuleConfig : Sirenix.OdinInspector.SerializedScriptableObject, IConfig
    {
        /// <summary>
        /// 一项物品奖励
        /// </summary>
        [Serializable]
        public class GameitemReward
        {
            public GameItem gameitem;
            /// <summary>
            /// Defaults to one item when the count is not set.
            /// </summary>
            public int count = 1;
        }

        /// <summary>
        /// 离校学生回校：任务、任务中显示的文字和奖励
        /// </summary>
        [Serializable]
        [I18nText]
        public class BackConfig
        {
            /// <summary>
            /// Id of the mission that brings the student back; BackText, the item rewards and the
            /// effect events belong to it.
            /// </summary>
            public long Mission_StudentBack;
            public I18nText BackText;
            public List<GameitemReward> gameitemReward = new List<GameitemReward>();
            public List<GameEvent> effect = new List<GameEvent>();
        }

        /// <summary>
        /// Mission ids for the council petition, club petition, club consultant reminder, star
        /// finder and salary petition.
        /// </summary>
        public long CreateStudentCouncilPetitionMission;
        public List<GameitemReward> StudentCouncilReward = new List<GameitemReward>();
        public long CreateClubPetitionMission;
        public long MakeClubConsultantReminderMission;
        public long StarFinderMission;
        public long SalaryPetitionMission;

        /// <summary>
        /// 两次请愿之间的最短时间
        /// </summary>
        public float PetitionCoolDown;

        /// <summary>
        /// 离校后至少多少天才可能回校
        /// </summary>
        public int MinBackTime;

        /// <summary>
        /// One setup per way of leaving: graduating as a top, normal or bad student, being fired as
        /// a good, normal or bad student, and resigning.
        /// </summary>
        public BackConfig Graduate_topStudentBack;
        public BackConfig Graduate_normalStudentBack;
        public BackConfig Graduate_badStudentBack;
        public BackConfig Fire_goodStudentBack;
        public BackConfig Fire_normalStudentBack;
        public BackConfig Fire_badStudentBack;
        public BackConfig resign_StudentBack;

        /// <summary>
        /// 学生转为教师时加上的系统标签
        /// </summary>
        public long ConvertTeacherTag;

        /// <summary>
        /// 学生和教职工各自的离校原因文字
        /// </summary>
        public Dictionary<StarCharacterSubModule.LeaveReason, I18nText> StudentLeaveReasons = new Dictionary<StarCharacterSubModule.LeaveReason, I18nText>();
        public Dictionary<StarCharacterSubModule.LeaveReason, I18nText> StaffLeaveReasons = new Dictionary<StarCharacterSubModule.LeaveReason, I18nText>();

        public string GetLeaveReason(StarCharacterSubModule.LeaveReason leaveReason, CharacterJobType job)
        {
            // Students use the student table; every other job uses the staff table.
            var texts = job == CharacterJobType.student ? StudentLeaveReasons : StaffLeaveReasons;
            if (texts != null && texts.TryGetValue(leaveReason, out var text))
            {
                return text.GetText();
            }

            // With no table or no entry, the enum member's name is returned, so a missing text
            // still shows something.
            return leaveReason.ToString();
        }
    }
}
