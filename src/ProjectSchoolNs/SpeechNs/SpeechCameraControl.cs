/*
 * Switches the camera to perspective after the base start handling, and back to orthographic after
 * the base end handling.
 */
using ProjectSchoolNs.CameraNs;

namespace ProjectSchoolNs.SpeechNs
{
    public class SpeechCameraControl : CinemachineCameraControl
    {
        public override void OnStart()
        {
            base.OnStart();
            cameraControl.Camera.orthographic = false;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            cameraControl.Camera.orthographic = true;
        }
    }
}
