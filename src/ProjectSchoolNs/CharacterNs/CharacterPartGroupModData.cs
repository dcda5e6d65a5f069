using FrameworkNs;
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色部件组Mod数据
    /// </summary>
    [Serializable]
    public class CharacterPartGroupModData
    {
        /// <summary>
        /// 0 means unassigned; the Creator assigns an id on reset.
        /// </summary>
        public long Id; // 搭配ID
        public I18nText Name; // 搭配名称
        public string PortraitName; // 搭配图标
        public long Upper; // 上衣
        public long Lower; // 下衣
        public long Shoe; // 鞋子
        public long Coat; // 外套
        public long Hat; // 帽子
        public List<long> Attachment; // 其他附件
        public AdaptiveSex AdaptiveSex = AdaptiveSex.Both; // 适应性别
        public bool UnlockOnStart = true; //初始解锁
    }
}
