/*
 * Serializable data for one character: identity, looks, family and commuting details, skill
 * properties and a profession that can be any subclass. Mod characters are built into this same
 * shape by CharacterModAsset. DrawCharacter gives a small IMGUI preview of the key fields.
 */
using System;
using Zennerix;
using Zennerix.CharacterSystem;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class CharacterConfig
    {
        #region 属性

        /// <summary>
        /// 角色的ID
        /// </summary>
        [UniqueId]
        public long UniqueId;

        /// <summary>
        /// 角色名称的文案键
        /// </summary>
        public I18nText CharacterNameI18n;

        /// <summary>
        /// 年龄
        /// </summary>
        public int Age;

        /// <summary>
        /// 性别
        /// </summary>
        public Sex Sex;

        /// <summary>
        /// 性取向
        /// </summary>
        public Sex SexualOrientation;

        public bool IsModCharacter { get; set; }

        public float GiveStress = 1;

        /// <summary>
        /// Buff and tag lists hold ids and default to empty arrays, so unset configs are not null.
        /// </summary>
        [TagBuffNs.BuffSelecter] public long[] Buff = new long[0];
        
        [TagBuffNs.TagSelecter] public long[] Tags = new long[0];

        /// <summary>
        /// 形象
        /// </summary>
        public Appearance Appearance;

        /// <summary>
        /// 形象图片
        /// </summary>
        public Sprite Icon;

        /// <summary>
        /// 家庭情况
        /// </summary>
        public FamilyCircumstancesType FamilyCircumstancesType;

        /// <summary>
        /// 通勤方式
        /// </summary>
        public Optional<CommutingType> CommutingType;
        #endregion

        #region 技能属性
        public BasePropertyConfig BaseProperty;

        public ExtendedPropertyItem_PO[] ExtendedProperties;
        #endregion

        #region 职业

        /// <summary>
        /// Stored with SerializeReference so a Student, Teacher or other profession subclass keeps
        /// its actual type when serialized.
        /// </summary>
        [I18nText] [SerializeReference] public ProfessionConfig Profession;
        public bool disallowFire;

        public bool isGreat;

        [MissionNs.MissionSelector] public long greatPersonMission;
        #endregion

        public I18nText codeI18n;
        
        public float TradeValue;
        public bool overwrideTradableRelation;
        public float TradableRelation;
        
        /// <summary>
        /// Draws a boxed preview with the portrait, then name, age and sex, plus profession name
        /// and description when set; nothing is drawn without an icon, because the layout starts
        /// with the texture.
        /// </summary>
        private void DrawCharacter()
        {
            if (Icon == null) return;
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(Icon.texture);
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label($"姓名：{CharacterNameI18n.Value}");
            GUILayout.Label($"年龄：{Age}");
            GUILayout.Label($"性别：{Sex}");
            if (Profession != null)
            {
                GUILayout.Label($"职业：{Profession.NameI18n.GetText()}");
                GUILayout.Label($"职业描述：{Profession.DescriptionI18n.GetText()}");
            }

            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
    }
}
