using ProjectSchoolNs;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 纪律阶段枚举
    /// </summary>
    public enum DisciplineStageEnum
    {
        /// <summary>
        /// 目无尊长
        /// </summary>
        [EnumLabel("目无尊长")]VeryBad,
        /// <summary>
        /// 顽劣不堪
        /// </summary>
        [EnumLabel("顽劣不堪")]Bad,
        /// <summary>
        /// 普通
        /// </summary>
        [EnumLabel("普通")]Normal,
        /// <summary>
        /// 听话
        /// </summary>
        [EnumLabel("听话")]Good,
        /// <summary>
        /// 乖巧可爱
        /// </summary>
        [EnumLabel("乖巧可爱")]VeryGood
    }
}
