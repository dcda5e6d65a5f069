using System;
using Zennerix;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 对物体下达给角色的指令：菜单里显示名字和图标，满足条件时可选，选中后角色执行行为组
    /// </summary>
    [Serializable]
    [I18nText]
    public class Command
    {
        public I18nText NameI18n;

        public SpriteBlock icon;

        /// <summary>
        /// 对执行的角色检查，为 null 时总是可选
        /// </summary>
        public ConditionnGroup condition;

        /// <summary>
        /// 执行者加入的行为组
        /// </summary>
        public CharacterBehaviour.CharacterBehaviourGroupV2 ExecutBehaviour;

        /// <summary>
        /// 指令被执行时的通知
        /// </summary>
        [NonSerialized]
        public Action OnTriggerCommand;
    }
}
