/*
 * Designer-set character module data, loaded as a ScriptableObject config. It holds behaviour
 * groups, per-job basic behaviours, property types locked on a new save, preset characters and
 * default encouragement lines. GetRandomDefaultRespectsText is the only logic, and it picks one
 * line uniformly at random.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色模块配置：行为表、各职业的基础行为、新存档开局时锁定的角色属性类型，和角色被鼓励时随机说的话
    /// </summary>
    [I18nText]
    public class CharacterModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// 新开存档时未解锁的属性类型
        /// </summary>
        public List<CharacterCustomPropertyType> LockPropertyType = new List<CharacterCustomPropertyType>();

        /// <summary>
        /// 没有特殊状态的角色被鼓励时说的话
        /// </summary>
        public List<I18nText> DefaultRespectsTexts = new List<I18nText>();

        /// <summary>
        /// 全部行为组，按 id 和名字查找
        /// </summary>
        public List<CharacterBehaviourReference> CharacterBehaviourItemConfigs = new List<CharacterBehaviourReference>();

        public List<JobBasicBehaviourConfig> JobBasicBehaviourConfigs = new List<JobBasicBehaviourConfig>();

        /// <summary>
        /// 预设的特定角色，读档时由 SpecifiedCharacterSubModule 按名字登记
        /// </summary>
        public List<SecificCharacterAsset> SecificCharacterAssets = new List<SecificCharacterAsset>();

        public string GetRandomDefaultRespectsText(CharacterEntity character)
        {
            // A null or empty list yields an empty string, which CharacterTalkModule treats as
            // nothing to say.
            if (DefaultRespectsTexts == null || DefaultRespectsTexts.Count == 0)
            {
                return string.Empty;
            }

            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Count-1 can be chosen; Count 3 gives 0, 1 or 2. The character argument plays no part
            // in the pick.
            return DefaultRespectsTexts[Random.Range(0, DefaultRespectsTexts.Count)].GetText();
        }
    }
}
