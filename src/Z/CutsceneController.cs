/*
 * Wraps a PlayableDirector for cutscenes. It keeps a static list of live controllers, relays the
 * director's play, pause and stop events through virtual hooks and C# events, and offers play,
 * seek and reset calls. At Awake in play mode it gives every clip on custom tracks this controller
 * and binds Cinemachine tracks to the cutscene camera brain. EventAsset markers arrive through
 * OnNotify and are forwarded as named events. A list of named integer variables lives here;
 * LogicTrack conditions read them to decide loops and jumps.
 */
using Cinemachine;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Z
{
    /// <summary>
    /// A named integer exposed by a cutscene; Condition objects bind to it by name.
    /// </summary>
    [Serializable]
    public class TimelineVariable
    {
        [SerializeField]
        public string _variableName;

        public string name
        {
            get
            {
                return _variableName;
            }
        }

        public int value;
    }

    [RequireComponent(typeof(PlayableDirector))]
    [ExecuteInEditMode]
    public class CutsceneController : MonoBehaviour, INotificationReceiver
    {
        /// <summary>
        /// Every controller that has run Awake and not yet been destroyed, in Awake order.
        /// </summary>
        public static List<CutsceneController> curCutscenes = new List<CutsceneController>();
        /// <summary>
        /// The earliest registered live controller, or null when none exist.
        /// </summary>
        public static CutsceneController firstCutscene
        {
            get
            {
                if (curCutscenes.Count <= 0)
                {
                    return null;
                }
                return curCutscenes[0];
            }
        }
        /// <summary>
        /// Matches the exact runtime type, so a subclass of T is not returned; the first match in
        /// registration order wins.
        /// </summary>
        public static T GetCutsceneController<T>() where T : CutsceneController
        {
            foreach (var cutsceneCtr in curCutscenes)
            {
                if (cutsceneCtr.GetType() == typeof(T))
                {
                    return cutsceneCtr as T;
                }
            }
            return null;
        }

        [SerializeField]
        private bool _playerOnAwake;

        private PlayableDirector _director;
        /// <summary>
        /// Fetched on first use and then cached; RequireComponent keeps a PlayableDirector on the
        /// same object.
        /// </summary>
        protected PlayableDirector director
        {
            get
            {
                if (_director == null)
                {
                    _director = GetComponent<PlayableDirector>();
                }
                return _director;
            }
        }

        public PlayState state
        {
            get
            {
                return director.state;
            }
        }

        [SerializeField]
        private bool _broadcastEventMessage;

        [SerializeField]
        private List<TimelineVariable> variables;

        public event Action<CutsceneController> onPlayed;
        public event Action<CutsceneController> onPaused;
        public event Action<CutsceneController> onStopped;

        [SerializeField]
        private bool _autoBindCinemachineBrain = true;

        /// <summary>
        /// Runs in edit mode too because of ExecuteInEditMode; clip setup and autoplay act only in
        /// play mode. OnInit runs after the clips have their controller, so subclasses can rely on
        /// it.
        /// </summary>
        void Awake()
        {
            curCutscenes.Add(this);
            director.played += OnPlayedInternal;
            director.paused += OnPausedInternal;
            director.stopped += OnStoppedInternal;
            // Mirrors the serialized flag onto the director; the explicit Play below also starts
            // it in play mode.
            director.playOnAwake = _playerOnAwake;


            if (CutsceneModule.Instance != null)
            {
                CutsceneModule.Instance.CutsceneCameraControl.Init(CameraModule.Instance.MainControl);
            }

            InitCustomClips();

            OnInit();

            if (Application.isPlaying && _playerOnAwake)
                Play();

            enabled = true;
        }

        private void OnEnable()
        {
        }


        /// <summary>
        /// Unsubscribes and leaves the static list, so curCutscenes does not keep destroyed
        /// controllers.
        /// </summary>
        void OnDestroy()
        {
            curCutscenes.Remove(this);
            director.played -= OnPlayedInternal;
            director.paused -= OnPausedInternal;
            director.stopped -= OnStoppedInternal;

        }

        /// <summary>
        /// Schedules Play by method name after delay seconds through MonoBehaviour.Invoke.
        /// </summary>
        public void Play(float delay)
        {
            Invoke("Play", delay);
        }

        public void Play()
        {
            Debug.LogFormat("Cutscene Play: {0}", name);
            director.Play();
        }

        public void Pause()
        {
            director.Pause();
        }

        public void Resume()
        {
            director.Resume();
        }

        public void Stop()
        {
            director.Stop();
        }

        /// <summary>
        /// Evaluate applies the new time at once, so the scene matches it even while paused;
        /// LogicBehaviour uses this to jump back to a loop start or to a mark.
        /// </summary>
        public void SetTime(double time)
        {
            director.time = time;
            director.Evaluate();
        }

        /// <summary>
        /// 重置到起点
        /// </summary>
        public void ResetToStart()
        {
            // Evaluating before the pause shows the first frame rather than leaving the scene at
            // its previous pose.
            director.time = 0;
            director.Evaluate();
            director.Pause();
        }
        /// <summary>
        /// 重置到终点
        /// </summary>
        public void ResetToEnd()
        {
            director.time = director.duration;
            director.Pause();
        }

        /// <summary>
        /// Each relay runs the virtual hook first, then the public event.
        /// </summary>
        void OnStoppedInternal(PlayableDirector director)
        {
            OnStopped();
            if (onStopped != null)
                onStopped(this);
        }
        void OnPausedInternal(PlayableDirector director)
        {
            OnPaused();
            if (onPaused != null)
                onPaused(this);
        }
        void OnPlayedInternal(PlayableDirector director)
        {
            OnPlayed();
            if (onPlayed != null)
                onPlayed(this);
        }

        protected virtual void OnInit()
        {
        }
        protected virtual void OnPaused()
        {
        }
        protected virtual void OnPlayed()
        {
        }
        protected virtual void OnStopped()
        {
        }

        /// <summary>
        /// Only outputs whose source is a CustomTrackAsset are visited. Each of their clips' assets
        /// is cast to CustomPlayableAsset and given this controller, which LogicBehaviour later
        /// uses to seek and pause.
        /// </summary>
        private void InitCustomClips()
        {
            if (!Application.isPlaying)
                return;
            if (director.playableAsset != null)
            {

                foreach (var bind in director.playableAsset.outputs)
                {
                    var customTrack = bind.sourceObject as CustomTrackAsset;
                    if (customTrack != null)
                    {
                        foreach (var item in customTrack.GetClips())
                        {                            
                            (item.asset as CustomPlayableAsset).InitCutsceneController(this);
                        }
                    }
                }

                if (_autoBindCinemachineBrain && CutsceneModule.Instance != null)
                {
                    //绑定主相机
                    CinemachineBrain cinemachineBrain = CutsceneModule.Instance.CutsceneCameraControl.CinemachineBrain;
                    BindingTrackTarget<CinemachineTrack>(cinemachineBrain);                   
                }
            }
        }

        /// <summary>
        /// Binds every output track with the given name, not only the first, to the target object.
        /// </summary>
        public void BindingTrackTarget(string trackName, UnityEngine.Object targetObj)
        {
            if (director.playableAsset != null)
            {
                var timelineAsset = (director.playableAsset as TimelineAsset);
                foreach (var track in timelineAsset.GetOutputTracks())
                {
                    if (track.name == trackName)
                    {
                        director.SetGenericBinding(track, targetObj);
                    }
                }
            }
        }

        /// <summary>
        /// Works like the name form but matches by type, so tracks of subclasses of T are bound as
        /// well.
        /// </summary>
        public void BindingTrackTarget<T>(UnityEngine.Object targetObj) where T : TrackAsset
        {
            if (director.playableAsset != null)
            {
                var timelineAsset = (director.playableAsset as TimelineAsset);
                foreach (var track in timelineAsset.GetOutputTracks())
                {
                    if (track is T)
                    {
                        director.SetGenericBinding(track, targetObj);
                    }
                }
            }
        }

        public event Action<string> OnClipEvent;

        /// <summary>
        /// Receives markers from EventTrackAsset; notifications that are not an EventAsset or have
        /// no name are ignored. With _broadcastEventMessage set, the name is also sent as a method
        /// call to this object and its children through BroadcastMessage.
        /// </summary>
        void INotificationReceiver.OnNotify(Playable origin, INotification notification, object context)
        {
            EventAsset asset = notification as EventAsset;
            if (asset != null && !string.IsNullOrEmpty(asset.eventName))
            {
                Debug.LogFormat("CutsceneController.InvokeClipEvent: {0}", asset.eventName);
                if (_broadcastEventMessage)
                {
                    BroadcastMessage(asset.eventName);
                }

                if (OnClipEvent != null)
                    OnClipEvent(asset.eventName);
            }
        }

        #region Variables

        /// <summary>
        /// Returns true only when a variable with this name exists and its value changed; an
        /// unknown name or an equal value returns false. With door = 0, SetValue("door", 0) is
        /// false and SetValue("door", 2) is true.
        /// </summary>
        public bool SetValue(string key, int value)
        {
           
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].name == key)
                {
                    if (variables[i].value != value)
                    {
                        variables[i].value = value;
                        return true;
                    }                  
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first match's value, or -1 when no variable has that name.
        /// </summary>
        public int GetValue(string key)
        {
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].name == key)
                {
                    return variables[i].value;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the stored object itself, so a Condition holding it sees later SetValue changes
        /// without another lookup.
        /// </summary>
        public TimelineVariable GetVariable(string key)
        {
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].name == key)
                {
                    return variables[i];
                }
            }
            return null;
        }

        #endregion

    }
}
