/*
 * Shows prompts for every enabled action bind the InputManager knows, acting as its own holder. It
 * is active only while the focus device is a gamepad. While it is enabled, bind changes mark it
 * dirty, and Update reloads the binds through SetData(this) once the frame delay has run out.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
    public class KeyDisplayFromAll : KeyDisplayFromActionBinds, IActionBindHolder
    {
        [SerializeField] private int delayFrameCount = 5;

        private bool dirty;
        private int delayFrame;

        protected override void Awake()
        {
            // Visibility follows the device type from the start, not only after the first device
            // change.
            gameObject.SetActive(InputUtil.IsGamepad(FocusManager.Instance.InputDeviceType));

            base.Awake();
        }

        protected override void OnFocusDeviceChanged()
        {
            //这个的刷新方式是手柄一直显示,鼠标键盘隐藏
            gameObject.SetActive(InputUtil.IsGamepad(FocusManager.Instance.InputDeviceType));

            base.OnFocusDeviceChanged();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            //每一次修改都会导致全局更新,因此在激活时监听即可
            InputManager.Instance.OnInputBindChanged += OnInputBindChanged;
            dirty = true;
        }

        private void OnInputBindChanged()
        {
            dirty = true;
            // Each change restarts the countdown, so a burst of changes causes one reload after
            // the last change.
            delayFrame = 0;
        }

        private void OnDisable()
        {
            //禁用后取消监听,激活时重新监听并刷新
            InputManager.Instance.OnInputBindChanged -= OnInputBindChanged;
        }

        private void Update()
        {
            //每修改一次ActionBind就会触发dirty
            //更新的时候延迟五帧
            if (dirty == false)
            {
                return;
            }

            delayFrame++;
            // With delayFrameCount 5 and counting from 0, delayFrame must reach 6, so the reload
            // runs on the sixth Update after dirty is set.
            if (delayFrame <= delayFrameCount)
            {
                return;
            }

            delayFrame = 0;
            //即便dirty已经为false了,也不用担心问题
            dirty = false;
            
            RefreshData();
        }

        private void RefreshData()
        {
            SetData(this);
        }
        
        //这个显示来源于管理器,那么仅需要
        void IActionBindHolder.GetActionBinds(ICollection<ActionBind> actionBinds, InputDeviceMask inputDeviceMask)
        {
            // Only binds whose IsEnabled is true are collected, in the manager's handle order.
            var handles = InputManager.Instance.ActionBindHandles;
            for (var i = 0; i < handles.Count; i++)
            {
                var handle = handles[i];

                if (!handle.ActionBind.IsEnabled)
                {
                    continue;
                }

                actionBinds.Add(handle.ActionBind);
            }
        }
    }
}
