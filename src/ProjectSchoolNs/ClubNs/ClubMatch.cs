/*
 * Runs one club match against a rival school. Start marks the club module as in a match and calls
 * OnStartPlan. That sets up the court, saves the furniture state and opens an optional plan panel,
 * whose completion leads to Battle. Battle stops the preparation sound, rolls the win from the
 * computed winRate and opens the match panel. Finishing the panel, after a black-screen
 * transition, or skipping the game leads to ShowResult. ShowResult fixes the score and applies
 * rewards, proficiency, spot and rank changes. Rank and level changes are committed only when the
 * reward panel is closed.
 */
using FMOD.Studio;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix.DispatchSystem;
using UnityEngine;
using ProjectSchoolNs.GameItemNs;

namespace ProjectSchoolNs.ClubNs
{
    public abstract class ClubMatch : IClubMatch
    {
        protected readonly ClubBase club;
        protected readonly MatchSpot spot;
        protected readonly ClubMatchSchool player;
        protected ClubMatchSchool rival;

        private IClubMatchPanel matchPanel;
        private float deltaPower;
        private float winRate;

        protected bool shouldWin;
        protected bool showGame;
        private bool ended;

        private Vector2Int scores;
        private bool win;
        private bool changeSpot;
        private bool changeRank;

        protected ClubConfig config => club.ClubConfig;
        public ClubBase Club => club;
        public float WinRate => winRate;
        public IClubMatchCourt Court { get; protected set; }
        public ClubMatchSchool Rival { get => rival; set => rival = value; }
        public MatchSpot Spot => spot;


        protected ClubMatch(ClubBase club, MatchSpot spot, bool showGame)
        {
            this.club = club;
            this.spot = spot;
            this.showGame = showGame;
            player = club.player;
            // The rival is the first school in the spot other than the player. It is null when the
            // player is alone, and then win rate and rewards are skipped.
            rival = spot.schools.FirstOrDefault(s => s != player);
        }

        public void Start()
        {
            GlobalToolsModule.instance.StopActiveBuilder();
            // Cleared again in CloseMatchPanel.
            Module<ClubModule>.Instance.IsMathing = true;
            OnStartPlan();
        }

        protected virtual void OnStartPlan()
        {
            OnStartPlanInitCourt();
            // This saved furniture state is restored by ApplyFurniturePO in ApplyMatchResult.
            club.SaveFurniturPO();

            OpenClubMatchPlanPanel();
        }

        protected abstract void OnStartPlanInitCourt();

        protected virtual void OpenClubMatchPlanPanel()
        {
            if (club.MiniGameConfig.MatchPlanPanelPrefab != null)
            {
                // The plan panel goes on the top UI layer and replaces the UI state stack. It
                // calls OnFinishPlan when done. Without a prefab, the battle starts at once.
                var panel = UnityEngine.Object.Instantiate(club.MiniGameConfig.MatchPlanPanelPrefab, Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
                UI_Main.Instance.UITopSSM.PopAllStates();
                UI_Main.Instance.UITopSSM.PushState(panel);
                panel.GetComponent<IClubMatchPlanPanel>().StartMatch(this, OnFinishPlan);
                prepareEventInstance = Singleton<AudioManager>.Instance.Play(club.MiniGameConfig.PrepareEvent);
            }
            else OnFinishPlan();
        }

        protected virtual void OnFinishPlan()
        {
            Battle();
        }


        public void CalculateWinRate()
        {
            var clubModule = Module<ClubModule>.Instance;
            // With no rival, winRate keeps its previous value, which starts at 0.
            if (rival == null)
                return;
            var powerP = (float)rival.score;
            var powerC = Court.Teams[0].GetScore();
            // A team with no score cannot win, so winRate is 0 and the curve is not used.
            if (powerC == 0)
            {
                winRate = 0;
                return;
            }
            var ascCategory = Court.StrategyCategoryRuntime;
            var bscCategory = rival.StrategyCategoryRuntime;
            if (bscCategory != null)
            {
                // The side whose strategy category beats the other's gets a 1.2x power bonus. The
                // court side is truncated to int, so a power of 45 becomes 54.
                if (ascCategory.IsBetterThan(bscCategory))
                    powerC = (int)(powerC * 1.2f);
                else if (bscCategory.IsBetterThan(ascCategory))
                    powerP *= 1.2f;
            }
            deltaPower = powerC - powerP;
            // The curve maps the power difference to a probability, clamped to 0..1. The
            // difference is kept for the proficiency reward.
            winRate = Mathf.Clamp01(clubModule.config.winRateCurve.Evaluate(deltaPower));
        }

        protected void Battle()
        {
            BeforeTriggerBatte();
            TriggerBattle();
            AfterTriggerBattle();
        }

        private FMOD.Studio.EventInstance prepareEventInstance;
        protected virtual void BeforeTriggerBatte()
        {
            // Stops the sound started by the plan panel with a fade-out. Resetting the handle to
            // default means later calls see no handle and do nothing.
            if (prepareEventInstance.hasHandle())
            {
                prepareEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                prepareEventInstance.release();
                prepareEventInstance = default;
            }
        }

        protected virtual void TriggerBattle()
        {
            var clubModule = Module<ClubModule>.Instance;
            CalculateWinRate();
            // The fractional part of the unscaled time acts as a draw in 0..1. With winRate 0.7, a
            // time of 12.35 gives 0.35, which is below 0.7, so the match is set to be won.
            shouldWin = Time.unscaledTime % 1f < winRate;
        }

        protected virtual void AfterTriggerBattle()
        {
            Singleton<BGMManager>.Instance.PlayGamePlayMute();
            if (club.MiniGameConfig.PlayBGM)
                Singleton<BGMManager>.Instance.Club();

            var go = UnityEngine.Object.Instantiate(
                club.MiniGameConfig.MatchPanelPrefab,
                Singleton<UIManager>.Instance.GetLayerTransform(UILayer.MiddleUI)
                );
            matchPanel = go.GetComponent<IClubMatchPanel>();
            matchPanel.SetData(Court, rival);
            // When the panel reports the end of the match, OnMatchPanelFinish runs.
            matchPanel.OnMatchFinish += OnMatchPanelFinish;
        }

        protected virtual void OnMatchPanelFinish()
        {
            // ended is shared with OnSkipGame, so whichever path comes first handles the result
            // and the other returns.
            if (ended) return;
            ended = true;
            Court?.Game?.EndGame();
            RecoverScene();

            CloseMatchPanel();

            // ShowResult runs only once the black screen has closed over 2 seconds. OnBlackOut2
            // removes this listener so it fires once.
            SingletonMonoBehaviour<BackGroundManager>.Instance.BlackScreen._onBackArrived.AddListener(OnBlackOut2);
            SingletonMonoBehaviour<BackGroundManager>.Instance.CloseBlackScreen(2f);
        }

        protected void OnSkipGame()
        {
            if (ended) return;
            ended = true;
            Singleton<BGMManager>.Instance.PlayInfluenceLevel();
            CloseMatchPanel();
            Court?.Game?.EndGame();
            RecoverScene();
            ShowResult();
        }

        protected void CloseMatchPanel()
        {
            Module<ClubModule>.Instance.IsMathing = false;
            // Checks that the panel is a Behaviour and that Unity still regards it as alive before
            // destroying its GameObject.
            if (matchPanel as UnityEngine.Behaviour is { } behaviour &&
                behaviour)
            {
                Helpers.DestroySelf(behaviour.gameObject);
            }
        }

        protected virtual void RecoverScene()
        {
            Court.EndMatch();
            Module<MapModule>.Instance.ShowMap();
        }



        private void ShowResult()
        {
            // A missing game counts each score as 0. A tie, including 0:0, is broken by the
            // shouldWin roll so the match always has a winner.
            scores = new Vector2Int(Court?.Game?.TeamA.Score ?? 0, Court?.Game?.TeamB.Score ?? 0);
            if (scores.x == scores.y)
            {
                if (shouldWin)
                    scores.x++;
                else
                    scores.y++;
            }
            ApplyMatchResult();
        }
        private void OnBlackOut2()
        {
            SingletonMonoBehaviour<BackGroundManager>.Instance.BlackScreen._onBackArrived.RemoveListener(OnBlackOut2);
            ShowResult();
        }


        protected void ApplyMatchResult()
        {
            var clubModule = Module<ClubModule>.Instance;

            ClubCharacterPlanPanel.RecoverAll();
            // The furniture state saved in OnStartPlan is restored before the result is checked,
            // so it happens even when there is no rival.
            club.ApplyFurniturePO();

            win = scores.x > scores.y;
            if (rival == null)
                return;
            var reward = rival.GetReward(win).Clone();
            
            // The club's recommend-point modifier is added here, and each member on team 0 later
            // receives the total.
            reward.recommendPoint += club.RecommendPointModify.Value;

            var unlockItem = new List<long>();
            var addItem = new List<long>();
            // Fills the two lists with item ids to unlock and to add to the school bag.
            rival.GenRandomItem(win, unlockItem, addItem);

            Module<SchoolModule>.Instance.AddMoney(reward.money, MoneyUseType.Event);
            var CurrencyType = config.basePropertyType.BasePropertyToCurrency();
            Module<SchoolModule>.Instance.ModifyCurrency(CurrencyType, reward.contribution,MoneyUseType.Event);
            
            foreach (var id in unlockItem)
            {
                Module<GameItemModule>.Instance.TryGetGameItemById(id, out var item);
                // Ids that do not resolve to an item, or items already unlocked, are skipped.
                if (item && !Module<GameItemModule>.Instance.CheckItemIsUnlock(item))
                    Module<GameItemModule>.Instance.UnlockItem(item);
            }

            foreach (var id in addItem)
            {
                Module<GameItemModule>.Instance.TryGetGameItemById(id, out var item);
                if (item)
                    Module<SchoolBagModule>.Instance.AddItem(item);
            }
            

            var matchProficiencyRewardParameters = clubModule.config.matchProficiencyRewardParameters;
            float strategyProficiency;
            if (win)
            {
                // For a win with more power, a bigger advantage gives less. For example, with
                // param1 100, param2 500 and maxWinReward 20, a difference of 50 gives 500/50 =
                // 10, while a difference of 10 gives 50, capped to 20. For an underdog win, the
                // reward is maxWinReward plus param3 times the deficit, capped at param1.
                if (deltaPower > 0)
                    strategyProficiency = Mathf.Min(matchProficiencyRewardParameters.maxWinReward, matchProficiencyRewardParameters.param2 / Mathf.Min(matchProficiencyRewardParameters.param1, deltaPower));
                else
                    strategyProficiency = matchProficiencyRewardParameters.maxWinReward + Mathf.Min(Mathf.Abs(deltaPower), matchProficiencyRewardParameters.param1) * matchProficiencyRewardParameters.param3;
            }
            else
            {
                strategyProficiency = matchProficiencyRewardParameters.loseReward;
            }

            clubModule.AddStrategyProficiency(Court.StrategyCategoryRuntime, strategyProficiency);

            var courtTeam = Court.Teams[0];
            if(courtTeam.students != null)
            {
                foreach (var student in courtTeam.students)
                {
                    if (student == null) continue;
                    var clubMember = student.clubMember;
                    if (clubMember == null) continue;
                    clubMember.AddRecommendPoint(reward.recommendPoint);
                }
            }

            // The player moves to the rival's spot only by beating a rival on a higher spot level
            // or by losing to one on a lower level.
            if (player.spotLevel == rival.spotLevel)
            {
                changeSpot = false;
            }
            else if (win)
            {
                changeSpot = player.spotLevel < rival.spotLevel;
            }
            else
            {
                changeSpot = player.spotLevel > rival.spotLevel;
            }

            if (changeSpot)
            {
                changeRank = true;
            }
            else if (win)
            {
                // Rank 0 is first place, so beating a better-ranked rival on the same level takes
                // that rival's rank.
                if (player.spotLevel == rival.spotLevel)
                    changeRank = player.rank > rival.rank;
            }
            else
            {
                // A loss gives up rank to a worse-ranked rival that is on the same or a lower spot
                // level.
                if (player.spotLevel >= rival.spotLevel)
                {
                    if (rival.rank > player.rank)
                        changeRank = true;
                }
            }

            // Spot and rank are applied only in OnCloseRewardPanel, after the player closes this
            // panel.
            ShowRewardPanel(courtTeam, reward, unlockItem, addItem);
        }

        protected virtual void ShowRewardPanel(ClubTeam courtTeam, ClubMatchReward reward, List<long> unlockItem, List<long> AddItem)
        {
            // The reward panel is fetched through the object table rather than instantiated here,
            // and it replaces the UI state stack.
            var panel =  Zennerix.ObjectTable.GetUIDataInstanceComponment<ClubMatchRewardPanel>(KeyName: "");
            panel.SetData(club, club.MiniGameConfig, courtTeam, player, rival, scores, reward, unlockItem, AddItem);
            panel.OnApply += OnCloseRewardPanel;
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(panel);
        }
        private void OnCloseRewardPanel()
        {
            if (changeSpot)
            {
                // The player joins the rival's spot.
                rival.Spot.AddSchool(player);
            }

            // Without a rank change, no rank, level or total-rank update happens and
            // OnClubMatchEnd is not raised.
            if (!changeRank) return;

            player.rank = rival.rank;
            club.Sort();

            if (win && club.player.spotLevel == club.Level // 已取得最大奖牌, 社团等级足够, 第一名
                && club.Level < config.levels.Length // 不是满等级社团
                && club.player.rank == 0) // 是第一名
            {
                // Listeners of OnClubMatchLevelUp learn of the new level right after LevelUp.
                club.LevelUp();
                Module<ClubModule>.Instance.OnClubMatchLevelUp?.Invoke(club);
            }



            // The overall rank counts every school on the spots below the player's level, plus the
            // player's rank within its spot. For example, spots with 8 and 6 schools, spotLevel 2
            // and rank 3 give 17.
            var totalRank = 0;
            for (var i = 0; i < club.player.spotLevel; i++)
                totalRank += club.Spots[i].schools.Count;
            totalRank += player.rank;
            
            club.TotalRank = totalRank;
            // maxRank keeps the largest total seen so far.
            club.maxRank = Mathf.Max(totalRank, club.maxRank);

            Module<ClubModule>.Instance.OnClubMatchEnd?.Invoke(club);
        }
    }
}
