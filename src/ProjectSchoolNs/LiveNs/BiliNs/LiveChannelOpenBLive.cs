/*
 * Runs a Bilibili interactive-play session for a streamer code: Connect asks BApi to start the
 * play, opens a WebSocketBLiveClient with the returned link and auth body, then starts a heartbeat
 * for the returned game id. Danmaku, gifts and super chats from the socket become Chat and Gift
 * messages for LiveMgr, which is also told of each connect and failure. A MonoProxy update pumps
 * the socket's messages on the main thread. LiveState keeps Connect from running twice and tells
 * Disconnect whether the end request is needed.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Newtonsoft.Json;
using OpenBLive.Runtime;
using OpenBLive.Runtime.Data;
using OpenBLive.Runtime.Utilities;
using Pathea.Bili;
using Pathea.Live;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs.BiliNs
{
    /// <summary>
    /// 互动玩法鉴权码的方式。 支持用户使用 B站直播中心-->创作服务-->互动玩法-->我的项目，为某一个应用生成鉴权码。
    ///使用此种方式开发调试，鉴权码可以长期使用，需要修改代码上开发者配置的应用ID，并发起测试请求。
    /// </summary>
    public class LiveChannelOpenBLive : IChannel
    {
        /// <summary>
        /// Connect proceeds only from Unknown; each failure path returns here.
        /// </summary>
        enum LiveState
        {
            Unknown,
            Connecting,
            Connected
        }

        private const string codeKey = "BLive_Code";

        private const string appId = "YOUR_APP_ID"; // 这是互动玩法项目ID(应用ID)
        private const string accessKeyId = "YOUR_ACCESS_KEY_ID"; // 这是AppKey
        private const string accessKeySecret = "YOUR_ACCESS_KEY_SECRET"; // 这是AppSecret

        private MonoProxy monoProxy;

        private LiveState State;
        private string gameId;
        private WebSocketBLiveClient webSocketBLiveClient;
        private InteractivePlayHeartBeat playHeartBeat;

        string IChannel.GetName()
        {
            return "OpenBLive";
        }

        public string Code
        {
            get => PlayerPrefs.GetString(codeKey, "");
            set => PlayerPrefs.SetString(codeKey, value);
        }

        LiveUserShowMode IChannel.LiveUserShowerMode => LiveUserShowMode.CacheOnly;


        void IChannel.Init()
        {
            // SignUtility gets the key pair before Connect issues any BApi request.
            SignUtility.accessKeySecret = accessKeySecret;
            SignUtility.accessKeyId = accessKeyId;
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            Connect(Code);
        }
        
        private void OnUpdate()
        {
            /* 请求响应在websocket.DispatchMessageQueue中执行，所以要想websocket请求能正常执行，这行代码必须添加 */
            //dispatch message queue
            // 如果使用了其他框架，必须要将这行代码放置到更新Update的方法里。
            if (webSocketBLiveClient != null)
            {
                // Messages are pumped only while the socket reports Open.
                if (webSocketBLiveClient.ws is {State: NativeWebSocket.WebSocketState.Open})
                {
                    webSocketBLiveClient.ws.DispatchMessageQueue();
                }
            }
        }

        void IChannel.Terminate()
        {
            Disconnect();
        }

        public async void Connect(string code) // 身份码
        {
            // Calls made while Connecting or Connected do nothing.
            if (State != LiveState.Unknown)
            {
                return;
            }
            Code = code;
            PlayerPrefs.SetString(codeKey, code);
            State = LiveState.Connecting;
            // Requests go to the production environment, not the test one.
            BApi.isTestEnv = false;

            AppStartInfo startInfo;
            try
            {
                // Network or JSON errors are logged and treated like an empty reply, so both take
                // the same disconnect path.
                startInfo = JsonConvert.DeserializeObject<AppStartInfo>(await BApi.StartInteractivePlay(code, appId));
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                startInfo = null;
            }

            if (startInfo == null)
            {
                State = LiveState.Unknown;
                LiveMgr.Instance.TriggerDisconnect();
                return;
            }

            // A non-zero code is a rejection from the service; its message is shown to the player
            // as a tip.
            if (startInfo.Code != 0)
            {
                Singleton<UIManager>.Instance.ShowTips(startInfo.Message);
                State = LiveState.Unknown;
                LiveMgr.Instance.TriggerDisconnect();
                return;
            }
            ConnectBLiveClient(startInfo);
        }

        private void ConnectBLiveClient(AppStartInfo appStartInfo)
        {
            var wssLink = appStartInfo.GetWssLink(); // 获取长连wss地址
            var authBody = appStartInfo.GetAuthBody(); // 获取ws长连认证报文
            // Handlers are attached before Connect is called, so events from the new socket reach
            // them.
            webSocketBLiveClient = new WebSocketBLiveClient(wssLink, authBody);
            
            webSocketBLiveClient.OnDanmaku += WebSocketBLiveClientOnDanmaku;
            webSocketBLiveClient.OnGift += WebSocketBLiveClientOnGift;
            webSocketBLiveClient.OnGuardBuy += WebSocketBLiveClientOnGuardBuy;
            webSocketBLiveClient.OnSuperChat += WebSocketBLiveClientOnSuperChat;

            // On failure State returns to Unknown and no gameId or heartbeat is set up, so a later
            // Connect can start over.
            try
            {
                webSocketBLiveClient.Connect();
                State = LiveState.Connected;
                LiveMgr.Instance.TriggerConnect();
                Debug.Log("连接成功");
            }
            catch (Exception ex)
            {
                State = LiveState.Unknown;
                LiveMgr.Instance.TriggerDisconnect();
                Debug.Log("连接失败");
                Debug.LogException(ex);
                return;
            }

            gameId = appStartInfo.GetGameId(); // 保存场次Id，心跳和关闭项目使用
 
            // 启动web端项目，需要定时发送项目心跳，否则call/end侧即便在玩法进行期间，也不会收到用户进行操作的请求
            playHeartBeat = new InteractivePlayHeartBeat(gameId, 20000); // 20s发送一次web端项目心跳
            playHeartBeat.HeartBeatError += PlayHeartBeat_HeartBeatError;
            playHeartBeat.HeartBeatSucceed += PlayHeartBeat_HeartBeatSucceed;
            playHeartBeat.Start(); // 开始定时发送心跳
        }

        private void PlayHeartBeat_HeartBeatSucceed()
        {

        }

        private void PlayHeartBeat_HeartBeatError(string json)
        {
            Debug.LogError(json);
        }

        /// <summary>
        /// The heartbeat and proxy are torn down in every state, but the end request, socket
        /// disposal, state reset and disconnect trigger happen only from Connected.
        /// </summary>
        private async void Disconnect()
        {
            playHeartBeat?.Stop(); // 直接调用Stop方法，可以停止定时心跳的协程。
            playHeartBeat?.Dispose();
            playHeartBeat = null;
            MonoProxyUtil.Destroy(ref monoProxy);
            if (State == LiveState.Connected)
            {
                if (webSocketBLiveClient != null)
                {
                    // 游戏结束 ProjectID+游戏场次ID 维护web端项目，持续推送数据
                    // 这个地方要放在websocket中，结束连接之前发送结束项目请求，否则结束项目接口将返回 由于长时间没有收到用户长连请求，call/end已经结束本次游戏。 错误码
                    await BApi.EndInteractivePlay(appId, gameId);
                    webSocketBLiveClient.Dispose();
                    webSocketBLiveClient = null;
                }
                State = LiveState.Unknown;
                LiveMgr.Instance.TriggerDisconnect();
            }
        }

        /// <summary>
        /// Super chats are forwarded as chat, with rmb carried as price.
        /// </summary>
        private void WebSocketBLiveClientOnSuperChat(SuperChat superChat)
        {
            LiveMgr.Instance.ChatMessage(new Chat()
            {
                senderId = superChat.openId,
                senderName = superChat.userName,
                content = superChat.message,
                price = superChat.rmb,
                senderFace = superChat.userFace
            });
        }

        private void WebSocketBLiveClientOnGuardBuy(Guard guard)
        {
           
        }

        /// <summary>
        /// giftNum and price are narrowed to int for the Gift record, and the icon is left null.
        /// </summary>
        private void WebSocketBLiveClientOnGift(SendGift sendGift)
        {
            LiveMgr.Instance.GiftMessage(new Gift()
            {
                senderId = sendGift.openId,
                senderName = sendGift.userName,
                senderIcon = sendGift.userFace,
                giftid = sendGift.giftId,
                giftName = sendGift.giftName,
                giftIcon = null,
                count = (int)sendGift.giftNum,
                giftValue = (int)sendGift.price,
            });
        }

        private void WebSocketBLiveClientOnDanmaku(Dm dm)
        {
            LiveMgr.Instance.ChatMessage(new Chat()
            {
                senderId = dm.openId,
                senderName = dm.userName,
                content = dm.msg,
                senderFace = dm.userFace
            });
            
        }
    }
}
