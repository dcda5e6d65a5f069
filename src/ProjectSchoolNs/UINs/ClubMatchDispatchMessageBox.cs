/*
 * The content of the club match dialog. SetData binds the club, resolves the target map spot
 * (defaulting to the club's Level), and fills the title and fee. It then rebuilds one
 * ClubSchoolUIGroup row per match spot and scrolls to the player's own row. Every frame, Update
 * walks an ordered list of conditions that sets the confirm button's interactable state and label.
 * Confirm, called from the dialog's positive button, pays the match fee and starts the match at
 * the chosen spot level, with a rival that only custom clubs can pick through row toggles.
 * OnEnable scrolls to the player row again one frame after activation.
 */
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.SchoolNs;
using System.Linq;
using TMPro;
using Zennerix.DispatchSystem;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using FrameworkNs.UtilitiesNs;
using System;

namespace ProjectSchoolNs.UINs
{
    public class ClubMatchDispatchMessageBox : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI titleText;
        public TextMeshProUGUI feeText;
        public Transform spotRoot;
        public ScrollRect ScrollRect;
        public GameObject rankingRoot, emptyBox;
        public Transform buttonRoot;

        Button confirmButton;
        TextMeshProUGUI buttonText;
        ClubBase club;
        BigMapClubMatchSpot currentMapSpot;

        /// <summary>
        /// The club's own school. rival stays null unless a custom club's row toggle picks a
        /// school.
        /// </summary>
        ClubMatchSchool player;
        ClubMatchSchool rival;

        ClubModule module => Module<ClubModule>.Instance;

        /// <summary>
        /// The last row built whose SchoolUIElement is set. It is used as the scroll target.
        /// </summary>
        ClubSchoolUIGroup self;

        public void SetData(CommonMessageBox box, ClubBase clubData, MatchSpot spot, BigMapClubMatchSpot mapSpot)
        {
            club = clubData;

            // With no map spot given, both the map spot and the MatchSpot come from the club's
            // current Level.
            if (mapSpot == null)
            {
                mapSpot = BigMapClubMatchSpot.SpotsDic[clubData.Level];
                spot = clubData.Spots[clubData.Level];
            }

            currentMapSpot = mapSpot;


            player = clubData.player;

            titleText.text = clubData.ClubConfig.GetMatchName();

            feeText.text = Module<ClubModule>.Instance.MatchFee.ToString();




            // Destroys any earlier rows so a second SetData does not duplicate the list.
            Helpers.DestroyAllChild(spotRoot);
            // Takes the first Button found under the box's button root, inactive ones included.
            // Update then drives its state and label.
            confirmButton = box.ButtonRoot.GetComponentInChildren<Button>(true);
            if (clubData.IsBuild)
            {
                clubData.ClubWidget.RefreshCourtScores(clubData.ClubWidget);
            }

            // Stays null for clubs that are not custom, so rows get no toggle handler and rival is
            // never set.
            Action<ClubMatchSchool, bool> onToggleChange = null;

            if (club is CustomClub)
            {
                onToggleChange = (school, isOn) =>
                {
                    if (isOn)
                    {
                        rival = school;
                    }
                    else
                    {
                        // Turning a toggle off clears rival only if that school is still the
                        // current pick. Turning off an old school after picking a new one keeps
                        // the new choice.
                        if (rival == school)
                        {
                            rival = null;
                        }
                    }
                };

                // Raycasts on the row list are enabled here only for custom clubs.
                if (spotRoot.TryGetComponent<CanvasGroup>(out var group))
                {
                    group.blocksRaycasts = true;
                }
            }

            // Rows are built in reverse Spots order. The row matching the resolved spot is flagged
            // as recommended.
            foreach (var item in clubData.Spots.Reverse())
            {
                ClubSchoolUIGroup ui = Zennerix.ObjectTable.GetUIDataInstanceComponment<ClubSchoolUIGroup>("", UILayer.MiddleUI, spotRoot);
                var recommend = item == spot;
                ui.SetData(item, recommend, onToggleChange);

                if (ui.SchoolUIElement)
                {
                    self = ui;
                }
            }

            buttonText = confirmButton.GetComponentInChildren<TextMeshProUGUI>(true);

            // Forces a layout pass so the content size is final before ScrollRect.Focus works out
            // the scroll position.
            LayoutRebuilder.ForceRebuildLayoutImmediate(ScrollRect.content);

            if (self != null)
            {
                ScrollRect.Focus(self.SchoolUIElement, new Vector2(20f, 20f));
            }
        }

        private void OnEnable()
        {
            // Runs one frame after enabling, and only if a player row exists by then.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {
                if (self)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ScrollRect.content);
                    ScrollRect.Focus(self.SchoolUIElement, new Vector2(20f, 20f));
                }
            });
        }

        /// <summary>
        /// Checks only the build state and members. Money, eligibility and busy-spot checks live in
        /// Update, which disables the button. The fee is paid by passing a negative amount to
        /// AddMoney.
        /// </summary>
        public void Confirm()
        {
            if (club == null || !club.IsBuild) return;

            if (club.ClubWidget.MemberDict.Count == 0)
            {
                return;
            }

            Module<SchoolModule>.Instance.AddMoney(-Module<ClubModule>.Instance.MatchFee, MoneyUseType.Event);
            Module<ClubModule>.Instance.TriggerClubMatch(club, currentMapSpot.level, rival);
        }

        /// <summary>
        /// The first failing condition sets the label and leaves the button disabled, so the order
        /// of the branches sets which message wins. The empty box and ranking toggles are reset
        /// each frame.
        /// </summary>
        void Update()
        {
            var canSatrt = false;
            var conditionText = Framework.I18nMgr.GetText("开始比赛");
            emptyBox.SetActive(false);
            rankingRoot.SetActive(true);

            if (!club.IsBuild)
            {
                conditionText = Framework.I18nMgr.GetText("未创建社团");
            }
            else if (!BigMapClubMatchSpot.SpotsDic[0].zone.uncovered)
            {
                // Checks the zone of spot level 0, not the current spot's zone. The ranking is
                // hidden in favour of the empty box.
                emptyBox.SetActive(true);
                rankingRoot.SetActive(false);
                conditionText = Framework.I18nMgr.GetText("没有发现比赛中心");
            }
            else if (Module<DispatchModule>.Instance.taskDic.TryGetValue(currentMapSpot, out var task))
            {
                // An existing dispatch task keyed by this map spot means a match is already
                // running there.
                conditionText = Framework.I18nMgr.GetText("参赛中");
            }
            else if (club is CustomClub customClub && customClub.ClubWidget.Courts.Count <= 0)
            {
                conditionText = Framework.I18nMgr.GetText("无可用比赛队伍");
            }
            else if (player.spotLevel < currentMapSpot.level && (player.spotLevel < currentMapSpot.level - 1 || player.rank != 0))
            {
                // The player may enter a higher level only one level up, and only with rank 0. For
                // example, spotLevel 1 against level 2 passes only when rank is 0, and spotLevel 0
                // against level 2 never passes.
                conditionText = Framework.I18nMgr.GetText("没有资格");
            }
            else if (Module<SchoolModule>.Instance.money < module.MatchFee)
            {
                conditionText = Framework.I18nMgr.GetText("资金不足");
            }
            else if (club.ClubWidget.memberJobslot.MemberCount == 0)
            {
                conditionText = Framework.I18nMgr.GetText("没有参赛人员");
            }
            else
            {
                canSatrt = true;

            }

            confirmButton.interactable = canSatrt;
            buttonText.text = conditionText;
        }
    }
}
