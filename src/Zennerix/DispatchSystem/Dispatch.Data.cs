/*
 * Shows the result screen after a club match. SetData stores the match inputs and calls RefreshUI,
 * which decides whether the player school moves into the rival's spot or only changes rank. It
 * then derives a signed rank change and a result type, which select the score board, the result
 * prefab and the highlight object. The old spot and rank are shown first, and timed callbacks
 * later swap in the new ones, start the rank tween and release the per-student recommend-progress
 * widgets. Finally, currency effects and a count of granted items go to the base reward panel, and
 * a win or fail sound plays.
 */
using Newtonsoft.Json;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityExtensions.Tween;
using Object = UnityEngine.Object;
using Sirenix.OdinInspector;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.AudioNs;
using Zennerix.CharacterSystem;
using Random = UnityEngine.Random;
using FMODUnity;
using ProjectSchoolNs.ClubNs;

namespace Zennerix.DispatchSystem
{
    public class ClubMatchRewardPanel : CommonRewardPanel
    {
        [SerializeField] GameObject[] posts;
        [SerializeField] Transform postRoot;
        [SerializeField] TextMeshProUGUI playerSchoolNameTxt;
        [SerializeField] TextMeshProUGUI enemySchoolNameTxt;

        [SerializeField] Image spotImg;
        [SerializeField] TweenPlayer[] rankStateTweens;
        [SerializeField] TMP_Text rankTxt;
        [SerializeField] TMP_Text rankChangeTxt;
        [SerializeField] Image rankChangeImg;
        [SerializeField] Image rankNoChangeImg;
        [SerializeField] float rankChangeTime = 0.4f;
        [SerializeField] float rankTweenTime = 0.4f;
        /// <summary>
        /// Each entry is a polymorphic handle. Its array index is compared with the config's
        /// ResultDisplayType, so the order here must match that enum.
        /// </summary>
        [SerializeReference] ResultDisplayHandle[] resultDisplayHandles;
        [SerializeField] Transform progressRoot;
        [SerializeField, EventRef] private string battleWinEvent;
        [SerializeField, EventRef] private string battleFailEvent;
        [Serializable]
        abstract class ResultDisplayHandle
        {
            [SerializeField] GameObject root;
            /// <summary>
            /// Reads false when no root is assigned; setting the value is then ignored.
            /// </summary>
            public bool Visable
            {
                get => root && root.activeSelf;
                set
                {
                    if (root)
                    {
                        root.SetActive(value);
                    }
                }
            }

            public virtual void SetData(ClubMatchResultType clubMatchResult, Vector2Int score)
            { }
        }


        [Serializable]
        class ScoreResultDisplayHandle : ResultDisplayHandle
        {
            [SerializeField] TextMeshProUGUI playerScoreText;
            [SerializeField] TextMeshProUGUI enemyScoreText;
            public override void SetData(ClubMatchResultType clubMatchResultType, Vector2Int score)
            {
                base.SetData(clubMatchResultType, score);
                playerScoreText.text = string.Format("{0}", score.x);
                enemyScoreText.text = string.Format("{0}", score.y);
            }
        }

        [Serializable]
        class BrandResultDisplayHandle : ResultDisplayHandle
        {
            [SerializeField] Sprite win;
            [SerializeField] Sprite lose;
            [SerializeField] Image[] images;
            public override void SetData(ClubMatchResultType clubMatchResultType, Vector2Int score)
            {
                base.SetData(clubMatchResultType, score);
                int winCount = 0;
                int loseCount = 0;

                if (score.x > score.y)
                {
                    if (score.y == 0)
                    {
                        winCount = 3;
                        loseCount = 0;
                    }
                    else
                    {
                        winCount = 2;
                        loseCount = 1;
                    }
                }
                if (score.y > score.x)
                {
                    if (score.x == 0)
                    {
                        loseCount = 3;
                        winCount = 0;
                    }
                    else
                    {
                        loseCount = 2;
                        winCount = 1;
                    }
                }
                int imageIndex = 0;
                for (int i = 0; i < winCount; i++)
                {
                    images[imageIndex++].sprite = win;
                }
                for (int i = 0; i < loseCount; i++)
                {
                    images[imageIndex++].sprite = lose;
                }
            }
        }


        ClubBase club;
        ClubTeam clubTeam;
        ClubMiniGameConfig clubMiniGameConfig;
        ClubMatchSchool player;
        ClubMatchSchool rival;
        Vector2Int score;
        ClubMatchReward reward;
        List<long> AddItem;
        List<long> unlockItem;
        MatchSpot oldSpot;
        MatchSpot newSpot;
        int oldRank;
        int newRank;
        bool win;
        bool changeSpot;
        int rankChangeNumber;

        SimpleElementContainer<StudentRecommendChangedUIWidget> studentRecommendChangedUIWidgets;

        /// <summary>
        /// score.x is the player's score and score.y the rival's. The two item lists may be null
        /// and may contain zero ids; both cases are skipped later.
        /// </summary>
        public void SetData(ClubBase club, ClubMiniGameConfig clubMiniGameConfig, ClubTeam clubTeam, ClubMatchSchool player, ClubMatchSchool rival, Vector2Int score, ClubMatchReward reward, List<long> unlockItem, List<long> AddItem)
        {
            this.club = club;
            this.clubTeam = clubTeam;
            this.player = player;
            this.clubMiniGameConfig = clubMiniGameConfig;
            this.rival = rival;
            this.score = score;
            this.reward = reward;
            this.unlockItem = unlockItem;
            this.AddItem = AddItem;
            RefreshUI();
        }
        /// <summary>
        /// A higher spotLevel is the better group. The player takes over the rival's spot only when
        /// beating a higher-level rival or losing to a lower-level one. Rank 0 is the top of a
        /// spot, shown to the player as 1.
        /// </summary>
        public void RefreshUI()
        {
            oldSpot = player.Spot;
            newSpot = player.Spot;

            oldRank = player.rank;
            newRank = player.rank;
            // A draw counts as a loss here and also plays the fail sound.
            win = score.x > score.y;
            changeSpot = false;
            rankChangeNumber = 0;
            if (player.spotLevel == rival.spotLevel)
            {
                changeSpot = false;
            }
            else
            {
                if (win)
                {
                    changeSpot = player.spotLevel < rival.spotLevel;
                }
                else
                {
                    changeSpot = player.spotLevel > rival.spotLevel;
                }
            }

            if (changeSpot)
            {

                newSpot = rival.Spot;
                newRank = rival.rank;

                // Dropping down: the number of schools passed is the total in the levels strictly
                // between the two spots, plus the schools above the rival's rank in the new spot.
                // The value is negated to mean a fall.
                if (player.spotLevel > rival.spotLevel)
                {
                    rankChangeNumber = -1;//玩家降入下一组别
                    var spots = club.Spots;

                    rankChangeNumber = 0;

                    for (int i = newSpot.Level + 1; i < oldSpot.Level; i++)
                    {
                        rankChangeNumber += spots[i].schools.Count;
                    }

                    rankChangeNumber += newRank;

                    rankChangeNumber *= -1;
                }
                else
                {
                    // Climbing: the schools in levels strictly between the two spots are counted,
                    // plus the schools below the new rank. Example: from level 1 to level 3, with
                    // 8 schools in level 2 and newRank 5 in a spot of 8, the change is 8 + (8 - 5)
                    // = 11.
                    var spots = club.Spots;
                    rankChangeNumber = 0;

                    for (int i = oldSpot.Level + 1; i < newSpot.Level; i++)
                    {
                        rankChangeNumber += spots[i].schools.Count;
                    }

                    rankChangeNumber += newSpot.schools.Count - newRank;
                }
            }
            else
            {
                if (win)
                {
                    // A win against a better-ranked rival in the same spot takes the rival's rank.
                    // Example: player rank 5 beats rank 2, giving +3 and newRank 2.
                    if (player.spotLevel == rival.spotLevel && player.rank > rival.rank)
                    {
                        rankChangeNumber = player.rank - rival.rank;//跨越排名
                        newRank = rival.rank;
                    }
                }
                else
                {
                    // In this branch a loss reaches here only at equal levels, because a loss to a
                    // lower level already changed spot. Example: player rank 2 loses to rank 5,
                    // giving -3 and newRank 5.
                    if (player.spotLevel >= rival.spotLevel && rival.rank > player.rank)
                    {
                        rankChangeNumber = player.rank - rival.rank;//跨越排名
                        newRank = rival.rank;
                    }
                }
            }

            // The result is Promotion only for a win that gains ranks and lands on rank 0; any
            // other win is Succeed and a loss is Failed. The enum's integer value also indexes
            // MatchStates and posts below.
            ClubMatchResultType realClubMatchResult = win ? rankChangeNumber > 0 && newRank == 0 ? ClubMatchResultType.Promotion : ClubMatchResultType.Succeed : ClubMatchResultType.Failed;

            playerSchoolNameTxt.text = player.school.name;
            enemySchoolNameTxt.text = rival.school.name;


            // board
            for (int i = 0; i < resultDisplayHandles.Length; i++)
            {
                var handle = resultDisplayHandles[i];
                if (i == (int)clubMiniGameConfig.ResultDisplayType)
                {
                    handle.Visable = true;
                    handle.SetData(realClubMatchResult, score);
                }
                else
                {
                    handle.Visable = false;
                }
            }

            Helpers.DestroyAllChild(postRoot);
            Instantiate(clubMiniGameConfig.MatchStates[(int)realClubMatchResult], postRoot, false);

            for (int i = 0; i < posts.Length; i++)
            {
                if (posts[i])
                {
                    posts[i].SetActive(i == (int)realClubMatchResult);
                }
            }
            // After rankChangeTime, the display switches from the old spot and rank to the new
            // ones and lets the progress widgets play. The !this check stops the callback touching
            // a panel that has been destroyed in the meantime.
            Singleton<TimerManager>.Instance.AddDelayCall(rankChangeTime, TimeMode.Scale, () =>
            {
                if (!this)
                {
                    return;
                }
                spotImg.sprite = newSpot.SpotConfig.icon;
                rankTxt.text = newSpot.SpotConfig.nameI18n.GetText() + " " + TextTable.GetRankText(newRank + 1);


                if (studentRecommendChangedUIWidgets != null)
                {
                    foreach (var studentRecommendChangedUIWidget in studentRecommendChangedUIWidgets.Elements)
                    {
                        studentRecommendChangedUIWidget.IsTrigger = true;
                    }
                }
            }, TimerScope.Delay);


            // Set immediately so the old standing is visible until the delayed callback replaces
            // it.
            spotImg.sprite = oldSpot.SpotConfig.icon;
            rankTxt.text = oldSpot.SpotConfig.nameI18n.GetText() + " " + TextTable.GetRankText(oldRank + 1);
            rankChangeTxt.text = rankChangeNumber.ToString();
            rankChangeTxt.color = rankChangeNumber > 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : rankChangeNumber == 0 ? ColorPlatteUtil.GlobalTable.KeyColor_notgood : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            // Index into rankStateTweens: 2 for a gain, 1 for no change, 0 for a loss.
            var rankChangeState = rankChangeNumber > 0 ? 2 : rankChangeNumber == 0 ? 1 : 0;


            // Disabling the tween and rewinding it to 0 makes it replay from the start when the
            // later callback enables it.
            if (rankStateTweens[rankChangeState])
            {
                rankStateTweens[rankChangeState].enabled = false;
                rankStateTweens[rankChangeState].normalizedTime = 0;
            }

            Singleton<TimerManager>.Instance.AddDelayCall(rankTweenTime, TimeMode.Scale, () =>
            {
                if (rankStateTweens[rankChangeState])
                {
                    rankStateTweens[rankChangeState].SetForwardDirectionAndEnabled();
                }
            }, TimerScope.Delay);

            switch (rankChangeNumber)
            {
                case > 0:
                    rankNoChangeImg.gameObject.SetActive(false);
                    rankChangeImg.gameObject.SetActive(true);
                    // The same arrow image is mirrored vertically for a gain, so one sprite serves
                    // both directions.
                    rankChangeImg.transform.localScale = new Vector3(1, -1, 1);
                    break;
                case 0:
                    rankNoChangeImg.gameObject.SetActive(true);
                    rankChangeImg.gameObject.SetActive(false);
                    break;
                case < 0:
                    rankNoChangeImg.gameObject.SetActive(false);
                    rankChangeImg.gameObject.SetActive(true);
                    rankChangeImg.transform.localScale = new Vector3(1, 1, 1);
                    break;
            }


            // progress
            if (studentRecommendChangedUIWidgets == null)
            {
                // Created once and reused, so a later refresh reuses widgets instead of spawning a
                // new container.
                studentRecommendChangedUIWidgets = new SimpleElementContainer<StudentRecommendChangedUIWidget>(ObjectTable.GetUIPrefab<StudentRecommendChangedUIWidget>("保送进度UIElement"), progressRoot);
            }
            // The using declaration keeps the scope open to the end of RefreshUI. Widgets taken
            // from it are the ones that stay visible.
            using var scope = studentRecommendChangedUIWidgets.InitVisibleElementByScope();
            if (clubTeam.students != null && clubTeam.students.Length > 0)
            {
                foreach (var item in clubTeam.students)
                {
                    if (item != null)
                    {
                        var clubMember = item.clubMember;
                        if (clubMember != null)
                        {
                            var studentRecommendChangedUIWidget = scope.TakeOne(true);
                            // Each widget waits until the first delayed callback sets IsTrigger,
                            // so its progress animates together with the rank change.
                            studentRecommendChangedUIWidget.WaitingForTrigger = true;
                            studentRecommendChangedUIWidget.IsTrigger = false;
                            var recommendPoint = Mathf.FloorToInt(clubMember.ability.recommendPoint);
                            // The starting value is the floored current points minus the reward.
                            // Example: 37.8 points with a reward of 5 shows progress from 32 to
                            // 37.
                            studentRecommendChangedUIWidget.SetData(clubMember, recommendPoint - reward.recommendPoint, recommendPoint);
                        }
                    }
                }
            }


            var list = new List<I_Effect>();
            // Only non-zero amounts produce an effect. Contribution is paid in the currency tied
            // to the club's base property type.
            if (reward.money != 0)
            {
                list.Add(new ModifyCurrency
                {
                    type = CurrencyType.Gold,
                    value = reward.money
                });
            }
            if (reward.contribution != 0)
            {
                list.Add(new ModifyCurrency
                {
                    type = club.ClubConfig.basePropertyType.BasePropertyToCurrency(),
                    value = reward.contribution
                });
            }

            var bag = new Dictionary<GameItem, int>();
            if (unlockItem != null)
            {
                foreach (var id in unlockItem)
                {
                    if (id == 0)
                    {
                        continue;
                    }
                    Module<GameItemModule>.Instance.TryGetGameItemById(id, out var gameItem);
                    if (gameItem)
                    {
                        // A missing key leaves count at 0, so repeated ids accumulate. Example:
                        // unlockItem [7, 7] and AddItem [7] give item 7 a count of 3. Ids that
                        // resolve to no item are skipped.
                        bag.TryGetValue(gameItem, out var count);
                        bag[gameItem] = ++count;
                    }
                }
            }

            if (AddItem != null)
            {
                foreach (var id in AddItem)
                {
                    if (id == 0)
                    {
                        continue;
                    }
                    Module<GameItemModule>.Instance.TryGetGameItemById(id, out var gameItem);
                    if (gameItem)
                    {
                        bag.TryGetValue(gameItem, out var count);
                        bag[gameItem] = ++count;
                    }
                }
            }

            SetData(bag, list);

            Singleton<AudioManager>.Instance.PlayOneShot(win ? battleWinEvent : battleFailEvent);
        }
    }
}
