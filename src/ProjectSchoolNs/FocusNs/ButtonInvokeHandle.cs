/*
 * Serializable strategies that let a BaseButtonFE replay a pointer press on a real UI target. The
 * base type holds the shared flags: the pointer button written into the event, whether down and up
 * are sent before the click, or whether a submit replaces them all. CommonButtonInvokeHandle
 * targets one Behaviour supplied by a subclass (Button, SButton, TabTitle, Toggle or any
 * Behaviour). HierarchyButtonInvokeHandle targets a GameObject and lets each event bubble to
 * parents. When the target is a different object, Init subscribes the element's
 * NotifySelectableActiveChanged to a FocusActiveNotify on the target, so the element re-checks
 * itself when the target's activity changes.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs;
    using FrameworkNs.UINs;
    using FrameworkNs.UtilitiesNs;
    using ProjectSchoolNs.UtilitiesNs;
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [Serializable]
    public abstract class ButtonInvokeHandle
    {
        /// <summary>
        /// Reports whether the target currently counts as usable. Both shown families treat a
        /// missing target as active.
        /// </summary>
        public abstract bool Active { get; }

        public PointerEventData.InputButton TriggerButton;

        [BoolButton]
        public bool TriggerPointerSubmit;

        [BoolButton]
        public bool TriggerPointerDown;

        [BoolButton]
        public bool TriggerPointerUp;

        public abstract void Init(BaseButtonFE buttonFE);

        public abstract void Release();

        public abstract void Trigger(PointerEventData pointerEventData);

        public abstract bool IsInteractable();
    }

    [Serializable]
    public class BehaviourButtonInvokeHandle : CommonButtonInvokeHandle
    {
        [SerializeField]
        private Behaviour component;

        public Behaviour Component
        {
            get
            {
                return component;
            }
            set
            {
                component = value;
            }
        }

        public override Behaviour Behaviour => component;
    }

    [Serializable]
    public class DefaultButtonInvokeHandle : CommonButtonInvokeHandle
    {
        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private Button button;

        public Button Button
        {
            get
            {
                return button;
            }
            set
            {
                button = value;
            }
        }

        public override Behaviour Behaviour => button;
    }

    [Serializable]
    public class SButtonInvokeHandle : CommonButtonInvokeHandle
    {
        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private SButton button;

        public SButton Button
        {
            get
            {
                return button;
            }
            set
            {
                button = value;
            }
        }

        public override Behaviour Behaviour => button;
    }

    [Serializable]
    public class TabTitleInvokeHandle : CommonButtonInvokeHandle
    {
        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private TabTitle tabTitle;

        public TabTitle TabTitle
        {
            get
            {
                return tabTitle;
            }
            set
            {
                tabTitle = value;
            }
        }

        public override Behaviour Behaviour => tabTitle;
    }

    [Serializable]
    public class ToggleInvokeHandle : CommonButtonInvokeHandle
    {
        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Child)]
        private Toggle toggle;

        /// <summary>
        /// Despite its name, this property holds the Toggle. CommonBtnFEC assigns it by this name.
        /// </summary>
        public Toggle TabTitle
        {
            get
            {
                return toggle;
            }
            set
            {
                toggle = value;
            }
        }

        public override Behaviour Behaviour => toggle;
    }

    [Serializable]
    public class HierarchyButtonInvokeHandle : ButtonInvokeHandle
    {
        [SerializeField]
        private GameObject root;

        public GameObject Root
        {
            get
            {
                return root;
            }
            set
            {
                root = value;
            }
        }

        public override bool Active
        {
            get
            {
                // A null root counts as active, so an unassigned handle never blocks the element.
                return !root || root.activeInHierarchy;
            }
        }

        public override void Init(BaseButtonFE buttonFE)
        {
            // No subscription is made when root is null or is the button's own GameObject.
            if (root && root != buttonFE.gameObject)
            {
                // GetOrAdd gives one notifier per root transform, which every button pointing at
                // that root shares.
                FocusActiveNotify.GetOrAdd(root.transform).OnActiveStateChanged += buttonFE.NotifySelectableActiveChanged;
            }
        }

        public override void Release()
        {

        }

        /// <summary>
        /// Down, up, click and submit all bubble up the hierarchy from the root.
        /// </summary>
        public override void Trigger(PointerEventData pointerEventData)
        {
            if (!root)
                return;

            // Writes into the caller's event object, so the caller sees the changed button
            // afterwards.
            pointerEventData.button = TriggerButton;

            // With Submit off and Down and Up on, the sequence is down, up, click. With Submit on,
            // only submit is sent, whatever Down and Up say.
            if(!TriggerPointerSubmit)
            {
                if (TriggerPointerDown)
                {
                    // ExecuteHierarchy walks up from root and runs the handler on the first object
                    // in the parent chain that has one.
                    ExecuteEvents.ExecuteHierarchy(root, pointerEventData, ExecuteEvents.pointerDownHandler);
                }
                if (TriggerPointerUp)
                {
                    ExecuteEvents.ExecuteHierarchy(root, pointerEventData, ExecuteEvents.pointerUpHandler);
                }
            }

            if (TriggerPointerSubmit)
            {
                ExecuteEvents.ExecuteHierarchy(root, pointerEventData, ExecuteEvents.submitHandler);
            }
            else
            {
                ExecuteEvents.ExecuteHierarchy(root, pointerEventData, ExecuteEvents.pointerClickHandler);
            }
        }

        public override bool IsInteractable()
        {
            return true;
        }
    }

    [Serializable]
    public abstract class CommonButtonInvokeHandle : ButtonInvokeHandle
    {
        /// <summary>
        /// Subclasses return their serialized component, which may be null.
        /// </summary>
        public abstract Behaviour Behaviour { get; }

        [BoolButton]
        [Tooltip("触发这个游戏物体上的事件")]
        public bool TriggerGameObject = true;

        /// <summary>
        /// A null Behaviour counts as active. Otherwise it uses isActiveAndEnabled, which requires
        /// both an active GameObject and an enabled component.
        /// </summary>
        public sealed override bool Active => !Behaviour || Behaviour.isActiveAndEnabled;

        public sealed override void Init(BaseButtonFE buttonFE)
        {
            // OnInit runs before the check, so an override that assigns the target there is seen
            // by the subscription test.
            OnInit(buttonFE);
            if (Behaviour && Behaviour.gameObject != buttonFE.gameObject)
            {
                Behaviour.GetOrAddComponent<FocusActiveNotify>().OnActiveStateChanged += buttonFE.NotifySelectableActiveChanged;
            }
        }

        public sealed override void Release()
        {

        }

        public sealed override bool IsInteractable()
        {
            // A null target or one that is not a Selectable is always interactable. A Button whose
            // interactable flag is off returns false.
            return !Behaviour || Behaviour is not Selectable || (Behaviour as Selectable).IsInteractable();
        }

        public sealed override void Trigger(PointerEventData pointerEventData)
        {
            pointerEventData.button = TriggerButton;

            var behaviour = Behaviour;
            // Down and up are sent only to a live target. The click or submit is left to
            // OnTrigger, which has its own null guard.
            if (!TriggerPointerSubmit && behaviour)
            {
                if (TriggerPointerDown)
                {
                    if (TriggerGameObject)
                    {
                        ExecuteEvents.Execute(behaviour.gameObject, pointerEventData, ExecuteEvents.pointerDownHandler);
                    }
                    else
                    {
                        if (behaviour is IPointerDownHandler pointerDownHandler)
                        {
                            pointerDownHandler.OnPointerDown(pointerEventData);
                        }
                    }
                }
                if (TriggerPointerUp)
                {
                    if (TriggerGameObject)
                    {
                        ExecuteEvents.Execute(behaviour.gameObject, pointerEventData, ExecuteEvents.pointerUpHandler);
                    }
                    else
                    {
                        if (behaviour is IPointerUpHandler pointerUpHandler)
                        {
                            pointerUpHandler.OnPointerUp(pointerEventData);
                        }
                    }
                }
            }
            // The overridable final step. Down and up have already been sent when it runs.
            OnTrigger(pointerEventData);
        }

        protected virtual void OnInit(BaseButtonFE buttonFE)
        {

        }

        protected virtual void OnTrigger(PointerEventData pointerEventData)
        {
            var behaviour = Behaviour;

            if (!behaviour)
                return;

            if (TriggerPointerSubmit)
            {
                if (TriggerGameObject)
                {
                    ExecuteEvents.Execute(behaviour.gameObject, pointerEventData, ExecuteEvents.submitHandler);
                }
                else
                {
                    if (behaviour is ISubmitHandler submitHandler)
                    {
                        submitHandler.OnSubmit(pointerEventData);
                    }
                }
            }
            else
            {
                if (TriggerGameObject)
                {
                    ExecuteEvents.Execute(behaviour.gameObject, pointerEventData, ExecuteEvents.pointerClickHandler);
                }
                else
                {
                    if (behaviour is IPointerClickHandler pointerClickHandler)
                    {
                        pointerClickHandler.OnPointerClick(pointerEventData);
                    }
                }
            }
        }
    }
}
