/*
 * Drives the finance panel, which has a cash-flow list, one row per recent day of history, and a
 * detail page for a single day. The cash-flow list is computed from the current state of students,
 * staff, facilities and businesses. Refresh rebuilds the title, the cash-flow list and the history
 * rows; it runs on enable, on each day change, and on loan-related money changes, and the panel
 * holds its subscriptions only while enabled. Both lists are built the same way: a refresh scope
 * on a ViewDataList collects groups, each group context holds its rows and summary, and
 * ApplyChanged feeds the result to the vertical view. Signs carry direction throughout, with
 * income positive and costs negative.
 */
using System.Collections.Generic;
using ProjectSchoolNs.DataNs;
using TMPro;
using UnityEngine;
using ProjectSchoolNs.UINs.ListViewNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.UINs
{
    public class FinancialPanel : MonoBehaviour
    {
        /// <summary>
        /// Backing list for the cash-flow view; its group contexts are keyed by MoneyUseType name
        /// and reused across refreshes.
        /// </summary>
        private ViewDataList<FinancialData, FinancialDataGroupContext> financialDatas = new();
        /// <summary>
        /// Backing list for the single-day detail view, keyed by each data type's key.
        /// </summary>
        private ViewDataList<FinancialData, FinancialDataGroupContext> dailyFinancialDatas = new();

        [SerializeField] FinancialDataVerticalView cashFlowVerticalView;
        [SerializeField] FinancialDataListViewCell financialDataListViewCellPrefab;
        [SerializeField] FinancialDataRow cashFlowInAndOut;
        [SerializeField] FinancialDataRow cashFlowNet;

        [SerializeField] FinancialDataVerticalView dailyVerticalView;
        [SerializeField] GameObject dailyDetailPage;
        [SerializeField] FinancialDataRow dailyTotalInAndOut;
        [SerializeField] FinancialDataRow dailyTotalNet;
        [SerializeField] TextMeshProUGUI timeTMP;
        [SerializeField]private FinancialDailyHistoryRow[] weekHistory;

        private void Awake()
        {
            // Rows are bound by index to DataModule.weekHistory, so that list must have at least
            // as many entries as there are rows assigned here.
            for (int i = 0; i < weekHistory.Length; i++)
            {
                var history = FrameworkNs.Module<DataModule>.Instance.weekHistory[i];
                var row = weekHistory[i];
                row.SetData(history);
                // history is declared inside the loop, so each button's closure opens its own day.
                row.detailButton.onClick.AddListener(() =>
                {
                    dailyDetailPage.SetActive(true);
                    ViewDaily(history);
                });
            }
        }

        private void OnEnable()
        {
            Refresh();
            // Removing before adding keeps exactly one subscription, even if OnEnable runs without
            // a matching OnDisable.
            FrameworkNs.Module<TimeModule>.Instance.OnDayChanged.RemoveListener(OnDayChange);
            FrameworkNs.Module<TimeModule>.Instance.OnDayChanged.AddListener(OnDayChange);

            FrameworkNs.Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChange;
            FrameworkNs.Module<SchoolModule>.Instance.onMoneyChange += OnMoneyChange;
        }

        private void OnDisable()
        {
            FrameworkNs.Module<TimeModule>.Instance.OnDayChanged.RemoveListener(OnDayChange);
            FrameworkNs.Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChange;
            // 关闭窗口会自动收回详情窗口
            dailyDetailPage.SetActive(false);
        }

        /// <summary>
        /// Other money changes are ignored here, so they show up only at the next day change or the
        /// next time the panel is enabled.
        /// </summary>
        private void OnMoneyChange(int Count, MoneyUseType useType)
        {
            // 财务发生变化刷新
            if (useType == MoneyUseType.LoanRepayment || useType == MoneyUseType.Loans)
            {
                Refresh();
            }
        }

        private void OnDayChange(int a, int b)
        {
            Refresh();
        }

        private void Refresh()
        {
            // 刷新标题
            var year = FrameworkNs.Module<TimeModule>.Instance.Year + 1;
            // Year and Month are zero-based here, so both are shifted by one for display; for
            // example, Year 0 and Month 2 show year 1 with the season text for 3.
            var month = TextTable.GetSeasonText(FrameworkNs.Module<TimeModule>.Instance.Month + 1);
            timeTMP.text = Framework.I18nMgr.GetFormartText("x年y季收支概览", "<color=#148278>第{0}年 {1}</color> 收支概览", year,
                month);

            // 刷新现金流
            RefreshCashFlow();
            // 刷新近一周财务
            var dataModule = FrameworkNs.Module<DataModule>.Instance;
            // Today's entry is refreshed in the data module before the rows re-read it, so the
            // rows show current figures.
            dataModule.RefreshToday();
            foreach (var r in weekHistory)
            {
                r.Refresh();
            }
        }

        /// <summary>
        /// 查看一天的详细财务信息
        /// </summary>
        /// <param name="history"></param>
        void ViewDaily(FinancialDailyHistory history)
        {
            // A null day leaves the detail page showing whatever it showed before.
            if (history == null)
            {
                return;
            }

            dailyVerticalView.SetCellComponentPrefab(financialDataListViewCellPrefab);
            using (var scope = dailyFinancialDatas.NewRefreshScope(dailyVerticalView))
            {
                foreach (var dt in history.data)
                {
                    var dataType = dt.type;
                    // 组
                    FinancialDataGroupContext groupContext = null;
                    // sum adds up every item, while rows are kept only for items that are not
                    // zero.
                    var sum = 0;
                    foreach (var (key, value) in dt.items)
                    {
                        var strKey = key;
                        var intValue = value;
                        sum += intValue;
                        if (intValue == 0)
                        {
                            continue;
                        }

                        // The group context is taken only at the first nonzero item, so a type
                        // whose items are all zero creates no group.
                        if (groupContext == null)
                        {
                            groupContext = dailyFinancialDatas.TakeViewDataGroupContext(dataType.key);
                            groupContext.FinancialDatas.Clear();
                        }

                        // For hideChildren types the group keeps its header and sum but gets no
                        // child rows.
                        if (dataType.hideChildren)
                        {
                            continue;
                        }

                        groupContext.FinancialDatas.Add(new FinancialData { Name = strKey, Value = intValue });
                    }

                    // A group is shown only when its net sum is not zero; for example, items of
                    // 100 and -100 give a sum of 0, so the group is dropped even though it
                    // collected two rows.
                    if (groupContext != null && sum != 0)
                    {
                        groupContext.FinancialGroupData = new FinancialGroupData
                            { Name = dt.type.nameI18n.GetText(), Sum = sum };
                        scope.AddGroup(groupContext.FinancialDatas, groupContext);
                    }
                }

                // 更新视图
                dailyVerticalView.UpdateContents(scope.ApplyChanged());
                // 更新总计
                dailyTotalInAndOut.SetIncome(history.totalIn);
                dailyTotalInAndOut.SetCost(history.totalOut);
                // The totals come from the stored history, not from summing the groups above.
                dailyTotalNet.SetValue(history.netChange);
            }
        }
        

        /// <summary>
        /// 刷新现金流
        /// </summary>
        private void RefreshCashFlow()
        {
            // totalIn adds up the positive amounts and totalOut the negative ones, so totalOut is
            // zero or below and the net is their plain sum.
            var totalIn = 0;
            var totalOut = 0;

            cashFlowVerticalView.SetCellComponentPrefab(financialDataListViewCellPrefab);
            using (var scope = financialDatas.NewRefreshScope(cashFlowVerticalView))
            {
                foreach (var itemType in FrameworkNs.Module<DataModule>.Instance.config.cashFlowGroup.itemTypes)
                {
                    // The context is keyed by the enum name, so the same group is reused on every
                    // refresh.
                    var groupContext = financialDatas.TakeViewDataGroupContext(itemType.type.ToString());

                    // A pooled dictionary for each item type, mapping each financial user to its
                    // amount; it is returned to the pool at the end of each loop iteration.
                    using var collectionScope =
                        FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<Dictionary<I_FinancialUser, int>>(out var tempDict);
                    // 获取今天的财务数据
                    switch (itemType.type)
                    {
                        case MoneyUseType.Tuition:
                        {
                            foreach (var st in FrameworkNs.Module<CharacterModule>.Instance.StudentSubModule.studentList)
                            {
                                var student = st.Job as Student;
                                // Tuition counts as income and is recorded with the positive fee,
                                // keyed by the student's source.
                                tempDict.AddValue(student.studentSource, student.fee);
                            }

                            break;
                        }
                        case MoneyUseType.Salary:
                        {
                            foreach (var st in FrameworkNs.Module<CharacterModule>.Instance.StaffSubModule.allStaffList)
                            {
                                var staff = st.Job as Staff;
                                // Salaries here, and maintenance below, are negated so they count
                                // as costs.
                                tempDict.AddValue(staff, -FrameworkNs.Module<CharacterModule>.Instance.StaffSubModule.GetSalary(staff));
                            }

                            break;
                        }
                        case MoneyUseType.Maintenance:
                        {
                            foreach (var mapFacility in FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.MapFacilities
                                         .Values)
                            {
                                tempDict.AddValue(mapFacility.organization, -mapFacility.maintenanceCost);
                            }

                            break;
                        }
                        case MoneyUseType.Sales:
                        {
                            foreach (var o in FrameworkNs.Module<OrganizationModule>.Instance.OrganizationDict.Values)
                            {
                                if (o is Organization organization)
                                {
                                    if (organization.TryGetModule<BusinessStatusWidget>(out var businessStatus)&& businessStatus.IsWork)
                                    {
                                        // Sales use yesterday's income when it is positive and
                                        // otherwise the daily income; only organizations that have
                                        // a business module and are working are included.
                                        var income = businessStatus.YesterdayIncome > 0
                                            ? businessStatus.YesterdayIncome
                                            : businessStatus.DailyIncome;
                                        tempDict.AddValue(organization, income);
                                    }
                                }
                            }

                            break;
                        }
                    }

                    // 初始赋值
                    groupContext.FinancialDatas ??= new();
                    // The context is reused, so rows from the previous refresh must be cleared
                    // first.
                    groupContext.FinancialDatas.Clear();

                    var groupSum = 0;
                    foreach (var (key, value) in tempDict)
                    {
                        var objKey = key;
                        var intValue = value;
                        groupSum += intValue;
                        if (intValue == 0)
                        {
                            continue;
                        }

                        // For example, tuition of 300 and salary of -200 give totalIn 300,
                        // totalOut -200 and a net of 100.
                        if (intValue > 0)
                        {
                            totalIn += intValue;
                        }
                        else
                        {
                            totalOut += intValue;
                        }

                        groupContext.FinancialDatas.Add(new FinancialData { Name = objKey.GetFinancialName(), Value = intValue });
                    }

                    // Unlike the daily view, every configured item type gets a group, even one
                    // with no rows or a zero sum.
                    groupContext.FinancialGroupData = new FinancialGroupData { Name = itemType.nameI18n.GetText(), Sum = groupSum };
                    scope.AddGroup(groupContext.FinancialDatas, groupContext);
                }

                cashFlowVerticalView.UpdateContents(scope.ApplyChanged());
                // 更新总计
                cashFlowInAndOut.SetIncome(totalIn);
                cashFlowInAndOut.SetCost(totalOut);
                cashFlowNet.SetValue(totalIn + totalOut);
            }
        }
    }
}
