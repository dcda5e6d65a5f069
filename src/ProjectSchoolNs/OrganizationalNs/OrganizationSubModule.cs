using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs.ConfigNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 在系统上有一些域需要基于Organization进行逻辑计算时使用这个功能
    /// </summary>
    public abstract class OrganizationSubModule : SubModule<OrganizationModule>
    {
    }
}
