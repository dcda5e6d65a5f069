/*
 * Pairs a channel's byte id with the mod's string id on that channel; LocalModMetadata keeps a
 * list of these, and TryGetChannelId returns UID for a matching ChannelId.
 */
using System;

namespace ModFrameworkNs
{
    /// <summary>
    /// 模组在一个发布渠道上的编号（如创意工坊的物品编号）
    /// </summary>
    [Serializable]
    public struct ModChannelId
    {
        public byte ChannelId;
        public string UID;

        public ModChannelId(byte channelId, string uid)
        {
            ChannelId = channelId;
            UID = uid;
        }
    }
}
