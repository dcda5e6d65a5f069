namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 运行模组的环境，向模组功能提供游戏的接口（如 M_IGameContext）
    /// </summary>
    public interface IModRunnerContext
    {
        bool TryGetContext<T>(out T context);
    }
}
