/*
 * Plays an FMOD emitter while the audio listener is inside the box collider's bounds, which are
 * enlarged by the configured maximum attenuation. Init, guarded by isInited, sets up the trigger
 * collider and bounds, hides the emitter, registers with AudioManager and subscribes to camera
 * zoom changes; OnDisable undoes the registration and subscription. Each UpdateListener call shows
 * or hides the emitter and, when it is in range, moves it to the collider point closest to the
 * listener.
 */
using System;
using UnityEngine;
using FMODUnity;
using FrameworkNs.EventNs;
using ProjectSchoolNs.EventNs;
using FrameworkNs;

namespace ProjectSchoolNs.AudioNs
{
    public class VolumeSoundSource : MonoBehaviour, IAudioSource, IEventListener
    {
        [SerializeField] private StudioEventEmitter emitter;
        [SerializeField] private BoxCollider boxCollider;
        
        private Bounds volumeBounds;
        private bool isInited;

        private void OnEnable()
        {
            Init();
        }

        private void Init()
        {
            // OnEnable and Start both call Init, and this guard makes the second call return at
            // once; OnDisable clears the flag, so the next enable registers again.
            if(isInited) return;
            
            if (boxCollider)
            {
                boxCollider.enabled = true;
                boxCollider.isTrigger = true;
                boxCollider.gameObject.layer = 4;
            }

            volumeBounds = GetBounds();

            if (emitter)
            {
                // The emitter starts inactive and is activated only by UpdateListener once the
                // listener is in range.
                emitter.gameObject.SetActive(false);
            }

            isInited = true;
            
            Singleton<AudioManager>.Instance.RegisterAudioSource(this);

            EventHelper.Register<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged,
                OnCameraZoomChanged);
        }

        private void OnDisable()
        {
            // Resetting the flag lets the next OnEnable run the full registration again.
            isInited = false;
            Singleton<AudioManager>.Instance.UnregisterAudioSource(this);
            
            EventHelper.Unregister<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged,
                OnCameraZoomChanged);
        }

        private void OnCameraZoomChanged(CameraZoomChangedEA args)
        {
            OnCameraZoomChanged(args.CurZoom);
        }

        void Start()
        {
            Init();
        }

        public void UpdateListener(Vector3 listenerPos)
        {
            //播放，设置3Dattribute
            if (!emitter) return;

            // Out of range, the emitter GameObject is deactivated; PlayAudio and StopAudio toggle
            // it only when its state actually changes.
            if (!CheckInRange(listenerPos))
            {
                StopAudio();
                return;
            }
            
            PlayAudio();
            UpdateAudioSourcePos(listenerPos);
        }
        
        public void OnCameraZoomChanged(int zoom)
        {
            volumeBounds = GetBounds();
        }

        private void PlayAudio()
        {
            if (emitter.gameObject.activeSelf) return;
            emitter.gameObject.SetActive(true);
        }

        private void StopAudio()
        {
            if (!emitter.gameObject.activeSelf) return;
            emitter.gameObject.SetActive(false);
        }

        private void UpdateAudioSourcePos(Vector3 listenerPos)
        {
            // Inside the box, ClosestPoint returns the listener position itself, so the emitter
            // follows the listener; outside it, the emitter sits on the box surface.
            Vector3 closestPoint = boxCollider.ClosestPoint(listenerPos);
            emitter.transform.position = closestPoint;
        }

        bool CheckInRange(Vector3 pos)
        {
            return volumeBounds.Contains(pos);
        }

        private Bounds GetBounds()
        {
            if (boxCollider)
            {
                //包含范围 -> 视觉范围 -> 聆听范围
                var bounds = boxCollider.bounds;
                var max = Singleton<AudioManager>.Instance.AudioConfig.GetMaxAttenuation();
                // Size grows by max.y on every axis around the same centre: a 10×4×10 box with
                // max.y = 20 becomes 30×24×30, each face pushed out by 10.
                bounds.size += new Vector3(max.y, max.y, max.y);
                return bounds;
            }
            // Without a collider, the default Bounds is returned: zero size, centred at the
            // origin.
            return new Bounds();
        }
    }
}
