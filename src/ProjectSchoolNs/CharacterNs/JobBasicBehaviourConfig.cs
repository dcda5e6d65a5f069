/*
 * Serializable set of default behaviour ids for one job type, covering idle, sleep and going home,
 * with each id picked through the character behaviour selector.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public struct JobBasicBehaviourConfig
    {
        [EnumLabel("工作类型")]
        public CharacterJobType JobType;
        //配置行为的标签 只能选择行为流程中IsCharacterBehavior标签
        [CharacterBehaviourSelecter]
        [EnumLabel("待机行为")]
        public long IdleBehaviourId;
        [CharacterBehaviourSelecter]
        [EnumLabel("睡觉行为")]
        public long SleepBehaviourId;
        [CharacterBehaviourSelecter]
        [EnumLabel("返回行为")]
        public long GoHomeBehaviourId;
    }
}
