/*
 * Hands a main camera over to Cinemachine while it is the active control and gives it back
 * afterwards. Init must run first, because Transform, Camera and both lifecycle methods go through
 * the wrapped main control. OnStart records the local position and rotation of the rig transform
 * and of the camera transform, turns off drag, rotate, zoom and the main control's own camera
 * update, and enables the brain. OnEnd restores those records, sets the four flags back to true
 * whatever they were before, and disables the brain.
 */
using Cinemachine;
using UnityEngine;

namespace ProjectSchoolNs.CameraNs
{
    public class CinemachineCameraControl : ICameraControl
    {
        protected CinemachineBrain cinemachineBrain;
        protected IMainCameraControl cameraControl;
        
        protected Vector3 tempCameraPos;
        protected Vector3 tempSubCameraPos;
        protected Quaternion tempCameraRot;
        protected Quaternion tempSubCameraRot;

        public virtual Transform Transform => cameraControl.Transform;
        public virtual Camera Camera => cameraControl.Camera;
        public CinemachineBrain CinemachineBrain => cinemachineBrain;

        public virtual void Init(IMainCameraControl cameraControl)
        {
            this.cameraControl = cameraControl;
            this.cinemachineBrain = cameraControl.CinemachineBrain;
        }

        public virtual void OnStart()
        {
            tempCameraPos = cameraControl.Transform.localPosition;
            tempCameraRot = cameraControl.Transform.localRotation;
            
            tempSubCameraPos = cameraControl.Camera.transform.localPosition;
            tempSubCameraRot = cameraControl.Camera.transform.localRotation;
            
            cameraControl.AllowDrag = false;
            cameraControl.AllowRotate = false;
            cameraControl.AllowZoom = false;
            
            cameraControl.AllowUpdateCamera = false;
            // The brain can be null when the main control has none, and the flags are switched
            // either way.
            if (cinemachineBrain != null)
            {
                cinemachineBrain.enabled = true;
            }  
        }

        public virtual void OnEnd()
        {
            cameraControl.Transform.localPosition = tempCameraPos;
            cameraControl.Transform.localRotation = tempCameraRot;
            cameraControl.Camera.transform.localPosition = tempSubCameraPos;
            cameraControl.Camera.transform.localRotation = tempSubCameraRot;
            
            cameraControl.AllowDrag = true;
            cameraControl.AllowRotate = true;
            cameraControl.AllowZoom = true;
            
            cameraControl.AllowUpdateCamera = true;
            if (cinemachineBrain != null)
            {
                cinemachineBrain.enabled = false;
            }  
        }
    }
}
