/*
 * Finds its focus container and parent sub-container from the hierarchy and registers itself on
 * that container's stack. On enable it fills any missing references, and when a subclass turns
 * RegisterSubContainerOnActivation on, it also pushes itself with a delay. On disable it pops
 * itself whether or not it self-registers. During play, reparenting pops it before the move when
 * it self-registers; after the move it looks up both references again and re-pushes. The container
 * calls back through OnContainerActive and OnContainerDeactive, which run the subclass hook before
 * the public event.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public abstract class FocusSubContainer : MonoBehaviour, IFocusSubContainer, IFocusContainerElement
    {
        public IFocusContainer Root => focusContainer;
        protected IFocusContainer focusContainer = null;

        public IFocusSubContainer Parent => focusSubContainer;
        protected IFocusSubContainer focusSubContainer = null;
        private FocusSubContainerContext focusSubContainerContext;
        public FocusSubContainerContext FocusSubContainerContext
        {
            // Created on first access and reused after that.
            get => focusSubContainerContext ?? (focusSubContainerContext = new FocusSubContainerContext(false, this, gameObject));
        }

        protected virtual bool RegisterSubContainerOnActivation => false;

        /// <summary>
        /// False for a destroyed component, or for one that is not active and enabled.
        /// </summary>
        public bool IsValid => this && isActiveAndEnabled;

        protected virtual void OnEnable()
        {
            // Lookups only fill empty references; OnTransformParentChanged refreshes them after
            // reparenting.
            if (focusContainer == null)
            {
                focusContainer = FocusUtil.GetFocusContainer(this.transform);
            }

            if (focusSubContainer == null)
            {
                focusSubContainer = FocusUtil.GetFocusSubContainerInParent(this.transform);
            }

            if (!RegisterSubContainerOnActivation) return;
            FocusUtil.DelayPushFocusSubContainer(this, focusContainer);
        }

        protected virtual void OnDisable()
        {
            focusContainer?.PopFocusSubContainer(this);
        }

        protected virtual void OnBeforeTransformParentChanged()
        {
            if (!Application.isPlaying || !isActiveAndEnabled)
            {
                return;
            }

            if (RegisterSubContainerOnActivation)
            {
                focusContainer?.PopFocusSubContainer(this);
            }
        }

        protected virtual void OnTransformParentChanged()
        {
            focusContainer = FocusUtil.GetFocusContainer(this.transform);

            focusSubContainer = FocusUtil.GetFocusSubContainerInParent(this.transform);

            if (Application.isPlaying && isActiveAndEnabled && RegisterSubContainerOnActivation)
            {
                FocusUtil.DelayPushFocusSubContainer(this, focusContainer);
            }
        }

        public void Push()
        {
            FocusUtil.PushFocusSubContainer(this, focusContainer);
        }

        /// <summary>
        /// Replaces the stored container. A null container is stored and nothing is pushed, so a
        /// later Pop does nothing.
        /// </summary>
        public void Push(IFocusContainer focusContainer)
        {
            this.focusContainer = focusContainer;

            if (focusContainer != null)
            {
                focusContainer.PushFocusSubContainer(this);
            }
        }

        public void Pop()
        {
            focusContainer?.PopFocusSubContainer(this);
        }

        protected virtual void OnInternalContainerActive(bool fromStack)
        {

        }

        protected virtual void OnInternalContainerDeactive(bool toStack)
        {

        }

        public event System.Action<bool> OnContainerActive;
        public event System.Action<bool> OnContainerDeactive;

        void IFocusSubContainer.OnContainerActive(bool fromStack)
        {
            OnInternalContainerActive(fromStack);
            OnContainerActive?.Invoke(fromStack);
        }

        void IFocusSubContainer.OnContainerDeactive(bool toStack)
        {
            OnInternalContainerDeactive(toStack);
            OnContainerDeactive?.Invoke(toStack);
        }
    }
}
