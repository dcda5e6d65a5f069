/*
 * Defines two status effects that plug into the character effect hooks OnTick, OnEnd, GetInfo and
 * GetIcon. The first passes ticks and the ending to CharacterEventEffect objects it is given. The
 * second listens for completed exams while it is active. On each exam it gives every student in
 * the character's main job class a chance to receive a tag. It then shows a message box with the
 * number of students tagged.
 */
using FrameworkNs;
using static FrameworkNs.Framework;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.ModNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    public class CharacterEventEffectData : EffectData
    {
        /// <summary>
        /// Either effect may be left null, and the matching hook then does nothing.
        /// </summary>
        public CharacterEventEffect tickeffect;
        public CharacterEventEffect endEffect;

        public override string GetInfo()
        {
            // The info text comes only from the tick effect, and is null when none is set.
            return tickeffect != null ? tickeffect.getEventMessage() : null;
        }

        public override Sprite GetIcon()
        {
            return SpriteTable.GetSprite("Icon_SatisfactionGood");
        }

        public override void OnTick(CharacterEntity character)
        {
            if (tickeffect != null)
            {
                tickeffect.Invoke(character);
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            if (endEffect != null)
            {
                endEffect.Invoke(character);
            }
        }
    }

    [System.Serializable]
    public class AddTagAfterExamEffect : EffectData
    {
        [TagSelecter]
        public long tagID;
        public float chance = 0.2f;

        /// <summary>
        /// Keeps the character from the latest tick because the exam event passes no arguments, so
        /// OnExamEnd reads it from here.
        /// </summary>
        private CharacterEntity character;

        /// <summary>
        /// Subscribes on every tick after unsubscribing first, so repeated ticks keep a single
        /// handler and one exam runs the roll once.
        /// </summary>
        public override void OnTick(CharacterEntity character)
        {
            this.character = character;
            Module<ExaminationModule>.Instance.OnExamCompletedBeforeSave -= OnExamEnd;
            Module<ExaminationModule>.Instance.OnExamCompletedBeforeSave += OnExamEnd;
        }

        /// <summary>
        /// Removes the single subscription kept by the ticks.
        /// </summary>
        public override void OnEnd(CharacterEntity character)
        {
            Module<ExaminationModule>.Instance.OnExamCompletedBeforeSave -= OnExamEnd;
        }

        private void OnExamEnd()
        {
            // Yields null, and so skips the whole roll, when no tick has stored a character, when
            // the main job slot is missing, or when its organization is not a Class.
            var organization = character?.Job.MainJobSlot?.Organization as Class;

            if (organization is null)
            {
                return;
            }

            // An unknown tag id ends the handler without rolling.
            if (!Module<TagAndBuffModule>.Instance.TryGetTag(tagID, out var tag))
            {
                return;
            }

            int studentCount = 0;

            foreach (var student in organization.GetAllStudents())
            {
                // Each student rolls on their own, and Random.value lies in 0..1. With chance 0.2,
                // about one student in five is tagged, so roughly 6 in a class of 30. With chance
                // 1 or more, every student is tagged.
                if (UnityEngine.Random.value <= chance)
                {
                    student.AddTag(tag);
                    studentCount++;
                }
            }

            // No message box is shown when the rolls tagged nobody.
            if (studentCount == 0)
                return;

            string messageboxtitle = I18nMgr.GetText("猫猫艺术家");
            string messageboxText = I18nMgr.GetFormartText("key咕噜猫tag效果弹窗文本", "在{0}的教导下，{1}有{2}名学生获得{3}。", I18nMgr.GetText("Solnorix"), organization.GetName(), studentCount, tag.GetTagName());
            CommonMessageBox.NewSoftMessageBoxV2(messageboxtitle, messageboxText, organization.GetIcon(), lifeTime: 5f);
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }
}
