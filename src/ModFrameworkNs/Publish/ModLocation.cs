/*
 * Value type naming a mod by channel and UID; equality, hashing and both operators compare the two
 * fields, and default is the value IsLocal matches.
 */
using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 一个模组的位置：来自哪个渠道（1 为本地编辑的模组）和它的唯一编号；全 0 为游戏本体
    /// </summary>
    [Serializable]
    public struct ModLocation : IEquatable<ModLocation>
    {
        public byte ChannelId;
        public ulong UID;

        private static readonly Random random = new Random();

        public ModLocation(byte channelId, ulong uid)
        {
            ChannelId = channelId;
            UID = uid;
        }

        /// <summary>
        /// 游戏本体自己的资源
        /// </summary>
        public static ModLocation LocalLocation => default;

        public bool IsLocal => ChannelId == 0 && UID == 0;

        /// <summary>
        /// 新的模组编号：高位为时间，低位为随机数，不为 0
        /// </summary>
        public static ulong CreateUID()
        {
            var bytes = new byte[2];
            // System.Random is not thread-safe, so the shared instance is locked.
            lock (random)
            {
                random.NextBytes(bytes);
            }

            // The tick count shifted left 16 bits fills the upper bits, which drops its top 16
            // bits, and the two random bytes fill the low 16; e.g. bytes 0x12 and 0x34 give low
            // bits 0x1234.
            var uid = ((ulong)DateTime.UtcNow.Ticks << 16) | (ulong)(bytes[0] << 8 | bytes[1]);
            // Zero is replaced by 1, so a new UID never equals the UID of the default location.
            return uid == 0 ? 1 : uid;
        }

        public bool Equals(ModLocation other) => ChannelId == other.ChannelId && UID == other.UID;

        public override bool Equals(object obj) => obj is ModLocation other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(ChannelId, UID);

        public static bool operator ==(ModLocation a, ModLocation b) => a.Equals(b);

        public static bool operator !=(ModLocation a, ModLocation b) => !a.Equals(b);

        /// <summary>
        /// E.g. channel 1 and UID 42 give 1:42.
        /// </summary>
        public override string ToString() => ChannelId + ":" + UID;
    }
}
