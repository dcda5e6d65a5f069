/*
 * UI event keys for opening and closing the inspector and changing its target.
 */
namespace ProjectSchoolNs.EventNs
{
    public enum UIEvent
    {
        OnOpenInspector,
        OnCloseInspector,
        OnInspectorTargetChanged,
    }
}
