/*
 * Confirmation panel for the player to invest in a student source. SetData fills the name,
 * description, stake, expected student count, price and any commuting condition. Confirm closes
 * the panel and, once it is destroyed, joins the source at its initial stake.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceSubscribePanel : UIPanelBase
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI stakeText;
        public TextMeshProUGUI studentCountText;
        public GameObject conditionRoot;
        public RectTransform conditionParent;
        public SchoolCurrencyGroupUI price;
        public Button confirmButton;
        public Button closeButton;
        public TipsBlock SourceDescribe;

        StudentSourceInstance studentSource;

        void Awake()
        {
            closeButton.onClick.AddListener(PopState);
            // The join is attached to onDestroy after PopState, so it runs when the panel is torn
            // down, not at the click. This uses the source stored by SetData, which must have been
            // called first.
            confirmButton.onClick.AddListener(() =>
            {
                PopState();
                onDestroy += () =>
                {
                    studentSource.PlayerJoin(true, studentSource.playerInitialInvestmentStake);
                };
            });
        }

        public void SetData(StudentSourceInstance studentSource)
        {
            this.studentSource = studentSource;
            nameText.text = studentSource.config.siteNameI18n.GetText();
            SourceDescribe.OverrideTipsData = studentSource.config.descriptionI18n.GetText();
            stakeText.text = TextUtil.SignedPercent(this.studentSource.playerInitialInvestmentStake);

            // Rounds the expected students up: a level total of 40 at a 0.25 stake gives 10, and
            // at 0.3 gives 12.
            int realStudentCount = Mathf.CeilToInt(studentSource.currentLevel.totalCount * this.studentSource.playerInitialInvestmentStake);
            studentCountText.text = Framework.I18nMgr.GetFormartText("新生申请约{0}人/周期", "约{0}人/周期", realStudentCount);
            price.SetData(studentSource.GetInitialInvestment(this.studentSource.playerInitialInvestmentStake));

            // Old condition blocks are removed first, so calling SetData again does not stack
            // them.
            Helpers.DestroyAllChild(conditionParent);
            // At most one condition block is shown, chosen by the source's commuting type. The
            // condition area is hidden when that type has no entry.
            bool hasCommutingCondition = Module<CharacterModule>.Instance.commonRecruitSubModule.
                commutingConditionDict.TryGetValue(studentSource.overwrideCommutingType, out var cond);
            if (hasCommutingCondition)
            {
                var condBlock = Zennerix.ObjectTable.GetUIDataInstanceComponment<StudentRecruitConditionUIBlock>(
                    "", UILayer.MiddleUI, conditionParent);
                condBlock.SetData(cond);
            }
            conditionRoot.SetActive(hasCommutingCondition);
        }

    }


}
