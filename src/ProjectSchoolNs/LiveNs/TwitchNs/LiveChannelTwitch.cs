using System;
using Pathea.Live;

namespace ProjectSchoolNs.LiveNs.TwitchNs
{
    [Serializable]
    public class TwitchLiveChannelProvider : ILiveChannelProvider
    {
        public bool IsActive => true;

        public IChannel GetLiveChannel()
        {
            return new LiveChannelTwitch();
        }
    }

    /// <summary>
    /// Twitch channel for the chat of channelName. No chat server is reachable from here, so
    /// starting it ends at once through LiveMgr's disconnect, as a refused connection would.
    /// </summary>
    public class LiveChannelTwitch : IChannel
    {
        public string channelName;

        string IChannel.GetName()
        {
            return "Twitch";
        }

        LiveUserShowMode IChannel.LiveUserShowerMode => LiveUserShowMode.Name;

        void IChannel.Init()
        {
            if (string.IsNullOrEmpty(channelName))
            {
                return;
            }
            LiveMgr.Instance.TriggerDisconnect();
        }

        void IChannel.Terminate()
        {
        }
    }
}
