using System;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 设施配置中的等级限制（设施等级的上下限）
    /// </summary>
    [Serializable]
    public class FacilityLevelLimit
    {
    }
}
