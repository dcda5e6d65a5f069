/*
 * Declares the two channel roles. IChannel adds an Init step to a channel's mod loader.
 * ICanUploadChannel is a separate interface, so a channel can load mods without supporting upload.
 */
namespace ModFrameworkNs
{
    /// <summary>
    /// 模组发布渠道（如创意工坊），同时是该渠道已订阅模组的来源
    /// </summary>
    public interface IChannel : IChannelModLoader
    {
        void Init();
    }

    /// <summary>
    /// 能把本地模组上传的渠道
    /// </summary>
    public interface ICanUploadChannel
    {
        void UpdateModData(LocalMod mod, string changeNote, System.Action onSucceed, System.Action<ModUpdateErrorReason> onFailed);

        void OpenModUrl(string modId);

        void OpenWorkshopUrl();
    }
}
