/*
 * Defines a tag asset: an id, a localized name and info, an icon, classification enums, a
 * difficulty, and a main effect list plus a repeat effect list alongside isRepeat and repeatTime.
 * GetTagEffectInstances hands out deep copies of both lists, so callers work on copies rather than
 * on the asset's lists.
 */
using System.Collections.Generic;
using ProjectSchoolNs.Core.CharacterSystem;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CourseNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.TagBuffNs
{
    [CreateAssetMenu(menuName = "DataTable/buffAndTag/Create Tag", fileName = "Tag")]
    public class Tag : SerializedScriptableObject
    {
        public enum TagType
        {
            Positive,
            Negative,
            Mixed,
            Special
        }

        public enum TagType2
        {
            psychology,
            perceive,
            stamina
        }

        [UniqueId] public long id;
        public int RPModify;
        
        public I18nText TagNameI18n;
        [Multiline(5)]
        public I18nText TagInfoI18n;
        public Sprite tagIcon;
        public TagType tagType;
        public TagType2 tagType2;
        public CategoryType categoryType;
        public float difficulty;
        //效果
        [SerializeField] private List<EffectData> effects;
        
        public bool isRepeat;
        public float repeatTime;
        [SerializeField]  private List<EffectData> repeatEffects;

        /// <summary>
        /// Returns the stored list itself, not a copy, so any change made through it alters the
        /// asset.
        /// </summary>
        public List<EffectData> Effects => effects;

        // 添加的粒子特效
        public ParticleEffectConfig FX;

        // 是否隐藏在学生招聘面板中
        public bool hideInStudentRecruitPanel;

        //是否是日常徽章, 日常徽章不会保存在存档内
        public bool IsBadge;
        
        //mod界面不显示 (用于新手特性，因为新手特性不应该被隐藏，所以为false, 0代表false, 1代表true)
        public bool HideInModPanel;

        public void GetTagEffectInstances(List<EffectData> effects, List<EffectData> repeatEffects)
        {
            // Each list is filled separately, so a null target skips only its own part. Copies are
            // appended without clearing what the caller's lists already hold.
            var source = this.effects;
            if (effects != null && source != null && source.Count > 0)
            {
                foreach (var data in source)
                {
                    var copy = SerializationUtility.CreateCopy(data) as EffectData;
                    if (copy != null)
                    {
                        effects.Add(copy);
                    }
                }
            }
            
            source = this.repeatEffects;
            if (repeatEffects != null && source != null && source.Count > 0)
            {
                foreach (var data in source)
                {
                    var copy = SerializationUtility.CreateCopy(data) as EffectData;
                    if (copy != null)
                    {
                        repeatEffects.Add(copy);
                    }
                }
            }
        }

        void Reset()
        {
            // Assigns a new unique id and empty main and repeat effect lists, the same way as
            // Buff.Reset.
            id = Utilities.NewUniqueLongId();
            effects = new List<EffectData>();
            repeatEffects = new List<EffectData>();
        }
        
        [PostI18nText] public string GetTagName()
        {
            return TagNameI18n.GetText();
        }
        
        public string GetTipsInfo
        {
            get
            {
                // Unlike Buff's tips, this returns only the localized info text.
                var scope = StringUtility.NewStringBuilderScope();
                scope += TagInfoI18n.GetText();

                return scope.ToStringAndDispose();
            }
        }
    }
}
