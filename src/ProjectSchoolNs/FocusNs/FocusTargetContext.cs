/*
 * Holds the current focus target, which is its sub-container, element container and GameObject. It
 * can send pointer enter and exit events to that GameObject. Set overwrites the target and clears
 * RootFocusElement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.FocusNs
{
    public class FocusTargetContext
    {
        /// <summary>
        /// This is created lazily and shared by every instance. It is bound to whichever
        /// EventSystem is current at its first use.
        /// </summary>
        private static PointerEventData pointerEventData;
        
        /// <summary>
        /// 焦点对象所属的焦点子容器
        /// </summary>
        public IFocusSubContainer FocusContainer;

        /// <summary>
        /// 当前焦点对象的最高代理
        /// </summary>
        public FocusElement RootFocusElement;

        /// <summary>
        /// 当前焦点对象的焦点容器
        /// </summary>
        public FocusElementContainer FocusElementContainer;

        /// <summary>
        /// 当前焦点对象的Go
        /// </summary>
        public GameObject FocusGameObject;


        /// <summary>
        /// 设置焦点信息
        /// </summary>
        public void Set(IFocusSubContainer focusContainer, FocusElementContainer focusElementContainer, GameObject gameObject)
        {
            FocusContainer = focusContainer;
            FocusElementContainer = focusElementContainer;
            FocusGameObject = gameObject;
            // Reset so that the previous target's root element does not carry over to the new
            // target.
            RootFocusElement = null;
        }
        
        /// <summary>
        /// 触发当前所有组件的PointerExit
        /// </summary>
        public void TriggerExit()
        {
            pointerEventData ??= new(EventSystem.current);
            // ExecuteEvents.Execute calls handlers on FocusGameObject itself only, not on its
            // parents.
            ExecuteEvents.Execute(FocusGameObject, pointerEventData, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>
        /// 触发当前所有组件的PointerEnter
        /// </summary>
        public void TriggerEnter()
        {
            pointerEventData ??= new(EventSystem.current);
            ExecuteEvents.Execute(FocusGameObject, pointerEventData, ExecuteEvents.pointerEnterHandler);
        }
    }
}
