/*
 * Sorts focus elements by their sibling positions under a shared parent, delegating to
 * FocusUtil.CompareHierarchyIndex, so elements higher in sibling order sort first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    //用于对选择用户的导航方向上的距离的相似的焦点对象进行比较
    public class FocusElementHierarchyIndexComparer : IComparer<FocusElement>
    {
        Transform commonParent;

        public FocusElementHierarchyIndexComparer(Transform commonParent)
        {
            this.commonParent = commonParent;
        }

        /// <summary>
        /// 对比两个焦点对象之间层级的大小
        /// </summary>
        public int Compare(FocusElement x, FocusElement y)
        {
            return FocusUtil.CompareHierarchyIndex(x.transform, y.transform, commonParent);
        }
    }
}
