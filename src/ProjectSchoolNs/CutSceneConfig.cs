/*
 * Sets up and plays a Timeline cutscene on a PlayableDirector. Awake can clone the asset, binds
 * the configured characters to character tracks, and hooks the director's stopped event.
 * PlayCutScene locks the main camera, switches to the cutscene camera control, starts film-border
 * and black-screen transitions, pauses the actors' logic, and notifies the cutscene module and the
 * UI. When the director stops, OnCutSceneStoped undoes these steps, can place the camera at an end
 * pose, and then invokes OnEndOrSkipCutScene. TempLogicPause is matched to actors by index, so the
 * actors list must stay the same between play and stop.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Newtonsoft.Json.Linq;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Playables;
using CydaLin;

namespace ProjectSchoolNs
{
    public class CutSceneConfig : SerializedMonoBehaviour, I_CutsceneElement
    {
        public bool PlayOnAwake;
        public bool CreateInstance;
        public bool useStaticBinding;

        /// <summary>
        /// Keys are the output stream names of CharacterTrack bindings; each value names the actor
        /// to bind to that track.
        /// </summary>
        public Dictionary <string, StaticActorConfig> staticCharacterbinding;
        /// <summary>
        /// This callback runs last in OnCutSceneStoped, whether the timeline ended by itself or was
        /// skipped.
        /// </summary>
        public Action OnEndOrSkipCutScene;
        
        [Space(20)]public bool ShowFilmFrame;
        [HideInInspector]public float FilmFrameInTime = 3;
        [HideInInspector]public float FilmFrameOutTime = 3;
        
        [Space(20)]public bool BlackIn;
        [HideInInspector]public float BlackInTime = 2;
        
        public bool BlackOut;
        [HideInInspector]public float BlackOutTime = 2;
        
        [Space(20)]public bool SetEndCamera;
        [HideInInspector]public Vector3 EndCameraPos;
        [HideInInspector]public Vector2Int EndCameraRotState;
        [HideInInspector]public int EndCameraZoon = 20;
        
        [Space(20)]public bool useCamera = true;
        [HideInInspector]public bool IsOrthographic = true;
        
        [Space(20)]public bool ResetVisable;
        
        [Space(20)]public bool CanSkip;
        [HideInInspector]public float SkipPressTime;
        
        /// <summary>
        /// This is true only while SkipCutScene is stepping through the timeline and stopping it.
        /// </summary>
        [ReadOnly]public bool isSkipping;

        public PlayableDirector director;
        /// <summary>
        /// Filled in Awake from the static bindings with no duplicates; these are the characters
        /// whose logic is paused during playback.
        /// </summary>
        public List<CharacterEntity> actors;
        bool isPlaying;
        /// <summary>
        /// Holds each actor's isLogicPause flag from before playback, at the same index as in
        /// actors.
        /// </summary>
        public bool[] TempLogicPause;

        /// <summary>
        /// Rebuilds the binding table from scratch, so actors already chosen are discarded. It runs
        /// only when the asset's type is exactly CustomTimeAssets, and a stream name found on more
        /// than one output is added only once.
        /// </summary>
        public void UpdateBindingList()
        {
            if (director == null || director.playableAsset == null|| director.playableAsset.GetType() != typeof(CustomTimeAssets))
            {
                Debug.LogWarning("没有指定的director或timelineasset");
                return;
            }
            staticCharacterbinding = new();
            foreach (var binding in ((CustomTimeAssets) director.playableAsset).outputs)
            {
                if(binding.sourceObject is CharacterTrack)
                    if(!staticCharacterbinding.ContainsKey(binding.streamName))
                        staticCharacterbinding.Add( binding.streamName,new StaticActorConfig());
            }
        }
       
        
        private void Awake()
        {
            actors = new List<CharacterEntity>();
            // A cloned asset lets the bindings below change this copy instead of the shared asset.
            if (CreateInstance)
                director.playableAsset = Instantiate(director.playableAsset);
            
            // The exact type comparison means a subclass of CustomTimeAssets gets no static
            // bindings.
            if (director.playableAsset.GetType() == typeof(CustomTimeAssets))
            {
                var cutsceneTimeline = (CustomTimeAssets) director.playableAsset;
                if (useStaticBinding)
                {
                    foreach (var bindingConfig in staticCharacterbinding)
                    {
                        // An entry with no actor selected is skipped, and its track stays unbound.
                        if (!string.IsNullOrEmpty(bindingConfig.Value.actor))
                        {
                            List<CharacterEntity> entities = new List<CharacterEntity>();
                            CharacterEntity character =Module<CharacterModule>.Instance.SpecifiedCharacterSubModule
                                .GetCharacterEntity(bindingConfig.Value.actor);
                            entities.Add(character);
                            cutsceneTimeline.BindingObject(bindingConfig.Key, entities);
                            // A character bound to several tracks is added to actors only once, so
                            // its pause flag is saved and restored a single time.
                            if(!actors.Contains(character))
                                actors.Add(character);
                        }
                    }
                }
            }

            // The handler is hooked before the PlayOnAwake check, so even a cutscene that starts
            // here gets its cleanup.
            director.stopped += OnCutSceneStoped;
            if (PlayOnAwake)
            {
                PlayCutScene();
            }
        }

        [Button("跳过动画")]
        public void SkipCutScene()
        {
            // totalFrame is the remaining time in seconds. For example, a duration of 10 at time 4
            // leaves 6, and the loop below evaluates 180 steps 1/30 s apart, the last at about
            // 9.97. Stepping this way applies what each point of the timeline does, rather than
            // jumping straight to the end.
            double duration = director.duration, startTime = director.time;
            double totalFrame = duration - startTime;
            isSkipping = true;
            //跳转下一帧
            for (int i = 0; i < totalFrame * 30; i++)
            {
                director.time = startTime + i / 30.0f;
                director.Evaluate();
            }

            // Stopping raises the director's stopped event while isSkipping is still true.
            StopCutscene();
            isSkipping = false;
        }

        #region 实现 I_CutsceneElement

        bool I_CutsceneElement.CanSkip => CanSkip;
        bool I_CutsceneElement.IsPlaying => isPlaying;
        float I_CutsceneElement.SkipPressTime => SkipPressTime;

        void I_CutsceneElement.SkipCutScene() => SkipCutScene();

        #endregion
        [Button("播放动画")]
        public void PlayCutScene()
        {
            // Zoom, drag and rotate stay locked until OnCutSceneStoped turns them back on.
            Module<CameraModule>.Instance.MainControl.AllowZoom = false;
            Module<CameraModule>.Instance.MainControl.AllowDrag = false;
            Module<CameraModule>.Instance.MainControl.AllowRotate = false;
            // The cutscene control is initialised from the main control and given the projection
            // mode before it is registered.
            Module<CutsceneModule>.Instance.CutsceneCameraControl.Init(Module<CameraModule>.Instance.MainControl);
            Module<CutsceneModule>.Instance.CutsceneCameraControl.SetOrthographic(IsOrthographic);
            Module<CameraModule>.Instance.RegisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);
            TempLogicPause = new bool[actors.Count];
            if (ShowFilmFrame)
            {
                // The film border is switched on with the in time. The black-in fade passes false
                // for the black screen, and the black-out fade at the end passes true.
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, true, FilmFrameInTime,null);
            }
            if (BlackIn)
            {
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, false, BlackInTime,null);
            }

            isPlaying = true;
            Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.Default;
            director.Play();
            // Each actor's current pause flag is saved before the actor is forced into logic
            // pause.
            for (int i = 0; i < actors.Count; i++)
            {
                TempLogicPause[i] = actors[i].isLogicPause;
                actors[i].isLogicPause = true;
            }

            Module<CutsceneModule>.Instance.PlayCutscene(this);
            GlobalToolsModule.instance.StopActiveBuilder();
            // If the top UI is not already on its main state, every state is popped.
            if (UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.TopMainState)
            {
                UI_Main.Instance.UITopSSM.PopAllStates();
                
            }

            UI_Main.Instance.SetFacilityUIRootState(false);
            UI_Main.Instance.SetFacilityUIRootState(false);
        }

        public void StopCutscene()
        {
            // Stopping the director also raises stopped, which runs OnCutSceneStoped.
            director.Stop();
            Module<CutsceneModule>.Instance.StopCutscene();
        }

        void OnCutSceneStoped(PlayableDirector obj)
        {
            if (ShowFilmFrame)
            {
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, false,
                    FilmFrameOutTime, null);
            }

            if (BlackOut)
            {
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, true,
                    BlackOutTime, null);
            }
            
            isPlaying = false;
            Module<CutsceneModule>.Instance.StopCutscene();
            Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.All;
            Module<CameraModule>.Instance.UnregisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);
            // Restores the pause flags saved by PlayCutScene, matched to actors by index.
            for (int i = 0; i < actors.Count; i++)
            {
                actors[i].isLogicPause= TempLogicPause[i];
            }
            if (SetEndCamera)
            {
                // The rig's rotation and the camera's local offset are reset before the stored
                // rotation state and zoom are applied. The cast below requires MainControl to be a
                // PixelCameraController.
                Module<CameraModule>.Instance.MainControl.Transform.position = EndCameraPos;
                Module<CameraModule>.Instance.MainControl.Transform.rotation = Quaternion.identity;
                Module<CameraModule>.Instance.MainControl.Camera.transform.localPosition = Vector3.zero;
                Module<CameraModule>.Instance.MainControl.SetCameraRotate(EndCameraRotState);
                Module<CameraModule>.Instance.MainControl.Zoom = EndCameraZoon;
                var pixelCamera =(PixelCameraController)Module<CameraModule>.Instance.MainControl;
                pixelCamera.pixelCamera.SetPositionZ();
            }
            Module<CameraModule>.Instance.MainControl.AllowZoom = true;
            Module<CameraModule>.Instance.MainControl.AllowDrag = true;
            Module<CameraModule>.Instance.MainControl.AllowRotate = true;
            // The field of view is set to 30 on every stop, whatever it was before.
            Module<CameraModule>.Instance.MainControl.Camera.fieldOfView = 30;
            UI_Main.Instance.SetFacilityUIRootState(true);
            OnEndOrSkipCutScene?.Invoke();
        }

        /// <summary>
        /// Holds the actor chosen for one character track.
        /// </summary>
        [Serializable]
        public struct StaticActorConfig
        {
            [SpecifiedCharacterSelecter]
            public string actor;
        }
    }
}
