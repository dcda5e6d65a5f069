/*
 * Keeps one LoansPlanInfo per configured loan plan, keyed by plan Id, and passes borrow, repayment
 * and pay-off events from those objects on to listeners. At the end of each game day it makes one
 * repayment on every plan that is currently borrowed. The archive stores, for each plan, whether
 * it is borrowed and how far repayment has got. Loading applies that on top of the fresh plans
 * created in OnLoad.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.LoansNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.LoansNs
{
    public class LoansModule : Module<LoansModule>, IArchiveableModule
    {
        private LoansModuleConfig loansModuleConfig;

        /// <summary>
        /// Rebuilt from the config on every load; a repeated plan Id keeps only the last plan with
        /// that Id.
        /// </summary>
        public Dictionary<int, LoansPlanInfo> LoansPlanInfos { get; private set; } = new();

        private List<LoansPlan> loanPlan => loansModuleConfig.LoanPlan;

        public event Action<LoansPlanInfo> OnLoanBorrow;

        public event Action<LoansPlanInfo> OnLoanRepayment;

        public event Action<LoansPlanInfo> OnLoanPayALL;

        public void NotifyPayALL(LoansPlanInfo loansPlanInfo)
        {
            OnLoanPayALL?.Invoke(loansPlanInfo);
        }

        public void NotifyRepayment(LoansPlanInfo loansPlanInfo)
        {
            OnLoanRepayment?.Invoke(loansPlanInfo);
        }

        public void NotifyBorrow(LoansPlanInfo loansPlanInfo)
        {
            OnLoanBorrow?.Invoke(loansPlanInfo);
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            loansModuleConfig = Framework.ConfigMgr.GetConfig<LoansModuleConfig>();
            LoansPlanInfos.Clear();
            foreach (var plan in loansModuleConfig.LoanPlan)
            {
                LoansPlanInfos[plan.Id] = new LoansPlanInfo(plan);
                var planInfo = LoansPlanInfos[plan.Id];
                planInfo.Reset();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Removing before adding keeps the handler from being registered twice if the module
            // starts again.
            Module<TimeNs.TimeModule>.Instance.OnGameDayEnd -= OnDayChanged;
            Module<TimeNs.TimeModule>.Instance.OnGameDayEnd += OnDayChanged;
        }

        protected override void OnStop()
        {
            Module<TimeNs.TimeModule>.Instance.OnGameDayEnd -= OnDayChanged;
            base.OnStop();
        }

        private void OnDayChanged(int pre)
        {
            RepayAll();
        }

        /// <summary>
        /// Plans not borrowed are skipped; a plan that becomes fully repaid resets itself inside
        /// Repayment and is skipped from then on.
        /// </summary>
        public void RepayAll()
        {
            foreach (var (_, planInfo) in LoansPlanInfos)
            {
                if (planInfo.AlreadyBorrowed)
                {
                    planInfo.Repayment();
                }
            }
        }

        [Serializable]
        [ArchiveDataIdentity("LoansData")]
        private class LoansModuleArchiveData : ArchiveData
        {
            public LoansPlan_PO[] LoansPlans;
        }

        [Serializable]
        private struct LoansPlan_PO
        {
            public int Id;
            public bool AlreadyBorrowed;
            public int WeeksOfRepayment;
            public int RepaymentAmount;
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            LoansModuleArchiveData loansModuleArchiveData = archiveContext.GetData<LoansModuleArchiveData>();
            // An archive without loan data leaves every plan in the reset state set up by OnLoad.
            if (loansModuleArchiveData.LoansPlans.IsNullOrEmpty())
            {
                //兼容存档更新
                return;
            }

            for (int i = 0; i < loansModuleArchiveData.LoansPlans.Length; i++)
            {
                LoansPlan_PO loansPlan = loansModuleArchiveData.LoansPlans[i];

                // Saved Ids that match no configured plan are ignored, and each matched plan is
                // reset before its saved progress is applied.
                if (LoansPlanInfos.TryGetValue(loansPlan.Id, out var planInfo))
                {
                    planInfo.Reset();
                    if (loansPlan.AlreadyBorrowed)
                    {
                        planInfo.SetRepayment(loansPlan.WeeksOfRepayment, loansPlan.RepaymentAmount);
                    }
                }
            }
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            LoansModuleArchiveData loansModuleArchiveData = archiveContext.GetData<LoansModuleArchiveData>();

            // The field named WeeksOfRepayment carries DaysOfRepayment, and OnLoadArchive hands it
            // back to SetRepayment, which stores it as the day count.
            loansModuleArchiveData.LoansPlans = LoansPlanInfos.Select(t => new LoansPlan_PO()
            {
                Id = t.Value.Plan.Id,
                AlreadyBorrowed = t.Value.AlreadyBorrowed,
                RepaymentAmount = t.Value.RepaymentAmount,
                WeeksOfRepayment = t.Value.DaysOfRepayment,
            }).ToArray();
        }
    }
}
