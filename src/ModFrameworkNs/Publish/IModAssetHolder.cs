using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组的资产表
    /// </summary>
    public interface IModAssetHolder
    {
        bool HasAsset(string assetType);

        /// <summary>
        /// 有其中任意一种资产
        /// </summary>
        bool HasAssets(params string[] assetTypes);

        void GetAllAssetInfo(List<ModAssetInfo> infos);

        /// <summary>
        /// 读取完整的资产
        /// </summary>
        IModAsset GetAsset(ModAssetInfo info);

        bool RemoveAsset(IModAsset asset);

        /// <summary>
        /// 重新扫描资产文件夹
        /// </summary>
        void Refresh();
    }
}
