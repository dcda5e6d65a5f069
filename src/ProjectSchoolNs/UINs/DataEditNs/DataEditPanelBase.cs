/*
 * Gives data-editing panels a shared flow: a panel receives a data value, resets its widgets and
 * sub-panels from it, and enables its confirm button only while every part reports it can confirm.
 * The generic class owns a BaseWidgetContainer whose configured-state changes call
 * UpdateCanConfirm. It also keeps a list of sub-panels, which are initialised against the panel
 * once, on the first ResetEdit. SetData stores the value and runs ResetEdit, and confirming runs
 * the subclass's OnConfirm hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.DataEditNs
{
    public abstract class DataEditPanelBase : UIPanelBase,IDataEditPanel
    {
        public event Action OnConfirmEvent; 
        public event Action OnCloseEditEvent; 

        protected void InvokeConfirmEvent()
        {
            OnConfirmEvent?.Invoke();
        }

        protected void InvokeCloseEditEvent()
        {
            OnCloseEditEvent?.Invoke();
        }

        protected override void OnInternalClose()
        {
            base.OnInternalClose();
            // The event is raised only when the base close really left the panel closed, so a
            // close that keeps isOpen true does not notify listeners.
            if (!isOpen)
                InvokeCloseEditEvent();
        }


        public abstract void SetData(object data);

        public abstract void ResetEdit();

        public abstract void Confirm();
        public abstract void UpdateCanConfirm();

        public abstract bool CanConfirm();
    }

    public abstract class DataEditPanelBase<TData> : DataEditPanelBase
    {
        protected TData data;
        
        [SerializeField] protected Button confirmBtn;

        protected BaseWidgetContainer baseWidgetContainer;

        protected override void Awake()
        {
            base.Awake();
            // The button calls OnConfirm directly, bypassing the Confirm wrapper; whether it can
            // be clicked is decided by UpdateCanConfirm.
            if (confirmBtn)
            {
                confirmBtn.onClick.AddListener(OnConfirm);
            }

            // ResetEdit creates the container the same way, so whichever runs first builds it; the
            // null check keeps UpdateCanConfirm subscribed only once.
            if (baseWidgetContainer == null)
            {
                baseWidgetContainer = new BaseWidgetContainer();
                baseWidgetContainer.OnConfiguredStateChanged += UpdateCanConfirm;
            }
        }

        /// <summary>
        /// Re-applies data only to widgets registered under the tag, then recomputes widget states
        /// and the button; sub-panels are not reset here.
        /// </summary>
        public void ResetEditWithTag(string tag)
        {
            baseWidgetContainer.ResetEditWithTag(data, tag);

            baseWidgetContainer.UpdateState();

            UpdateCanConfirm();
        }

        public BaseWidgetContainer.Handle<TWidget>? TakeHandle<TWidget>(TWidget widget) where TWidget : BaseWidget
        {
            // A null widget, including a destroyed one under Unity's object comparison, yields a
            // null handle instead of being registered.
            if (widget == null) return null;
            return baseWidgetContainer.ToHandle(widget);
        }

        public BaseWidgetContainer.DataHandle<TData, TWidget>? TakeDataHandle<TWidget>(
            TWidget widget) where TWidget : BaseWidget
        {
            if (widget == null) return null;
            return baseWidgetContainer.ToHandle<TData, TWidget>(widget);
        }

        public BaseWidgetContainer.RecordHandle<TData, TWidget>? TakeRecordHandle<TWidget>(
            TWidget widget) where TWidget : BaseWidget
        {
            if (widget == null) return null;
            return baseWidgetContainer.ToRecordHandle<TData, TWidget>(widget);
        }

        public sealed override void SetData(object data)
        {
            // Values of another type, and null, fail the pattern and are ignored, so nothing is
            // stored or reset.
            if (data is TData tData)
                SetData(tData);
        }

        /// <summary>
        /// Per-instance flag so OnInit and sub-panel Init run once, on the first ResetEdit, however
        /// often data is set afterwards.
        /// </summary>
        private bool isInited = false;
        
        public sealed override void ResetEdit()
        {
            if (baseWidgetContainer == null)
            {
                baseWidgetContainer = new BaseWidgetContainer();
                baseWidgetContainer.OnConfiguredStateChanged += UpdateCanConfirm;
            }

            if (!isInited)
            {
                isInited = true;
                // OnInit runs before the loop, so sub-panels a subclass adds to editSubPanels
                // inside OnInit are still initialised with this panel as owner.
                OnInit();
            
                for (int i = 0; i < editSubPanels.Count; i++)
                {
                    var subPanel = editSubPanels[i];
                    if (!ObjectUtility.IsNull(subPanel))
                    {
                        subPanel.Init(this);
                    }
                }
            }

            // Order matters: the subclass hook runs first, then the container pushes data into
            // widgets, then states are recomputed and the button is refreshed from those states.
            OnResetEdit();

            baseWidgetContainer.ResetEdit(data);
            
            baseWidgetContainer.UpdateState();

            UpdateCanConfirm();
        }

        protected virtual void OnInit()
        {
            
        }

        public sealed override void Confirm()
        {
            // Only the subclass hook runs: there is no CanConfirm check, no sub-panel Confirm and
            // no OnConfirmEvent here.
            OnConfirm();
        }

        public sealed override void UpdateCanConfirm()
        {
            // All is true for an empty list, so a panel without sub-panels depends only on its
            // container and CheckCanConfirm. Example: container configured, CheckCanConfirm true,
            // one of two sub-panels false gives a disabled button.
            bool subPanelCanConfirm = editSubPanels.All(subPanel => subPanel.CanConfirm());
            if (confirmBtn)
            {
                confirmBtn.interactable = (baseWidgetContainer.IsConfigured && CanConfirm()) && subPanelCanConfirm;
            }
        }
        
        public sealed override bool CanConfirm()
        {
            return CheckCanConfirm();
        }

        /// <summary>
        /// Unlike the object overload, this stores any value, null included, and always resets the
        /// edit.
        /// </summary>
        public void SetData(TData data)
        {
            this.data = data;
            ResetEdit();
        }
        
        protected virtual void OnResetEdit()
        {
            
        }
        
        protected virtual void OnConfirm()
        {
            
        }

        protected virtual bool CheckCanConfirm()
        {
            return true;
        }

        /// <summary>
        /// Sub-panels listed here are initialised on the first ResetEdit, and every one must report
        /// CanConfirm before the button is enabled.
        /// </summary>
        protected List<IDataEditSubPanel> editSubPanels = new List<IDataEditSubPanel>();
    }
}
