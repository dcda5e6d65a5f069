/*
 * Tracks the registered camera controls, decides which one is active, and keeps per-frame camera
 * data and saved camera state in step. Registering a control applies the current antialiasing
 * setting to its URP camera data and makes it the current control, ending the previous one and
 * starting the new one. If it is a main control, it also becomes the main control. OnUpdate turns
 * the current camera's facing into a flattened grid-space direction, a four-way axis and a global
 * shader vector. Save and load keep position, rotation and zoom per main-control Id, and the
 * antialiasing handler is subscribed in OnStart and removed in OnStop.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.SettingNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ProjectSchoolNs.CameraNs
{
    public class CameraModule : Module<CameraModule>, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// A set, so registering the same control twice does nothing: RegisterControl returns early
        /// when Add fails, with no lifecycle calls.
        /// </summary>
        private HashSet<ICameraControl> cameraControls = new HashSet<ICameraControl>();

        /// <summary>
        /// The most recently registered main control. When it is unregistered, another registered
        /// main control is picked, or null if none remains.
        /// </summary>
        public IMainCameraControl MainControl { get; private set; }
        public ICameraControl CurrentControl { get; private set; }

        private static readonly int cameraPlaneDirProperty = Shader.PropertyToID("CameraPlaneDir");
        
        private Vector3 cameraDir;
        private Zennerix.FourDirAxis dirAxis;

        public Vector3 CameraDir => cameraDir;
        public Zennerix.FourDirAxis DirAxis => dirAxis;

        protected override void OnStart()
        {
            base.OnStart();

            GameSettingManager.Instance.GameSettings.GraphicSettings.Antialiasing.OnModifyValueChanged += OnModifyAntialiasing;
        }

        protected override void OnStop()
        {
            GameSettingManager.Instance.GameSettings.GraphicSettings.Antialiasing.OnModifyValueChanged -= OnModifyAntialiasing;
            base.OnStop();
        }

        /// <summary>
        /// Ignores the passed mode; InitCameraSetting re-reads ModifyValue and applies it to every
        /// registered control.
        /// </summary>
        private void OnModifyAntialiasing(AntialiasingMode antialiasing)
        {
            foreach (var cameraControl in cameraControls)
            {
                InitCameraSetting(cameraControl);
            }
        }

        void InitCameraSetting(ICameraControl cameraControl)
        {
            if (ObjectUtility.IsNull(cameraControl))
            {
                return;
            }
            // Reading Camera can throw, for example on a CinemachineCameraControl whose Init has
            // not run. The exception is logged and that control keeps its old antialiasing.
            Camera camera;
            try {
                camera = cameraControl.Camera;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            
            var cameraData = camera.GetUniversalAdditionalCameraData();
            if (cameraData == null)
            {
                return;
            }
            AntialiasingMode antialiasing = GameSettingManager.Instance.GameSettings.GraphicSettings.Antialiasing.ModifyValue;
            cameraData.antialiasing = antialiasing;
        }
        
        public void RegisterControl(ICameraControl cameraControl)
        {
            if (cameraControl == null)
            {
                return;
            }
            if (!cameraControls.Add(cameraControl))
            {
                return;
            }
            InitCameraSetting(cameraControl);
            if (cameraControl is IMainCameraControl mainCameraControl)
            {
                this.MainControl = mainCameraControl;
            }
            
            // The newcomer always becomes current, even when it is not a main control. The old
            // current control gets OnEnd before the new one gets OnStart.
            if (CurrentControl != null)
            {
                CurrentControl.OnEnd();
            }
            this.CurrentControl = cameraControl;
            cameraControl.OnStart();
        }

        public void UnregisterControl(ICameraControl cameraControl)
        {
            if (cameraControl == null)
            {
                return;
            }
            if (!cameraControls.Remove(cameraControl))
            {
                return;
            }
            
            cameraControl.OnEnd();
            bool isMainCameraControl = cameraControl is IMainCameraControl;
            if (isMainCameraControl)
            {
                MainControl = null;
            }
            // Current is cleared and re-picked as whichever remaining control the set enumerates
            // last, so it can move away from a current control that is still registered. The main
            // control is re-picked the same way only when the removed control was a main control.
            var oldCurrentControl = CurrentControl;
            CurrentControl = null;
            foreach (var _cameraControl in cameraControls)
            {
                if (isMainCameraControl && _cameraControl is IMainCameraControl newMainCameraControl)
                {
                    MainControl = newMainCameraControl;
                }
                CurrentControl = _cameraControl;
            }
            // Lifecycle calls run only when the pick changed. With an empty set both properties
            // end up null, and only the old current control, if any, is ended.
            if (oldCurrentControl != CurrentControl) {
                if (oldCurrentControl != null) {
                    oldCurrentControl.OnEnd();
                }
                if (CurrentControl != null)
                {
                    CurrentControl.OnStart();
                }
            }
        }
        
        /// <summary>
        /// Needs a registered main control, because MainControl is dereferenced without a check.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return MainControl.Camera.ScreenPointToRay(pos);
        }

        [Serializable]
        [ArchiveDataIdentity("CameraData")]
        class CameraModuleArchiveData : ArchiveData
        {
            public CameraItem_PO[] CameraItems = new CameraItem_PO[0];
        }
        
        [Serializable]
        public struct CameraItem_PO
        {
            public long Id;
            public Vector3 Pos;
            public Vector2Int Rot;
            public int Zoom;
        }
        
        [Serializable]
        public class SetCameraStateEvent : GameEvent
        {
            /// <summary>
            /// Defaults to 10. Invoke updates only the first registered main control whose Id
            /// equals this value and does nothing if none matches.
            /// </summary>
            public int CameraId = 10;
            public Vector3 Pos;
            public Vector2Int Rot;
            public int Zoom;
            public override void Invoke() {
                foreach (var cameraControl in Module<CameraModule>.Instance.cameraControls) {
                    if (cameraControl is IMainCameraControl mainCameraControl && mainCameraControl.Id == this.CameraId) {
                        mainCameraControl.Transform.position = Pos;
                        mainCameraControl.Rot = Rot;
                        mainCameraControl.Zoom = Zoom;
                        break;
                    }
                }
            }
        }

        public void OnUpdate(float dt)
        {
            if (CurrentControl == null || CurrentControl.Camera == null)
            {
                return;
            }
            // Maps the camera's world forward into grid space, drops the vertical part and
            // normalizes. A camera looking straight down yields a zero vector, which
            // Vector3.Normalize returns unchanged as zero.
            cameraDir = TiledMapTransfrom.worldToGrid.MultiplyVector(CurrentControl.Camera.transform.forward);
            cameraDir.y = 0;
            cameraDir = Vector3.Normalize(cameraDir);

            // With Vector3.forward as the first operand, the dot product equals cameraDir.z and
            // the cross product's y equals cameraDir.x. For example, (0.6, 0, 0.8) compares 0.8
            // against 0.6 and gives PositiveZ, and (-0.8, 0, 0.6) compares 0.6 against -0.8 and
            // gives NegativeX. Ties, including the zero vector, go to the X branch, and zero gives
            // NegativeX.
            float vecDotZ = Vector3.Dot(Vector3.forward, cameraDir);
            float vecCrossX = Vector3.Cross(Vector3.forward, cameraDir).y;

            // 判断向量大致偏移方向
            if (Mathf.Abs(vecDotZ) > Mathf.Abs(vecCrossX)) {
                if (vecDotZ > 0) { dirAxis = Zennerix.FourDirAxis.PositiveZ; }
                else             { dirAxis = Zennerix.FourDirAxis.NegativeZ; }
            } else {
                if (vecCrossX > 0) { dirAxis = Zennerix.FourDirAxis.PositiveX; }
                else               { dirAxis = Zennerix.FourDirAxis.NegativeX; }
            }
            
            Shader.SetGlobalVector(cameraPlaneDirProperty, cameraDir);
        }
        
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive) return;
            var archiveData = archiveContext.GetData<CameraModuleArchiveData>();
            if (archiveData.IsEmpty) return;
            // Indexes main controls by Id, and when two share an Id the later-enumerated one wins.
            // Saved items whose Id matches no registered main control are skipped, so controls
            // must be registered before the load to receive their state.
            var dict = CollectionPool.GetCollection<Dictionary<long, IMainCameraControl>>();
            foreach (var cameraControl in cameraControls)
            {
                if (cameraControl is IMainCameraControl mainCameraControl)
                {
                    dict[mainCameraControl.Id] = mainCameraControl;
                }
            }

            for (int i = 0; i < archiveData.CameraItems.Length; i++)
            {
                CameraItem_PO cameraItem_PO = archiveData.CameraItems[i];
                if (dict.TryGetValue(cameraItem_PO.Id, out var cameraControl))
                {
                    cameraControl.Transform.position = cameraItem_PO.Pos;
                    cameraControl.Rot = cameraItem_PO.Rot;
                    cameraControl.Zoom = cameraItem_PO.Zoom;
                }
            }

            CollectionPool.Recycle(dict);
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<CameraModuleArchiveData>();
            var dict = CollectionPool.GetCollection<Dictionary<long, IMainCameraControl>>();
            foreach (var cameraControl in cameraControls)
            {
                if (cameraControl is IMainCameraControl mainCameraControl)
                {
                    dict[mainCameraControl.Id] = mainCameraControl;
                }
            }
            // Sized from the de-duplicated dictionary, so there is one item per distinct
            // main-control Id and non-main controls are never saved.
            archiveData.CameraItems = new CameraItem_PO[dict.Count];
            var i = 0;
            foreach (var (id, cc) in dict)
            {
                var w = new CameraItem_PO();
                w.Id = id;
                w.Pos = cc.Transform.position;
                w.Rot = cc.Rot;
                w.Zoom = cc.Zoom;
                archiveData.CameraItems[i] = w;
                i++;
            }
            
            CollectionPool.Recycle(dict);
        }
    }
}
