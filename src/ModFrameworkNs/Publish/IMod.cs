using UnityEngine;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 一个已读取的模组
    /// </summary>
    public interface IMod
    {
        ModLocation Location { get; }

        IModMetadata Metadata { get; }

        /// <summary>
        /// 模组图标，没有时为 null
        /// </summary>
        Sprite Icon { get; }

        IModAssetHolder AssetHolder { get; }

        /// <summary>
        /// 模组含有的资产类型，每种一次
        /// </summary>
        void GetTags(System.Collections.Generic.List<string> tags);
    }
}
