/*
 * A button focus element that pushes a FocusSubContainer when triggered, and can also push it
 * automatically shortly after being enabled. Two optional checks gate it:
 * checkFocusElementContainerValid requires subFocusElementContainer to have an interactable
 * element, and checkFocusSubContainerValid requires subContainer to be valid. Child changes and
 * active-state changes from those objects call NotifySelectableActiveChanged, so the element's
 * availability is re-evaluated. autoPush is armed from pushOnEnable on each enable and consumed by
 * the next OnEnableController.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using FrameworkNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/PushFocusSubContainerFE")]
    public class PushFocusSubContainerFE : ButtonFE
    {
        [SerializeField]
        private bool checkFocusSubContainerValid = false;
        
        [SerializeField]
        private bool pushOnEnable;

        [SerializeField, InitComponent(InitComponentAttribute.FindType.Child)]
        private FocusSubContainer subContainer;

        [SerializeField]
        private bool checkFocusElementContainerValid = false;

        [SerializeField]
        private FocusElementContainer subFocusElementContainer;

        private bool autoPush = false;

        /// <summary>
        /// Setting this also arms autoPush at once, so the next OnEnableController pushes even
        /// without a fresh enable.
        /// </summary>
        public bool PushOnEnable
        {
            get => pushOnEnable;
            set
            {
                pushOnEnable = value;
                autoPush = value;
            }
        }

        public FocusSubContainer SubContainer
        {
            get => subContainer;
            set => subContainer = value;
        }

        /// <summary>
        /// Unlike IsInteractable, an unassigned container passes these checks here; for example,
        /// with checkFocusSubContainerValid set and subContainer null, CanActive can be true while
        /// IsInteractable is false.
        /// </summary>
        public override bool CanActive
        {
            get
            {
                if (base.CanActive)
                {
                    if (checkFocusElementContainerValid && subFocusElementContainer != null &&
                        !subFocusElementContainer.HasInteractableElement)
                    {
                        return false;
                    }

                    if (checkFocusSubContainerValid && subContainer != null && !subContainer.IsValid)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Subscribes once, against whichever subContainer is assigned at Awake.
            if (checkFocusSubContainerValid && subContainer)
            {
                FocusActiveNotify.GetOrAdd(subContainer.transform).OnActiveStateChanged += NotifySelectableActiveChanged;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // This subscription is paired with the removal in OnDisable under the same condition.
            if (checkFocusElementContainerValid && subFocusElementContainer)
            {
                subFocusElementContainer.OnChildChanged += OnChildChanged;
            }

            // Re-arms on every enable, so each enable can trigger at most one automatic push.
            autoPush = pushOnEnable;
        }

        protected override void OnDisable()
        {
            if (checkFocusElementContainerValid && subFocusElementContainer)
            {
                subFocusElementContainer.OnChildChanged -= OnChildChanged;
            }

            base.OnDisable();
        }

        private void OnChildChanged()
        {
            NotifySelectableActiveChanged();
        }

        public override bool IsInteractable()
        {
            if (checkFocusElementContainerValid)
            {
                if (subFocusElementContainer == null || !subFocusElementContainer.HasInteractableElement)
                {
                    return false;
                }
            }

            if (checkFocusSubContainerValid)
            {
                if (subContainer == null || !subContainer.IsValid)
                {
                    return false;
                }
            }
            
            return base.IsInteractable();
        }

        protected override void OnInternalTrigger(ButtonEventArgs eventArgs)
        {
            base.OnInternalTrigger(eventArgs);

            // An unassigned or invalid container makes the press run only the base button
            // behaviour.
            if (subContainer && subContainer.IsValid)
            {
                subContainer.Push();
            }
        }

        protected override void OnEnableController()
        {
            base.OnEnableController();
            
            if (autoPush)
            {
                // Cleared before scheduling, so repeated OnEnableController calls queue only one
                // push.
                autoPush = false;
            
                // Waits two frames; the callback checks isEnabled and validity again because
                // either may change during the wait.
                Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
                {
                    if (!isEnabled)
                    {
                        return;
                    }
                    if (subContainer && subContainer.IsValid)
                    {
                        subContainer.Push();
                    }

                }, TimerScope.Scene);
            }
        }
    }
}
