/*
 * Loads facility assets from the facility sub-module config when the table wakes up. IdIndex
 * builds a lookup by the long Id the first time it is read and reuses it after that.
 */
using FrameworkNs;
using FrameworkNs.AssetNs;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class FacilityAssetTable : AssetTable<Facility, FacilitySubModuleConfig.FacilityConfigItem>
    {
        /// <summary>
        /// 以Id为键的资产表索引。
        /// </summary>
        public IAssetTableIndex<long> IdIndex => idIndex ??= CreateTableIndex(t => t.Id);

        private IAssetTableIndex<long> idIndex;


        protected override void OnWakeup()
        {
            var config = Framework.ConfigMgr.GetConfig<FacilitySubModuleConfig>();
            Init(config.FacilityConfigItems);
        }
    }
}
