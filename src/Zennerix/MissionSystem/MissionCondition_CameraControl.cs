/*
 * Turns one camera action into a mission condition. For move, zoom and rotate, it adds up unscaled
 * frame time across camera events until needTime seconds are reached. For the two floor types, a
 * single floor event completes it. OnStart subscribes to the one source picked by type and OnEnd
 * removes that same source, so type must stay the same between the two calls. Progress is counted
 * in hundredths of a second, so the integer CurrentValue and TargetValue pair can show
 * part-seconds. The mission text uses controller key icons when FocusManager is in focus mode, and
 * mouse or keyboard wording otherwise.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using Unity.Mathematics;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidthAttribute(500)]
    public class MissionCondition_CameraControl : ConditionNode, IEventListener
    {
        /// <summary>
        /// The chosen member decides both the mission text and which event OnStart subscribes to.
        /// </summary>
        public enum cameraControlType
        {
            move,
            zoom,
            rotate,
            upFloor,
            toFloor1
        }

        public cameraControlType type;
        /// <summary>
        /// Seconds of camera activity needed. The floor types also get their TargetValue from this,
        /// but they jump straight to that target.
        /// </summary>
        public float needTime = 3;
        /// <summary>
        /// Total of unscaled delta times added in OnCameraEvent. OnCheckCondition compares it with
        /// needTime.
        /// </summary>
        public float progress;

        [PostI18nText]
        protected override string OnGetMissionText()
        {
            // In focus mode the text shows controller key icons. Otherwise it shows mouse wording,
            // with keyboard bindings filled in by TextUtility.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
                switch (type)
                {
                    case cameraControlType.move:
                        return Framework.I18nMgr.GetFormartText("使用{0}，移动视角", "使用{0}，移动视角", TextUtility.TextProcess("[KeyIcon:LeftStick]"));
                    case cameraControlType.zoom:
                        return Framework.I18nMgr.GetFormartText("使用{0}、{1}，缩放视角", "使用{0}、{1}，缩放视角",
                            TextUtility.TextProcess("[KeyIcon:LeftTrigger]"), TextUtility.TextProcess("[KeyIcon:RightTrigger]"));
                    case cameraControlType.rotate:
                        return Framework.I18nMgr.GetFormartText("使用{0}旋转视角", "使用{0}旋转视角", TextUtility.TextProcess("[KeyIcon:RightStick]"));
                    case cameraControlType.upFloor:
                        return Framework.I18nMgr.GetFormartText("{0}切换上层", "{0}切换上层", TextUtility.TextProcess("[KeyIcon:DPad_Up]"));
                    case cameraControlType.toFloor1:
                        return Framework.I18nMgr.GetFormartText("{0}回到一层", "{0}回到一层", TextUtility.TextProcess("[KeyIcon:DPad_Down]"));
                }
            else
                switch (type)
                {
                    case cameraControlType.move:
                        return Framework.I18nMgr.GetText("鼠标右键，移动视角");
                    case cameraControlType.zoom:
                        return Framework.I18nMgr.GetText("鼠标滚轮，缩放视角");
                    case cameraControlType.rotate:
                        return Framework.I18nMgr.GetFormartText("鼠标中键（键盘{0}/{1}）旋转视角", "鼠标中键（键盘{0}/{1}）旋转视角",
                            TextUtility.TextProcess("[Input:Display,1501]"), TextUtility.TextProcess("[Input:Display,1502]"));
                    case cameraControlType.upFloor:
                        return Framework.I18nMgr.GetFormartText("键盘{0} 切换上层", "键盘{0} 切换上层",
                            TextUtility.TextProcess("[Input:Display,1503]"));
                    case cameraControlType.toFloor1:
                        return Framework.I18nMgr.GetFormartText("键盘{0} 回到一层", "键盘{0} 回到一层",
                            TextUtility.TextProcess("[Input:Display,1504]"));
                }

            // Reached only when type holds a value outside the five declared members.
            return "";
        }

        protected override void OnStart()
        {
            KeepUpdate = true;
            UseProgress = true;
            base.OnStart();
            // The cast truncates. For example, needTime 3 gives TargetValue 300, and 2.555 would
            // give 255, on the same hundredths scale as CurrentValue in OnCameraEvent.
            TargetValue = (int) (needTime * 100);
            switch (type)
            {
                case cameraControlType.move:
                    EventHelper.Register<CameraLogicEvent, CameraMoveEA>(this, CameraLogicEvent.OnCameraMove,
                        OnCameraEvent);
                    break;
                case cameraControlType.zoom:
                    EventHelper.Register<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged,
                        OnCameraEvent);
                    break;
                case cameraControlType.rotate:
                    EventHelper.Register<CameraLogicEvent, CameraRotateEA>(this, CameraLogicEvent.OnCameraRotate,
                        OnCameraEvent);
                    break;
                case cameraControlType.upFloor:
                    // The first OnUpFloor notification completes the condition; OnEnd detaches
                    // Complete again.
                    Module<MapModule>.Instance.FloorViewSubModule.OnUpFloor += Complete;
                    break;
                case cameraControlType.toFloor1:
                    // If the view is already on floor 0, the condition completes at once and no
                    // floor handler is attached.
                    if (Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor == 0)
                        Complete();
                    else
                        Module<MapModule>.Instance.FloorViewSubModule.OnCurrentFloorChangeDelegate += OnFloorChange;
                    break;
            }

            // One check right after subscribing, so a state that is already met is seen without
            // waiting for an event.
            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            switch (type)
            {
                case cameraControlType.move:
                    EventHelper.Unregister<CameraLogicEvent, CameraMoveEA>(this, CameraLogicEvent.OnCameraMove,
                        OnCameraEvent);
                    break;
                case cameraControlType.zoom:
                    EventHelper.Unregister<CameraLogicEvent, CameraZoomChangedEA>(this, CameraLogicEvent.OnCameraZoomChanged,
                        OnCameraEvent);
                    break;
                case cameraControlType.rotate:
                    EventHelper.Unregister<CameraLogicEvent, CameraRotateEA>(this, CameraLogicEvent.OnCameraRotate,
                        OnCameraEvent);
                    break;
                case cameraControlType.upFloor:
                    Module<MapModule>.Instance.FloorViewSubModule.OnUpFloor -= Complete;
                    break;
                case cameraControlType.toFloor1:
                    Module<MapModule>.Instance.FloorViewSubModule.OnCurrentFloorChangeDelegate -= OnFloorChange;
                    break;
            }
        }

        private void Complete()
        {
            // Sets CurrentValue straight to TargetValue, filling the progress in one step.
            CurrentValue = TargetValue;
            CheckIsCompleted();
        }

        private void OnFloorChange(int currentfloor)
        {
            // Only a change to floor 0 counts. Moves between other floors are ignored.
            if (currentfloor != 0)
                return;
            CurrentValue = TargetValue;
            CheckIsCompleted();
        }

        private void OnCameraEvent(CameraEA args)
        {
            // Adds the current frame's unscaled delta once per event received, so game time
            // scaling does not slow the count. For example, two events of 0.02 s move progress
            // from 0 to 0.04 and CurrentValue to 4.
            progress += Time.unscaledDeltaTime;
            CurrentValue = (int) (progress * 100);
            CheckIsCompleted();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            // Once the accumulated time reaches needTime, every later check calls
            // IncrementAndCheck.
            if (progress >= needTime)
                IncrementAndCheck();
        }
    }
}
