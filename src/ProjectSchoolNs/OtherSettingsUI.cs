/*
 * Settings page for live streaming: lists the available live services and binds sliders, a text
 * input and toggles to the live settings. Every edit writes the setting's pending ModifyValue and
 * flags the owning settings window as modified, so InitWindow must run before any control callback
 * fires. The page re-renders on enable and whenever the live manager reports a service state
 * change, and its reset, apply, revert and switch hooks do nothing.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ProjectSchoolNs.SettingNs;

namespace ProjectSchoolNs
{
    public class OtherSettingsUI : MonoBehaviour, ISettingWindowPart
    {
        [SerializeField] private SettingElement_toggle livePanelToggle;
        [SerializeField] private SettingElement_Input titleInput;
        [SerializeField] private SettingElement_Slider maxUserSlider;
        [SerializeField] private SettingElement_toggle directJoinToggle;
        [SerializeField] private SettingElement_toggle showGiftReminder;
        [SerializeField] private SettingElement_Slider giftReminderThreshold;
        [SerializeField] private LiveServiceElement liveServicePrefab;
        [SerializeField] private Transform liveServiceRoot;
        [SerializeField] private GameObject livePanel;


        private SimpleElementContainer<LiveServiceElement> liveServiceElements;

        private void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable, so refreshes only happen while the
            // page is visible.
            Singleton<LiveManager>.Instance.OnLiveServiceStateChanged += RefreshLive;
            livePanel.gameObject.SetActive(true);
            OnRefreshUI();
        }

        private void OnDisable()
        {
            Singleton<LiveManager>.Instance.OnLiveServiceStateChanged -= RefreshLive;
        }

        private void RefreshLive()
        {
            if (liveServiceElements == null)
            {
                liveServiceElements = new SimpleElementContainer<LiveServiceElement>(liveServicePrefab, liveServiceRoot);
            }


            using (var scope = liveServiceElements.InitVisibleElementByScope())
            {
                foreach (var liveService in Singleton<LiveManager>.Instance.LiveServices)
                {
                    var element = scope.TakeOne();
                    // A service row is enabled when no service is active or when it is the active
                    // one, so an active service locks out the others.
                    element.SetLiveService(liveService, Singleton<LiveManager>.Instance.ActiveLiveService == null || Singleton<LiveManager>.Instance.ActiveLiveService == liveService);
                }
                var liveSettings = Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings;

                // The slider offers 10 to 200; the callback clamps as well, so 250 is stored as
                // 200 and 7.6 as 10.
                maxUserSlider.SetData(Framework.I18nMgr.GetText("直播用户数量上限"), liveSettings.MaxLiveUserCount.ModifyValue, 10, 200, delegate(float cur)
                {
                    liveSettings.MaxLiveUserCount.SetModifyValue((int)Mathf.Clamp(cur, 10f, 200f));
                    settingWindow.IsModify = true;
                });

                titleInput.SetData(Framework.I18nMgr.GetText("直播交互面板标题"), liveSettings.LiveTitle.ModifyValue, delegate(string cur)
                {
                    liveSettings.LiveTitle.SetModifyValue(cur);
                    settingWindow.IsModify = true;
                });

                directJoinToggle.SetData(Framework.I18nMgr.GetText("key观众直接加入", "入学申请需要主播批准"), liveSettings.NeedRecruit.ModifyValue, delegate(bool cur)
                {
                    liveSettings.NeedRecruit.SetModifyValue(cur);
                    settingWindow.IsModify = true;
                });
                showGiftReminder.SetData(Framework.I18nMgr.GetText("显示礼物提示", "显示礼物提示"), liveSettings.ShowGiftReminder.ModifyValue, delegate(bool cur)
                {
                    liveSettings.ShowGiftReminder.SetModifyValue(cur);
                    var currentLiveService = Singleton<LiveManager>.Instance.ActiveLiveService;
                    // The threshold slider is shown only when the reminder is on and either no
                    // service is active or the active channel has a gift function; a null
                    // ChannelConfig fails the property pattern.
                    giftReminderThreshold.gameObject.SetActive((currentLiveService == null || currentLiveService.ChannelConfig is { HasGiftFunction: true }) &&
                                                               liveSettings.ShowGiftReminder.ModifyValue);
                    settingWindow.IsModify = true;
                });
                giftReminderThreshold.gameObject.SetActive(liveSettings.ShowGiftReminder.ModifyValue);
                giftReminderThreshold.SetData(Framework.I18nMgr.GetText("礼物提示下限", "礼物提示下限"), liveSettings.GiftReminderThreshold.ModifyValue, 0, 500, delegate(float cur)
                {
                    liveSettings.GiftReminderThreshold.SetModifyValue((int)cur);
                    settingWindow.IsModify = true;
                });
                var activeLiveService = Singleton<LiveManager>.Instance.ActiveLiveService;
                // The reminder toggle itself is hidden when the active service's channel has no
                // gift function.
                showGiftReminder.gameObject.SetActive(activeLiveService == null || activeLiveService.ChannelConfig is { HasGiftFunction: true });
                activeLiveService = Singleton<LiveManager>.Instance.ActiveLiveService;
                // This line sets the final visibility of the threshold slider for this refresh,
                // using the same rule as the toggle callback.
                giftReminderThreshold.gameObject.SetActive((activeLiveService == null || activeLiveService.ChannelConfig is { HasGiftFunction: true }) && liveSettings.ShowGiftReminder.ModifyValue);
                livePanelToggle.gameObject.SetActive(false);
            }
        }

        public bool NeedResetBtn => false;
        public bool CanReset => false;

        private SettingWindow settingWindow;

        public void InitWindow(SettingWindow settingWindow)
        {
            this.settingWindow = settingWindow;
        }


        /// <summary>
        /// Always reports true to the settings window.
        /// </summary>
        public bool BigBack()
        {
            return true;
        }

        public void OnApply()
        {
        }

        /// <summary>
        /// A UI refresh from the settings window rebuilds the whole page, the same as a service
        /// state change.
        /// </summary>
        public void OnRefreshUI()
        {
            RefreshLive();
        }


        public void OnSwitchPart()
        {
        }

        public void OnRevert()
        {
        }

        public void Reset()
        {
        }
    }
}
