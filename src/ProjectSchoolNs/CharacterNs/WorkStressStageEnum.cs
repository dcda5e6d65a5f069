using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 工作压力阶段
    /// </summary>
    public enum WorkStressStageEnum
    {
        /// <summary>
        /// 放松状态：0%~20%的工作压力
        /// </summary>
        [EnumLabel("放松状态")]VeryGood,
        /// <summary>
        /// 轻松状态：20%~40%的工作压力
        /// </summary>
        [EnumLabel("轻松状态")]Good,
        /// <summary>
        /// 压力适中：40%~60%的工作压力
        /// </summary>
        [EnumLabel("压力适中")]Normal,
        /// <summary>
        /// 压力过大：60%~80%的工作压力
        /// </summary>
        [EnumLabel("压力过大")]Bad,
        /// <summary>
        /// 压力巨大：80%~100%的工作压力
        /// </summary>
        [EnumLabel("压力巨大")]VeryBad,
        /// <summary>
        /// 崩溃状态：100%以上的工作压力
        /// </summary>
        [EnumLabel("崩溃状态")]Crash
        
    }
}
