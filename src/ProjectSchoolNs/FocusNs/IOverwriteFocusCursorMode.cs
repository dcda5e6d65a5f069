/*
 * Optional override of the focus cursor mode, used only when Overwrite is true.
 */
namespace ProjectSchoolNs.FocusNs
{
    public interface IOverwriteFocusCursorMode
    {
        bool Overwrite { get; }
        FocusCursorMode FocusCursorMode { get;}
    }
}
