/*
 * Inspector page exposing its index, an open flag and settable visibility.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IInspectorPage
    {
        int Index { get; }
        bool IsOpen { get; }
        bool Visible { get; set; }
    }
}
