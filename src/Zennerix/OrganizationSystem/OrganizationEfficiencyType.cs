namespace Zennerix.OrganizationSystem
{
    public enum OrganizationEfficiencyType
    {

        /// <summary>
        /// 通用效率组织
        /// </summary>
        Default,
        /// <summary>
        /// 研究效率组织
        /// </summary>
        Research,
        
        /// <summary>
        /// 课堂效率组织
        /// </summary>
        Classroom,
        
        /// <summary>
        /// 管理效率组织
        /// </summary>
        Manage,
        
        /// <summary>
        /// 金额花费效率
        /// </summary>
        MoneyCost,
    }

}
