// Stand-in for the Pathea live-streaming SDK (Pathea.Live): channels are registered and started here; their chat, gift and connection messages are queued and raised on Tick.
using System;
using System.Collections.Generic;

namespace Pathea.Live
{
    public enum LiveUserShowMode
    {
        CacheOnly,
        Avg,
        Name,
    }

    // One live platform connection; LiveMgr starts and stops it.
    public interface IChannel
    {
        string GetName();

        LiveUserShowMode LiveUserShowerMode { get; }

        void Init();

        void Terminate();
    }

    public class Chat
    {
        public string senderId, senderName, senderFace, content, textColorHex;
        public long price;
    }

    public class Gift
    {
        public string senderId, senderName, senderIcon, giftName, giftIcon;
        public long giftid;
        public int count, giftValue;
    }

    public sealed class Handle
    {
        internal readonly IChannel Channel;

        internal Handle(IChannel channel)
        {
            Channel = channel;
        }
    }

    public class LiveMgr
    {
        public static LiveMgr Instance { get; } = new LiveMgr();

        public event Action<Chat> ChatEvent;
        public event Action<Gift> GiftEvent;
        public event Action ConnectedEvent;
        public event Action DisconnectedEvent;

        // Channels report from any thread; the messages wait here until the next Tick.
        private readonly List<Action> pending = new List<Action>();
        private readonly List<Action> running = new List<Action>();
        private IChannel active;

        public Handle Register(IChannel channel) => new Handle(channel);

        // Starts the handle's channel as the active one, stopping the one active before.
        public bool Init(Handle handle)
        {
            if (handle?.Channel == null) return false;
            if (active != null && active != handle.Channel) Terminate();
            active = handle.Channel;
            try
            {
                active.Init();
                return true;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                active = null;
                return false;
            }
        }

        // Stops the active channel; messages it queued and not yet raised are dropped.
        public void Terminate()
        {
            var channel = active;
            active = null;
            lock (pending) pending.Clear();
            channel?.Terminate();
        }

        public void ChatMessage(Chat chat) => Post(() => ChatEvent?.Invoke(chat));

        public void GiftMessage(Gift gift) => Post(() => GiftEvent?.Invoke(gift));

        public void TriggerConnect() => Post(() => ConnectedEvent?.Invoke());

        public void TriggerDisconnect() => Post(() => DisconnectedEvent?.Invoke());

        // Raises the queued messages in the order they came.
        public void Tick()
        {
            running.Clear();
            lock (pending)
            {
                running.AddRange(pending);
                pending.Clear();
            }
            foreach (var raise in running) raise();
        }

        private void Post(Action raise)
        {
            lock (pending) pending.Add(raise);
        }
    }
}
