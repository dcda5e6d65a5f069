/*
 * Implements IModFunction as a template. Init stores the context and calls OnInit, where a
 * subclass calls ReigsterUsedModAssetDict for each asset table it needs. Dispose calls OnDispose
 * and then removes every added entry. Each addition is recorded as a table and location pair,
 * which is the only state Dispose needs to undo it.
 */
using System.Collections.Generic;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 常见的模组功能：启动时把模组中游戏需要的资产读出并加入游戏的资产表，停止时移除
    /// </summary>
    public abstract class BootableModFunctionBase : IModFunction
    {
        protected ModFunctionContext context;

        private readonly List<(IModAssetDict dict, ModAssetLocation location)> addedAssets = new List<(IModAssetDict, ModAssetLocation)>();

        public string GetDescription() => OnGetDescription();

        public void Init(ModFunctionContext context)
        {
            this.context = context;
            OnInit();
        }

        public void Dispose()
        {
            OnDispose();
            // OnDispose runs first, so subclass cleanup still sees its assets in the tables.
            foreach (var (dict, location) in addedAssets)
            {
                dict.Remove(location);
            }

            addedAssets.Clear();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnDispose()
        {
        }

        protected virtual string OnGetDescription() => string.Empty;

        /// <summary>
        /// 把本模组中这类资产全部读出加入资产表
        /// </summary>
        protected void ReigsterUsedModAssetDict(IModAssetDict dict)
        {
            // Does nothing unless the context is set, the mod's assets come from a
            // LocalModAssetHolder, and the table's class maps to an asset type; a call before Init
            // therefore adds nothing.
            if (dict == null || !(context?.Mod?.AssetHolder is LocalModAssetHolder holder) ||
                !ModAssetCreatorFactory.TryGetAssetType(dict.AssetClass, out var assetType))
            {
                return;
            }

            var infos = new List<ModAssetInfo>();
            holder.GetAssetInfos(assetType, infos);
            foreach (var info in infos)
            {
                if (holder.GetAsset(info) is ModAssetBase asset)
                {
                    dict.Add(asset.AssetLocation, asset);
                    addedAssets.Add((dict, asset.AssetLocation));
                }
            }
        }
    }
}
