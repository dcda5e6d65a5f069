/*
 * Forwards the container calls made by a drop to another container, so an object found by
 * GetComponentInParent can stand in for the one that holds the items.
 */
using UnityEngine;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// UI元素容器--这个用于代理控制不能为空
    /// </summary>
    public class CommonUIElementContainerProxy : MonoBehaviour, ICommonUIElementContainer
    {
        /// <summary>
        /// Must be assigned before any drop reaches this object, since every member dereferences
        /// it.
        /// </summary>
        [System.NonSerialized]
        public ICommonUIElementContainer ProxyTarget;
        

        bool ICommonUIElementContainer.ShowBroadcastWhenCanNotPut => ProxyTarget.ShowBroadcastWhenCanNotPut;
        (bool, string) ICommonUIElementContainer.GetPutable(IPutableComponent contents)
        {
            return ProxyTarget.GetPutable(contents);
        }
        void ICommonUIElementContainer.AddElements(System.Collections.Generic.IList<IPutableComponent> contents)
        {
            ProxyTarget.AddElements(contents);
        }
    }
}
