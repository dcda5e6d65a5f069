/*
 * Defines the mod source contract. IModLoader exposes the current mods and rescans on demand.
 * IChannelModLoader ties a loader to a byte channel id and reloads one mod in place.
 */
using System.Collections.Generic;
using ModFrameworkNs.Publish;

namespace ModFrameworkNs
{
    /// <summary>
    /// 提供一组模组（本地编辑的、渠道下载的）
    /// </summary>
    public interface IModLoader
    {
        IReadOnlyCollection<IMod> Mods { get; }

        /// <summary>
        /// 重新扫描
        /// </summary>
        void RefreshMods();
    }

    /// <summary>
    /// 属于某个渠道的模组来源，能重新读取其中一个模组
    /// </summary>
    public interface IChannelModLoader : IModLoader
    {
        byte ChannelId { get; }

        void ReloadMod(IMod mod);
    }
}
