/*
 * Defines a buff asset: an id, a localized name and description, an icon, a duration with an
 * optional repeat interval, and a list of effect templates. It also supports import and export to
 * spreadsheet rows. Callers take deep copies of the effects through GetEffectInstances, so the
 * asset's own list is left unchanged. The tips text is assembled from the description, the repeat
 * interval, each effect's info and the duration.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.ExcelUtilities;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs.TagBuffNs
{
    [CreateAssetMenu(menuName = "DataTable/buffAndTag/Create Buff", fileName = "Buff")]
    public class Buff : SerializedScriptableObject, I_CustomExcelObject
    {
        [UniqueId] public long id;
        public I18nText buffNameI18n;
        [Multiline(5)]
        public I18nText BuffInfoI18n;

        public Sprite buffIcon;
        [SimpleExcelProperty] public float duration;

        [SimpleExcelProperty] public bool isRepeat;
        [SimpleExcelProperty] public float repeatTime;
        [SerializeField] private List<EffectData> effects;

        public Tag.TagType tagType;//快捷类型判断，避免解析所有 effect

        [SimpleExcelProperty] public int TypeId;

        // 添加的粒子特效
        public ParticleEffectConfig FX;

        // 不可以执行的阶级
        public CharacterJobType IgnoreJobType;

        /// <summary>
        /// 通过map产生的Buff，需要注意使用SerializationUtility拷贝
        /// </summary>
        public void GetEffectInstances(List<EffectData> effects)
        {
            // Appends a deep copy of each stored effect to the caller's list without clearing it
            // first. A null target list, or a missing or empty source, adds nothing. Copies that
            // are not EffectData are dropped.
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
        }

        void Reset()
        {
            // Gives the asset a new unique id and an empty effect list. Resetting an existing
            // asset therefore changes the id that other data refers to it by.
            id = Utilities.NewUniqueLongId();
            effects = new List<EffectData>();
        }
        
        [PostI18nText] public string GetBuffName()
        {
            return buffNameI18n.GetText();
        }

        [PostI18nText] public string GetTipsInfo
        {
            get
            {
                // Lines are joined with newline characters. The repeat line, formatted with
                // repeatTime, appears only when isRepeat is set. Null effects are skipped. The
                // text always ends with a line formatted with duration.
                var scope = StringUtility.NewStringBuilderScope();
                scope += BuffInfoI18n.GetText();
                if (isRepeat)
                {
                    scope += "\n";
                    scope += Framework.I18nMgr.GetFormartText("每{0}秒：", "每{0}秒：", new object[] { repeatTime });
                }

                foreach (var effectData in effects)
                {
                    if (effectData != null)
                    {
                        scope += "\n";
                        scope += effectData.GetInfo();
                    }
                }

                scope += "\n";
                scope += Framework.I18nMgr.GetFormartText("持续{0}秒", "持续{0}秒", new object[] { duration });

                // ToStringAndDispose both produces the text and ends the scope taken from
                // NewStringBuilderScope.
                return scope.ToStringAndDispose();
            }
        }
        
        [PostI18nText] public string GetTipsDescibe
        {
            get
            {
                var scope = StringUtility.NewStringBuilderScope();
                scope += BuffInfoI18n.GetText();
                return scope.ToStringAndDispose();
            }
        }

        #region 导出导入

        void I_CustomExcelObject.Write(IDictionary<string, object> dict)
        {
            dict["id"] = id.ToString();
            dict["name"] = buffNameI18n.Value;
            dict["info"] = BuffInfoI18n.Value;
            // A missing FX exports an empty string instead of a name.
            dict["fx"] = FX ? FX.name:"";
            dict["tagType"] = tagType.ToString();
        }
        
        void I_CustomExcelObject.Read(IDictionary<string, object> dict)
        {
            // Read does not restore FX. If the id cell is not parseable text, TryParse leaves id
            // at 0. An unrecognised tagType string leaves tagType at its default, Positive.
            long.TryParse(dict["id"] as string, out id);
            buffNameI18n.Value = dict["name"] as string;
            BuffInfoI18n.Value = dict["info"] as string;
            System.Enum.TryParse(dict["tagType"] as string, out tagType);

        }
        

        #endregion
    }
}
