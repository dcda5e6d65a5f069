using System.Collections.Generic;

namespace ProjectSchoolNs.UINs.ListViewNs
{
    /// <summary>
    /// 视图数据
    /// </summary>
    public interface IViewData
    {
        /// <summary>
        /// 数据索引
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// 分组索引
        /// </summary>
        IReadOnlyList<int> GroupIndex { get; }

        /// <summary>
        /// 是分组
        /// </summary>
        bool IsGroup => false;

        /// <summary>
        /// Sets the open state without raising notifications.
        /// </summary>
        void SetIsOpenWithoutNotify(bool isOpen);
        void Select();
        void CancelSelect();
    }
}
