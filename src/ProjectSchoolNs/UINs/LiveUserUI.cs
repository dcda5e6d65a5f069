/*
 * Drives an unattended live-stream leaderboard: a character table of live users that scrolls by
 * itself, alternates between two tabs and plays an ad video from time to time. OnEnable hooks the
 * live title setting and the live module's user-list and score events, and both events redraw the
 * table through RefreshList. The first RefreshList sets up the table box and takes the two tab
 * buttons that Update later clicks. Update runs a state machine over LiveShowSequence: it scrolls
 * to the end, waits there, then switches tab or starts an ad.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;
using Framework = FrameworkNs.Framework;
using TMPro;
using UnityEngine.Video;

namespace ProjectSchoolNs.UINs
{
    public class LiveUserUI : MonoBehaviour
    {
        [SerializeField]
        CharacterTableBox tableBox;
        [UIPrefabAsset(typeof(CharacterGroupFilter))]
        [SerializeField]
        string[] filter;

        public TMP_Text Title;
        public Scrollbar bar;
        public float SpeedMul;
        /// <summary>
        /// Seconds held at the end of a list, or after an ad stops, before the view moves on.
        /// </summary>
        public float topWaitTime = 5f;
        /// <summary>
        /// Seconds of unscaled time that must pass before a tab switch is replaced by an ad.
        /// </summary>
        public float ADSnapTime = 120f;

        /// <summary>
        /// Time gathered at the current end position; it is reset whenever the view switches.
        /// </summary>
        public float currenttopWaitTime;
        /// <summary>
        /// PlayAD increments this before playing, so starting from 0 the first ad is ADS[1] when
        /// ADS has two or more entries. It wraps to 0 past the end.
        /// </summary>
        public int currentADID;
        float currentADSnapTime;

        public enum LiveShowSequence
        {
            list1,
            list2,
            AD1,
            AD2,
        }

        LiveShowSequence sequence;

        /// <summary>
        /// Set from the table box's tab buttons in the first RefreshList. Update invokes their
        /// clicks, so that refresh must come first, as it does in OnEnable.
        /// </summary>
        [NonSerialized]
        public Button list1;
        [NonSerialized]
        public Button list2;
        public VideoPlayer ADPlayer;
        public GameObject APPage;

        public List<ADConfig> ADS;

        [Serializable]
        public struct ADConfig
        {
            public VideoClip en;
            public VideoClip cn;

            /// <summary>
            /// Chinese Simplified gets the cn clip; every other language gets en.
            /// </summary>
            public VideoClip GetVideo()
            {
                if (FrameworkNs.LocalizationNs.LanguageUtility.ToDefineLanguage(Framework.I18nMgr.CurrentLanguage) ==
                    FrameworkNs.LocalizationNs.DefineLanguage.ChineseSimplified)
                {
                    return cn;
                }

                return en;
            }
        }

        protected void OnEnable()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings.LiveTitle.AddRawValueChangedCallbackAndInvokeOnce(OnUpdateTitle);
            Module<LiveGamePlayModule>.Instance.OnUserListChanged += RefreshList;
            Module<LiveGamePlayModule>.Instance.OnLiveUserScoreChanged += RefreshList;
            RefreshList();
        }

        protected void OnDisable()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.LiveSettings.LiveTitle.OnRawValueChanged -= OnUpdateTitle;
            Module<LiveGamePlayModule>.Instance.OnUserListChanged -= RefreshList;
            Module<LiveGamePlayModule>.Instance.OnLiveUserScoreChanged -= RefreshList;
        }

        void Update()
        {
            // sx is scroll progress, from 0 at the top to 1 at the end, which is the opposite of
            // the scrollbar's value.
            float sx = 1f - bar.value;
            currentADSnapTime += Time.unscaledDeltaTime;
            switch (sequence)
            {
                case LiveShowSequence.list1:
                    // Speed falls as the user count grows, so a full pass takes about SpeedMul
                    // times the user count in seconds. With SpeedMul 2 and 10 users, each frame
                    // moves unscaledDeltaTime / 20, and the pass lasts 20 seconds.
                    sx = Mathf.MoveTowards(sx, 1,
                        Time.unscaledDeltaTime /
                        (SpeedMul * Module<LiveGamePlayModule>.Instance.GuidLiveUserDict.Count));
                    if (sx >= 1)
                    {
                        sx = 1f;
                        currenttopWaitTime += Time.unscaledDeltaTime;
                        if (currenttopWaitTime > topWaitTime)
                        {
                            currenttopWaitTime = 0f;
                            sx = 0;
                            // Leaving list1, an ad plays as AD1, which returns to list2, once
                            // ADSnapTime has elapsed; otherwise the view goes straight to list2.
                            if (currentADSnapTime >= ADSnapTime)
                            {
                                PlayAD(true);
                            }
                            else
                            {
                                sequence = LiveShowSequence.list2;
                                list2.onClick.Invoke();
                                APPage.gameObject.SetActive(false);
                            }
                        }
                    }

                    break;
                case LiveShowSequence.list2:
                    currentADSnapTime += Time.unscaledDeltaTime;
                    sx = Mathf.MoveTowards(sx, 1,
                        Time.unscaledDeltaTime /
                        (SpeedMul * Module<LiveGamePlayModule>.Instance.GuidLiveUserDict.Count));
                    if (sx >= 1)
                    {
                        sx = 1f;
                        currenttopWaitTime += Time.unscaledDeltaTime;
                        if (currenttopWaitTime > topWaitTime)
                        {
                            currenttopWaitTime = 0f;
                            sx = 0;
                            if (currentADSnapTime >= ADSnapTime)
                            {
                                // Leaving list2, the ad is AD2, which hands back to list1, so the
                                // tabs keep alternating across an ad.
                                PlayAD(false);
                            }
                            else
                            {
                                sequence = LiveShowSequence.list1;
                                list1.onClick.Invoke();
                                APPage.gameObject.SetActive(false);
                            }
                        }
                    }

                    break;
                case LiveShowSequence.AD1:
                    // The bar is left where it is while the video plays. Once playback stops,
                    // topWaitTime more seconds pass before the next tab opens and the ad page
                    // hides.
                    if (!ADPlayer.isPlaying)
                    {
                        sx = 1;
                        currenttopWaitTime += Time.unscaledDeltaTime;
                        if (currenttopWaitTime > topWaitTime)
                        {
                            sx = 0;
                            currenttopWaitTime = 0f;
                            sequence = LiveShowSequence.list2;
                            list2.onClick.Invoke();
                            APPage.gameObject.SetActive(false);
                        }
                    }

                    break;
                case LiveShowSequence.AD2:
                    if (!ADPlayer.isPlaying)
                    {
                        sx = 1;
                        currenttopWaitTime += Time.unscaledDeltaTime;
                        if (currenttopWaitTime > topWaitTime)
                        {
                            sx = 0;
                            currenttopWaitTime = 0f;
                            sequence = LiveShowSequence.list1;
                            list1.onClick.Invoke();
                            APPage.gameObject.SetActive(false);
                        }
                    }

                    break;
            }
            // The progress is inverted back into the scrollbar's direction.
            bar.value = 1f - sx;
        }

        /// <summary>
        /// Shows the ad page, plays the next clip at double speed and resets the ad timer, so the
        /// next ad waits another full ADSnapTime.
        /// </summary>
        void PlayAD(bool isFirst)
        {
            sequence = isFirst ? LiveShowSequence.AD1 : LiveShowSequence.AD2;
            APPage.gameObject.SetActive(true);
            currentADID++;
                
            if (currentADID >= ADS.Count)
            {
                currentADID = 0 ;
            }
            ADPlayer.clip = ADS[currentADID].GetVideo();
            ADPlayer.Play();
            ADPlayer.playbackSpeed = 2;
            currentADSnapTime = 0;
        }
        
        private void OnUpdateTitle(string cur)
        {
            if (Title)
            {
                if (string.IsNullOrEmpty(cur))
                {
                    // An empty configured title falls back to a localized default text.
                    Title.text = Framework.I18nMgr.GetText("即刻前往Steam下载《学园构想家》！");
                }
                else
                {
                    Title.text = cur;
                }
            }
        }

        private List<CharacterEntity> tempList;

        /// <summary>
        /// One list instance is reused, so each call clears and refills the list that earlier
        /// callers received.
        /// </summary>
        List<CharacterEntity> GetUser()
        {
            if (tempList == null)
                tempList = new List<CharacterEntity>();
            tempList.Clear();
            foreach (var (key, value) in Module<LiveGamePlayModule>.Instance.GuidLiveUserDict)
            {
                var liveUser = value;
                tempList.Add(liveUser.CharacterEntity);
            }


            return tempList;
        }

        void RefreshList()
        {
            // Setup happens on the first refresh. The filters must produce at least two
            // CharacterGroupFilter styles, and the first two become list1 and list2.
            if (!tableBox.IsInited)
            {
                tableBox.Init(filter);
                list1 = (tableBox.TableBoxStyles[0] as CharacterGroupFilter).buttonInstance;
                list2 = (tableBox.TableBoxStyles[1] as CharacterGroupFilter).buttonInstance;
                // Localized text is appended after the two format slots that UpdateTitle fills.
                tableBox.TitleContext.TitleFormart = "{0}{1}" + Framework.I18nMgr.GetText("人", "人");
            }
            
            tableBox.UpdateTitle();
            tableBox.UpdateData(GetUser(),true);
        }
    }
}
