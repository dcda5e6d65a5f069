/*
 * Per-group state for the financial list: the group's items, its summary data, display mode and
 * whether the group is expanded.
 */
using System.Collections.Generic;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FinancialDataGroupContext : IViewDataGroupContext
    {
        public List<FinancialData> FinancialDatas=new List<FinancialData>();

        public FinancialGroupData FinancialGroupData;
        public GroupDisplayMode DisplayMode { get; set; }
        public bool IsOpen { get; set; }
    }
}
