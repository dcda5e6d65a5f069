/*
 * Holds the per-asset record stored as metadata.json, with the asset's identity, type, display
 * name and icon file name nested under Description, which listing and loading code read.
 */
using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 资产的基本信息，存为资产文件夹里的 metadata.json
    /// </summary>
    [Serializable]
    public class ModAssetBasicMetadata
    {
        /// <summary>
        /// 资产的说明：类型、名字、图标
        /// </summary>
        [Serializable]
        public class ModAssetDescription
        {
            public string Guid;
            public string Type;
            public string Name;
            public string IconName;
        }

        public ModAssetDescription Description = new ModAssetDescription();
    }
}
