/*
 * Defines the channel list LiveManager reads at startup; each entry holds display data plus a
 * provider that decides whether a live service is built for it.
 */
using FrameworkNs.ConfigNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    [CreateAssetMenu(menuName = "DataTable/Manager/LiveConfig", fileName = "LiveConfig")]
    public class LiveConfig : ScriptableObject, IConfig
    {
        public LiveChannelConfig[] LiveChannelConfigs;
    }

    [Serializable]
    [I18nText]
    public class LiveChannelConfig
    {
        public I18nText Name;
        public Sprite Icon;
        public LivePlatformType PlatformType;
        public Color typeColor;
        public string url;
        public bool HasGiftFunction;
        /// <summary>
        /// [SerializeReference] lets this field store any ILiveChannelProvider implementation.
        /// </summary>
        [SerializeReference] public ILiveChannelProvider liveChannelProvider;
    }

}
