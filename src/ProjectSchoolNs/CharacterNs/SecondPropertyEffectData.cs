/*
 * An effect that adds knowledge in one course category to a student on each tick. GetInfo returns
 * the localized label for that category, and GetIcon returns the category's icon. Characters who
 * are not students are left unchanged. OnEnd does nothing, so knowledge gained while the effect
 * ran stays after it ends.
 */
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.Core.CharacterSystem;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class SecondPropertyEffectData : EffectData
    {
        // 提高各学科知识丰富度
        public CourseNs.CategoryType type;

        public override string GetInfo()
        {
            // The pooled builder scope is released by ToStringAndDispose at the end.
            var scope = StringUtility.NewStringBuilderScope();
            switch (type)
            {
                case CourseNs.CategoryType.science:
                    scope += Framework.I18nMgr.GetText("理科学识点");
                    break;
                case CourseNs.CategoryType.culture:
                    scope += Framework.I18nMgr.GetText("文科学识点");
                    break;
                case CourseNs.CategoryType.sports:
                    scope += Framework.I18nMgr.GetText("体育学识点");
                    break;
                case CourseNs.CategoryType.arts:
                    scope += Framework.I18nMgr.GetText("艺术学识点");
                    break;
                default:
                    // Categories outside the four cases produce an empty string.
                    break;
            }

            return scope.ToStringAndDispose();
        }

        public override Sprite GetIcon()
        {
            return AssetNs.SpriteTable.GetCatgoryIcon(type);
        }

        public override void OnTick(CharacterEntity character)
        {
            // Only characters whose job is Student gain anything; value comes from the EffectData
            // base.
            if (character.CharacterInfo.Job is Student student)
            {
                student.AddKnowledgeAndShowIcon(type, value);
            }
        }

        /// <summary>
        /// Knowledge already added is kept, so there is nothing to undo.
        /// </summary>
        public override void OnEnd(CharacterEntity character)
        {
        }
    }
}
