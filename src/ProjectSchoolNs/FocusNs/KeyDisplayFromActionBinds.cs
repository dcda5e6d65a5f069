/*
 * Shows key prompts built from the action binds of an IActionBindHolder. SetData stores the holder
 * and an optional flag, refills actionBinds from the holder and refreshes. OnEnable refills the
 * list and then hands on to the base enable, and focus device changes rerun SetData with the
 * stored holder and flag. OnRefreshDisplay filters each bind and passes it to
 * KeyDisplayElementUtil with the resolved display type.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.FocusNs
{
    public class KeyDisplayFromActionBinds : KeyDisplayBase
    {
        /// <summary>
        /// When false, binds whose description says Hide are skipped early. When true they go on,
        /// but without a custom display type their resolved type is still Hide, so the util adds
        /// nothing for them.
        /// </summary>
        [SerializeField] protected bool ignoreDescriptionHide = true;
        [SerializeField] protected bool useCustomDeviceMask;
        [SerializeField] protected InputDeviceMask showInDeviceMask;
        [SerializeField] protected bool useCustomActionDisplayType;
        [SerializeField] protected DisplayType actionDisplayType;
        [SerializeField] protected int displayStyleIndex;

        /// <summary>
        /// Kept so that device changes and UnsetData can act on the last holder given to SetData.
        /// </summary>
        private IActionBindHolder actionBindHolder;
        private string flag;

        protected List<ActionBind> actionBinds = new();

        protected virtual void Awake()
        {
            // Subscribed for the object's whole lifetime, not only while it is enabled, and
            // removed in OnDestroy.
            FocusManager.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
        }

        protected virtual void OnDestroy()
        {
            FocusManager.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
        }

        protected override void OnEnable()
        {
            if (actionBinds == null)
            {
                actionBinds = new List<ActionBind>();
            }
            else
            {
                actionBinds.Clear();
            }

            if (actionBindHolder.IsNotNull())
            {
                // InputDeviceMask.All fetches every bind; device filtering happens later, in
                // OnRefreshDisplay.
                actionBindHolder.GetActionBinds(actionBinds, InputDeviceMask.All);
            }

            base.OnEnable();
        }

        protected virtual void OnFocusDeviceChanged()
        {
            // Rebuilds from the stored holder and keeps the current flag.
            SetData(actionBindHolder, flag);
        }

        public void SetData(in IActionBindHolder actionBindHolder, in string flag = null)
        {
            this.actionBindHolder = actionBindHolder;
            this.flag = flag;

            if (actionBinds == null)
            {
                actionBinds = new List<ActionBind>();
            }
            else
            {
                actionBinds.Clear();
            }

            if (actionBindHolder.IsNotNull())
            {
                actionBindHolder.GetActionBinds(actionBinds, InputDeviceMask.All);
            }

            RefreshDisplay();
        }

        public void UnsetData(in IActionBindHolder actionBindHolder)
        {
            // Only the holder that is currently set can clear it, so an older holder unsetting
            // does not wipe a newer holder's data.
            if (this.actionBindHolder != actionBindHolder)
            {
                return;
            }

            this.actionBindHolder = null;
            this.flag = null;

            if (actionBinds == null)
            {
                actionBinds = new List<ActionBind>();
            }
            else
            {
                actionBinds.Clear();
            }

            RefreshDisplay();
        }

        protected override void OnRefreshDisplay()
        {
            if (actionBinds.Count <= 0)
            {
                return;
            }

            // The current device type as a mask. With useCustomDeviceMask on, a device outside
            // showInDeviceMask leaves the display empty.
            var inputDeviceMask = FocusManager.Instance.InputDeviceType.ToMask();

            if (useCustomDeviceMask && (inputDeviceMask & showInDeviceMask) == 0)
            {
                return;
            }

            if (useCustomActionDisplayType && actionDisplayType == DisplayType.Hide)
            {
                return;
            }

            var inputBindingMask = FocusManager.Instance.InputBindingMask;

            foreach (var actionBind in actionBinds)
            {
                //可以理解为tag,一般情况不会传入,过滤掉flag不符合的
                if (!string.IsNullOrEmpty(flag))
                {
                    if (flag != actionBind.Flag)
                    {
                        continue;
                    }
                }

                if (actionBind.CanDisplay == false)
                {
                    continue;
                }

                if (!ignoreDescriptionHide && actionBind.ActionDescriptionInfo is { DisplayType: DisplayType.Hide })
                {
                    continue;
                }

                // A custom display type applies to every bind. Otherwise the bind's description
                // decides, and a bind with no description resolves to Hide and adds nothing.
                DisplayType finalDisplayType = useCustomActionDisplayType
                    ? actionDisplayType
                    : actionBind.ActionDescriptionInfo?.DisplayType ?? DisplayType.Hide;

                KeyDisplayElementUtil.AddKeyDisplayElementFromAB(actionBind,
                    inputBindingMask,
                    inputDeviceMask,
                    finalDisplayType,
                    keyDisplayElements,
                    displayStyleIndex);
            }
        }
    }
}
