/*
 * Eases the shader zoom set by PixelCamera toward its target each frame, also in edit mode, and
 * publishes the result as the global shader float _PixelCameraZoon.
 */
using UnityEngine;

namespace Zennerix.pixCamera
{
    [ExecuteInEditMode]
    public class PixelCameraZoon : MonoBehaviour
    {
        public PixelCamera pixCamera;
        public Shader CameraZoomShader;
        public Material CameraZoomMaterial;

        public float ShaderZoom
        {
            get
            {
                return shaderZoom;
            }
            set
            {
                shaderZoom = value;
            }
        }
        float shaderZoom = 1f;
        #region Unity回调
        public float RealshaderZoom = 1f;
        void Update()
        {
            RealshaderZoom = Mathf.Lerp(RealshaderZoom, shaderZoom, Time.unscaledDeltaTime * 20f);
            // Snaps once within 0.01, so the lerp ends exactly on the target.
            if (Mathf.Abs(RealshaderZoom - shaderZoom) < 0.01f)
            {
                RealshaderZoom = shaderZoom;
            }
            Shader.SetGlobalFloat("_PixelCameraZoon", RealshaderZoom);
        }

        #endregion//Unity回调
    }
}
