/*
 * Defines the ScriptableObject asset that lists every achievement and, for each one, its
 * prerequisites, its statistic conditions and the platform name used to report it.
 */
using System;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.ConfigNs;

namespace ProjectSchoolNs.AchievementNs
{
    [CreateAssetMenu(
        menuName  = "DataTable/System/" + nameof(AchievementModuleConfig),
        fileName  = nameof(AchievementModuleConfig))]
    public class AchievementModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [I18nText]
        public AchievementConfig[] AchievementElementConfigs;
    }
    
    [Serializable]
    [I18nText]
    public class AchievementConfig
    {
        [UniqueId]
        public long	Id;
        [AchievementSelector]
        [HideInInspector]
        public long[] BeforeIds;
        [HideInInspector]
        public I18nText	Name;
        [HideInInspector]
        public Sprite Icon;
        public AchievementCondition[] Conditions;
        /// <summary>
        /// Name used to look the achievement up on the platform channel.
        /// </summary>
        public string                 AchievementName;
        [HideInInspector]
        public bool	IsVisible;
        [HideInInspector]
        public AchievementReward Reward;
        /// <summary>
        /// When true, one passing condition unlocks the achievement; when false, every condition
        /// must pass.
        /// </summary>
        public bool ConditionIsOr = true;
    }

    public class AchievementSelectorAttribute : Attribute
    {
        
    }
}
