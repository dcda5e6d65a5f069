/*
 * One saved pair of asset location and assigned key, as produced by ModAssetMap.OutputMapping.
 */
using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 存档中记录的“模组资产 → 编号”对应，重新读档时按它恢复同样的编号
    /// </summary>
    [Serializable]
    public class ModAssetLocationMapping<TKey>
    {
        public ModAssetLocation Location;
        public TKey Mapping;
    }
}
