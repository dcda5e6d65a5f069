/*
 * Extends the basic camera control with an id, an enable switch, zoom and rotation state, flags
 * that allow dragging, rotating and zooming, a Cinemachine brain, a center transform, and commands
 * to move, follow and zoom.
 */
using Cinemachine;
using UnityEngine;

namespace ProjectSchoolNs.CameraNs
{
    public interface IMainCameraControl : ICameraControl
    {
        long Id { get; }
        bool Enable { get; set; }

        int Zoom { get; set; }
        Vector2Int Rot { get; set; }
        bool AllowUpdateCamera { get; set; }
        
        bool AllowDrag { get; set; }
        bool AllowRotate { get; set; }
        bool AllowZoom { get; set; }

        CinemachineBrain CinemachineBrain { get; }
        
        Transform CameraCenter { get; }
        
        void MoveTo(Vector3 targetPos, bool lerp = true, float lerpTime = 0.1f);

        void RotateHorizontal(bool isLeft, bool useLerp, float lerpSpeed = 5.0F);

        /// <summary>
        /// Rotation here defaults to no interpolation, while RotateHorizontal requires useLerp
        /// explicitly; both default lerpSpeed to 5.
        /// </summary>
        void SetCameraRotate(Vector2Int state, bool useLerp = false, float lerpSpeed = 5f);

        void Follow(I_FollowableTarget target);

        void SetZoom(int zoom);
    }
}
