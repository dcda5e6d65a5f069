/*
 * Loads the organization entries named by the module config's template paths on wakeup. It also
 * offers a lookup index keyed by Id.
 */
using FrameworkNs.AssetNs;
using FrameworkNs;


namespace ProjectSchoolNs.OrganizationalNs
{
    /// <summary>
    /// 组织配置表
    /// </summary>
    public class OrganizationAssetTable : AssetTable<Organization, OrganizationConfigPath>
    {
        IAssetTableIndex<long> idIndex;
        /// <summary>
        /// The index is built on first access and then reused.
        /// </summary>
        public IAssetTableIndex<long> IdIndex => idIndex ??=
            CreateTableIndex(t => t.Id);

        protected override void OnWakeup()
        {
            var moduleConfig = Framework.ConfigMgr.GetConfig<OrganizationModuleConfig>();
            Init(moduleConfig.OrganizationTemplateConfigPaths);
        }
    }
}
