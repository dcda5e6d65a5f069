/*
 * Keeps a list of open cutscene balloons and advances them on input. Each input acts only on the
 * first live balloon in the list. An unfinished balloon is completed immediately, and a finished
 * one is removed and hidden. Mouse left clicks are read in Update while the gamepad is not
 * enabled, and the ClickVFC confirm event reaches the same step through CloseTopBalloon.
 * Registering, closing, removing a balloon or a focus-device change marks the controller state
 * dirty. The next Update then sets up the ClickVFC while balloons remain and shuts it down when
 * none do.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    //cutscene 气泡处理
    public class CutsceneBalloonHandler : MonoBehaviour
    {
        private bool controllerStateDirty = false;  //气泡在之前的设计中都是直接注册后就绑定ActionBind，现在修改为一次更新
        private ClickVFC clickVFC;
        /// <summary>
        /// Registration order decides which balloon reacts first; RegisterBalloon keeps each
        /// balloon in the list only once.
        /// </summary>
        private List<BalloonBaseComponent> balloons = new List<BalloonBaseComponent>();

        private void Awake()
        {
            clickVFC = new ClickVFC();
            // The controller listens on all devices but takes input only after Setup is called
            // from UpdateControllerState.
            clickVFC.Init(gameObject, InputDeviceMask.All);
            clickVFC.OnConfirm += OnConfirm;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled handler gets no focus-device callbacks.
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
        }

        private void OnDisable()
        {
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
        }

        void OnFocusDeviceChanged()
        {
            controllerStateDirty = true;
        }

        public void RegisterBalloon(BalloonBaseComponent cutSceneBalloon)
        {
            // Set before the null check, so even a null argument makes the next Update re-evaluate
            // the controller.
            controllerStateDirty = true;

            if (cutSceneBalloon == null) return;

            bool has = false;
            for (int i = 0; i < balloons.Count; i++)
            {
                // Destroyed entries are purged during the duplicate scan; the index step-back
                // keeps the next entry from being skipped.
                if (!balloons[i])
                {
                    balloons.RemoveAt(i);
                    i--;
                }
                else if (balloons[i] == cutSceneBalloon)
                {
                    has = true;
                }
            }

            if (has) return;

            balloons.Add(cutSceneBalloon);
        }

        void UpdateControllerState()
        {
            //控制焦点处理
            if (balloons.Count > 0)
            {
                clickVFC.Setup();
            }
            else
            {
                clickVFC.Shutdown();
            }
        }

        public void CloseBalloon(BalloonBaseComponent cutSceneBalloon)
        {
            controllerStateDirty = true;

            if (cutSceneBalloon == null) return;
            bool hasClose = false;
            for (int i = 0; i < balloons.Count; i++)
            {
                // Unity's equality treats destroyed balloons as null, so dead entries are removed
                // along with the target; hasClose is also set by such a removal.
                if (balloons[i] == null || balloons[i] == cutSceneBalloon)
                {
                    balloons.RemoveAt(i);
                    i--;
                    hasClose = true;
                }
            }

            if (hasClose)
            {
                cutSceneBalloon.Hide();
            }
        }

        /// <summary>
        /// First press on an unfinished balloon completes it, the next press removes and hides it,
        /// and only the first live balloon is touched each time.
        /// </summary>
        void CloseTopBalloon()
        {
            if (balloons.Count <= 0) return;

            for (int i = 0; i < balloons.Count; i++)
            {
                var balloon = balloons[i];
                if (balloon == null) //清除已经报废的气泡
                {
                    balloons.RemoveAt(i);
                    i--;
                    continue;
                }

                if (balloon.IsCompleted)
                {
                    balloons.RemoveAt(i);
                    balloon.Hide();

                    controllerStateDirty = true;

                    break;
                }
                else
                {
                    balloon.CompleteImmediate();
                    break;
                }
            }
        }

        void Update()
        {
            //更新焦点可能
            if (controllerStateDirty)
            {
                // Cleared before applying, so every change since the previous frame is handled by
                // one controller update.
                controllerStateDirty = false;
                UpdateControllerState();
            }

            if (!Module<InputModule>.Instance.LeftButtonDown) return;
            // While the gamepad is enabled, clicks are left to the ClickVFC confirm path.
            if (Singleton<FocusManager>.Instance.IsEnableGamePad) return;

            for (int i = 0; i < balloons.Count; i++)
            {
                var balloon = balloons[i];
                // Besides destroyed objects, balloons flagged isDestory are also dropped here.
                if (!balloon||balloon.isDestory) //清除已经报废的气泡
                {
                    balloons.RemoveAt(i);
                    i--;
                    continue;
                }

                if (balloon.IsCompleted)
                {
                    balloons.RemoveAt(i);
                    balloon.Hide();

                    controllerStateDirty = true;

                    break;
                }
                else
                {
                    balloon.CompleteImmediate();
                    break;
                }
            }
        }

        void OnConfirm()
        {
            CloseTopBalloon();
        }
    }
} //end of namespace
