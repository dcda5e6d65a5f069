using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.ModNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 纵向网格容器
    /// </summary>
    public class ModVerticalView : GridView
    {
    }
}
