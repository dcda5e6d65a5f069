/*
 * Runs the pre-match planning screen for one club match. StartMatch binds the IClubMatch, calls
 * InitClub before anything reads club, resets the formation planner and selects a school toggle in
 * schoolGroup. It then fills the bench grid and builds one formation block per saved court, each
 * of which can copy its court into the match court. The strategy dropdown is filled from
 * club.StrategyCategoryRuntimes, and each handler maps between that list and dropdown indices with
 * IndexOf. Update redraws scores, rival details, win-rate colour and the strategy comparison every
 * frame, and OnDestroy fires the onClose callback passed to StartMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.ClubNs
{
    /// <summary>
    /// The public SetRival below implements the interface member, so calls made through
    /// IClubMatchPlanPanel reach this method and not the interface's default body.
    /// </summary>
    public class ClubMatchPlanPanel : ClubCharacterPlanPanel, 
        IClubMatchPlanPanel
    {
        public ClubSchoolUIGroup schoolGroup;
        public TMP_Dropdown strategyDropdown;

        [SerializeField] private Image matchIcon;
        [SerializeField] private TextMeshProUGUI winRateTMP;
        [SerializeField] private TextMeshProUGUI targetStrategyTxt;
        [SerializeField] private Image targetStrategyImg;
        [SerializeField] private Image targetSchoolBadgePoint;
        [SerializeField] private ClubSchoolScoreUI selfScoreUI;
        [SerializeField] private ClubSchoolScoreUI targetScoreUI;
        [SerializeField] private ClubFormationPlaner planer;

        public IClubMatch Match { get; private set; }

        [SerializeField] private TextMeshProUGUI pRankTxt;
        [SerializeField] private TextMeshProUGUI eRankTxt;

        [SerializeField] private TweenPlayer buttonTween;
        public Transform formationRoot;
        public Button resetButton;

        /// <summary>
        /// Set by StartMatch, which replaces any earlier callback; invoked and then cleared in
        /// OnDestroy.
        /// </summary>
        private event Action onClose;

        /// <summary>
        /// The panel has one planner, and it is both the current planner and the only one reported
        /// by GetAllClubFormationPlaner.
        /// </summary>
        public override ClubFormationPlaner CurClubFormationPlaner => planer;

        public override void GetAllClubFormationPlaner(List<ClubFormationPlaner> clubFormationPlaners)
        {
            clubFormationPlaners.Add(planer);
        }

        protected override void Awake()
        {
            base.Awake();
            // Cards are drawn with ballGameCharacterCardPrefab, and a click places the student
            // through OnClickItem.
            characterSelectGridView.SetCellComponentPrefab(ballGameCharacterCardPrefab);
            characterSelectGridView.OnClickItem += OnClickItem;
        }

        /// <summary>
        /// Places the clicked student into the first strategy slot whose member has no student,
        /// then redraws the slots. Entities whose job is not a Student, and students already on a
        /// match court, are ignored. If every slot is filled, nothing changes.
        /// </summary>
        private void OnClickItem(PointerEventData pointereventdata, object data)
        {
            var characterEntity = data as CharacterEntity;
            var student = characterEntity.Job as Student;
            if (student == null)
            {
                return;
            }

            if (student.clubMember.MatchCourt != null)
            {
                return;
            }

            foreach (var classInfo in planer.StrategyPointInfos)
            {
                if (classInfo?.Member?.Student != null)
                {
                    continue;
                }

                classInfo.SetNewCharacterEntity(characterEntity.Job as Student);
                planer.RefreshCharacterSlots();
                return;
            }
        }
    
        /// <summary>
        /// Entry point for a match. The order matters: club must be initialised before the court
        /// start, the planner setup and the dropdown lookups that follow.
        /// </summary>
        public void StartMatch(IClubMatch match, Action onClose)
        {
            MapModule.Instance.HideMap();
            this.onClose = onClose;
            Match = match;
            matchIcon.sprite = match.Spot.SpotConfig.icon;
        
            InitClub(match.Club,null);
            match.Court.StartMatch(club);
            // temppoints is reached through the type, so it is shared; it is cleared here to drop
            // entries left from earlier use.
            ClubFormationPlaner.temppoints.Clear();
            planer.SetCourt(match.Court);
            match.Club.ClubWidget.RefreshCourtScores(match.Club.ClubWidget);

            // Passes the panel as IClubMatchPlanPanel, which exposes Match and SetRival to the
            // school group.
            schoolGroup.SetData(match.Spot, true, (IClubMatchPlanPanel)this);
            // Switches on the toggle of the sibling just before SchoolUIElement. For example, if
            // SchoolUIElement is child 3, child 2's toggle is turned on, and if it is child 0
            // nothing is selected. With no SchoolUIElement, the last entry of UIElements is used.
            if (schoolGroup.SchoolUIElement)
            {
                var siblingIndex = schoolGroup.SchoolUIElement.transform.GetSiblingIndex();
                if (siblingIndex > 0)
                {
                    var clubSchoolUIElement = schoolGroup.SchoolUIElement.transform.parent.GetChild(siblingIndex - 1).GetComponent<ClubSchoolUIElement>();

                    if (clubSchoolUIElement is not null && clubSchoolUIElement.toggle)
                    {
                        clubSchoolUIElement.toggle.isOn = true;
                    }
                }
            }
            else if (schoolGroup.UIElements.Count > 0)
            {
                if (schoolGroup.UIElements[^1])
                {
                    var clubSchoolUIElement = schoolGroup.UIElements[^1].GetComponent<ClubSchoolUIElement>();
                    if (clubSchoolUIElement is not null && clubSchoolUIElement.toggle)
                    {
                        clubSchoolUIElement.toggle.isOn = true;
                    }
                }
            }
        
            RefreshSubstitudes();

            var strategyCategoryRuntimes = club.StrategyCategoryRuntimes;
            // The dropdown options follow the order of club.StrategyCategoryRuntimes, so the list
            // index is the option index. The value is set without notify so OnStrategyChanged does
            // not write the strategy back to the court.
            strategyDropdown.SetValueWithoutNotify(strategyCategoryRuntimes.IndexOf(match.Court.StrategyCategoryRuntime));

            // Formation blocks are rebuilt from nothing on each StartMatch, one per court in the
            // club widget.
            Helpers.DestroyAllChild(formationRoot);
            foreach (var t in match.Club.ClubWidget.Courts)
            {
                // A per-iteration copy, so each listener copies its own saved court.
                var tmpCourt = t;
                var formationBlock = ObjectTable.GetUIDataInstanceComponment<ClubFormationUIElement>("ClubFormationUIElement_Match", UILayer.MiddleUI, formationRoot);
                formationBlock.SetData(tmpCourt);
                formationBlock.planPanel = this;
                // The toggle acts as a button. Any change copies the saved court into the match
                // court and refreshes the slots and the bench. The toggle is then reset silently
                // so it can fire again, and the dropdown is synced to the strategy just copied.
                formationBlock.applyButton.onValueChanged.AddListener(isOn =>
                {
                    match.Court.CopyFrom(tmpCourt);
                    planer.RefreshCharacterSlots();
                    RefreshSubstitudes();
                    formationBlock.applyButton.SetIsOnWithoutNotify(false);
                    strategyDropdown.SetValueWithoutNotify(strategyCategoryRuntimes.IndexOf(match.Court.StrategyCategoryRuntime));
                });
            }

            resetButton.onClick.AddListener(ResetFormation);
            if (pRankTxt)
            {
                // The player's stored rank is passed as rank + 1, so a rank of 0 is shown through
                // GetRankText(1).
                pRankTxt.text = match.Club.player.Spot.SpotConfig.nameI18n.GetText() +
                                TextTable.GetRankText(match.Club.player.rank + 1);
            }
        }

        protected override void OnInit()
        {
            base.OnInit();
            BGMManager.Instance.PlayGamePlayMute();
            // The planner is given the club widget and this panel before the dropdown is built.
            planer.Init(club.ClubWidget,this);
            InitStrategyDropdown();
        }

        /// <summary>
        /// Adds one option per entry of club.StrategyCategoryRuntimes, in list order. Each option
        /// uses the strategy's Icon, or PreviewIcon when Icon is unset. The matching indices let
        /// OnStrategyChanged index the list directly.
        /// </summary>
        void InitStrategyDropdown()
        {
            var strategyCategoryRuntimes = club.StrategyCategoryRuntimes;
            strategyDropdown.ClearOptions();
            strategyDropdown.AddOptions(strategyCategoryRuntimes.Select(t => t.GetStrategyRuntime()).Select((t, index) =>
                new TMP_Dropdown.OptionData(t.Name, t.Icon ? t.Icon : t.PreviewIcon)).ToList());
            strategyDropdown.RefreshShownValue();
            strategyDropdown.onValueChanged.AddListener(OnStrategyChanged);
        }

        public override bool BigBack()
        {
            return false;
        }

        /// <summary>
        /// The index goes straight into the club list; for example, option 2 sets the third runtime
        /// on the match court.
        /// </summary>
        private void OnStrategyChanged(int index)
        {
            var strategyCategoryRuntimes = club.StrategyCategoryRuntimes;
            Match.Court.SetStrategyCategoryRuntime(strategyCategoryRuntimes[index]);
        }

        /// <summary>
        /// Rebuilds the bench list. Members with a student and no match court come first, sorted by
        /// sortFunc descending. If showallStaff is on, members already on a court follow, sorted
        /// the same way, so free students always come before assigned ones. The empty mark shows
        /// only when both groups add no one.
        /// </summary>
        public override void RefreshSubstitudes()
        {
            characterEntities.Clear();
            characterEntities.AddRange(
                club.ClubWidget.MemberDict.Values.Where(t => t.Student != null && t.MatchCourt == null)
                    .OrderByDescending(sortFunc).Select(t => t.Student!.CharacterEntity));
            if (showallStaff.isOn)
            {
                foreach (var clubMember in club.ClubWidget.MemberDict.Values.OrderByDescending(sortFunc))
                {
                    if (clubMember.Student is not null && clubMember.MatchCourt is not null)
                    {
                        characterEntities.Add(clubMember.Student.CharacterEntity);
                    }
                }
            }
            emptyMark.gameObject.SetActive(characterEntities.Count == 0);
            characterSelectGridView.UpdateContents(characterEntities);
        }
    
        protected override void Update()
        {
            base.Update();
            // Nothing is drawn until the planner has a court.
            if (planer.CurCourt is null)
            {
                return;
            }

            // Apply is enabled only while team 0 of the match court has at least one non-null
            // student, and the button tween follows the same test.
            applyBtn.interactable = Match.Court.Teams[0].students.Any(t => t != null);
            if (buttonTween)
            {
                buttonTween.enabled = Match.Court.Teams[0].students.Any(t => t != null);
            }

            if (eRankTxt)
            {
                // The rival's rank is shown the same way as the player's, passed as rank + 1.
                eRankTxt.text = Match.Spot.SpotConfig.nameI18n.GetText() + TextTable.GetRankText(Match.Rival.rank + 1);
            }

            if (selfScoreUI.TitleTxt)
            {
                selfScoreUI.TitleTxt.text = SchoolModule.Instance.SchoolName;
            }

            if (selfScoreUI.ScoreTxt)
            {
                selfScoreUI.ScoreTxt.text = planer.CurCourt.Teams?[0]?.GetScore().ToString();
            }

            if (targetScoreUI.TitleTxt)
            {
                targetScoreUI.TitleTxt.text = Match.Rival.school.name;
            }

            if (targetScoreUI.ScoreTxt)
            {
                targetScoreUI.ScoreTxt.text = Match.Rival.score.ToString();
            }

            if (targetStrategyTxt)
            {
                targetStrategyTxt.text = Match.Rival.StrategyRuntime.Name;
            }

            if (targetStrategyImg)
            {
                targetStrategyImg.sprite = Match.Rival.StrategyRuntime.Icon;
            }

            // The rival badge tracks TargetSchoolBadgePoint. Its parent is placed 1.2 world units
            // above that point and converted to a screen position. Without a match court or badge
            // point, the badge is hidden.
            if (planer.CurCourt is IClubMatchCourt matchCourt && matchCourt.TargetSchoolBadgePoint)
            {
                targetSchoolBadgePoint.sprite = Match.Rival.school.icon;
                targetSchoolBadgePoint.transform.parent.position =
                    PixelPerfactHelper.WorldPosToRealScreenPos(matchCourt.TargetSchoolBadgePoint.transform.position + new Vector3(0, 1.2f, 0));
            }
            else
            {
                targetSchoolBadgePoint.gameObject.SetActive(false);
            }

            var clubModule = ClubModule.Instance;
            // The win rate is recomputed every frame before it is shown. Colours by band: 0.9 and
            // above awesome, 0.5 to below 0.9 good, 0.1 to below 0.5 notgood, below 0.1 bad. For
            // example, 0.62 shows in the good colour.
            Match.CalculateWinRate();
            winRateTMP.text = TextUtil.Percent(Match.WinRate);
            if (Match.WinRate >= 0.9f)
            {
                winRateTMP.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
            }
            else if (Match.WinRate < 0.9f && Match.WinRate >= 0.5f)
            {
                winRateTMP.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
            }
            else if (Match.WinRate < 0.5f && Match.WinRate >= 0.1f)
            {
                winRateTMP.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
            }
            else
            {
                winRateTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }

            // When the rival has a strategy, the side whose strategy IsBetterThan the other's gets
            // the better icon on the normal background, and the other side gets the worse icon on
            // the bad background. When neither is better, or the rival has no strategy, both sides
            // show the equal icon on notgood.
            if (Match.Rival.HasStrategy)
            {
                if (Match.Court.StrategyCategoryRuntime.IsBetterThan(Match.Rival.StrategyCategoryRuntime))
                {
                    selfScoreUI.BetterIcon.sprite = clubModule.config.betterThanIcon;
                    selfScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                    targetScoreUI.BetterIcon.sprite = clubModule.config.worseThanIcon;
                    targetScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                }
                else if (Match.Rival.StrategyCategoryRuntime.IsBetterThan(Match.Court.StrategyCategoryRuntime))
                {
                    selfScoreUI.BetterIcon.sprite = clubModule.config.worseThanIcon;
                    selfScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                    targetScoreUI.BetterIcon.sprite = clubModule.config.betterThanIcon;
                    targetScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                }
                else
                {
                    selfScoreUI.BetterIcon.sprite = clubModule.config.equalIcon;
                    targetScoreUI.BetterIcon.sprite = clubModule.config.equalIcon;
                    selfScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                    targetScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                }
            }
            else
            {
                selfScoreUI.BetterIcon.sprite = clubModule.config.equalIcon;
                targetScoreUI.BetterIcon.sprite = clubModule.config.equalIcon;
                selfScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                targetScoreUI.BetterBG.color = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cleared after the call so the callback runs once per StartMatch.
            onClose?.Invoke();
            onClose = null;
        }


        protected override void Close()
        {
            // Closing pops every state of UITopSSM, not only this panel.
            UI_Main.Instance.UITopSSM.PopAllStates();
        }

        public override void OnPop()
        {
            UIPanelBasePop();
        }
    
        /// <summary>
        /// Switching a school on makes it the rival. Switching one off clears the rival only when
        /// that same instance is the current rival, so turning an old toggle off after a new one
        /// turned on keeps the new rival.
        /// </summary>
        public void SetRival(ClubMatchSchool school,bool on)
        {
            if (on)
            {
                Match.Rival = school;
            }
            else
            {
                if (ReferenceEquals(Match.Rival, school))
                {
                    Match.Rival = null;
                }
            }
        }

        /// <summary>
        /// Restores the club's default strategy and empties the match court. It then refreshes
        /// slots, bench and dropdown in the same order as the formation apply handler.
        /// </summary>
        private void ResetFormation()
        {
            Match.Court.SetStrategyCategoryRuntime(club.DefaultStrategyCategoryRuntime);
            Match.Court.ClearMembers();
            planer.RefreshCharacterSlots();
            RefreshSubstitudes();
            var strategyCategoryRuntimes = club.StrategyCategoryRuntimes;
            strategyDropdown.SetValueWithoutNotify(strategyCategoryRuntimes.IndexOf(Match.Court.StrategyCategoryRuntime));
        }
    }

    public interface IClubMatchPlanPanel
    {
        IClubMatch Match { get; }
    
        void StartMatch(IClubMatch match, Action onClose);

        /// <summary>
        /// Default body with the same reference-equality rule as ClubMatchPlanPanel.SetRival, used
        /// by implementers that do not declare their own.
        /// </summary>
        public void SetRival(ClubMatchSchool school, bool isOn)
        {
            if (isOn)
            {
                Match.Rival = school;
            }
            else
            {
                if (ReferenceEquals(Match.Rival, school))
                {
                    Match.Rival = null;
                }
            }
        }
    }
}
