/*
 * Controls a zoomable camera through a zoom index into a per-zoom settings table, using the Switch
 * table on that platform and the PC table elsewhere. SetZoom checks the index, publishes changes
 * to a global shader float and the BGM manager, and sets targets for orthographic size and the
 * zoom shader scale. While UpdateCamera is on, Update eases distance and clip planes and sets the
 * URP shadow distance. LateUpdate eases the orthographic size and the audio listener. All easing
 * uses unscaled time, so it continues while game time is scaled or paused.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Cinemachine;
using ProjectSchoolNs.UtilitiesNs;

namespace Zennerix.pixCamera
{
    public class PixelCamera : MonoBehaviour
    {
        public CinemachineBrain cinemachineBrain;
        public Camera cameraComponent;
        public PixelCameraZoon cameraZoon;
        /// <summary>
        /// Scales screen height into orthographic size: 0.015625 is 1/64, so a screen 1080 pixels
        /// high with a multiplier of 1 gives 16.875.
        /// </summary>
        [SerializeField] private float megicValue = 0.015625f;
        public bool UpdateCamera;
        public Transform AudioListener;
        private float currentAudioListenerDistance;
        private Vector3 currentAudioListenerOffset;
        [SerializeField]
        private float targetCameraOrthgraphicSize;
        private float currentCameraOrthgraphicSize;
        /// <summary>
        /// x is inclusive and y exclusive, so the default range accepts 0 to 7; each config table
        /// needs an entry for every accepted index.
        /// </summary>
        public Vector2Int ZoomRange = new Vector2Int(0, 8);
        [SerializeField]
        private CameraZoonConfigBlock[] CameraZoonConfig_NS;
        [SerializeField]
        private CameraZoonConfigBlock[] CameraZoonConfig_PC;
        CameraZoonConfigBlock[] CameraZoonConfig
        {
            get
            {
                if(PlatformUtil.IsPlatform(RuntimePlatform.Switch))
                {
                    return CameraZoonConfig_NS;
                }
                else
                {
                    return CameraZoonConfig_PC;
                }
            }
        }
        public Vector3 offset;
        private float targetDistance;
        private Vector3 targetOffset;
        public int Zoom { get; set; }
        #region Unity回调
        [ContextMenu("Arefresh")]
        public void Awake()
        {
            // Zoom starts at 0, so zoom 3 counts as a change and the shader global and BGM zoom
            // are set on start.
            SetZoom(3);
            PixelPerfactHelper.mainPixCamera = this;
            cameraComponent.depthTextureMode = DepthTextureMode.DepthNormals;
        }
        public void SetZoom(int _zoom)
        {
            // An out-of-range index is ignored with no change, for example 8 with the default
            // range.
            if (_zoom >= ZoomRange.x && _zoom < ZoomRange.y)
            {
                if (Zoom != _zoom)
                {
                    Zoom = _zoom;
                    Shader.SetGlobalFloat("CameraZoom", Zoom);

                    ProjectSchoolNs.AudioNs.BGMManager.Instance.SetCameraZoom(Zoom);
                }

                // Targets are recomputed even when the zoom is unchanged, so calling SetZoom again
                // picks up a new screen height.
                targetCameraOrthgraphicSize = Screen.height * megicValue * CameraZoonConfig[Zoom].CameraOrgrapgicSizeMulplty;

                cameraZoon.ShaderZoom = CameraZoonConfig[Zoom].ShaderScale;
            }
        }
        /// <summary>
        /// Snaps position and clip planes at once, without easing and without adding offset.
        /// </summary>
        public void SetPositionZ()
        {
            cameraComponent.transform.localPosition = new Vector3(0, 0, CameraZoonConfig[Zoom].distance);
            cameraComponent.nearClipPlane = CameraZoonConfig[Zoom].CameraNear;
            cameraComponent.farClipPlane = CameraZoonConfig[Zoom].CameraFar;
        }        
        private void Update()
        {
            if(UpdateCamera)
            {
                // Eases only the distance part by subtracting offset before the lerp and adding it
                // back after. A factor of unscaledDeltaTime * 10 closes about a sixth of the gap
                // per frame at 60 fps.
                float newValue = Mathf.Lerp(cameraComponent.transform.localPosition.z - offset.z, CameraZoonConfig[Zoom].distance, Time.unscaledDeltaTime * 10);
                cameraComponent.nearClipPlane = Mathf.Lerp(cameraComponent.nearClipPlane, CameraZoonConfig[Zoom].CameraNear, Time.unscaledDeltaTime * 10);
                cameraComponent.farClipPlane = Mathf.Lerp(cameraComponent.farClipPlane, CameraZoonConfig[Zoom].CameraFar, Time.unscaledDeltaTime * 10);

                cameraComponent.transform.localPosition = new Vector3(0, 0, newValue) + offset;

                // The cast expects a UniversalRenderPipelineAsset to be the current pipeline, and
                // shadow distance is written to that shared asset every frame.
                var pipelineAsset = (UniversalRenderPipelineAsset)UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline;

                pipelineAsset.shadowDistance = CameraZoonConfig[Zoom].ShadowDistance;

            }

        }
        private void LateUpdate()
        {
            if (UpdateCamera)
            {
                // Within 0.01 of the target the size snaps to it, so the lerp does not keep
                // approaching forever.
                if (Mathf.Abs(currentCameraOrthgraphicSize - targetCameraOrthgraphicSize) < 0.01f)
                {
                    currentCameraOrthgraphicSize = targetCameraOrthgraphicSize;
                    cameraComponent.orthographicSize = currentCameraOrthgraphicSize;
                }
                else
                {
                    currentCameraOrthgraphicSize = Mathf.Lerp(currentCameraOrthgraphicSize, targetCameraOrthgraphicSize, Time.unscaledDeltaTime * 20f);

                    cameraComponent.orthographicSize = currentCameraOrthgraphicSize;
                }
                targetDistance = CameraZoonConfig[Zoom].AudioListenerDistance;
                targetOffset = CameraZoonConfig[Zoom].AudioListenerOffset;
                currentAudioListenerDistance = Mathf.Lerp(currentAudioListenerDistance, targetDistance, Time.unscaledDeltaTime * 20f);
                currentAudioListenerOffset = Vector3.Lerp(currentAudioListenerOffset, targetOffset, Time.unscaledDeltaTime * 20f);
                // The listener sits along local forward at the eased distance, shifted by the
                // eased offset.
                AudioListener.transform.localPosition = Vector3.forward * currentAudioListenerDistance + currentAudioListenerOffset;

            }

        }
        #endregion

        [System.Serializable]
        struct CameraZoonConfigBlock
        {
            public float CameraOrgrapgicSizeMulplty;
            public float ShaderScale;
            public float AudioListenerDistance;
            public Vector3 AudioListenerOffset;
            public float CameraNear;
            public float CameraFar;
            public float ShadowDistance;
            public float distance;
        }
        enum CameraViewMode
        {
            side,
            top
        }
    }
}
