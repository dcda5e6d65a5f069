/*
 * Wraps a fixed Unity camera as a camera control that takes no part in lifecycle or movement,
 * since OnStart, OnEnd, MoveTo, Rotate and Follow do nothing. Each instance gets a unique Id when
 * it is constructed.
 */
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.CameraNs
{
    public class StaticCameraControl : ICameraControl, IEventSender
    {
        private long id;
        public long Id => id;
        
        private Camera camera;
        private Transform transform;
        public Transform Transform => transform;

        /// <summary>
        /// Reads and writes Camera.enabled directly, so it fails until a camera is supplied through
        /// the constructor or SetCamera.
        /// </summary>
        public bool Enable
        {
            get => camera.enabled;
            set => camera.enabled = value;
        }
        
        /// <summary>
        /// Starts at 1 and is only stored; nothing here applies it to the camera.
        /// </summary>
        private int zoom = 1;

        public int Zoom
        {
            get => zoom;
            set => zoom = value;
        }

        public Camera Camera => camera;
        
        public StaticCameraControl()
        {
            id = Utilities.NewUniqueLongId();
        }
        
        public StaticCameraControl(Camera camera)
        {
            id = Utilities.NewUniqueLongId();
            this.camera = camera;
            this.transform = camera.transform;
        }

        /// <summary>
        /// Replaces the camera and its cached transform together and keeps the Id.
        /// </summary>
        public void SetCamera(Camera camera)
        {
            this.camera = camera;
            this.transform = camera.transform;
        }

        public void OnStart()
        {
        }

        public void OnEnd()
        {
        }

        public void MoveTo(Vector3 targetPos, bool lerp, float lerpSpeed = 5)
        {
        }

        public void Rotate(bool isLeft, bool useLerp, float lerpSpeed = 5)
        {
        }

        public void Follow(I_FollowableTarget target)
        {
        }
    }
}
