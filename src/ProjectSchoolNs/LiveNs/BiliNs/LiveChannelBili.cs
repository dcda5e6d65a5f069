/*
 * Bridges the Bili Sdk to LiveMgr: Init creates the Sdk, maps its chat, super chat and gift events
 * to Chat and Gift messages and its connect and disconnect events to LiveMgr triggers, then
 * initialises it and shows the login window. Terminate shuts the Sdk down and drops it.
 */
using FrameworkNs.UtilitiesNs;
using OpenBLive.Runtime;
using OpenBLive.Runtime.Data;
using Pathea.Bili;
using Pathea.Live;

namespace ProjectSchoolNs.LiveNs.BiliNs
{
    public class LiveChannelBili : IChannel
    {
        private Sdk sdk;

        string IChannel.GetName()
        {
            return "Bili";
        }

        LiveUserShowMode IChannel.LiveUserShowerMode => LiveUserShowMode.CacheOnly;

        void IChannel.Init()
        {
            sdk = new Sdk();
            sdk.ChatEvent += (ChatInfo info) => { LiveMgr.Instance.ChatMessage(new Chat() { senderId = info.openId, senderName = info.uname, content = info.msg, senderFace = info.uface }); };
            // Super chats go through ChatMessage like ordinary chat, with rmb carried as price.
            sdk.SupperChatEvent += (SupperChatInfo info) => { LiveMgr.Instance.ChatMessage(new Chat() { senderId = info.openId, senderName = info.uname, content = info.message, price = info.rmb, senderFace = info.uface }); };
            sdk.GiftEvent += (GiftInfo info) => { LiveMgr.Instance.GiftMessage(new Gift() { senderId = info.openId, senderName = info.uname, senderIcon = info.uface, giftid = info.gift_id, giftName = info.gift_name, giftIcon = null, count = info.gift_num, giftValue = info.price }); }; 
            sdk.DisconnectedEvent += () => { LiveMgr.Instance.TriggerDisconnect(); };
            sdk.ConnectedEvent += () => { LiveMgr.Instance.TriggerConnect(); };
            sdk.Initilize();
            sdk.ShowLoginWindow();
        }
        
        void IChannel.Terminate()
        {
            // The null check makes Terminate harmless when Init never ran or Terminate already
            // ran.
            if(sdk != null)
            {
                sdk.Terminate();
                sdk = null;
            }
        }
    }
}
