/*
 * Fills one match-spot group with its icon, localized name and one row per school. Three SetData
 * overloads forward to the five-argument one. A non-current group is dimmed and made
 * non-interactive. If the club's level is below the spot's level, or the spot's map zone is not
 * uncovered, an empty box replaces the content; its button opens the dispatch map at the spot
 * concerned. With a rival callback, the non-player rows' toggles share one ToggleGroup and report
 * each change to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.ClubNs;

namespace ProjectSchoolNs.UINs
{
    public class ClubSchoolUIGroup : MonoBehaviour
    {
        public Image spotIcon;
        public TextMeshProUGUI matchNameText;
        public CanvasGroup canvasGroup;
        public Transform schoolRoot;
        public GameObject currentGO;
        
        public GameObject emptyBox;
        public TextMeshProUGUI emptyBoxText1;
        public TextMeshProUGUI emptyBoxText2;
        public Button emptyButton;

        /// <summary>
        /// The player's own row. It is reset to null on each SetData and set only when a school has
        /// isPlayer.
        /// </summary>
        [NonSerialized] public ClubSchoolUIElement SchoolUIElement;
        
        public void SetData(MatchSpot spot, bool isCurrent, Action<ClubMatchSchool, bool> setRival)
        {
            // Always shows the current marker and has no owner, so no court is passed to the rows.
            SetData(spot, true, isCurrent, null, setRival);
        }

        public void SetData(MatchSpot spot, bool isCurrent, IClubMatchPlanPanel owner)
        {
            // owner must not be null here, since its SetRival is read to serve as the rival
            // callback.
            SetData(spot, isCurrent, isCurrent, owner, owner.SetRival);
        }

        public void SetData(MatchSpot spot, bool showCurrent, bool isCurrent)
        {
            // No callback, so rival toggles are never wired or made interactive.
            SetData(spot, showCurrent, isCurrent, null, null);
        }
        
        public void SetData(MatchSpot spot, bool showCurrent, bool isCurrent, 
            IClubMatchPlanPanel owner, Action<ClubMatchSchool, bool> setRival)
        {
            spotIcon.sprite = spot.SpotConfig.icon;
            matchNameText.text = Framework.I18nMgr.GetFormartText("keyx比赛", "{0}比赛",  spot.SpotConfig.nameI18n.GetText());
            
            // Old rows are only dropped from the list here; their objects are destroyed below.
            UIElements.Clear();
            SchoolUIElement = null;
            
            // Non-current groups are half transparent and cannot be clicked.
            canvasGroup.alpha = isCurrent ? 1 : 0.5f;
            canvasGroup.interactable = isCurrent;
            currentGO.SetActive(showCurrent);
            schoolToggleGroup = gameObject.AddComponent<ToggleGroup>();
            if (schoolToggleGroup)
            {
                // With switch-off disabled, once a rival toggle is on, one toggle in the group
                // stays on.
                schoolToggleGroup.allowSwitchOff = false;
            }
            
            // Destroys previous rows, inactive ones included, before new ones are created.
            foreach (var child in GetComponentsInChildren<ClubSchoolUIElement>(true))
            {
                Helpers.DestroySelf(child.gameObject);
            }
            
            // emptybox
            if (emptyBox != null)
            {
                // Level 0 skips the level check. Example: spot.Level 2 and club level 1 show the
                // empty box, naming matchSpots[1], and the button targets SpotsDic[1].
                if (spot.Level > 0 && spot.Club.Level < spot.Level)
                {
                    emptyBox.SetActive(true);
                    Content.gameObject.SetActive(false);
                    var levelName = "";
                    
                    levelName = Module<ClubModule>.Instance.config.matchSpots[spot.Level-1].nameI18n.GetText();
                    
                    emptyBoxText1.text = Framework.I18nMgr.GetFormartText("没有比赛资格", "{0}获得冠军解锁该内容", levelName);
                    emptyBoxText2.text = Framework.I18nMgr.GetText("没有比赛资格");
                    emptyButton.onClick.RemoveAllListeners();
                    emptyButton.onClick.AddListener(() =>
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.OpenDispatchPanel();

                        // Uses the same index as the message, so the map moves to the spot that
                        // the text names.
                        var mapTarget = BigMapClubMatchSpot.SpotsDic[spot.Level - 1];
                        UI_Main.Instance.dispatchPanel.currentMap.MoveTo(mapTarget.transform);
                        // If that zone is still hidden, the map only moves there and shows a tip;
                        // otherwise the spot is also selected.
                        if (!mapTarget.zone.uncovered)
                        {
                            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("请探索区域寻找比赛场地"));
                        }
                        else
                        {
                            UI_Main.Instance.dispatchPanel.SetSelectTarget(mapTarget);
                        }

                    });
                } else if (!BigMapClubMatchSpot.SpotsDic[spot.Level].zone.uncovered)
                {
                    // Reached when the level check passes but the spot's own zone,
                    // SpotsDic[spot.Level], is not uncovered.
                    emptyBox.SetActive(true);
                    Content.gameObject.SetActive(false);
                    
                    emptyBoxText1.text = Framework.I18nMgr.GetFormartText("没发现赛场提示", "{0}未发现，探索区域解锁", spot.SpotConfig.nameI18n.GetText());
                    emptyBoxText2.text = Framework.I18nMgr.GetText("没有比赛资格");
                    emptyButton.onClick.RemoveAllListeners();
                    emptyButton.onClick.AddListener(() =>
                    {
                        UI_Main.Instance.PopAllStates();
                        UI_Main.Instance.OpenDispatchPanel();

                        var mapTarget = BigMapClubMatchSpot.SpotsDic[spot.Level];
                        UI_Main.Instance.dispatchPanel.currentMap.MoveTo(mapTarget.transform);
                        if (!mapTarget.zone.uncovered)
                        {
                            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("请探索区域寻找比赛场地"));
                        }
                        else
                        {
                            UI_Main.Instance.dispatchPanel.SetSelectTarget(mapTarget);
                        }
                        
                    });
                }
                else
                {
                    // Both checks pass, so the school list is shown. Without an emptyBox neither
                    // branch runs and Content keeps its current state.
                    emptyBox.SetActive(false);
                    Content.gameObject.SetActive(true);
                }
            }
            
            // Rows are built even while the empty box hides Content.
            foreach (var school in spot.schools)
            {
                var ui = ObjectTable.GetUIDataInstanceComponment<ClubSchoolUIElement>("ClubSchoolUIElementv2", UILayer.MiddleUI, schoolRoot);
                // With no owner, null is passed as the court.
                ui.SetData(school, owner?.Match.Court);
                UIElements.Add(ui);

                // Rival toggles are interactive and show their check mark only in the current
                // group with a callback.
                var show = isCurrent && setRival != null;
                // The player's row gets the key color, and its button shows a tip instead of
                // picking itself as a rival.
                if (school.isPlayer)
                {
                    SchoolUIElement = ui;
                    ui.nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                    ui.button.onClick.AddListener(() =>
                    {
                        Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("不可以选择自己为对手"));
                    });
                }

                if (setRival != null)
                {
                    ui.toggle.group = schoolToggleGroup;
                    if (school.isPlayer)
                    {
                        SchoolUIElement = ui;
                        show = false;
                    }
                    else
                    {
                        // Each rival toggle passes its school and on/off state to setRival.
                        ui.toggle.onValueChanged.AddListener((isOn) =>
                        {
                            setRival.Invoke(school, isOn);
                        });
                        // The listener is added first, so switching on the first rival toggle
                        // while none is on also calls setRival. This picks a default rival.
                        if (schoolToggleGroup && !schoolToggleGroup.AnyTogglesOn())
                        {
                            ui.toggle.isOn = true;
                        }
                    }
                }

                if (school.isPlayer)
                {
                    ui.toggle.gameObject.SetActive(false);
                    ui.button.gameObject.SetActive(true);
                    // The player's row is visible only when there is no owner.
                    ui.gameObject.SetActive(owner == null);
                }
                else
                {
                    ui.toggle.gameObject.SetActive(true);
                    ui.toggle.interactable = show;
                    ui.toggle.graphic.gameObject.SetActive(show);
                    ui.button.gameObject.SetActive(false);
                }
            }
            
        }

        /// <summary>
        /// Rows from the last SetData, in spot.schools order.
        /// </summary>
        [NonSerialized]
        public List<ClubSchoolUIElement> UIElements = new();
        /// <summary>
        /// Hidden while the empty box is shown.
        /// </summary>
        public Transform Content;
        ToggleGroup schoolToggleGroup;
    }
}
