/*
 * A list button for one club's match. SetClub binds a ClubBase and fills the name, rank, spot icon
 * and background colors. It also shows the per-club state objects and the custom club icon, and
 * wires the click to OpenDispatchBox. Every frame, Update checks data.CanMatch again: it shows or
 * hides the cooldown slider and text, sets whether the button can be clicked, and repaints the
 * backgrounds either tinted or gray. SetSpot reads data, so it must come after SetClub. A click
 * either opens a modal match dialog or, when isOpenByClubMileStone is set, jumps to the dispatch
 * map and selects the club's match spot.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.DispatchNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClubMatchDispatchButton : MonoBehaviour
    {
        /// <summary>
        /// Pairs a club config id with a GameObject. SetClub turns on only the objects whose ClubId
        /// equals the bound club's config id and turns the rest off.
        /// </summary>
        [Serializable]
        class State
        {
            [ClubConfigSelector]
            public long ClubId;
            public GameObject Go;
        }

        public Button button;
        public TextMeshProUGUI matchNameText;
        public TextMeshProUGUI rankText;
        public Image spotIcon;
        public Image BG00, BG01, TitleBG, SubtitleBG;
        public SampleSlider coolDownslider;

        [SerializeField] State[] states;
        [SerializeField] Image customClubIcon;

        /// <summary>
        /// Stays null until SetClub runs, and Update does nothing while it is null.
        /// </summary>
        ClubBase data;
        /// <summary>
        /// Set by SetSpot. If it is still null when the milestone path of OpenDispatchBox runs, it
        /// is resolved there from data.Level and then kept for later clicks.
        /// </summary>
        BigMapClubMatchSpot mapSpot;
        MatchSpot spot;

        /// <summary>
        /// When true, the button stays clickable during the cooldown, and a click goes to the
        /// dispatch map instead of the match dialog.
        /// </summary>
        public bool isOpenByClubMileStone;
        public TextMeshProUGUI matchCoolDownText;

        void Update()
        {
            if (data == null) return;

            var baseProp = data.ClubConfig.basePropertyType;

            // Matchable state: the property color at full alpha for TitleBG, and alpha 0.4 or 0.2
            // for the other backgrounds.
            if (data.CanMatch)
            {
                coolDownslider.gameObject.SetActive(false);
                button.interactable = true;

                BG00.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f);
                BG01.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.2f);
                TitleBG.color = ColorPlatteUtil.GetColorByBasePropertyType(baseProp);
                SubtitleBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f);
            }
            else
            {
                coolDownslider.gameObject.SetActive(true);
                // MatchCoolDownProgress is fed straight to the slider, and the text shows the
                // remaining MatchCoolDownTime.
                coolDownslider.value = data.MatchCoolDownProgress;
                matchCoolDownText.text = Framework.I18nMgr.GetFormartText("比赛冷却提示", "距离下次比赛{0}", TextTable.GetTimeByRealFullTime(data.MatchCoolDownTime));
                // Nothing in Update sets interactable back to true except the CanMatch branch.
                if (!isOpenByClubMileStone)
                {
                    button.interactable = false;
                }

                // Color.grayscale is a float, and multiplying it by a color scales every channel,
                // alpha included. For example, a luminance of 0.5 times white at alpha 0.4 gives
                // (0.5, 0.5, 0.5, 0.2).
                BG00.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * ColorHelper.ReplateA(Color.white, 0.4f));
                BG01.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * ColorHelper.ReplateA(Color.white, 0.2f));
                TitleBG.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * Color.white);
                // Color.grayscale reads only RGB, so the 0.4 alpha set first has no effect here.
                // The result is (g, g, g, g), the same as TitleBG.
                SubtitleBG.color = (ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f).grayscale * Color.white);
            }
        }

        /// <summary>
        /// Applies the same color rules as Update right away, so the button is correct before its
        /// first Update.
        /// </summary>
        public void SetClub(ClubBase data)
        {
            this.data = data;
            var config = data.ClubConfig;
            var baseProp = data.ClubConfig.basePropertyType;

            matchNameText.text = config.GetMatchName();

            if (this.data.CanMatch)
            {
                BG00.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f);
                BG01.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.2f);
                TitleBG.color = ColorPlatteUtil.GetColorByBasePropertyType(baseProp);
                SubtitleBG.color = ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f);
            }
            else
            {
                BG00.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * ColorHelper.ReplateA(Color.white, 0.4f));
                BG01.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * ColorHelper.ReplateA(Color.white, 0.2f));
                TitleBG.color = (ColorPlatteUtil.GetColorByBasePropertyType(baseProp).grayscale * Color.white);
                SubtitleBG.color = (ColorHelper.ReplateA(ColorPlatteUtil.GetColorByBasePropertyType(baseProp), 0.4f).grayscale * Color.white);
            }


            foreach (var state in states)
            {
                // The Unity object check skips entries with no GameObject assigned, or with a
                // destroyed one.
                if (state.Go)
                    state.Go.SetActive(state.ClubId == config.id);
            }

            if (data is CustomClub customClub)
            {
                customClubIcon.sprite = customClub.ClubModAsset.MatchImage;
                // The sprite converts to bool, so the icon object is shown only when the custom
                // club has a MatchImage.
                customClubIcon.gameObject.SetActive(customClub.ClubModAsset.MatchImage);
            }

            // Clearing the listeners first keeps repeated SetClub calls on the same button from
            // stacking OpenDispatchBox handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OpenDispatchBox);

            var player = data.player;
            spotIcon.sprite = player.Spot.SpotConfig.icon;
            rankText.text = player.Spot.SpotConfig.nameI18n.GetText() + TextTable.GetRankText(player.rankToDisplay);
        }

        /// <summary>
        /// Requires SetClub first, because it reads data. level indexes data.Spots, and the chosen
        /// MatchSpot is kept for the dialog.
        /// </summary>
        public void SetSpot(BigMapClubMatchSpot mapSpot, int level)
        {
            this.mapSpot = mapSpot;
            spotIcon.sprite = data.player.Spot.SpotConfig.icon;

            // Unlike SetClub, a club that has not played a match shows a no-rank text instead of
            // the spot name and rank.
            if (!data.HavePlayedMatch)
            {
                rankText.text = Framework.I18nMgr.GetText("暂无排名");
            }
            else
            {
                rankText.text = data.player.Spot.SpotConfig.nameI18n.GetText() + TextTable.GetRankText(data.player.rankToDisplay);
            }

            spot = data.Spots[level];
        }

        void OpenDispatchBox()
        {

            if (!isOpenByClubMileStone)
            {
                // Declared before the box is created so the confirm lambda captures the variable.
                // It is assigned a few lines later and is read only when the confirm button is
                // clicked.
                ClubMatchDispatchMessageBox cmdmb = null;

                var box = CommonMessageBox.NewBox(null, null, (Sprite)null, new[]
                {
                    CommonButton.NewConfirmConfigPositive(() => cmdmb.Confirm()),
                    CommonButton.NewCancelConfig(),
                }, true, null, "ClubMatchDispatchMessageBox", true, true, 999f);

                cmdmb = box.GetComponent<ClubMatchDispatchMessageBox>();
                // If mapSpot is still null, SetData falls back to the club's current Level.
                cmdmb.SetData(box, data, spot, mapSpot);
            }
            else
            {
                // Milestone path: the dispatch feature must be unlocked before the panel opens.
                if (!Module<DispatchModule>.Instance.DispatchFunction.IsUnlock)
                {
                    UIManager.Instance.ShowTips(Framework.I18nMgr.GetText("请先解锁派遣功能"));
                    return;
                }
                // Pops every UI state before the dispatch panel opens on top.
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.OpenDispatchPanel();

                if (mapSpot == null)
                {
                    mapSpot = BigMapClubMatchSpot.SpotsDic[data.Level];
                    spot = data.Spots[data.Level];
                }

                // The map moves to the spot even when its zone is still covered. In that case a
                // hint is shown and no target is selected.
                UI_Main.Instance.dispatchPanel.currentMap.MoveTo(mapSpot.transform);

                if (!mapSpot.zone.uncovered)
                {
                    UIManager.Instance.ShowTips(Framework.I18nMgr.GetText("请探索区域寻找比赛场地"));
                    return;
                }

                UI_Main.Instance.dispatchPanel.SetSelectTarget(mapSpot);
            }

        }
    }
}
