/*
 * Holds several mission condition nodes that each listen to one game module event and count toward
 * a target: contribution gained, currency gained, facilities built, graduates added and students
 * added, plus a node that only supplies fixed text. Each counting node sets TargetValue from its
 * serialized field in OnStart and subscribes a handler. The handler adds to CurrentValue and calls
 * CheckCondition or IncrementAndCheck, and OnEnd removes the same handler. Counting starts when
 * the node starts, so amounts earned before OnStart are not included.
 */
using System;
using XNode;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 隐藏列表的C节点
    /// </summary>
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_HideBlock : ConditionNode
    {
        protected override string OnGetMissionText()
        {
            // Fixed, unlocalized text; this node overrides no start, end or check hooks here.
            return "error";
        }

    }

    /// <summary>
    /// 任意贡献度增加
    /// </summary>
    public class MissionCondition_IncreasedAnyContributionCount: ConditionNode
    {
        public int ContributionCount;
        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.OnCurrencyChanged += OnCurrencyChanged;
            TargetValue = this.ContributionCount;
        }
        /// <summary>
        /// Gold is excluded, so every other currency type adds to one shared total. Losses and zero
        /// changes (count &lt;= 0) are ignored. Example: with a target of 100, gains of 30
        /// ScienceScore and 80 ArtsScore leave CurrentValue at 110 before CheckCondition runs.
        /// </summary>
        void OnCurrencyChanged(ProjectSchoolNs.SchoolNs.CurrencyType currencytype,int count,ProjectSchoolNs.SchoolNs.MoneyUseType usetype)
        {
            if(currencytype == ProjectSchoolNs.SchoolNs.CurrencyType.Gold)
                return;
            if(count <= 0)
                return;
            
            this.CurrentValue += count;
            CheckCondition();
        }
        protected override void OnEnd()
        {
            FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.OnCurrencyChanged -= OnCurrencyChanged;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return String.Format(FrameworkNs.Framework.I18nMgr.GetText("获取{0}贡献度"), ContributionCount);
        }
    }
    /// <summary>
    /// 货币增加
    /// </summary>
   public class MissionCondition_IncreasedCurrencyCount : ConditionNode
    {
        /// <summary>
        /// Type selects which event is observed and which currency counts; Amount becomes the
        /// target.
        /// </summary>
        public ProjectSchoolNs.SchoolNs.Currency Currency;
        protected override void OnStart()
        {
            base.OnStart();
            // Gold changes arrive through onMoneyChange together with a use type, and other
            // currencies arrive through OnCurrencyChanged. Only one of the two is subscribed, and
            // OnEnd picks the handler to remove by the same test, so Currency.Type must not change
            // while the node runs.
            if(Currency.Type == ProjectSchoolNs.SchoolNs.CurrencyType.Gold)
                FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.onMoneyChange += OnMoneyChangedCall;
            else
            FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.OnCurrencyChanged += OnCurrencyChanged;
            TargetValue = Currency.Amount;
        }
        
        void OnCurrencyChanged(ProjectSchoolNs.SchoolNs.CurrencyType currencytype,int count,ProjectSchoolNs.SchoolNs.MoneyUseType usetype)
        {
            // Only the configured currency counts, and only when it increases.
            if (currencytype!= Currency.Type)
                return;
            if(count <= 0)
                return;
            
            this.CurrentValue += count;
            CheckCondition();
        }

        void OnMoneyChangedCall(int count, ProjectSchoolNs.SchoolNs.MoneyUseType usetype)
        {
            if(count <= 0)
                return;
            
            // Only sales, tuition and bonus income count toward a gold target. A positive money
            // change with any other use type falls to default and is ignored.
            switch (usetype)
            {
                case ProjectSchoolNs.SchoolNs.MoneyUseType.Sales:
                case ProjectSchoolNs.SchoolNs.MoneyUseType.Tuition: //学费
                case ProjectSchoolNs.SchoolNs.MoneyUseType.bonus: //奖励
                    this.CurrentValue += count;
                    CheckCondition();
                break;
                default: return;
            }
        }

        protected override void OnEnd()
        {
            if(Currency.Type == ProjectSchoolNs.SchoolNs.CurrencyType.Gold)
                FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.onMoneyChange -= OnMoneyChangedCall;
            else
            FrameworkNs.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.OnCurrencyChanged -= OnCurrencyChanged;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            // CultureScore, ScienceScore, SportsScore and ArtsScore share one text that also names
            // the currency; any other type yields an empty string.
            switch (Currency.Type)
            {
                case ProjectSchoolNs.SchoolNs.CurrencyType.Gold:
                    return String.Format(FrameworkNs.Framework.I18nMgr.GetText("获取{0}金钱"),Currency.Amount);
                case ProjectSchoolNs.SchoolNs.CurrencyType.CultureScore:
                case ProjectSchoolNs.SchoolNs.CurrencyType.ScienceScore:
                case ProjectSchoolNs.SchoolNs.CurrencyType.SportsScore:
                case ProjectSchoolNs.SchoolNs.CurrencyType.ArtsScore:
                    return String.Format(FrameworkNs.Framework.I18nMgr.GetText("获取{0}{1}贡献度"), Currency.Amount, TextTable.CurrencyTypeText(Currency.Type));
            }
            return "";
        }
    }

    /// <summary>
    /// 建设设施
    /// </summary>
    public class MissionCondition_IncreasedFacility: ConditionNode
    {
        public int Count;
        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.Module<ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnBuildNewOrganization += OnBuildNewOrganization;
            TargetValue = Count;
        }

        /// <summary>
        /// Every newly built organization counts as one facility whatever its kind; the argument is
        /// not examined.
        /// </summary>
        void OnBuildNewOrganization(ProjectSchoolNs.OrganizationalNs.Organization organization)
        {
            IncrementAndCheck();
        }
        protected override void OnEnd()
        {
            FrameworkNs.Module<ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.OnBuildNewOrganization -= OnBuildNewOrganization;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return String.Format(FrameworkNs.Framework.I18nMgr.GetText("建造{0}个设施"),Count);
        }
    }
    /// <summary>
    /// 毕业生新增N个
    /// </summary>
    public class MissionCondition_IncreasedGraduateCount: ConditionNode
    {
        public int GraduateCount;
        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.Module<ProjectSchoolNs.ExamNs.ExaminationModule>.Instance.OnAddGraduate += OnAddGraduate;
            TargetValue = this.GraduateCount;
        }

        /// <summary>
        /// Adds a whole batch in one step. Example: with a target of 5 and CurrentValue 2, a batch
        /// of 3 brings it to 5 before the check.
        /// </summary>
        private void OnAddGraduate(int graduates)
        {
            this.CurrentValue += graduates;
            CheckCondition();
        }

        protected override void OnEnd() {
            FrameworkNs.Module<ProjectSchoolNs.ExamNs.ExaminationModule>.Instance.OnAddGraduate -= OnAddGraduate;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return String.Format(FrameworkNs.Framework.I18nMgr.GetText("毕业{0}个学生"),GraduateCount);
        }
    }


    public class MissionCondition_IncreasedNumberOfStudents: ConditionNode
    {
        public int StudentCount;
        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.OnStudentAdded += OnStudentAdded;
            TargetValue = StudentCount;
        }

        /// <summary>
        /// Each added student counts once; the entity itself is not inspected.
        /// </summary>
        private void OnStudentAdded(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            CurrentValue += 1;
            CheckCondition();
        }

        protected override void OnEnd() {
            FrameworkNs.Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.StudentSubModule.OnStudentAdded -= OnStudentAdded;
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return String.Format(FrameworkNs.Framework.I18nMgr.GetText("获取{0}个学生"),StudentCount);
        }
    }
}
