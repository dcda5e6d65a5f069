/*
 * Connects to an AcFun live room with a code kept in PlayerPrefs and turns incoming comment and
 * gift signals into Chat and Gift messages for LiveMgr. The provider hands out a new
 * LiveChannelAcFun per request. Init creates a MonoProxy whose per-frame update drains messages,
 * then starts Connect. The client's handler only queues raw payloads under a lock, and OnUpdate
 * moves them to a second list and parses them outside the lock. Terminate destroys the proxy,
 * detaches the handler and stops the client.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using System.Threading;
using AcFunDanmu;
using AcFunDanmu.Models.Client;
using Pathea.Live;
using UnityEngine;

namespace ProjectSchoolNs.LiveNs.AcFunNs
{
    [Serializable]
    public class AcFunLiveChannelProvider : ILiveChannelProvider
    {
        public bool IsActive => true;

        public IChannel GetLiveChannel()
        {
            return new LiveChannelAcFun();
        }
    }
}

namespace ProjectSchoolNs.LiveNs.AcFunNs
{
    public class LiveChannelAcFun : IChannel
    {
        private struct MessageStruct
        {
            public string MessageType;
            public byte[] Buffer;
        }
        
        /// <summary>
        /// Filled by CacheSignal and emptied by OnUpdate; it is also the lock object both of them
        /// use.
        /// </summary>
        private List<MessageStruct> messageStructs = new List<MessageStruct>(128);

        /// <summary>
        /// Reused each frame so parsing and LiveMgr calls run without holding the lock.
        /// </summary>
        private List<MessageStruct> handleMessageStructs = new List<MessageStruct>(128);

        private const string codeKey = "AcFun_Code";

        private Client client;

        private MonoProxy monoProxy;

        public string Code
        {
            get => PlayerPrefs.GetString(codeKey, "");
            set => PlayerPrefs.SetString(codeKey, value);
        }

        string IChannel.GetName()
        {
            return "AcFun";
        }

        LiveUserShowMode IChannel.LiveUserShowerMode => LiveUserShowMode.CacheOnly;

        void IChannel.Init()
        {
            // The proxy supplies the per-frame callback that drains queued signals; without it
            // messages would only pile up.
            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;
            Connect(Code);
        }

        void IChannel.Terminate()
        {
            MonoProxyUtil.Destroy(ref monoProxy);
            if (client != null)
            {
                // Clearing client afterwards also ends Connect's retry loop, which breaks when
                // client is null.
                client.Handler -= CacheSignal;
                client.Stop();
                client = null;
            }
        }

        private void OnUpdate()
        {
            if (messageStructs.Count <= 0)
            {
                return;
            }
            
            handleMessageStructs.Clear();
            
            // Copy everything queued so far, then clear, both under the lock; payloads added after
            // this wait for the next frame.
            lock (messageStructs)
            {
                handleMessageStructs.AddRange(messageStructs);
                messageStructs.Clear();
            }

            for (int i = 0; i < handleMessageStructs.Count; i++)
            {
                var messageStruct = handleMessageStructs[i];
                HandleSignal(messageStruct.MessageType, messageStruct.Buffer);
            }
        }

        public async void Connect(string code)
        {
            // One session at a time: a later call does nothing until Terminate clears client.
            if (client != null)
            {
                return;
            }
            
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            int retry = 0;
            client = new Client();
            await client.Initialize(code);
            client.Handler += CacheSignal;
            
            // When it elapses the timer resets the retry counter, so only closes that come close
            // together use up the retry budget.
            var resetTimer = new System.Timers.Timer(10000);
            resetTimer.Elapsed += (object s, System.Timers.ElapsedEventArgs e) =>
            {
                retry = 0;
            };
            
            LiveMgr.Instance.TriggerConnect();
            // Start returning false means the connection closed. Trace: the first close sets retry
            // to 1 and starts the timer; second and third closes within 10 s restart it and reach
            // 2 and 3; a fourth breaks. If 10 s pass between closes, retry drops back to 0.
            while (!await client.Start())
            {
                if (retry >= 3 || client == null) break;

                if (retry > 0)
                {
                    resetTimer.Stop();
                }

                Debug.Log("Client closed, retrying");
                retry++;
                resetTimer.Start();
            }
            
            // Reached whenever the loop ends, so LiveMgr is told of the disconnect here.
            Debug.Log("Client closed, maybe live is end");
            LiveMgr.Instance.TriggerDisconnect();
        }
        
        private void CacheSignal(string messagetype, byte[] payload)
        {
            lock (messageStructs)
            {
                messageStructs.Add(new MessageStruct()
                {
                    MessageType = messagetype,
                    Buffer = payload,
                }); 
            }
        }

        /// <summary>
        /// Only ZtLiveScActionSignal payloads are handled; each item has a signal type and a list
        /// of nested payloads, and only comment and gift types become messages.
        /// </summary>
        private void HandleSignal(string messagetType, byte[] payload)
        {
            if (messagetType == "ZtLiveScActionSignal")
            {
                var signal = AcFunDanmu.ZtLiveScActionSignal.Parser.ParseFrom(payload);
                foreach (var item in signal.Item)
                {
                    string actionType = item.SingalType;
                    switch (actionType)
                    {
                        case "CommonActionSignalComment":
                            foreach (var comment in item.Payload)
                            {
                                var content = AcFunDanmu.CommonActionSignalComment.Parser.ParseFrom(comment);
                                // Uses the first avatar URL, or an empty string when the user has
                                // none.
                                LiveMgr.Instance.ChatMessage(new Chat()
                                {
                                    senderName = content.UserInfo.Nickname,
                                    senderId = content.UserInfo.UserId.ToString(),
                                    senderFace = content.UserInfo.Avatar.Count > 0 ? content.UserInfo.Avatar[0].Url : "",
                                    content = content.Content
                                });
                            }
                            break;
                        case "CommonActionSignalGift":
                            foreach (var comment in item.Payload)
                            {
                                var content = CommonActionSignalGift.Parser.ParseFrom(comment);
                                // Known gift ids take name and picture from Client.Gifts, with
                                // count as Count times Combo, e.g. 2 per send at combo 5 gives 10;
                                // gift id 1 is given a fixed value of 1000.
                                if (Client.Gifts.TryGetValue(content.GiftId, out var gift))
                                {
                                    LiveMgr.Instance.GiftMessage(new Gift()
                                    {
                                        senderName = content.User.Nickname,
                                        senderId = content.User.UserId.ToString(),
                                        senderIcon = content.User.Avatar.Count > 0 ? content.User.Avatar[0].Url : "",
                                        giftName = gift.Name,
                                        giftIcon = gift.Pic.ToString(),
                                        count = content.Count * content.Combo,
                                        giftid = content.GiftId,
                                        giftValue = content.GiftId == 1 ? 1000 : content.Value,
                                    });
                                }
                                else
                                {
                                    // Unknown gift ids still produce a message, with empty name
                                    // and icon, the raw Count and the reported Value.
                                    LiveMgr.Instance.GiftMessage(new Gift()
                                    {
                                        senderName = content.User.Nickname,
                                        senderId = content.User.UserId.ToString(),
                                        senderIcon = content.User.Avatar.Count > 0 ? content.User.Avatar[0].Url : "",
                                        giftName = "",
                                        giftIcon = "",
                                        count = content.Count,
                                        giftid = content.GiftId,
                                        giftValue = content.Value,
                                    });
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
