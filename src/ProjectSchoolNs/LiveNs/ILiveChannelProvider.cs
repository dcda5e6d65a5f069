/*
 * Contract exposing an active flag and a live channel.
 */
using Pathea.Live;

namespace ProjectSchoolNs.LiveNs
{
    public interface ILiveChannelProvider
    {
        bool IsActive { get; }
        IChannel GetLiveChannel();
    }
}
