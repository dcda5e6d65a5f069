/*
 * Pairs a mod with the runner context it runs under in the game.
 */
using ModFrameworkNs.Publish;

namespace ProjectSchoolModNs
{
    /// <summary>
    /// 一个模组在游戏中的运行环境
    /// </summary>
    public interface IModContext
    {
        IMod Mod { get; }

        IModRunnerContext RunnerContext { get; }
    }
}
