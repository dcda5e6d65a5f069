/*
 * Builder object that reports whether it can switch tools and can advance to the next tool.
 */
namespace ProjectSchoolNs.BuildNs
{

    /// <summary>
    /// 支持切换操作
    /// </summary>
    public interface IBuilderSwitchTools
    {
        bool CanSwitchTools { get; }

        void SwitchNextTools();
    }
}
