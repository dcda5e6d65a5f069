using ProjectSchoolNs;

namespace Zennerix.OrganizationSystem
{
    
    public enum OrganizationType
    {
        /// <summary>
        /// All is -1 so it sits outside the 0-based department indices that follow.
        /// </summary>
        All = -1,

        /// <summary>
        /// 总务部
        /// </summary>
        总务部GeneralAffairsDepartment,

        /// <summary>
        /// 教务部
        /// </summary>
        教务部AcademicAffairsDepartment,

        /// <summary>
        /// 生活部
        /// </summary>
        生活部LifeDepartment,

        /// <summary>
        /// 研究部
        /// </summary>
        研究部ResearchDepartment,

        /// <summary>
        /// 建设部
        /// </summary>
        建设部ConstructionDepartment,

        /// <summary>
        /// 学生会
        /// </summary>
        学生会StudentUnion,

        /// <summary>
        /// 投资委员会
        /// </summary>
        投资委员会investmentCommittee,

        /// <summary>
        /// 服务部RearServiceDepartment
        /// </summary>
        服务部RearServiceDepartment,

        /// <summary>
        /// 校长室
        /// </summary>
        校长室PresidentsOffice,

        /// <summary>
        /// 奇迹
        /// </summary>
        Wonder,

        其他,
    }

/// <summary>
    /// 生产需求
    /// </summary>
    [System.Flags]
    public enum ProductRequirement
    {
        /// <summary>
        /// Bit flags: Exercise | Contribution = 3 means both requirements apply.
        /// </summary>
        None = 0,
        Exercise       = 0x1,
        Contribution   = 0x2
    }
}
