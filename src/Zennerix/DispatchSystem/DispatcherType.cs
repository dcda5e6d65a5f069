namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 使用 Class 模式通过 Provider 启用 Dispatcher 
    /// 后续调换 只通过修改 DispatcherType 并删除 不相符的Provider 即可
    /// </summary>
    public enum DispatcherType
    {
        /// <summary>
        /// Switching modes means changing this value and removing the provider that no longer
        /// matches.
        /// </summary>
        Default,
        Class,
    }
}
