/*
 * The serialized form of a mod's metadata.json, implementing IModMetadata by exposing its fields.
 * Version, Author and Website go through explicit interface members, and name and description come
 * from Desc per language. ChannelIds records the channels the mod was published to, and
 * TryGetChannelId searches it.
 */
using System;
using System.Collections.Generic;
using ModFrameworkNs.Publish;

namespace ModFrameworkNs
{
    /// <summary>
    /// 模组文件夹中 metadata.json 的内容
    /// </summary>
    [Serializable]
    public class LocalModMetadata : IModMetadata
    {
        public ulong UID { get; set; }

        public ModDescData Desc = new ModDescData();

        public string Author;
        public string Website;
        public string Version = "0.0.1";
        public ModVisibilityType ModVisibilityType;

        /// <summary>
        /// 已发布到的渠道及在渠道上的编号
        /// </summary>
        public List<ModChannelId> ChannelIds = new List<ModChannelId>();

        string IModMetadata.Version => Version;

        string IModMetadata.Author => Author;

        string IModMetadata.Website => Website;

        /// <summary>
        /// Gives an empty string, never null, both when Desc is null and when it returns no name.
        /// </summary>
        public string GetName(ModLanguageType language) => Desc?.GetName(language) ?? string.Empty;

        public string GetDescription(ModLanguageType language) => Desc?.GetDesc(language) ?? string.Empty;

        /// <summary>
        /// Returns the first entry with a matching channel; with a null or empty list, modId is
        /// null and the result is false.
        /// </summary>
        public bool TryGetChannelId(byte channelId, out string modId)
        {
            if (ChannelIds != null)
            {
                foreach (var id in ChannelIds)
                {
                    if (id.ChannelId == channelId)
                    {
                        modId = id.UID;
                        return true;
                    }
                }
            }

            modId = null;
            return false;
        }
    }
}
