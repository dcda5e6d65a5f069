using UnityEngine.EventSystems;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// UI元素容器
    /// </summary>
    public interface ICommonUIElementContainer
    {
        /// <summary>
        /// 不能放入时是否显示提示
        /// </summary>
        bool ShowBroadcastWhenCanNotPut { get; }

        /// <summary>
        /// 是否能被放入
        /// </summary>
        /// <param name="contents"></param>
        (bool, string) GetPutable(IPutableComponent contents);

        /// <summary>
        /// 放入物品
        /// </summary>
        /// <param name="contents"></param>
        void AddElements(System.Collections.Generic.IList<IPutableComponent> contents);
    }
}
