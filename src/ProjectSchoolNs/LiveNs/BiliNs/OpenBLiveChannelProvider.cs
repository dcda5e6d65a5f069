/*
 * Hands out a new LiveChannelOpenBLive for each request and always reports itself active.
 */
using Pathea.Live;

namespace ProjectSchoolNs.LiveNs.BiliNs
{
    public class OpenBLiveChannelProvider : ILiveChannelProvider
    {
        public bool IsActive => true;

        public IChannel GetLiveChannel()
        {
            return new LiveChannelOpenBLive();
        }
    }
}
