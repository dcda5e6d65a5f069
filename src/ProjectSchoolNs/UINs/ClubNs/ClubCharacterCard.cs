/*
 * Draws a club member's card and lets it be dragged. RefreshUI runs the base card first, then
 * returns early unless the character is a Student with a club membership. Otherwise it fills
 * position marks, the plan value bar, the score, talent with a colour band and the grade image.
 * When info is set, the score is the member's score for that strategy position, with the
 * difference from lowestScoreFloat shown beside it. CreateDragUI builds a small copy of the card
 * for the drag and records the member in the static currentDragging until that copy is destroyed.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EventHelper = FrameworkNs.EventNs.EventHelper;


namespace ProjectSchoolNs.UINs.ClubNs
{
    public class ClubCharacterCard : CharacterCardV3, IDragableUI, IPutableComponent
    {
        [SerializeField] protected Image gradeImg;
        [SerializeField] private TextMeshProUGUI scoreTMP;
        [SerializeField] private TextMeshProUGUI scoreTMPAdded;
        [SerializeField] private TextMeshProUGUI talentTMP;
        [SerializeField] private GameObject peilianMark;
        [SerializeField] private Image[] abilityIcons;

        public GameObject havePositionMark;

        [SerializeField] private TextMeshProUGUI havePositionText;

        /// <summary>
        /// When set, RefreshUI shows the score for this position's job index instead of the general
        /// score.
        /// </summary>
        public ClubStrategyPointInfo info;
        private CharacterEntity character;
        public GameObject pptBar;
        [SerializeField] private Image pptIcon;
        [SerializeField] private TextMeshProUGUI pptValue;
        
        /// <summary>
        /// When true, the score shows the floored ability power instead of the club score.
        /// </summary>
        public bool baseScore = false;

        /// <summary>
        /// Static, so it is shared by every card; it holds the member of the latest drag.
        /// </summary>
        public static ClubMember currentDragging { get; set; }

        protected override bool Tipsable => true;

        /// <summary>
        /// Uses the character saved by RefreshUI, which is set only for students.
        /// </summary>
        protected override GameObject GetTipsData()
        {
            var tip = Zennerix.ObjectTable.GetUIDataInstanceComponment<ClubCharacterTelentTips>("");
            tip.SetData(character);
            return tip.gameObject;
        }

        protected override void RefreshUI(CharacterEntity data)
        {
            if (data == null)
                return;
            base.RefreshUI(data);
            if (data.Job is not Student st)
            {
                return;
            }

            // Saved only after the Student check, so non-student data leaves the previous
            // character for tips.
            character = data;

            var clubmb = st.clubMember;
            if (clubmb == null) return;
            // During a match the mark means the member has a court; otherwise it means a strategy
            // position.
            if (Module<ClubModule>.Instance.IsMathing)
            {
                if (havePositionMark != null)
                    havePositionMark.SetActive(clubmb.MatchCourt != null);
                if (havePositionText != null)
                {
                    havePositionText.text = FrameworkNs.Framework.I18nMgr.GetText("已分配");
                }
            }
            else
            {
                if (havePositionMark != null)
                    havePositionMark.SetActive(clubmb.HasStrategyPos);
                if (havePositionText != null)
                    havePositionText.text = FrameworkNs.Framework.I18nMgr.GetText("已分配");
            }

            if (pptBar != null)
            {
                // Depends on the static usage of the plan panel, so every card follows that
                // panel's current choice.
                pptBar.gameObject.SetActive(ClubCharacterPlanPanel._currentUsage != null);
                if (ClubCharacterPlanPanel._currentUsage != null)
                {
                    pptIcon.sprite = ClubCharacterPlanPanel._currentUsage.GetSprite();
                    pptValue.text = ClubCharacterPlanPanel._currentUsage.GetRawValueText(data.CharacterInfo);
                }
            }

            if (this.baseScore)
            {
                // Floored, so a power of 87.9 shows "87".
                scoreTMP.text = Mathf.FloorToInt(clubmb.ability.power).ToString();
            }
            else
            {
                scoreTMP.text = Mathf.FloorToInt(clubmb.score).ToString();
            }

            // Reset here and turned back on below only when info is set, because a card can be
            // refreshed with different data.
            if (scoreTMPAdded)
            {
                scoreTMPAdded.gameObject.SetActive(false);
            }


            if (peilianMark)
            {
                peilianMark.gameObject.SetActive(false);
            }


            if (info != null)
            {
                var prevScore = clubmb.lowestScoreFloat;
                var currentScore = clubmb.CalculateAbilityScoreOnJobV3(info.Position.jobIndex, clubmb.ability.power);
                // Example: lowestScoreFloat 60 and a position score of 64.3 shows "64.3", with the
                // difference 4.3, formatted by AddOrMinus, in parentheses.
                scoreTMP.text = currentScore.ToString("0.#");
                if (peilianMark)
                {
                    peilianMark.SetActive(info.IsPeilian);
                }

                if (scoreTMPAdded)
                {
                    scoreTMPAdded.gameObject.SetActive(true);
                    scoreTMPAdded.text = "(" + (currentScore - prevScore).AddOrMinus("0.#") + ")";
                }
            }

            if (talentTMP)
            {
                // Example: talent 1.234 shows "123%" and falls in the good band. The bands are:
                // 1.35 and up, from 1.2, from 1.0, from 0.75, and below 0.75.
                talentTMP.text = $"{Mathf.FloorToInt(clubmb.talent * 100f)}%";
                if (clubmb.talent >= 1.35f)
                {
                    //优秀
                    talentTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_awesome;
                }
                else if (clubmb.talent >= 1.2f && clubmb.talent < 1.35f)
                {
                    //良好
                    talentTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else if (clubmb.talent >= 1.0f && clubmb.talent < 1.2f)
                {
                    //正常
                    talentTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
                }
                else if (clubmb.talent >= 0.75f && clubmb.talent < 1.0f)
                {
                    //较差
                    talentTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
                }
                else
                {
                    //差
                    talentTMP.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
            }

            if (gradeImg)
            {
                gradeImg.sprite = SpriteTable.GetStudentGradeSprite(st.Level);
            }
        }

        public bool CanDrag => true;

        /// <summary>
        /// Builds a drag root, parents a small character card under it and returns the card, not
        /// the root.
        /// </summary>
        public IDragableUI CreateDragUI()
        {
            var card = Zennerix.ObjectTable.GetUIDataInstance("CommonDragRoot",
                UILayer.MiddleUI);
            var dragCard = Zennerix.ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCardSmall",
                UILayer.MiddleUI);
            // Null when the character is not a student or has no club membership; then no cleanup
            // hook is added.
            var member = (GenericData?.Job as Student)?.clubMember;
            currentDragging = member;
            if (member != null)
            {
                dragCard.AddComponent<MonoProxy>().OnObjectDestroy += () =>
                {
                    // Cleared only if no newer drag has replaced this member in the meantime.
                    if (currentDragging == member)
                        currentDragging = null;
                };
            }

            dragCard.transform.SetParent(card.transform, false);
            dragCard.SetData(GenericData);
            dragCard.AliasEntities = "";
            // With raycasts off, the dragged card does not hide the drop targets beneath the
            // pointer.
            dragCard.AddComponent<CanvasGroup>().blocksRaycasts = false;
            return dragCard;
        }
    }
}
