/*
 * Praises or punishes a character who is a student, count times, and reports the same localised
 * text through GetText and both event-message overloads.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class RewardOrPunishEffect : CharacterEventEffect
    {
        [SerializeField]
        private bool isReward;

        public int count = 1;
        


        public override void Invoke(CharacterEntity character)
        {
            Student student = character.Job as Student;
            // Characters whose job is not Student are left untouched.
            if (student == null)
                return;

            if (isReward)
                student.Praise(count);
            else
                student.Punish(count);
        }

        public override string GetText()
        {
            // Example: count 2 with isReward off fills the punishment format with 2.
            if (isReward)
                return Framework.I18nMgr.GetFormartText("获得X次表扬","获得{0}次表扬",count);
            else
                return Framework.I18nMgr.GetFormartText("记X次处分","记{0}次处分", count);
        }

        public override string getEventMessage()
        {
            return GetText();
        }

        public override string getEventMessage(CharacterEntity character)
        {
            return GetText();
        }
    }
}
