namespace ProjectSchoolNs.SchoolNs
{
    /// <summary>
    /// Values are implicit after other = 0, so append new uses only at the end.
    /// </summary>
    public enum MoneyUseType
    {
        other = 0, //其他类型

        Sales, // 销售 
        Loans, //贷款
        LoanRepayment,//还贷

        StudentEntry, // 学生入学 

        Tuition,// 学费
        Salary,//雇员薪金

        Maintenance,// 维护费
        RecruitStaff,//招募员工
        Cultivation,//员工培训
        /// <summary>
        /// Spending on construction, facilities and furniture, and returns from recycling.
        /// </summary>
        Build,
        Facility,
        Furniture,
        Recycle,
        bonus,     //奖金
        Penalty,   //罚款

        ResearchSpend,//科研消耗

        StudentSourceInvestment,    //生源投资

        Event,//事件

        Scholarship,//奖学金

        TradeWithOtherForce, // 和外部势力进行交易
        SaleFurniture_Money,
        RemoveFurniture,

    }
}
