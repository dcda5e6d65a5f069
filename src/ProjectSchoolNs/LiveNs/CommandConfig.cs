using System;
using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 直播弹幕指令：commandText 的 Key 为“指令名 参数类型…”，文字为观众实际输入的指令词；
    /// 执行时修改观众积分 ModifyScore
    /// </summary>
    [Serializable]
    [I18nText]
    public abstract class CommandConfig
    {
        public List<I18nText> commandText = new List<I18nText>();

        /// <summary>
        /// 执行前先检查积分是否足够
        /// </summary>
        public bool IsPreviewScore;

        public int ModifyScore;
    }

    /// <summary>
    /// 让观众的角色执行一个行为组
    /// </summary>
    [Serializable]
    public class BehaviourCommand : CommandConfig
    {
        public CharacterBehaviour.CharacterBehaviourGroupV2 behaviour;
    }

    /// <summary>
    /// 观众申请以某种身份加入学校
    /// </summary>
    [Serializable]
    public class JoinCommand : CommandConfig
    {
        public CharacterJobType type;
    }

    /// <summary>
    /// 观众退出
    /// </summary>
    [Serializable]
    public class DroppedCommand : CommandConfig
    {
    }
}
