namespace ProjectSchoolNs.FocusNs
{
    public interface IFocusSubContainer : IFocusContainerElement
    {
        /// <summary>
        /// 根容器
        /// </summary>
        IFocusContainer Root { get; }
        
        /// <summary>
        /// 父容器
        /// </summary>
        IFocusSubContainer Parent { get; }
        
        /// <summary>
        /// 焦点子容器上下文
        /// </summary>
        FocusSubContainerContext FocusSubContainerContext { get; }

        /// <summary>
        /// 子容器激活
        /// </summary>
        /// <param name="fromStack"></param>
        void OnContainerActive(bool fromStack);
        
        /// <summary>
        /// 子容器关闭
        /// </summary>
        /// <param name="toStack"></param>
        void OnContainerDeactive(bool toStack);
        
        /// <summary>
        /// 深度
        /// </summary>
        int Depth => Parent==null?0:Parent.Depth+1;
    }
}
