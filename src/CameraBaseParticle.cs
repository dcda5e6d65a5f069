/*
 * Keeps this particle object at the current camera's position plus a fixed offset every frame, in
 * edit mode as well, and passes its intensity to the material's _Intensity property.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using UnityEngine;

[ExecuteInEditMode]
public class CameraBaseParticle : MonoBehaviour {
    public Material rainMat;
    public Vector3 offset = new Vector3();
    public float _intensity;

    public float intensity {
        get { return _intensity; }
        set {
            _intensity = value;
            rainMat.SetFloat("_Intensity", _intensity);
        }
    }


    /// <summary>
    /// Skips the frame while the camera module, its current control or that control's camera is
    /// null.
    /// </summary>
    private void Update() {
        var cameraModule = Module<CameraModule>.Instance;
        if (cameraModule is not null)
        {
            var camera = cameraModule.CurrentControl;
            if (camera is { Camera: not null })
                transform.position = Module<CameraModule>.Instance.CurrentControl.Camera.transform.position + offset;
        }
    }
}
