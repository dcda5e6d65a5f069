/*
 * Connects the Pathea.Live LiveMgr singleton to the game. When the manager initializes, it builds
 * a LiveService for each configured channel whose provider is active and registers that channel
 * with LiveMgr to get a Handle. Callers choose one of these services through InitLiveService,
 * which makes it the single active service and moves it from Connecting to Connected once LiveMgr
 * raises its connected event. LiveMgr is ticked on each proxy update, and its chat and gift events
 * are raised again as ILiveChat and ILiveGift wrappers. Every state change, including a stop or a
 * disconnect, fires OnLiveServiceStateChanged, and listeners then read LiveServiceState.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.UtilitiesNs;
using Pathea.Live;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs
{
    public class LiveManager : Singleton<LiveManager>, IManager
    {
        private LiveConfig liveConfig;
        private MonoProxy monoProxy;
       
        public event Action OnLiveServiceStateChanged;
        public event Action<ILiveChat> OnChat;
        public event Action<ILiveGift> OnGift;
        public bool debug = false;

        private LiveService activeLiveService;
        private List<LiveService> liveServices = new List<LiveService>();

        public IReadOnlyList<LiveService> LiveServices => liveServices;
        public LiveService ActiveLiveService => activeLiveService;
        /// <summary>
        /// Reports Unknown whenever no service is active, so listeners can read it without a null
        /// check.
        /// </summary>
        public LiveServiceState LiveServiceState => activeLiveService != null ? activeLiveService.LiveServiceState : LiveServiceState.Unknown;
        /// <summary>
        /// Called from InitAsync. The LiveMgr event handlers are attached before any channel is
        /// registered. A channel whose provider is null or reports inactive gets no LiveService, so
        /// LiveServices can be shorter than the config array.
        /// </summary>
        private void Init()
        {
            MonoProxyUtil.Create(this, out monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            LiveMgr.Instance.ChatEvent += ChatEvent;
            LiveMgr.Instance.GiftEvent += GiftEvent;
            LiveMgr.Instance.DisconnectedEvent += DisconnectedEvent;
            LiveMgr.Instance.ConnectedEvent += ConnectedEvent;
            liveConfig = Framework.ConfigMgr.GetConfig<LiveConfig>();
            foreach (var i in liveConfig.LiveChannelConfigs)
            {
                if (i.liveChannelProvider != null && i.liveChannelProvider.IsActive)
                {
                    LiveService liveService = new LiveService();
                    liveService.ChannelConfig = i;
                    liveService.Channel = i.liveChannelProvider.GetLiveChannel();
                    // InitLiveService later passes the Handle returned here to LiveMgr.Init.
                    liveService.Handle = LiveMgr.Instance.Register(liveService.Channel);
                    liveServices.Add(liveService);
                }
            }
        }

        /// <summary>
        /// Writes to activeLiveService, so a service must have been set by InitLiveService before
        /// LiveMgr reports the connection.
        /// </summary>
        private void ConnectedEvent()
        {
            activeLiveService.LiveServiceState = LiveServiceState.Connected;
            OnLiveServiceStateChanged?.Invoke();
        }

        /// <summary>
        /// A dropped connection goes through the same teardown as a manual stop.
        /// </summary>
        private void DisconnectedEvent()
        {
            StopLiveService();
        }

        /// <summary>
        /// LiveMgr is advanced only through this call from the proxy's update.
        /// </summary>
        private void OnUpdate()
        {
            LiveMgr.Instance.Tick();
        }

        private void GiftEvent(Pathea.Live.Gift gift)
        {
            OnGift?.Invoke(new LiveGift(gift));
        }

        private void ChatEvent(Pathea.Live.Chat chat)
        {
            OnChat?.Invoke(new LiveChat(chat));
        }

        /// <summary>
        /// The previously active service is only marked Unknown here. The new one stays Connecting
        /// while LiveMgr.Init runs. On success, listeners are told about Connecting, and Connected
        /// arrives later through ConnectedEvent. On failure, the service goes back to Unknown and
        /// no service is left active.
        /// </summary>
        public void InitLiveService(LiveService liveService)
        {
            if (activeLiveService != null)
                activeLiveService.LiveServiceState = LiveServiceState.Unknown;
            activeLiveService = liveService;
            activeLiveService.LiveServiceState = LiveServiceState.Connecting;
            if (LiveMgr.Instance.Init(liveService.Handle))
            {
                OnLiveServiceStateChanged?.Invoke();
            }
            else
            {
                activeLiveService.LiveServiceState = LiveServiceState.Unknown;
                activeLiveService = null;
                OnLiveServiceStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns without an event when nothing is active, so a second call, or a disconnect after
        /// a stop, has no effect. Otherwise listeners are notified after the field is cleared, so
        /// they read LiveServiceState as Unknown.
        /// </summary>
        public void StopLiveService()
        {
            if (activeLiveService is null) return;
            activeLiveService.LiveServiceState = LiveServiceState.Unknown;
            LiveMgr.Instance.Terminate();
            activeLiveService = null;
            OnLiveServiceStateChanged?.Invoke();
        }

        /// <summary>
        /// Initialization runs synchronously, and the coroutine ends on its first step.
        /// </summary>
        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        /// <summary>
        /// Destroying the proxy ends the per-update LiveMgr ticks.
        /// </summary>
        void IManager.Dispose()
        {
            MonoProxyUtil.Destroy(ref monoProxy);
        }
        /// <summary>
        /// Copies the fields of a Pathea.Live.Chat into a read-only snapshot when the event fires.
        /// </summary>
        private class LiveChat : ILiveChat
        {
            public LiveChat(Pathea.Live.Chat chat)
            {
                this.guid = chat.senderId;
                this.uName = chat.senderName;
                this.uFace = chat.senderFace;
                this.message = chat.content;
                // Any positive price marks a super chat: a price of 0 gives false, and a price of
                // 5 gives true.
                this.isSupperChat = chat.price > 0;
                this.price = chat.price;
                this.colorHex = chat.textColorHex;
            }
            public string Guid => guid;
            public string UName => uName;
            public string UFace => uFace;
            public string Message => message;
            public bool IsSuperChat => isSupperChat;
            public float Price => price;
            public string ColorHex => colorHex;
         
            private string guid;
            private string uName;
            private string uFace;
            private string message;
            private bool isSupperChat;
            private float price;
            private string colorHex;
        }
        /// <summary>
        /// Copies a Pathea.Live.Gift, mapping senderIcon to UFace, count to GiftNumber and
        /// giftValue to Price.
        /// </summary>
        private class LiveGift : ILiveGift
        {
            public LiveGift(Pathea.Live.Gift gift)
            {
                this.guid = gift.senderId;
                this.uName = gift.senderName;
                this.uFace = gift.senderIcon;
                this.giftName = gift.giftName;
                this.giftNumber = gift.count;
                this.price = gift.giftValue;
            }
            public string Guid => guid;
            public string UName => uName;
            public string UFace => uFace;
            public string GiftName => giftName;
            public int GiftNumber => giftNumber;
            public int Price => price;
          
            private string guid;
            private string uName;
            private string uFace;
            private string giftName;
            private int giftNumber;
            private int price;
        }
    }

    /// <summary>
    /// Holds one configured channel; LiveManager sets its handle at registration and updates its
    /// state as the connection changes.
    /// </summary>
    public class LiveService
    {
        public LiveChannelConfig ChannelConfig { get; set; }
        public IChannel Channel { get; set; }
        public Handle Handle { get; set; }
        public LiveServiceState LiveServiceState { get; set; }
    }
}
