/*
 * Drives the school milestone panel: on open it snapshots each challenge's pending reward, lets
 * the player claim them, and animates the experience bar toward the new total. A claim zeroes the
 * snapshot entry, adds its exp to targetExp2 and emits fly icons. Once the pending fly count drops
 * to zero, the bar animates through effect, capped at the current level's threshold. Reaching a
 * threshold raises currentLevel and plays a SchoolLevelUpEff, then levelupTween, after which
 * remaining completed challenges are claimed and the bar continues. When the bar settles, the
 * challenge cards are resynced and input is restored. Separately, the Last and Next buttons page
 * previewLevel to show other levels' titles and unlock rewards.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ChallengeNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.ChallengeNs
{
    /// <summary>
    /// Per-challenge snapshot taken on open. CompletedCount and ChallengeReward hold what has not
    /// yet been animated into the bar, and are zeroed once claimed so the same exp is not added to
    /// targetExp2 again.
    /// </summary>
    public class PreviewChallengeInfo
    {
        public ChallengeInfo ChallengeInfo;
        public int Index;
        public int CompletedCount;
        public ChallengeReward ChallengeReward;
        public ChallengeElementUI ChallengeElementUI;
        /// <summary>
        /// Zero means this snapshot has nothing left to claim.
        /// </summary>
        public bool IsCompleted => CompletedCount > 0;
    }

    public class MileStonePanel : UIPanelBase
    {
        public TextMeshProUGUI SchoolTitle;
        public TextMeshProUGUI Describe;
        public TextMeshProUGUI SchoolExpText_All;
        public Slider SchoolExpSlider_All;
        [SerializeReference]
        public ChangeNumberEffect effect;
        public Button Last;
        public Button Next;
        public Button onClose;
        public Button onCountinue;
        public TweenPlayer titleTween;
        public TweenPlayer levelupTween;
        public Image schoolLevelIcon;
        public Transform DynamicChallengeRoot;
        public Transform FlyToTarget;
        [SerializeField]
        Transform currencyRewardRoot;
        [SerializeField]
        GameObject currencyRewardGo;
        [SerializeField]
        Transform functionRewardRoot;
        [SerializeField]
        GameObject functionRewardGo;
        [SerializeField]
        Button rankButton;

        [SerializeField]
        CanvasGroup canvasGroup;
        [SerializeField]
        CanvasGroup[] canvasGroups;
        [SerializeField]
        SchoolLevelUpEff schoolLevelUpEffPrefab;
        [SerializeField]
        GameObject[] levelUpGos;

        [SerializeField]
        TabControl tabControl;
        public TabControl tabControl2;

        /// <summary>
        /// Filled in module order by CreatePreviewChallenge. OnExpAnimationCompleted pairs it with
        /// ChallengeModule.ChallengeInfos by index, so both lists must keep the same length and
        /// order.
        /// </summary>
        List<PreviewChallengeInfo> previewChallengeInfos = new List<PreviewChallengeInfo>();

        public EndingGoalPage endingPage;

        public EndingEffect endingEffect;

        /// <summary>
        /// True from the first claim until StopAnimation. While it is set, back navigation is
        /// refused and the canvasGroups stay non-interactive.
        /// </summary>
        bool playingAnimation = false;

        /// <summary>
        /// Level captured at Open; OnDestroy compares it with the final level.
        /// </summary>
        int openLevel;
        /// <summary>
        /// Level the bar is animating in; it advances one step per threshold reached, so it can lag
        /// behind the module's real level.
        /// </summary>
        int currentLevel;
        /// <summary>
        /// Level whose title and rewards are displayed; the arrow buttons page it, and claims and
        /// level-ups snap it back to currentLevel.
        /// </summary>
        int previewLevel;
        /// <summary>
        /// Value currently drawn by the bar; targetExp2 is the total it must reach once every claim
        /// is animated.
        /// </summary>
        int exp;
        int targetExp2;
        int startAnimationExp;

        /// <summary>
        /// Fly-icon completions still outstanding; the progress animation waits until this reaches
        /// zero.
        /// </summary>
        int waitFlyCallback = 0;
        /// <summary>
        /// Set by PlayLevelUpAnimation and cleared by StopAnimation; it tells
        /// OnExpAnimationCompleted to swap in refreshed challenge data.
        /// </summary>
        bool isLevelUp;

        int animationExp;
        SchoolLevelUpEff schoolLevelUpEff;

        /// <summary>
        /// Number of ChangeData calls whose OnChangedData has not arrived yet.
        /// </summary>
        int waitDataRefreshCallback;

        SimpleElementContainer<SimpleContentUI> currencyRewards;
        SimpleElementContainer<SimpleContentUI> functionRewards;

        /// <summary>
        /// Listeners are registered here once. The slider works on a 0–1 fraction computed by
        /// OnExpUpdate and RefreshTitle, and effect.onReach ends each animated segment in
        /// OnProgressAnimationEnd.
        /// </summary>
        private void Awake()
        {
            effect.key = gameObject;
            effect.onReach += OnProgressAnimationEnd;
            SchoolExpSlider_All.minValue = 0;
            SchoolExpSlider_All.maxValue = 1;
            Last.onClick.AddListener(ClickLastLevel);
            Next.onClick.AddListener(ClickNextLevel);
            onClose.onClick.AddListener(PopState);
            onCountinue.onClick.AddListener(PopState);

            levelupTween.onForwardArrived += OnLevelUpTweenArrived;
            if (rankButton != null)
            {
                rankButton.onClick.AddListener(() =>
                {  
                    // Leaves this panel entirely: every UI state is popped before the data panel
                    // is pushed on a fixed tab.
                    UI_Main.Instance.PopAllStates(); 
                    UI_Main.Instance.PushState(UI_Main.Instance.dataPanel); 
                    UI_Main.Instance.dataPanel.TabControl.SelectTab("概览");
                });
            }
        }

        /// <summary>
        /// Final step of a level-up: reveals the level-up objects, skipping null entries, and then
        /// resumes claiming through OnLevelUpAnimationEnd.
        /// </summary>
        private void OnLevelUpTweenArrived()
        {
            for (int i = 0; i < levelUpGos.Length; i++)
            {
                GameObject levelUpGo = levelUpGos[i];

                if (levelUpGo != null)
                {
                    levelUpGo.SetActive(true);
                }
            }

            OnLevelUpAnimationEnd();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Rank changes are only listened for while enabled; OnDisable removes the same
            // handler.
            Module<OtherForcesNs.OtherForcesModule>.Instance.OnSchoolRankChange += OnSchoolRankChange;
        }

        private void OnSchoolRankChange(int rank)
        {
            UpdateRank();
        }
        protected override void OnDisable()
        {
            Module<OtherForcesNs.OtherForcesModule>.Instance.OnSchoolRankChange -= OnSchoolRankChange;
            base.OnDisable();
        }

        /// <summary>
        /// If the level changed since Open, a level-up message box spanning both levels is queued
        /// for the next frame. The levels are captured as locals, so the deferred call does not
        /// read fields of the destroyed panel.
        /// </summary>
        protected override void OnDestroy()
        {
            var startLevel = openLevel;
            var endLevel = Module<SchoolModule>.Instance.schoolLv;
            if (startLevel != endLevel)
            {
                Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
                {
                    var levelUpMessageBox = CommonMessageBox.NewBox(Framework.I18nMgr.GetText("升级奖励"), "", "I_img_LastMission_04", new[] { CommonButton.NewConfirmConfig() }, false, null, "LevelUpMessageBox", false, true, 999) as LevelUpMessageBox;

                    if (levelUpMessageBox != null)
                    {
                        levelUpMessageBox.SetData(startLevel, endLevel);
                    }
                });
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Order matters: the snapshot must exist before RefreshChallenges builds one card per
        /// entry, and exp must be set before RefreshPreviewLevel draws the bar. targetExp2 starts
        /// equal to exp, so nothing animates until a claim.
        /// </summary>
        public void Open()
        {
            previewChallengeInfos.Clear();

            CreatePreviewChallenge(previewChallengeInfos);


            openLevel = currentLevel = Module<SchoolModule>.Instance.schoolLv;
            previewLevel = currentLevel;
            targetExp2 = exp = Module<SchoolScoreModule>.Instance.ScoreCache;
            UpdateRank();
            RefreshPreviewLevel();

            RefreshChallenges();
        }

        void UpdateRank()
        {
            try
            {
                // Exceptions are logged rather than thrown, for example when rankButton is
                // unassigned, which Awake allows.
                rankButton.GetComponentInChildren<TMP_Text>().text = Module<OtherForcesNs.OtherForcesModule>.Instance.currentSchoolInstance.Rank.ToString();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void CreatePreviewChallenge(List<PreviewChallengeInfo> previewChallengeInfos)
        {
            int index = 0;
            foreach (var i in Module<ChallengeModule>.Instance.ChallengeInfos)
            {
                var previewChallenge = new PreviewChallengeInfo();
                // Index follows the module's enumeration order.
                previewChallenge.Index = index++;
                previewChallenge.ChallengeInfo = i;
                previewChallenge.CompletedCount = i.CompletedCount;
                previewChallenge.ChallengeElementUI = null;
                previewChallenge.ChallengeReward = i.Reward;

                previewChallengeInfos.Add(previewChallenge);
            }
        }

        private void RefreshChallenges()
        {
            foreach (var i in previewChallengeInfos)
            {
                var challengeElement = Zennerix.ObjectTable.GetUIDataInstanceComponment<ChallengeElementUI>("ChallengeBlockV3");
                i.ChallengeElementUI = challengeElement;

                challengeElement.SetData(i.ChallengeInfo);

                challengeElement.OnClickReceive += this.OnClickReceive;
                challengeElement.OnChangedData += this.OnChangedData;

                challengeElement.FlyIconEmitter.OnFlyCompleted += this.FlyToProgressCallback;
                // Template 0 carries exp to the bar and template 1 carries gold to the money
                // point. This matches the value order of the array built in FlyExpToProgress.
                challengeElement.FlyIconEmitter.templates[0].to = FlyToTarget;
                challengeElement.FlyIconEmitter.templates[1].to = UI_Main.Instance.EconomicsPanel.MoneyFlyPoint;

                challengeElement.transform.SetParent(DynamicChallengeRoot);
                challengeElement.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Counts down the resyncs started in OnExpAnimationCompleted, and the last one ends the
        /// animation. Resetting to zero also absorbs any surplus callbacks that push the count
        /// below zero.
        /// </summary>
        void OnChangedData()
        {
            waitDataRefreshCallback--;
            if (waitDataRefreshCallback > 0)
            {
                return;
            }
            waitDataRefreshCallback = 0;
            StopAnimation();
        }

        private void OnClickReceive(ChallengeElementUI challengeElementUI)
        {
            // The preview snaps back to the real level so the bar drawn during animation belongs
            // to currentLevel.
            if (previewLevel != currentLevel)
            {
                previewLevel = currentLevel;
                RefreshPreviewLevel();
            }
            var currentSchoolLevel = Module<SchoolModule>.Instance.schoolLv;
            Module<ChallengeModule>.Instance.ReceiveRewards(challengeElementUI.Info);
            challengeElementUI.RefreshCompleteState();
            var level = Module<SchoolModule>.Instance.schoolLv;
            var previewChallengeInfo = previewChallengeInfos.Find(t => t.ChallengeInfo == challengeElementUI.Info);

            StartAnimation();

            // The exp comes from the snapshot, not from the module after ReceiveRewards. Example:
            // a reward with Exp 30 and CompletedCount 2 adds 60 to targetExp2.
            var reward = previewChallengeInfo.ChallengeReward * previewChallengeInfo.CompletedCount;
            var rewardExp = reward.Exp;
            targetExp2 += rewardExp;
            previewChallengeInfo.CompletedCount = 0;
            previewChallengeInfo.ChallengeReward = default;

            FlyExpToProgress(challengeElementUI, reward);
        }

        /// <summary>
        /// Each completed fly decrements the count, and only the last one starts progress. While a
        /// level-up effect is still on screen it does nothing, because OnLevelUpAnimationEnd
        /// continues the chain afterwards.
        /// </summary>
        void FlyToProgressCallback()
        {
            waitFlyCallback--;
            if (waitFlyCallback > 0)
            {
                return;
            }
            waitFlyCallback = 0;

            if (schoolLevelUpEff != null)
            {
                return;
            }
            PlayProgressAnimation();
        }

        /// <summary>
        /// Per-tick callback from effect. Example: the lower bound is lvTable[1].NextLevelExp = 100
        /// for previewLevel 2, and lvTable[2].NextLevelExp = 250. Then exp 175 gives 75/150 = 0.5.
        /// Level 1 uses 0 as the lower bound, and at max level the bar stays full. The lower bound
        /// uses previewLevel and the upper uses currentLevel; these are equal during animation.
        /// </summary>
        private void OnExpUpdate(int value)
        {
            exp = value;
            var lv = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[currentLevel];
            var previewLv = previewLevel == 1 ? 0 : Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[previewLevel - 1].NextLevelExp;
            if (currentLevel >= Module<SchoolModule>.Instance.MaxSchoolLevel)
            {
                SchoolExpSlider_All.value = 1;
            }
            else
            {
                SchoolExpSlider_All.value = Mathf.Clamp01((float)(exp - previewLv) / (lv.NextLevelExp - previewLv));
            }

            SetExpText(exp, currentLevel);
        }

        /// <summary>
        /// The segment ended either short of a threshold, where the level computed from exp equals
        /// currentLevel, or exactly on one.
        /// </summary>
        void OnProgressAnimationEnd()
        {
            //两种可能：1. 刚好满经验，升级。 2. currentLevel 大于动画数额，已经动画播放完成。
            var calData = Module<SchoolModule>.Instance.SchoolLoopConfig.CalLvData(exp);
            if (calData.Level == currentLevel)
            {
                OnExpAnimationCompleted();
            }
            else
            {
                if (currentLevel >= Module<SchoolModule>.Instance.MaxSchoolLevel)
                {
                    OnExpAnimationCompleted();
                    return;
                }
                // The fund shown is that of the level being left, read before the increment;
                // RefreshReward marks a level's fund as received on the same rule.
                var lv = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[currentLevel];
                var funds = lv.GetBaseFund();
                CommonMessageBox.NewSoftMessageBoxV2(Framework.I18nMgr.GetText("升级奖励"), Framework.I18nMgr.GetFormartText("key升级金钱奖励", "由于学园等级的提升，获得了<color=#1E7832>￥{0}</color>奖励金！", funds), SpriteTable.GetSprite("I_icon_reminderMoney_00"));
                // Only one level is advanced here; any exp beyond this threshold is animated after
                // the level-up effect, from OnLevelUpAnimationEnd.
                currentLevel++;
                previewLevel = currentLevel;
                RefreshPreviewLevel();
                titleTween.SetForwardDirectionAndEnabled();
                PlayLevelUpAnimation();
            }
        }

        /// <summary>
        /// Matches the module list by index. On a level-up, level challenges and replaced entries
        /// get a fresh snapshot and ChangeData, and each is counted in waitDataRefreshCallback; the
        /// others only redraw.
        /// </summary>
        void OnExpAnimationCompleted()
        {
            var challengeInfos = Module<ChallengeModule>.Instance.ChallengeInfos;
            for (int i = 0; i < challengeInfos.Count; i++)
            {
                var challengeInfo = challengeInfos[i];
                var previewChallengeInfo = previewChallengeInfos[i];

                if (isLevelUp)
                {
                    if (previewChallengeInfo.ChallengeInfo.Challenge is ILevelChallenge || previewChallengeInfo.ChallengeInfo != challengeInfo)
                    {
                        waitDataRefreshCallback++;
                        previewChallengeInfo.ChallengeInfo = challengeInfo;
                        previewChallengeInfo.CompletedCount = challengeInfo.CompletedCount;
                        previewChallengeInfo.ChallengeReward = challengeInfo.Reward;
                        previewChallengeInfo.ChallengeElementUI.ChangeData(challengeInfo);
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/TiaozhanRefresh");
                    }
                    else
                    {
                        previewChallengeInfo.ChallengeElementUI.RefreshUI();
                    }
                }
                else
                {
                    previewChallengeInfo.ChallengeElementUI.RefreshUI();
                }
            }
            // If no resync is pending the animation stops now; otherwise the last OnChangedData
            // stops it.
            if (waitDataRefreshCallback == 0)
            {
                StopAnimation();
            }
        }

        /// <summary>
        /// Replaces any previous effect and hides the panel's canvasGroup. OnLevelUpEffCompleted is
        /// handed to the effect and runs when its Completed is called.
        /// </summary>
        void PlayLevelUpAnimation()
        {
            isLevelUp = true;
            if (schoolLevelUpEff != null)
            {
                Destroy(schoolLevelUpEff.gameObject);
                schoolLevelUpEff = null;
            }
            canvasGroup.alpha = 0;
            schoolLevelUpEff = Instantiate(schoolLevelUpEffPrefab, transform);
            schoolLevelUpEff.SetLevel(currentLevel, OnLevelUpEffCompleted);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/SchoolLevelUp");
        }

        void OnLevelUpEffCompleted()
        {
            Destroy(schoolLevelUpEff.gameObject);
            schoolLevelUpEff = null;
            // The tween restarts from 0 so its forward arrival fires again and leads to
            // OnLevelUpTweenArrived.
            levelupTween.normalizedTime = 0;
            levelupTween.SetForwardDirectionAndEnabled();
        }

        /// <summary>
        /// Claims every snapshot entry that still holds completions, not only the clicked one, and
        /// sums their exp into targetExp2. If flies were started, FlyToProgressCallback resumes the
        /// bar. Otherwise the bar continues while exp is short of targetExp2, or settles.
        /// </summary>
        void OnLevelUpAnimationEnd()
        {
            var targetExp = 0;
            for (int i = 0; i < previewChallengeInfos.Count; i++)
            {
                PreviewChallengeInfo previewChallengeInfo = previewChallengeInfos[i];
                if (previewChallengeInfo.IsCompleted)
                {
                    var reward = previewChallengeInfo.ChallengeReward * previewChallengeInfo.CompletedCount;
                    var exp = reward.Exp;
                    targetExp += exp;
                    previewChallengeInfo.CompletedCount = 0;
                    previewChallengeInfo.ChallengeReward = default;

                    Module<ChallengeModule>.Instance.ReceiveRewards(previewChallengeInfo.ChallengeInfo);
                    previewChallengeInfo.ChallengeElementUI.RefreshCompleteState();
                    FlyExpToProgress(previewChallengeInfo.ChallengeElementUI, reward);
                }
            }
            targetExp2 += targetExp;

            if (waitFlyCallback > 0)
            {
                return;
            }

            if (exp != targetExp2)
            {
                PlayProgressAnimation();
            }
            else
            {
                OnExpAnimationCompleted();
            }
        }

        /// <summary>
        /// Animates only up to the current level's threshold. Example: with threshold 250, exp 200
        /// and targetExp2 320, the target is 250. onReach then levels up, and a later call covers
        /// 250 to 320.
        /// </summary>
        private void PlayProgressAnimation()
        {
            var lv = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[currentLevel];
            startAnimationExp = exp;
            animationExp = targetExp2 > lv.NextLevelExp ? lv.NextLevelExp : targetExp2;
            // effect is re-initialised from exp only when it has finished; otherwise only its
            // target changes.
            if (effect.finished)
            {
                Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/ExpBar 1");
                effect.InitInt(startAnimationExp, OnExpUpdate);
            }

            effect.SetTarget(animationExp);
        }

        void FlyExpToProgress(ChallengeElementUI challengeElementUI, ChallengeReward challengeReward)
        {
            // Each call adds one pending fly that FlyToProgressCallback must count down.
            waitFlyCallback++;
            var templates = new float[]
            {
                challengeReward.Exp,
                challengeReward.FinalCurrencyPacket.Gold
            };
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/LevelUp/TiaozhanComplete");
            challengeElementUI.FlyIconEmitter.Emit(templates);
        }

        void StartAnimation()
        {
            // Repeated calls do nothing; interaction stays disabled until StopAnimation.
            if (playingAnimation)
            {
                return;
            }
            playingAnimation = true;

            for (int i = 0; i < canvasGroups.Length; i++)
            {
                var canvasGroup = canvasGroups[i];
                canvasGroup.interactable = false;
            }
        }

        void StopAnimation()
        {
            if (!playingAnimation)
            {
                return;
            }
            // Clearing isLevelUp means the next claim starts without the level-up resync.
            isLevelUp = false;
            playingAnimation = false;

            for (int i = 0; i < canvasGroups.Length; i++)
            {
                var canvasGroup = canvasGroups[i];
                canvasGroup.interactable = true;
            }

            Module<OtherForcesNs.OtherForcesModule>.Instance.UpdateFriendlySchoolRank();
        }

        void ClickLastLevel()
        {
            // RefreshTitle disables Last at level 1 and Next at max level, which keeps
            // previewLevel inside the table.
            previewLevel--;
            RefreshPreviewLevel();
            titleTween.SetForwardDirectionAndEnabled();
        }

        void ClickNextLevel()
        {
            previewLevel++;
            RefreshPreviewLevel();
            titleTween.SetForwardDirectionAndEnabled();
        }

        void RefreshPreviewLevel()
        {
            RefreshTitle();
            RefreshReward();
        }

        /// <summary>
        /// Three display states. The current level shows its real fraction. Future levels show an
        /// empty bar with the current exp against their own threshold. Past levels show a full bar
        /// with their threshold as both numbers.
        /// </summary>
        void RefreshTitle()
        {
            Last.interactable = previewLevel > 1;
            Next.interactable = previewLevel < Module<SchoolModule>.Instance.MaxSchoolLevel;
            var lv = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[previewLevel];
            SchoolTitle.text = lv.GetTitle();
            schoolLevelIcon.sprite = SpriteTable.GetSprite(lv.bigIcon);
            if (previewLevel == currentLevel)
            {
                Describe.text = Framework.I18nMgr.GetText("当前学园等级");
                Describe.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                var previewLv = previewLevel == 1 ? 0 : Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[previewLevel - 1].NextLevelExp;
                if (currentLevel >= Module<SchoolModule>.Instance.MaxSchoolLevel)
                {
                    SchoolExpSlider_All.value = 1;
                }
                else
                {
                    SchoolExpSlider_All.value = Mathf.Clamp01((float)(exp - previewLv) / (lv.NextLevelExp - previewLv));
                }

                SetExpText(exp, previewLevel);
            }
            else if (previewLevel > currentLevel)
            {
                SchoolExpSlider_All.value = 0;
                SetExpText(exp, previewLevel);
                // Only the level directly above the current one is labelled as the target.
                if (previewLevel == currentLevel + 1)
                {
                    Describe.text = Framework.I18nMgr.GetText("当前目标");
                    Describe.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                }
                else
                {
                    Describe.text = Framework.I18nMgr.GetText("未达成");
                    Describe.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }
            else if (previewLevel < currentLevel)
            {
                //然后是将经验值设置为最大值
                SetExpText(lv.NextLevelExp, previewLevel);
                Describe.text = Framework.I18nMgr.GetText("已达成");
                Describe.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                SchoolExpSlider_All.value = 1;
            }
        }

        public override void OpenPanel()
        {
            // The guard stops a repeated open from rebuilding the snapshot and cards. The
            // time-update locker registered here is removed in ClosePanel.
            if (!isOpen)
            {
                base.OpenPanel();
                Module<TimeModule>.Instance.AddTimeUpdateLocker(this);
                Open();
            }
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
            Module<TimeModule>.Instance.RemoveTimeUpdateLocker(this);
        }

        private void RefreshReward()
        {
            // Both containers are created on first use from the same prefab. Each refresh reuses
            // their elements through the scopes, with one TakeOne per reward shown.
            currencyRewards ??= new SimpleElementContainer<SimpleContentUI>(Zennerix.ObjectTable.GetUIPrefab<SimpleContentUI>("CommonRewardBlockV2"), currencyRewardRoot);
            functionRewards ??= new SimpleElementContainer<SimpleContentUI>(Zennerix.ObjectTable.GetUIPrefab<SimpleContentUI>("CommonRewardBlockV2"), functionRewardRoot);

            using (var currencyScope = currencyRewards.InitVisibleElementByScope())
            using (var functionScope = functionRewards.InitVisibleElementByScope())
            {
                var lvRewardGroup = SchoolLoopConfig.GlobalConfig.LvUnlockConfig[previewLevel];
                var lv = SchoolLoopConfig.GlobalConfig.lvTable[previewLevel];

                if (lv.GetBaseFund() > 0)
                {
                    currencyRewardGo.SetActive(true);
                    var simpleUI = currencyScope.TakeOne();
                    simpleUI.SetData($"{TextUtil.AddOrMinus(lv.GetBaseFund())}", SpriteTable.GetSprite("I_icon_reminderMoney_00"));
                    // The tip is built lazily each time it is requested.
                    simpleUI.tips.getTipsObject = () => TipsUtility.GetTextTips(TextUtil.AddOrMinus(lv.GetBaseFund()));
                    //更换背景，表示当前等级可领取或已领取
                    simpleUI.Bg.gameObject.SetActive(currentLevel > previewLevel);
                }
                else
                {
                    currencyRewardGo.SetActive(false);
                }

                var hasRewardUIs = false;

                if (lvRewardGroup.UnlockOrganization != null)
                {
                    foreach (var item in lvRewardGroup.UnlockOrganization)
                    {
                        // Null entries are skipped without taking an element.
                        if (item == null)
                        {
                            continue;
                        }

                        var rewardUI = functionScope.TakeOne();
                        rewardUI.SetData(null, item.GetIcon());
                        // The foreach variable is fresh per iteration, so each tip closure builds
                        // the tip for its own organization.
                        rewardUI.tips.getTipsObject = () =>
                        {
                            var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<FacilityDetailTips>("FacilityDetailTips");
                            tips.SetData(new OrganizationBuilder.OrganzationBuildConfig()
                            {
                                templeteOrganization = item,
                                templeteFacility = item.BuildFacility.facility,
                            });
                            return tips.gameObject;
                        };

                        hasRewardUIs = true;
                    }
                }

                if (lvRewardGroup.UnlockFacility != null)
                {
                    foreach (var facility in lvRewardGroup.UnlockFacility.facilityGroup)
                    {
                        if (facility == null)
                        {
                            continue;
                        }

                        var rewardUI = functionScope.TakeOne();
                        rewardUI.SetData(null, facility.Icon);
                        // Facility rewards have no tip.
                        rewardUI.tips.getTipsObject = null;

                        hasRewardUIs = true;
                    }
                }

                if (lvRewardGroup.UnlockPlaceableId != null)
                {
                    foreach (var id in lvRewardGroup.UnlockPlaceableId.Ids)
                    {
                        // The lookup result is ignored; a missing template leaves curfurniture
                        // null, and it is skipped below.
                        Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var curfurniture);

                        if (curfurniture == null)
                        {
                            continue;
                        }

                        //不显示不可购买家具
                        if(curfurniture.uIPanelType == PlaceableBase.UIPanelType.hidden)
                            continue;

                        var rewardUI = functionScope.TakeOne();
                        rewardUI.SetData(null, curfurniture.icon);
                        rewardUI.tips.getTipsObject = () =>
                        {
                            var tips = Zennerix.ObjectTable.GetUIDataInstanceComponment<FurnitureDetialTips>("FurnitureDetialTips");
                            // The tip casts the template to Furniture.
                            tips.SetData((Furniture)curfurniture);
                            return tips.gameObject;
                        };

                        hasRewardUIs = true;
                    }
                }

                // The whole function-reward section is hidden when nothing was added.
                functionRewardGo.SetActive(hasRewardUIs);
            }
        }

        public override bool BigBack()
        {
            // Back is refused while the ending effect is visible or an animation is running.
            if (endingEffect.gameObject.activeSelf)
            {
                return false;
            }

            if (playingAnimation)
            {
                return false;
            }

            return base.BigBack();
        }

        /// <summary>
        /// Max level has no threshold, so only the raw exp is shown; otherwise the text is
        /// exp/threshold, e.g. "175/250".
        /// </summary>
        private void SetExpText(int exp, int level)
        {
            if (level >= Module<SchoolModule>.Instance.MaxSchoolLevel)
            {
                SchoolExpText_All.text = exp.ToString();
                return;
            }
            var lv = Module<SchoolModule>.Instance.SchoolLoopConfig.lvTable[level];
            SchoolExpText_All.text = exp.ToString() + "/" + lv.NextLevelExp.ToString();
        }
    }
}
