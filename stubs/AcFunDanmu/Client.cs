// Stand-in for the AcFunDanmu client library: no AcFun server is behind it, so a session with a room code stays open with no one in the room until it is
// stopped; signals come only from Client.Receive (a test's own call).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AcFunDanmu
{
    public class GiftInfo
    {
        public string Name;
        public Uri Pic;
    }

    public class Client
    {
        // The gift catalogue, which the server hands over on Initialize; here the stand-in's own two gifts (no pictures).
        public static Dictionary<long, GiftInfo> Gifts { get; } = new Dictionary<long, GiftInfo>();

        public event Action<string, byte[]> Handler;

        public string Code { get; private set; }

        public Task Initialize(string code)
        {
            Code = code;
            Gifts[1] = new GiftInfo { Name = "香蕉", Pic = new Uri("about:blank") };
            Gifts[2] = new GiftInfo { Name = "鲜花", Pic = new Uri("about:blank") };
            return Task.CompletedTask;
        }

        TaskCompletionSource<bool> session;

        // Runs one live session until it is stopped and reports whether it ended normally; with no room code there is no
        // room to join, and the session ends at once.
        public Task<bool> Start()
        {
            if (string.IsNullOrEmpty(Code)) return Task.FromResult(false);
            session = new TaskCompletionSource<bool>();
            return session.Task;
        }

        public void Stop() => session?.TrySetResult(true);

        // Hands one signal (type name and payload) to the handlers, as the server connection would.
        public void Receive(string messageType, byte[] payload) => Handler?.Invoke(messageType, payload);
    }

    // Signal payloads are the messages' JSON bytes here (the stand-in has no protobuf schema).
    public class MessageParser<T>
    {
        public T ParseFrom(byte[] data) => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
    }

    public abstract class Message<T> where T : Message<T>
    {
        public static MessageParser<T> Parser { get; } = new MessageParser<T>();

        public byte[] ToByteArray() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
    }

    public class ZtLiveScActionSignal : Message<ZtLiveScActionSignal>
    {
        public class Types
        {
            public class Item
            {
                public string SingalType;
                public List<byte[]> Payload = new List<byte[]>();
            }
        }

        public List<Types.Item> Item = new List<Types.Item>();
    }

    public class ImageCdnNode
    {
        public string Url;
    }

    public class ZtLiveUserInfo
    {
        public long UserId;
        public string Nickname;
        public List<ImageCdnNode> Avatar = new List<ImageCdnNode>();
    }

    public class CommonActionSignalComment : Message<CommonActionSignalComment>
    {
        public string Content;
        public ZtLiveUserInfo UserInfo;
    }
}

namespace AcFunDanmu.Models.Client
{
    public class CommonActionSignalGift : Message<CommonActionSignalGift>
    {
        public long GiftId;
        public int Count;
        public int Combo;
        public int Value;
        public AcFunDanmu.ZtLiveUserInfo User;
    }
}
