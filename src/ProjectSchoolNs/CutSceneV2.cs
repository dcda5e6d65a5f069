/*
 * A timeline cutscene built on the event circle. Awake resolves actors from StaticBinding, finds a
 * place, and plays at once when PlayOnAwake is set. Play pauses the simulation, hands the camera
 * to the cutscene control, hides the main UI and blocks map selection. Stop undoes these steps,
 * can move the camera to an end pose, starts the fade-out, and then OnFinishStop re-enables the
 * controls and raises OnEndOrSkipCutScene. invisibleCharacters is static, so characters hidden by
 * one instance are shown again by the next Play or by any Stop.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace ProjectSchoolNs
{
    public class CutSceneV2 : EventCircle.EventCircleInstanceV2, I_CutsceneElement
    {
        #region 字段&属性
        public bool PlayOnAwake;
        /// <summary>
        /// Maps each actor key to the binding that supplies its characters. SetupEC copies each key
        /// into its binding's actorName.
        /// </summary>
        public Dictionary<string, CharacterBindingData> StaticBinding;

        public bool ShowFilmFrame;
        public bool BlackIn;
        public bool BlackOut;
        public float FilmFrameInTime = 3;
        public float FilmFrameOutTime = 3;
        public float BlackInTime = 2;
        public float BlackOutTime = 2;
        public bool SetEndCamera;
        public Vector3 EndCameraPos;
        public Vector2Int EndCameraRotState;
        public int EndCameraZoon;
        public bool IsOrthographic = true;

        public bool CanSkip;
        /// <summary>
        /// Exposed through I_CutsceneElement together with CanSkip, so the cutscene module can read
        /// them without a cast.
        /// </summary>
        public float SkipPressTime;

        public bool globalView = true;

        [HideInInspector]
        public Action OnEndOrSkipCutScene;

        public event Action OnUpdate;

        /// <summary>
        /// Set to true only while SkipCutScene fast-forwards the director and calls Stop, and
        /// cleared afterwards.
        /// </summary>
        [NonSerialized]
        public bool isSkipping;
        /// <summary>
        /// 黑名单
        /// 其中的角色不会被任意key所接受
        /// </summary>
        private readonly HashSet<CharacterEntity> blackList = new HashSet<CharacterEntity>();

        /// <summary>
        /// Shared by every instance. It records the characters that Play hid for fake actors, so
        /// they can be made visible again later.
        /// </summary>
        private static readonly HashSet<CharacterEntity> invisibleCharacters = new HashSet<CharacterEntity>();

        /// <summary>
        /// When any handler is attached, SkipCutScene calls it instead of fast-forwarding and
        /// stopping.
        /// </summary>
        public event Action SkipReplace;

        bool I_CutsceneElement.CanSkip => CanSkip;
        float I_CutsceneElement.SkipPressTime => SkipPressTime;
        bool I_CutsceneElement.IsPlaying => state == EventCircle.EventCircleState.playing;
        #endregion

        #region 生命周期

        bool isAwake = false;
        bool isStart = false;

        void I_CutsceneElement.SkipCutScene()
        {
            SkipCutScene();
        }

        public override void Awake()
        {
            // InitMatch sets this flag as well, so after InitMatch the Unity Awake call does not
            // run SetupEC, Start or auto-play.
            if (isAwake) return;
            isAwake = true;
            // AutoPlay is forced off before base.Awake. PlayOnAwake below decides whether playback
            // starts.
            AutoPlay = false;
            base.Awake();

            SetupEC();
            // Start is called right after binding setup. Unity's own Start call later goes through
            // the same override.
            Start();

            if (PlayOnAwake)
            {
                Play();
            }
        }

        /// <summary>
        /// 初始化角色匹配，用于获取指定角色场景，且不执行播放逻辑
        /// </summary>
        public void InitMatch()
        {
            // Only base.Awake runs here; there is no binding setup, Start or playback. Setting
            // isAwake afterwards stops the later Unity Awake from doing those steps.
            base.Awake();
            isAwake = true;
            this.gameObject.SetActive(true);
        }

        public override void Start()
        {
            if (isStart) return;

            base.Start();
        }

        /// <summary>
        /// 根据绑定数据填充角色数据
        /// </summary>
        private void SetupEC()
        {
            // The blacklist is cleared on each setup, so characters claimed by a previous run can
            // be matched again.
            blackList.Clear();

            Dictionary<string, List<CharacterEntity>> characters = new Dictionary<string, List<CharacterEntity>>();//用于指定EC开始时绑定的角色
            List<CharacterBindingData> commonData = new List<CharacterBindingData>();

            //--------------------------------
            // Build Data
            PlaceFinderTools.Place place;
            foreach (var item in StaticBinding)
            {
                // The dictionary key becomes actorName, which is used below to group the results.
                item.Value.actorName = item.Key;
                commonData.Add(item.Value);
            }

            //按优先级排序，高优先级的先被匹配
            commonData.Sort((a, b) => b.priority.CompareTo(a.priority));

            // The list is sorted highest priority first, and every GetData call adds to the same
            // blackList. A character that fits two bindings therefore goes to the higher one: with
            // priorities 5 and 1 both wanting the same student, the 5 gets it. List.Sort is not
            // stable, so equal priorities come in no guaranteed order.
            foreach (var item in commonData)
            {
                if (!characters.ContainsKey(item.actorName))
                {
                    characters.Add(item.actorName, item.GetData(blackList));
                }
                else
                {
                    characters[item.actorName].AddRange(item.GetData(blackList));
                }
            }

            //-------------------------
            //Find Place
            place = new PlaceFinderTools.Place();
            // The default place is a 1×1×1 grid cell at this object's position. It is used
            // unchanged when no findPlaceConfig is set.
            place.bounds.position = TiledMapTransfrom.WorldPosToGridPosToVector3Int(this.transform.position);
            place.bounds.size = new Vector3Int(1, 1, 1);
            if (findPlaceConfig != null)
            {
                if (findPlaceConfig is PlaceFinderTools.FindPlaceByMapData mapData)
                {
                    // Map-data searches are made to require ground before the search runs.
                    mapData.requireGround = true;
                }
                place = findPlaceConfig.Find(TiledMapTransfrom.WorldPosToGridPosToVector3Int(this.transform.position));
                if (place != null)
                {
                    this.place = place;
                    this.SetupEventCirclePlace();

                    // A found place is stored and set up, and the circle moves to recruiting
                    // before the actors are updated.
                    state = EventCircle.EventCircleState.recruiting;
                    UpdateActor();
                }
                else
                {
                    // In this case place is null, and it is passed to SetData as null below.
                    Failed("noPlace");
                }
            }


            //-----------------------
            //SetData and Start
            SetData(place, characters);
        }

        public override void Play()
        {
            // Calling Play again while already playing is ignored.
            if (state == EventCircle.EventCircleState.playing)
            {
                return;
            }

            // The simulation pause set here is lifted in OnFinishStop.
            Module<TimeModule>.Instance.SetSimulationPause(true);

            Module<UIBalloonSystem>.Instance.RecycleAllBalloon();

            // Player camera input is turned off and the cutscene control is registered. Stop
            // unregisters it, and OnFinishStop restores the input.
            SetCamera();

            if (ShowFilmFrame)
            {
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, true, FilmFrameInTime);
            }

            if (BlackIn)
            {
                BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, false, BlackInTime);
            }
            Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.Default;

            if (globalView)
            {
                Module<MapModule>.Instance.FloorViewSubModule.SetMapViewMode(MapViewMode.GlobalView);
            }

            Module<CutsceneModule>.Instance.PlayCutscene(this);

            // All three map-selection switches are off for the whole cutscene; OnFinishStop turns
            // them back on.
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = false;
            Module<MapModule>.Instance.MapSelecterSubModule.CanDrag = false;

            GlobalToolsModule.instance.StopActiveBuilder();

            if (Module<EnvironmentModule>.Instance.environmentRoot.AuraVolumeGroup)
            {
                Module<EnvironmentModule>.Instance.environmentRoot.AuraVolumeGroup.gameObject.SetActive(false);
            }

            base.Play();

            GlobalToolsModule.instance.StopActiveBuilder();

            // 剧情对话时关闭顶层UI, 防止选择. 
            if (UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.TopMainState)
            {
                UI_Main.Instance.UITopSSM.PopAllStates();
            }

            // Zoom is reset to 1 while the cutscene plays. At the end, zoom is set only when
            // SetEndCamera is true.
            Module<CameraModule>.Instance.MainControl.Zoom = 1;

            // The UI locker and the "CutScene" priority reason registered here are released in
            // OnFinishStop.
            UI_Main.Instance.RegisterAllUILocker(this);
            UI_Main.Instance.SetFacilityUIRootState(false);
            UI_Main.Instance.HideAllMainPanel();
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
            UI_Main.Instance.SceneUIRoot.gameObject.SetActive(false);

            UIManager.Instance.RegisterPriorityReason("CutScene", 500);

            // Characters still hidden by an earlier cutscene are shown again first, because the
            // static set may still hold them.
            foreach (var item in invisibleCharacters)
            {
                item.SetVisable(true);
            }
            invisibleCharacters.Clear();

            //开启了fake角色的情况下，隐藏所有工作中的学生
            if (useFakeActor)
            {
                // Only characters that are visible now are hidden and recorded. Characters that
                // were already hidden are left alone, so they stay hidden after restoration.
                foreach (var item in Module<CharacterModule>.Instance.characterList)
                {
                    if (item.IsVisible)
                    {
                        invisibleCharacters.Add(item);
                        item.SetVisable(false);
                    }
                }

                if (Actors != null)
                {
                    foreach (var item in Actors)
                    {
                        foreach (var actor in item.agentList)
                        {
                            // Every agent of every actor is switched to a fake target.
                            actor.SetFakeTarget = true;
                        }
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();
            OnUpdate?.Invoke();
        }

        public void SkipCutScene()
        {
            if (SkipReplace != null)
            {
                SkipReplace();
                return;
            }
            var total = director.duration;
            var cur = director.time;
            var dif = total - cur;
            isSkipping = true;
            // Fast-forwards by evaluating the director 30 times per second of remaining time. For
            // example, with 2.5 s left this gives 75 evaluations at cur, cur+1/30, … cur+74/30.
            for (var i = 0; i < dif * 30; i++)
            {
                director.time = cur + i / 30f;
                director.Evaluate();
            }
            // Stop runs while isSkipping is still true.
            Stop();
            isSkipping = false;
        }

        private void SetCamera()
        {
            Module<CameraModule>.Instance.MainControl.AllowZoom = false;
            Module<CameraModule>.Instance.MainControl.AllowDrag = false;
            Module<CameraModule>.Instance.MainControl.AllowRotate = false;

            // The cutscene control is initialised from the main control before it is registered
            // with the camera module.
            Module<CutsceneModule>.Instance.CutsceneCameraControl.Init(Module<CameraModule>.Instance.MainControl);


            Module<CutsceneModule>.Instance.CutsceneCameraControl.SetOrthographic(IsOrthographic);

            Module<CameraModule>.Instance.RegisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);
        }

        #endregion
        public override void Stop()
        {
            base.Stop();
            // If the cutscene module no longer exists, everything after base.Stop is skipped,
            // including the camera, visibility and UI restoration.
            if(Module<CutsceneModule>.Instance == null) return;
            Module<CutsceneModule>.Instance.StopCutscene();

            if (globalView)
            {
                Module<MapModule>.Instance.FloorViewSubModule.SetMapViewMode(MapViewMode.PerFloor);
            }

            // Restores the characters that Play hid for fake actors.
            foreach (var item in invisibleCharacters)
            {
                item.SetVisable(true);
            }
            invisibleCharacters.Clear();
            Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.All;

            Module<CameraModule>.Instance.UnregisterControl(Module<CutsceneModule>.Instance.CutsceneCameraControl);

            // Camera rig is placed at EndCameraPos with no rotation and the camera zeroed inside it
            // before rotation state and zoom are applied.
            if (SetEndCamera)
            {
                Module<CameraModule>.Instance.MainControl.Transform.position = EndCameraPos;
                Module<CameraModule>.Instance.MainControl.Transform.rotation = Quaternion.identity;
                Module<CameraModule>.Instance.MainControl.Camera.transform.localPosition = Vector3.zero;

                Module<CameraModule>.Instance.MainControl.SetCameraRotate(EndCameraRotState);
                Module<CameraModule>.Instance.MainControl.Zoom = EndCameraZoon;
                ((PixelCameraController)Module<CameraModule>.Instance.MainControl).pixelCamera.SetPositionZ();
            }

            // TryStop only starts the fade-outs with their durations. OnFinishStop then runs in
            // the same call and does not wait for them.
            TryStop();
        }

        private void TryStop()
        {
            if (ShowFilmFrame)
            {
                if (BackGroundManager.Instance != null)
                {
                    BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.FilmBorder, false, FilmFrameOutTime);
                }
            }

            if (BlackOut)
            {
                if (BackGroundManager.Instance != null)
                {
                    BackGroundManager.Instance.ModifyBackground(BackGroundManager.BackGroundType.BlackScreen, true, BlackOutTime);
                }
            }

            OnFinishStop();
        }

        public void OnFinishStop()
        {
            // Returns early when the camera module or its main control is missing. This also skips
            // the UI restore, unpausing and the end callback.
            if (Module<CameraModule>.Instance?.MainControl == null) return;
            Module<CameraModule>.Instance.MainControl.AllowZoom = true;
            Module<CameraModule>.Instance.MainControl.AllowDrag = true;
            Module<CameraModule>.Instance.MainControl.AllowRotate = true;
            // Field of view is set to 30 whatever its value was before the cutscene.
            Module<CameraModule>.Instance.MainControl.Camera.fieldOfView = 30f;

            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
            Module<MapModule>.Instance.MapSelecterSubModule.CanOver = true;
            Module<MapModule>.Instance.MapSelecterSubModule.CanDrag = true;

            if (Module<EnvironmentModule>.Instance.environmentRoot.AuraVolumeGroup)
            {
                Module<EnvironmentModule>.Instance.environmentRoot.AuraVolumeGroup.gameObject.SetActive(true);
            }

            UI_Main.Instance.SetFacilityUIRootState(true);
            UI_Main.Instance.UnregisterAllUILocker(this);
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
            UI_Main.Instance.SceneUIRoot.gameObject.SetActive(true);

            Module<TimeModule>.Instance.SetSimulationPause(false);

            UIManager.Instance.UnregisterPriorityReason("CutScene");
            // Raised last, after controls, UI and simulation have been restored.
            OnEndOrSkipCutScene?.Invoke();
        }

        public void Pause()
        {
            // Stops only the director; none of this class's Stop restoration runs.
            this.director.Stop();
        }
    }
}
