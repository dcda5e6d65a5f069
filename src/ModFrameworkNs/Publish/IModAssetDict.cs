/*
 * Lets a mod function add assets keyed by ModAssetLocation and later remove them by the same key;
 * AssetClass picks which asset type gets loaded into the table.
 */
using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 游戏公开给模组功能的一类资产表：模组功能启动时把自己的此类资产加入，停止时移除
    /// </summary>
    public interface IModAssetDict
    {
        /// <summary>
        /// 表中资产的类
        /// </summary>
        Type AssetClass { get; }

        void Add(ModAssetLocation location, IModAsset asset);

        bool Remove(ModAssetLocation location);
    }
}
