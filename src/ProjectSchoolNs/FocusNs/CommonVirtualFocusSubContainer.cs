/*
 * Wraps a virtual sub-container with two gamepad-only controllers, one that pushes this
 * sub-container onto its focus container and one that pops it. It also keeps a separate empty
 * sub-container pushed while a given panel is open and its context is not flagged
 * empty-or-active-root. Init must run before UpdateSubContainer, because it resolves the focus
 * container from the GameObject's transform, and both rely on that container.
 */
using ProjectSchoolNs.InputNs;
using Sirenix.OdinInspector;
using System;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.FocusNs
{
    [Serializable]
    public class CommonVirtualFocusSubContainer : VirtualFocusSubContainer
    {
        [SerializeField]
        private PushVirtualFocusSubContainerVFC pushVirtualFocusSubContainerVFC;

        [SerializeField]
        [FormerlySerializedAs("popVirtualFocusSubContainerVFEC")]
        private PopVirtualFocusSubContainerVFC popVirtualFocusSubContainerVFC;

        private VirtualFocusSubContainer emptyFocusContainer;

        public PushVirtualFocusSubContainerVFC PushVirtualFocusSubContainerVFC => pushVirtualFocusSubContainerVFC;

        public PopVirtualFocusSubContainerVFC PopVirtualFocusSubContainerVFC => popVirtualFocusSubContainerVFC;

        public void Init(GameObject go)
        {
            var focusContainer = FocusUtil.GetFocusContainer(go.transform);
            // Controllers left null by serialization are created here so that both can be
            // initialised below.
            pushVirtualFocusSubContainerVFC ??= new();
            popVirtualFocusSubContainerVFC ??= new();
            // Only the pop controller is added to this sub-container's context controller list;
            // the push controller is initialised but not added there.
            FocusSubContainerContext.FocusControllers.Add(popVirtualFocusSubContainerVFC);
            base.Init(focusContainer);
            pushVirtualFocusSubContainerVFC.Init(focusContainer, this, InputDeviceMask.Gamepad);
            popVirtualFocusSubContainerVFC.Init(focusContainer, this, InputDeviceMask.Gamepad);
        }

        public void UpdateSubContainer(BaseFocusPanel baseFocusPanel)
        {
            // A null, closed or empty-or-active-root panel removes the empty sub-container if it
            // is pushed. Otherwise the empty sub-container is created lazily and pushed, and
            // IsPushed prevents a second push.
            if (!baseFocusPanel || !baseFocusPanel.IsOpen ||
                baseFocusPanel.FocusContainerContext is { IsEmptyOrActiveRoot: true })
            {
                if (emptyFocusContainer is { IsPushed: true })
                {
                    focusContainer.PopFocusSubContainer(emptyFocusContainer);
                }
            }
            else
            {
                if (emptyFocusContainer == null)
                {
                    emptyFocusContainer = new();
                    emptyFocusContainer.Init(focusContainer);
                }
                if (!emptyFocusContainer.IsPushed)
                {
                    focusContainer.PushFocusSubContainer(emptyFocusContainer);
                }
            }
        }
    }
}
