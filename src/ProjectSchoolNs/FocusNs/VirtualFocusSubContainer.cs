/*
 * A sub-container that is a plain object, attached to a focus container through Init, with its own
 * context created on first access. It registers focus controllers through the FocusManager
 * singleton only when an instance exists. It tracks whether it is pushed, and it forwards
 * activation and deactivation first to overridable hooks and then to public events.
 */
using FrameworkNs;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [Serializable]
    public class VirtualFocusSubContainer : IFocusSubContainer
    {
        protected IFocusContainer focusContainer;

        protected FocusSubContainerContext focusSubContainerContext;

        protected bool isPushed;

        /// <summary>
        /// Root and Parent both return the owning container, so this sub-container sits directly
        /// under it.
        /// </summary>
        public IFocusContainer Root => focusContainer;

        public IFocusSubContainer Parent => focusContainer;

        public bool IsPushed => isPushed;

        public FocusSubContainerContext FocusSubContainerContext => focusSubContainerContext ??= new(false, this);

        public IFocusContainer FocusContainer => focusContainer;

        public event Action<bool> OnContainerActive;

        public event Action<bool> OnContainerDeactive;

        public void Init(IFocusContainer focusContainer)
        {
            this.focusContainer = focusContainer;
        }

        public void RegisterFocusController(IFocusController focusController)
        {
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.RegisterSubFocusController(this, focusController);
            }
        }

        public void UnregisterFocusController(IFocusController focusController)
        {
            if (Singleton<FocusManager>.HasInstance)
            {
                Singleton<FocusManager>.Instance.UnregisterSubFocusController(this, focusController);
            }
        }

        public void Push()
        {
            isPushed = true;
            focusContainer?.PushFocusSubContainer(this);
        }

        public void Pop()
        {
            isPushed = false;
            focusContainer?.PopFocusSubContainer(this);
        }

        protected virtual void OnInternalContainerActive(bool fromStack)
        {
        }

        protected virtual void OnInternalContainerDeactive(bool toStack)
        {
        }

        void IFocusSubContainer.OnContainerActive(bool fromStack)
        {
            // isPushed is set here as well as in Push, so a sub-container pushed directly on the
            // container, as UpdateSubContainer does, reports IsPushed once it is activated.
            isPushed = true;
            OnInternalContainerActive(fromStack);
            OnContainerActive?.Invoke(fromStack);
        }

        void IFocusSubContainer.OnContainerDeactive(bool toStack)
        {
            // With toStack true the sub-container keeps IsPushed, so callers such as
            // UpdateSubContainer do not push it a second time.
            if (!toStack)
            {
                isPushed = false;
            }
            OnInternalContainerDeactive(toStack);
            OnContainerDeactive?.Invoke(toStack);
        }

    }
}
