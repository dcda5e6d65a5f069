/*
 * Ties a key display element to an ActionBind and keeps its event subscriptions in step with the
 * component's enabled state. SetActionBind stores the bind and content first, and while the
 * component is active it unsubscribes from the old bind before subscribing to the new one and
 * refreshing. When the component is inactive, the stored bind is applied later in OnEnable, and
 * OnDisable unsubscribes, so the subclass hooks always come in set and unset pairs. The button
 * variant drives the progress fill from long-press events.
 */
using System;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    public abstract class KeyDisplayElementFromAB<TActionBind> : KeyDisplayElementBase
        where TActionBind : ActionBind
    {
        /// <summary>
        /// Stays stored while the component is disabled, so OnEnable can subscribe again to the
        /// same bind.
        /// </summary>
        protected TActionBind actionBind;
        protected string content;
        
        protected abstract void OnUnsetActionBind(TActionBind actionBind);
        protected abstract void OnSetActionBind(TActionBind actionBind);
        protected abstract void OnRefresh();
        
        protected virtual void OnEnable()
        {
            if (actionBind != null)
            {
                OnSetActionBind(actionBind);
                OnRefresh();
            }
        }

        protected virtual void OnDisable()
        {
            if (actionBind != null)
            {
                OnUnsetActionBind(actionBind);
            }
        }

        public void SetActionBind(TActionBind actionBind, string content)
        {
            var oldAB = this.actionBind;
            this.actionBind = actionBind;
            this.content = content;
            
            // Storing the values before this check lets an inactive element pick up the latest
            // bind when it is enabled.
            if(!isActiveAndEnabled)
                return;
            
            // The old bind is unset only when active, which matches the subscription made in
            // OnEnable or an earlier active call.
            if (oldAB != null)
            {
                OnUnsetActionBind(oldAB);
            }

            if (actionBind != null)
            {
                OnSetActionBind(actionBind);
                // Interactable state is applied only here, when a new bind is set while the
                // element is active.
                SetInteractableState(actionBind.IsInteractable);
                OnRefresh();
            }
        }
    }

    public class KeyDisplayElementFromButtonAB : KeyDisplayElementFromAB<BaseButtonAB>
    {
        [SerializeField] private GameObject longPressGo;

        protected override void OnUnsetActionBind(BaseButtonAB actionBind)
        {
            // Only a LongPressTriggerIH handler is subscribed in OnSetActionBind, so the same type
            // check decides what to remove.
            if (actionBind.Handler is BaseButtonAB.LongPressTriggerIH longPressTriggerIH)
            {
                longPressTriggerIH.OnUpdateState -= OnUpdatePress;
            }

            if (longPressGo)
            {
                longPressGo.SetActive(false);
            }
            // Resets the fill so a half-finished long press does not stay visible after the bind
            // is removed.
            SetProgress(0);
        }

        protected override void OnSetActionBind(BaseButtonAB actionBind)
        {
            if (actionBind.Handler is BaseButtonAB.LongPressTriggerIH longPressTriggerIH)
            {
                // The long-press indicator is shown only for binds whose handler is a long-press
                // trigger.
                longPressTriggerIH.OnUpdateState += OnUpdatePress;
                if (longPressGo)
                {
                    longPressGo.SetActive(true);
                }
            }
            else
            {
                if (longPressGo)
                {
                    longPressGo.SetActive(false);
                }
            }

            SetProgress(0);
        }

        /// <summary>
        /// Displays the bind's input action through SetInputAction, using the content stored with
        /// the bind.
        /// </summary>
        protected override void OnRefresh()
        {
            SetInputAction(actionBind, actionBind.BindInputAction, content);
        }
        
        private void OnUpdatePress(BaseButtonAB.LongPressTriggerIH.EventArgs obj)
        {
            switch (obj.State)
            {
                case BaseButtonAB.LongPressTriggerIH.State.Start:
                    break;
                case BaseButtonAB.LongPressTriggerIH.State.Running:
                    break;
                case BaseButtonAB.LongPressTriggerIH.State.Cancel:
                    break;
                case BaseButtonAB.LongPressTriggerIH.State.Finish:
                    break;
            }

            // The fill follows the event's Progress whatever the state, including Cancel and
            // Finish.
            SetProgress(obj.Progress);
        }
    }
}
