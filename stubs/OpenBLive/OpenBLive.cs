// Stand-in for the Bilibili open live SDK (OpenBLive.Runtime, NativeWebSocket): no live server is reachable here, so starting a session answers an error; client messages come only from WebSocketBLiveClient.Receive (a test's own call).
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenBLive.Runtime.Data;

namespace OpenBLive.Runtime.Utilities
{
    public static class SignUtility
    {
        public static string accessKeyId;
        public static string accessKeySecret;
    }
}

namespace OpenBLive.Runtime.Data
{
    public class AppStartInfo
    {
        [JsonProperty("code")] public int Code;
        [JsonProperty("message")] public string Message;
        [JsonProperty("data")] public JObject Data;

        public string GetGameId() => (string)Data?["game_info"]?["game_id"];

        public string GetWssLink() => (string)Data?["websocket_info"]?["wss_link"]?[0];

        public string GetAuthBody() => (string)Data?["websocket_info"]?["auth_body"];
    }

    public class Dm
    {
        public string openId, userName, userFace, msg;
    }

    public class SendGift
    {
        public string openId, userName, userFace, giftName;
        public long giftId, giftNum, price;
    }

    public class Guard
    {
        public string openId, userName;
        public long guardLevel;
    }

    public class SuperChat
    {
        public string openId, userName, userFace, message;
        public long rmb;
    }
}

namespace OpenBLive.Runtime
{
    public static class BApi
    {
        public static bool isTestEnv;

        static string Unreachable() => JsonConvert.SerializeObject(new { code = -1, message = "No live server is reachable from here." });

        public static Task<string> StartInteractivePlay(string code, string appId) => Task.FromResult(Unreachable());

        public static Task<string> EndInteractivePlay(string appId, string gameId) => Task.FromResult(Unreachable());
    }

    public class InteractivePlayHeartBeat : IDisposable
    {
        public readonly string gameId;
        public readonly int interval;

        public event Action HeartBeatSucceed;
        public event Action<string> HeartBeatError;

        public InteractivePlayHeartBeat(string gameId, int interval)
        {
            this.gameId = gameId;
            this.interval = interval;
        }

        // Each beat would reach the server: there is none, so the first beat reports the error.
        public void Start() => HeartBeatError?.Invoke("No live server is reachable from here.");

        public void Stop() { }

        public void Dispose() { }
    }

    public class WebSocketBLiveClient : IDisposable
    {
        public NativeWebSocket.WebSocket ws;
        readonly string url, authBody;

        public event Action<Dm> OnDanmaku;
        public event Action<SendGift> OnGift;
        public event Action<Guard> OnGuardBuy;
        public event Action<SuperChat> OnSuperChat;

        public WebSocketBLiveClient(string url, string authBody)
        {
            this.url = url;
            this.authBody = authBody;
        }

        public void Connect()
        {
            if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("No live server address.");
            throw new InvalidOperationException("No live server is reachable from here: " + url);
        }

        // Handles one server message ({"cmd": ..., "data": {...}}), raising the event of its kind.
        public void Receive(string json)
        {
            var msg = JObject.Parse(json);
            var data = msg["data"];
            switch ((string)msg["cmd"])
            {
                case "LIVE_OPEN_PLATFORM_DM": OnDanmaku?.Invoke(data.ToObject<Dm>()); break;
                case "LIVE_OPEN_PLATFORM_SEND_GIFT": OnGift?.Invoke(data.ToObject<SendGift>()); break;
                case "LIVE_OPEN_PLATFORM_GUARD": OnGuardBuy?.Invoke(data.ToObject<Guard>()); break;
                case "LIVE_OPEN_PLATFORM_SUPER_CHAT": OnSuperChat?.Invoke(data.ToObject<SuperChat>()); break;
            }
        }

        public void Dispose() => ws = null;
    }
}

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    public class WebSocket
    {
        public WebSocketState State { get; internal set; } = WebSocketState.Closed;

        public void DispatchMessageQueue() { }
    }
}
