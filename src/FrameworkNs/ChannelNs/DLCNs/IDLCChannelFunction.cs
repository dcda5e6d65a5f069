using System.Collections.Generic;

namespace FrameworkNs.ChannelNs.DLCNs
{
    /// <summary>
    /// The DLC the player owns on the channel.
    /// </summary>
    public interface IDLCChannelFunction : IChannelFunction
    {
        /// <summary>
        /// Adds the platform ids of the owned DLC; with forceIgnoreOwningCheck, of every DLC.
        /// </summary>
        void GetAllDlc(ICollection<ulong> dlcIds, bool forceIgnoreOwningCheck);
    }
}
