/*
 * Shows a button with the number of viewers waiting to join from the live stream; clicking it
 * pushes the recruit panel. The button is visible only while the NeedRecruit live setting is on.
 * That setting subscription is made in Awake and removed in OnDestroy. Each frame the button reads
 * the count from LiveGamePlayModule, and when the count goes up it replays a tween and a sound, at
 * most once per ringCD milliseconds.
 */
using System;
using System.Linq;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.SettingNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class LiveOpenRecruitPanelButton : MonoBehaviour, I_Tipsable
    {
        public TextMeshProUGUI countText;
        public GameObject countGO;
        public UnityExtensions.Tween.TweenPlayer tween;
        public Button button;
        public int ringCD = 1000;

        int lastCount = 0;
        DateTime lastRingTime;

        [FMODUnity.EventRef]
        public string audio;

        private void Awake()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings.NeedRecruit.OnRawValueChanged += OnDirectJoinChanged;
            // Applies the setting's current value straight away, so the button's visibility is
            // correct before any change event arrives.
            OnDirectJoinChanged(Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings.NeedRecruit.RawValue);
            button.onClick.AddListener(() =>
            {
                UI_Main.Instance.PushState(UI_Main.Instance.liveUserRecruitPanelV2);
            });
        }
        private void OnDestroy()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings.NeedRecruit.OnRawValueChanged -= OnDirectJoinChanged;
        }

        private void OnDirectJoinChanged(bool needRecruit)
        {
            gameObject.SetActive(needRecruit);
        }

        private void Update()
        {
            var count = Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Count;
            countGO.SetActive(count > 0);
            countText.text = count.ToString();
            // Example: if the count goes from 2 to 3 and more than ringCD milliseconds have passed
            // since the last ring, the button rings and records the time. A fresh instance has a
            // default lastRingTime, so its first rise always rings.
            if (count > lastCount)
            {
                if ((DateTime.Now - lastRingTime).TotalMilliseconds > ringCD)
                {

                    tween.normalizedTime = 0;
                    tween.SetForwardDirectionAndEnabled();
                    Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(audio);
                    lastRingTime = DateTime.Now;
                }
                else
                {
                    // Returning here skips the lastCount update. A rise that happens during the
                    // cooldown is therefore still seen as a rise on later frames, and it rings as
                    // soon as the cooldown ends.
                    return;
                }
            }
            // Drops in the count are stored too, so climbing back up afterwards counts as a new
            // rise.
            lastCount = count;
        }

        GameObject I_Tipsable.GetTipsData()
        {
            return TipsUtility.GetTextTips(Framework.I18nMgr.GetFormartText("X个入学生申请", "{0}个入学生申请", Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Count));
        }
    }
}
