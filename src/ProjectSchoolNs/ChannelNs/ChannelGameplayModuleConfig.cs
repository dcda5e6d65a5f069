/*
 * Holds the per-channel preorder lists: each entry names a channel, lists the player ids counted
 * as preorder buyers there, and gives an optional mission to open early and the items to unlock.
 */
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace ProjectSchoolNs.ChannelNs
{
    [CreateAssetMenu(menuName = "DataTable/System/" + nameof(ChannelGameplayModuleConfig),
        fileName = nameof(ChannelGameplayModuleConfig))]
    public class ChannelGameplayModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// Scanned in order; if a player id appears in several entries for the same channel, the
        /// last of those entries is used.
        /// </summary>
        public ChannelPreOrderRewardConfig[] ChannelPreOrderRewards;
    }

    /// <summary>
    /// 渠道预购奖励配置
    /// </summary>
    [System.Serializable, I18nText]
    public class ChannelPreOrderRewardConfig
    {
        /// <summary>
        /// 渠道
        /// </summary>
        public string ChannelName;
        
        /// <summary>
        /// 渠道说明
        /// </summary>
        public string ChannelDesc;
        
        /// <summary>
        /// 当前渠道预购用户id
        /// </summary>
        public string[] UserIds;
        
        /// <summary>
        /// 提前发放的任务Id
        /// </summary>
        [MissionSelector]
        public long MissionId;
        
        /// <summary>
        /// 预购奖励配置
        /// </summary>
        public ChannelPreOrderReward Reward;
    }
}
