using FrameworkNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 这是可以被放置到容器中的组件
    /// </summary>
    public interface IPutableComponent
    {
        /// <summary>
        /// 用于评估是否可以被收入
        /// </summary>
        /// <returns></returns>
        object GetDataObject();

        /// <summary>
        /// 返回游戏对象
        /// </summary>
        /// <returns></returns>
        GameObject GetUIPanel();

        /// <summary>
        /// 拖动时调用
        /// </summary>
        /// <returns></returns>
        void OnDragging(PointerEventData ped)
        {

        }
    }
}
