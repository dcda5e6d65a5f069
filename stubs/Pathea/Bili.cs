// Stand-in for the Pathea live-streaming SDK (Pathea.Bili): its Bilibili login needs a live server, none is reachable here, so the login reports a disconnect; messages come only from Sdk.Receive (a test's own call).
using System;

namespace Pathea.Bili
{
    public class ChatInfo
    {
        public string openId, uname, uface, msg;
    }

    public class SupperChatInfo
    {
        public string openId, uname, uface, message;
        public long rmb;
    }

    public class GiftInfo
    {
        public string openId, uname, uface, gift_name;
        public long gift_id;
        public int gift_num, price;
    }

    public class Sdk
    {
        public event Action<ChatInfo> ChatEvent;
        public event Action<SupperChatInfo> SupperChatEvent;
        public event Action<GiftInfo> GiftEvent;
        public event Action ConnectedEvent;
        public event Action DisconnectedEvent;

        public void Initilize() { }

        // The login window would sign the streamer in on the live server: there is none, so it ends not connected.
        public void ShowLoginWindow() => DisconnectedEvent?.Invoke();

        public void Terminate() { }

        // Hands one message to the handlers of its kind, as the server connection would.
        public void Receive(object message)
        {
            switch (message)
            {
                case ChatInfo chat: ChatEvent?.Invoke(chat); break;
                case SupperChatInfo superChat: SupperChatEvent?.Invoke(superChat); break;
                case GiftInfo gift: GiftEvent?.Invoke(gift); break;
            }
        }
    }
}
