namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 组织部件升级时交给部件的配置（各部件有自己的实现，如展览的容量）
    /// </summary>
    public interface IUpgradeConfig
    {
    }
}
