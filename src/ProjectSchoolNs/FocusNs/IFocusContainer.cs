namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// A root container is also its own sub-container and its own root.
    /// </summary>
    public interface IFocusContainer : IFocusSubContainer, IFocusContainerElement, IFocusRootContainer
    {
        /// <summary>
        /// 当非激活状态下，从根容器开始清除子上下文
        /// </summary>
        bool DeactiveClearSubContext { get;}
        
        /// <summary>
        /// 当前容器上下文
        /// </summary>
        FocusContainerContext FocusContainerContext { get; }
        
        /// <summary>
        /// 压入子容器在根容器的 追踪列表中
        /// </summary>
        /// <param name="focusSubContainer"></param>
        void PushFocusSubContainer(IFocusSubContainer focusSubContainer);
        
        /// <summary>
        /// 等待下次 焦点节点处理 弹出一个子容器
        /// </summary>
        /// <param name="focusSubContainer"></param>
        void PopFocusSubContainer(IFocusSubContainer focusSubContainer);

        // ReSharper disable once ConvertToAutoProperty
        /// <summary>
        /// 根容器一定是自身
        /// </summary>
        IFocusContainer IFocusRootContainer.FocusContainer => this;
    }
}
