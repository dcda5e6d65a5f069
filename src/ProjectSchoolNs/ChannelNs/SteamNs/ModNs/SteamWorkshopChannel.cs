using System;
using System.Collections.Generic;
using ModFrameworkNs;
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.ChannelNs.SteamNs.ModNs
{
    /// <summary>
    /// 创意工坊渠道（渠道 2）。这里没有 Steam 客户端：没有已订阅的模组，上传总是失败
    /// </summary>
    public class SteamWorkshopChannel : IChannel, ICanUploadChannel
    {
        public const byte SteamChannelId = 2;

        private readonly List<IMod> mods = new List<IMod>();

        public byte ChannelId => SteamChannelId;

        public IReadOnlyCollection<IMod> Mods => mods;

        public void Init()
        {
            mods.Clear();
        }

        public void RefreshMods()
        {
            mods.Clear();
        }

        public void ReloadMod(IMod mod)
        {
            if (mod is LocalMod localMod)
            {
                localMod.Reload();
            }
        }

        public void UpdateModData(LocalMod mod, string changeNote, Action onSucceed, Action<ModUpdateErrorReason> onFailed)
        {
            onFailed?.Invoke(new ModUpdateErrorReason(ModUpdateErrorReason.Type.Other, "Steam is not available"));
        }

        public void OpenModUrl(string modId)
        {
        }

        public void OpenWorkshopUrl()
        {
        }
    }
}
