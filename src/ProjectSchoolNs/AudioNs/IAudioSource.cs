/*
 * Audio source that reacts to listener position updates and to camera zoom changes.
 */
using UnityEngine;

namespace ProjectSchoolNs.AudioNs
{
    public interface IAudioSource
    {
        void UpdateListener(Vector3 listenerPos);
        void OnCameraZoomChanged(int zoom);
    }
}
