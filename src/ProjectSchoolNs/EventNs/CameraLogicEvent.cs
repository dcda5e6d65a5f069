/*
 * Camera event keys for zoom change, rotation and movement.
 */
namespace ProjectSchoolNs.EventNs
{

    public enum CameraLogicEvent
    {
        OnCameraZoomChanged,
        OnCameraRotate,
        OnCameraMove,
    }
}
