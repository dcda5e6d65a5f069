/*
 * Config asset that supplies the talk blocks used when idle, each wrapped in a ProbabilityItem,
 * plus talk blocks paired with a string for facility-specific talk.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.Serializtion;
using UnityEngine;

namespace ProjectSchoolNs.TalkNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/TalkModuleConfig",
        fileName = "TalkModuleConfig")]
    public class TalkModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// 空闲状态聊天内容
        /// </summary>
        public ProbabilityItem<TalkModule.TalkBlock>[] DefaultTalkBlocks;

        /// <summary>
        /// 所在设施高优先级聊天内容
        /// </summary>
        public SerializableValueTuple<string, TalkModule.TalkBlock>[] FacilityConditionTalkBlocks;
    }
}
