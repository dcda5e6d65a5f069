using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 资产创建器：Reset 载入要编辑的资产（null 为新建），Save 写回模组文件夹
    /// </summary>
    public interface IModAssetCreator
    {
        string AssetType { get; }

        /// <summary>
        /// 创建出的资产的类
        /// </summary>
        Type ModAssetClass { get; }

        IModAsset ModAsset { get; }

        void Reset(IMod mod, IModAsset modAsset);

        void Save();

        /// <summary>
        /// 换一个新的资产编号（克隆时用）
        /// </summary>
        void NewAssetGuid();

        /// <summary>
        /// 按文件夹读取一个此类资产
        /// </summary>
        ModAssetBase LoadAsset(ModLocation modLocation, string folder);
    }

    /// <summary>
    /// 所有资产都有的名字和图标
    /// </summary>
    public interface IModAssetBasicEditor
    {
        string AssetName { get; set; }

        string IconPath { get; set; }
    }

    /// <summary>
    /// 支持克隆的创建器
    /// </summary>
    public interface IModAssetCreatorCloneSupport
    {
        bool Support { get; }

        void OnClone();
    }
}
