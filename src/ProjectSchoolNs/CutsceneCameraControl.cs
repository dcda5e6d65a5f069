/*
 * Cinemachine-based camera control used while a cutscene plays. OnStart saves the camera's local
 * pose and projection mode, enables the brain, applies the requested orthographic flag and sets
 * the global shader float CameraZoom to 0. OnEnd puts the saved pose and projection back and
 * disables the brain. SetOrthographic takes effect only if it is called before OnStart.
 */
using ProjectSchoolNs.CameraNs;
using UnityEngine;
using FrameworkNs;
namespace ProjectSchoolNs
{
    public class CutsceneCameraControl: CinemachineCameraControl
    {
        private bool isOrthoraphic = true;
        private bool oldOrthoraphic;

        public void SetOrthographic(bool orthographic)
        {
            isOrthoraphic = orthographic;
        }

        public override void OnStart()
        {
            tempCameraPos = Camera.transform.localPosition;
            tempCameraRot = Camera.transform.localRotation;
            if (cinemachineBrain != null)
                cinemachineBrain.enabled = true;
            oldOrthoraphic = cameraControl.Camera.orthographic;
            cameraControl.Camera.orthographic = isOrthoraphic;
            Shader.SetGlobalFloat("CameraZoom",0);
        }
        
        
        /// <summary>
        /// If the camera has already been destroyed, nothing is restored.
        /// </summary>
        public override void OnEnd()
        {
            if(!Camera)
                return;
            Camera.transform.localPosition = tempCameraPos;
            Camera.transform.localRotation = tempCameraRot;
            cameraControl.Camera.orthographic = oldOrthoraphic;
            if (cinemachineBrain != null)
                cinemachineBrain.enabled = false;
        }
    }
}
