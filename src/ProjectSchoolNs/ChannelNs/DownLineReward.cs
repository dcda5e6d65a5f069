/*
 * Serializable data for channel pre-order rewards. It lists badges, each with an icon and a
 * localized name and description, plus furniture and character suit IDs picked through editor
 * selector attributes.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.ChannelNs
{
    [System.Serializable]
    [I18nText]
    public class ChannelPreOrderReward
    {
        public ChannelBadgeConfig[] Badges;
        [FurnitureSelector]
        public long[] FurnitureIds = System.Array.Empty<long>();
        [CharacterSuitSelecter]
        public long[] PresidentSuitIds = System.Array.Empty<long>();
        [CharacterSuitSelecter]
        public long[] PresidentFemaleSuitIds = System.Array.Empty<long>();
        [CharacterSuitSelecter]
        public long[] StudentMaleSuitIds = System.Array.Empty<long>();
        [CharacterSuitSelecter]
        public long[] StudentFemaleSuitIds = System.Array.Empty<long>();
    }
    [System.Serializable]
    [I18nText]
    public class ChannelBadgeConfig
    {
        public UnityEngine.Sprite Icon;
        public I18nText BadgeName;
        public I18nText BadgeDesc;
    }
}
