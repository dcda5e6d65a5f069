using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;


namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// IFocusContainer的mono类 的运行时 数据容器
    /// </summary>
    public class FocusContainerContext
    {
        /// <summary>
        /// 根容器
        /// </summary>
        public readonly IFocusContainer FocusContainer;

        /// <summary>
        /// 根 子容器上下文
        /// </summary>
        public readonly FocusSubContainerContext RootFocusSubContainerContext;

        /// <summary>
        /// 子容器上下文 根容器本身也可做子容器注册
        /// </summary>
        public readonly List<FocusSubContainerContext> FocusSubContainerContexts = new();


        /// <summary>
        /// 当前子容器上下文
        /// </summary>
        public FocusSubContainerContext CurrentFocusSubContainerContext;

        /// <summary>
        /// 所有的控制器 根 + 子
        /// </summary>
        public readonly HashSet<IFocusController> Controllers = new(32);

        /// <summary>
        /// 需要聚焦的控制器
        /// </summary>
        public readonly HashSet<IFocusController> FocusControllers = new(32);

        /// <summary>
        /// 需要激活的控制器
        /// </summary>
        public readonly HashSet<IFocusController> ActiveControllers = new(16);


        /// <summary>
        /// 当前容器是否已激活
        /// </summary>
        public bool IsActive = false;

        /// <summary>
        /// 当前容器是否为空 或者 当前激活的子上下文是否是根上下文
        /// </summary>
        public bool IsEmptyOrActiveRoot => CurrentFocusSubContainerContext == null || CurrentFocusSubContainerContext == RootFocusSubContainerContext;

        /// <summary>
        /// The root context is built from the container itself, so the container also acts as its
        /// own sub-container; Root is assigned after construction because FocusSubContainerContext
        /// takes no owner argument.
        /// </summary>
        public FocusContainerContext(IFocusContainer focusContainer, GameObject go)
        {
            FocusContainer = focusContainer;
            RootFocusSubContainerContext = new FocusSubContainerContext(true, focusContainer, go);
            // Without this back-reference the root sub-context could not reach the owning
            // container context.
            RootFocusSubContainerContext.Root = this;
        }
    }

    /// <summary>
    /// IFocusSubContainer的mono类 的运行时 数据容器
    /// </summary>
    public class FocusSubContainerContext
    {
        /// <summary>
        /// 是不是根节点
        /// </summary>
        public readonly bool IsRoot;

        /// <summary>
        /// 子容器的实例对象
        /// </summary>
        public readonly IFocusSubContainer FocusSubContainer;

        /// <summary>
        /// 子容器Mono的gameObject
        /// </summary>
        public readonly GameObject Go;

        /// <summary>
        /// 根容器上下文
        /// </summary>
        public FocusContainerContext Root;

        /// <summary>
        /// 当前子容器下的所有控制器
        /// </summary>
        public readonly HashSet<IFocusController> FocusControllers = new(8);

        /// <summary>
        /// IsRoot is true only for the context the FocusContainerContext builds for itself; Root
        /// stays null until an owner assigns it.
        /// </summary>
        public FocusSubContainerContext(bool isRoot, IFocusSubContainer focusSubContainer, GameObject go = null)
        {
            IsRoot = isRoot;
            FocusSubContainer = focusSubContainer;
            Go = go;
        }
    }
}
