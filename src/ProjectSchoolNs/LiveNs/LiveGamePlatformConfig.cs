/*
 * Rows live in LiveGamePlayModuleConfig.LiveGamePlatformConfigs; each new instance gets its own
 * default property object and a gift factor of 1.
 */
using System;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 各直播平台的观众设定：新观众的默认属性和套装，礼物价格折算积分的系数
    /// </summary>
    [Serializable]
    public class LiveGamePlatformConfig
    {
        public LivePlatformType PlatformType;
        public LiveUserProperty DefaultLiveUserProperty = new();
        public long DefaultLiveUserSuit;
        public float GiftPriceFactor = 1;
    }
}
