/*
 * Config listing hollow and bridge structure styles, both as direct asset references and as
 * entries that pair an id with an asset path.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// The reference key (Id) and the virtual path (AssetPath) are exposed only through explicit
    /// interface implementations. Callers must go through IAssetVirtualReference to read them in
    /// that form.
    /// </summary>
    [Serializable]
    public struct StructureStyleConfigItem : IAssetVirtualReference<long>, IAssetVirtualReference
    {
        public long Id;
        public string AssetPath;

        string IAssetVirtualReference.VirtualPath => AssetPath;

        long IAssetVirtualReference<long>.Key => Id;
    }

    [CreateAssetMenu(menuName = "DataTable/MapData/StructureStyleTable")]
    public class StructureStyleTable : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public HollowStyle[] hollowStyles;
        public ProcedureStructureStyle[] bridgeStyles;

        /// <summary>
        /// Calls Resources.Load on every access with no caching, while instance asks the config
        /// manager instead.
        /// </summary>
        public static StructureStyleTable GlobalTable => Resources.Load<StructureStyleTable>("DataTable/StructureStyleTable");

        public static StructureStyleTable instance => FrameworkNs.Framework.ConfigMgr.GetConfig<StructureStyleTable>();

        public List<StructureStyleConfigItem> hollowStylesConfigItems = new List<StructureStyleConfigItem>();
        public List<StructureStyleConfigItem> StructureStylesConfigItems = new List<StructureStyleConfigItem>();
    }
}
