/*
 * Declares a mod feature's lifecycle and the context it receives. ModActuator calls Init with one
 * ModFunctionContext shared by all of a mod's functions, then calls Dispose in reverse order when
 * the mod stops.
 */
namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 模组提供的一项功能，模组启用时 Init，停用时 Dispose
    /// </summary>
    public interface IModFunction
    {
        string GetDescription();

        void Init(ModFunctionContext context);

        void Dispose();
    }

    /// <summary>
    /// 功能运行所在的模组和运行环境
    /// </summary>
    public class ModFunctionContext
    {
        public IMod Mod { get; }

        public IModRunnerContext RunnerContext { get; }

        public ModFunctionContext(IMod mod, IModRunnerContext runnerContext)
        {
            Mod = mod;
            RunnerContext = runnerContext;
        }
    }
}
