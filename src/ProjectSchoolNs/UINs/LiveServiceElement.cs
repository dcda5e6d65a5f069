/*
 * Shows one live-streaming service entry: its name, icon, type color, an optional link button,
 * connect and disconnect buttons, and a single input that is reused for whatever value the channel
 * type needs. SetLiveService has to run before the buttons are clicked, because both click
 * handlers use the liveService it stores. Connecting and disconnecting go through the LiveManager
 * singleton. Text typed into the input is written straight back onto the channel object through a
 * separate callback for each channel type.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.LiveNs.AcFunNs;
using ProjectSchoolNs.LiveNs.BiliNs;
using ProjectSchoolNs.LiveNs.TwitchNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class LiveServiceElement : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private TMP_Text nameTxt;
        [SerializeField]
        private Button connectBtn;
        [SerializeField]
        private Button disconnectBtn;

        [SerializeField]
        private UrlClickOpen urlClickButton;

        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private SettingElement_Input codeInput;
        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private Image typeBG;
        LiveService liveService;

        private void Awake()
        {
            connectBtn.onClick.AddListener(ClickConnect);
            disconnectBtn.onClick.AddListener(ClickDisconnect);
        }

        private void ClickDisconnect()
        {
            Singleton<LiveManager>.Instance.StopLiveService();
        }

        private void ClickConnect()
        {
            // A Twitch channel needs a channel name before it can connect; if the name is empty,
            // an error is logged and nothing starts. Other channel types go to InitLiveService
            // without any check here.
            if (liveService.Channel is LiveChannelTwitch twitch)
            {
                if (string.IsNullOrEmpty(twitch.channelName))
                {
                    Debug.LogError("请输入频道ID");
                    return;
                }
                Singleton<LiveManager>.Instance.InitLiveService(liveService);
            }
            else
            {
                Singleton<LiveManager>.Instance.InitLiveService(liveService);
            }
        }

        public void SetLiveService(LiveService liveService, bool isActive)
        {
            this.liveService = liveService;
            // If isActive is false, the canvas group blocks input to the whole entry, whatever the
            // button states set below.
            canvasGroup.interactable = isActive;
            nameTxt.text = liveService.ChannelConfig.Name.GetText();
            image.sprite = liveService.ChannelConfig.Icon;
            typeBG.color = liveService.ChannelConfig.typeColor;

            urlClickButton.gameObject.SetActive(!string.IsNullOrEmpty(liveService.ChannelConfig.url));
            urlClickButton.urlText = liveService.ChannelConfig.url;

            // In the Unknown state only connect is enabled; while Connecting or Connected only
            // disconnect is enabled. Any other state leaves both buttons as they were before.
            switch (this.liveService.LiveServiceState)
            {
                case LiveServiceState.Unknown:
                    connectBtn.interactable = true;
                    disconnectBtn.interactable = false;
                    break;
                case LiveServiceState.Connecting:
                case LiveServiceState.Connected:
                    connectBtn.interactable = false;
                    disconnectBtn.interactable = true;
                    break;
            }

            // The input starts hidden and is shown only for the three channel types below. Each of
            // those branches sets its own label, its current value and its write-back callback.
            codeInput.gameObject.SetActive(false);
            if (liveService.Channel is LiveChannelOpenBLive openBLive)
            {
                codeInput.gameObject.SetActive(true);
                codeInput.SetData(Framework.I18nMgr.GetText("身份码"), openBLive.Code, OnOpenBLiveCodeValueChanged);
            }

            if (liveService.Channel is LiveChannelTwitch twitch)
            {
                // Twitch channel IDs are shown as plain text, while the AcFun value below is
                // masked like a password. The OpenBLive branch leaves inputField's content type as
                // it was before.
                inputField.contentType = TMP_InputField.ContentType.Standard;
                codeInput.gameObject.SetActive(true);
                codeInput.SetData(Framework.I18nMgr.GetText("频道ID"), twitch.channelName, OnTwitchChannelValueChanged);
            }

            if (liveService.Channel is LiveChannelAcFun acFun)
            {
                inputField.contentType = TMP_InputField.ContentType.Password;
                codeInput.gameObject.SetActive(true);
                codeInput.SetData(Framework.I18nMgr.GetText("UID"), acFun.Code, OnAcFunChannelValueChanged);
            }
        }

        /// <summary>
        /// Each callback first checks that the stored service still has the matching channel type,
        /// so a value is only written onto a channel of the type it was meant for.
        /// </summary>
        private void OnOpenBLiveCodeValueChanged(string value)
        {
            if (liveService.Channel is LiveChannelOpenBLive openBLive)
            {
                openBLive.Code = value;
            }
        }
        private void OnTwitchChannelValueChanged(string value)
        {
            if (liveService.Channel is LiveChannelTwitch twitch)
            {
                twitch.channelName = value;
            }
        }
        private void OnAcFunChannelValueChanged(string value)
        {
            if (liveService.Channel is LiveChannelAcFun acFun)
            {
                acFun.Code = value;
            }
        }
    }
}
