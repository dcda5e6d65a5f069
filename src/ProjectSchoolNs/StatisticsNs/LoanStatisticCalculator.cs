/*
 * Counts one kind of loan event, chosen by loanHandleType: borrowing, each repayment, repayments
 * or pay-alls after which the plan is no longer borrowed, or pay-all events. OnSetup and
 * OnShutdown switch on the same field, so the handlers detached are the ones that were attached,
 * provided the field does not change between the two calls.
 */
using FrameworkNs;
using ProjectSchoolNs.LoansNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class LoanStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// Read by both OnSetup and OnShutdown; changing it while set up would leave the first
        /// handler attached and detach one that was never added.
        /// </summary>
        [SerializeField]
        private LoanHandleType loanHandleType = LoanHandleType.Borrow;

        protected override void OnSetup()
        {
            switch (loanHandleType)
            {
                case LoanHandleType.Borrow:
                    Module<LoansModule>.Instance.OnLoanBorrow += OnLoanBorrow;
                    break;
                case LoanHandleType.Repayment:
                    Module<LoansModule>.Instance.OnLoanRepayment += OnLoanRepayment;
                    break;
                case LoanHandleType.RepaymentCompleted:// 多次还款，最终还完贷款
                    // One handler listens to both repayment and pay-all events, so a plan finished
                    // either way is counted through its AlreadyBorrowed check.
                    Module<LoansModule>.Instance.OnLoanRepayment += OnLoanRepaymentCompleted;
                    Module<LoansModule>.Instance.OnLoanPayALL += OnLoanRepaymentCompleted;
                    break;
                case LoanHandleType.PlayerRepaymentCompleted:// 玩家主动还清
                    Module<LoansModule>.Instance.OnLoanPayALL += OnLoanPayALL;
                    break;
            }
        }

        protected override void OnShutdown()
        {
            switch (loanHandleType)
            {
                case LoanHandleType.Borrow:
                    Module<LoansModule>.Instance.OnLoanBorrow -= OnLoanBorrow;
                    break;
                case LoanHandleType.Repayment:
                    Module<LoansModule>.Instance.OnLoanRepayment -= OnLoanRepayment;
                    break;
                case LoanHandleType.RepaymentCompleted:
                    Module<LoansModule>.Instance.OnLoanRepayment -= OnLoanRepaymentCompleted;
                    Module<LoansModule>.Instance.OnLoanPayALL -= OnLoanRepaymentCompleted;
                    break;
                case LoanHandleType.PlayerRepaymentCompleted:
                    Module<LoansModule>.Instance.OnLoanPayALL -= OnLoanPayALL;
                    break;
            }
        }

        /// <summary>
        /// Each borrow adds one, whatever the plan.
        /// </summary>
        private void OnLoanBorrow(LoansPlanInfo obj)
        {
            AddOne();
        }

        private void OnLoanRepayment(LoansPlanInfo obj)
        {
            AddOne();
        }

        private void OnLoanRepaymentCompleted(LoansPlanInfo obj)
        {
            // Counts only when the plan no longer reports AlreadyBorrowed after the event; a
            // partial repayment that leaves it borrowed adds nothing.
            if (!obj.AlreadyBorrowed)
            {
                AddOne();
            }
        }

        private void OnLoanPayALL(LoansPlanInfo obj)
        {
            AddOne();
        }
        
        private enum LoanHandleType
        {
            Borrow, // 贷款
            Repayment, // 还款
            RepaymentCompleted, // 多次还款，最终还完贷款
            PlayerRepaymentCompleted, // 玩家主动还清
            //中间还款 + 最后还款 = 还完所有的
        }
    }
}
