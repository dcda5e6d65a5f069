/*
 * Gives the parts of an edit panel their own widget handling. Each sub-panel keeps its own
 * BaseWidgetContainer, stores a data value and resets its widgets from it. Through CanConfirm it
 * reports whether its widgets are configured and its own check passes. The owning panel calls Init
 * once with itself; afterwards, whenever the container's configured state changes, the sub-panel
 * asks the owner to recompute its confirm button.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.DataEditNs
{
    public abstract class DataEditSubPanelBase : MonoBehaviour, IDataEditSubPanel
    {
        public abstract void Init(IDataEditPanel owner);

        public abstract void SetObjectData(object data);

        public abstract void ResetEdit();

        public abstract bool CanConfirm();

        public abstract void Confirm();
    }

    public abstract class DataEditSubPanelBase<TOwner, TData> : DataEditSubPanelBase where TOwner : class, IDataEditPanel
    {
        protected BaseWidgetContainer baseWidgetContainer = new BaseWidgetContainer();
        
        protected TOwner owner;
        protected TData data;
       
        protected virtual void Awake()
        {
            // The subscription is made in Awake, so configured-state changes that happen before
            // Awake do not reach the owner.
            baseWidgetContainer.OnConfiguredStateChanged += OnConfiguredStateChanged;
        }

        public void ResetEditWithTag(string tag)
        {
            baseWidgetContainer.ResetEditWithTag(data, tag);
            // The owner is told only when UpdateState returns true; plain ResetEdit does not
            // notify, leaving the owner's own ResetEdit to refresh its button.
            if (baseWidgetContainer.UpdateState())
            {
                OnConfiguredStateChanged();
            }
        }

        public BaseWidgetContainer.Handle<TWidget>? TakeHandle<TWidget>(TWidget widget) where TWidget : BaseWidget
        {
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

        public sealed override void Init(IDataEditPanel owner)
        {
            // The as-cast leaves owner null when the panel is not a TOwner, and
            // OnConfiguredStateChanged then skips the owner call.
            this.owner = owner as TOwner;
            OnInit();
        }

        public override void SetObjectData(object data)
        {
            // Values of another type, and null, are ignored without storing or resetting.
            if (data is TData tData)
                SetData(tData);
        }

        public void SetData(TData data)
        {
            this.data = data;
            ResetEdit();
        }

        public sealed override void ResetEdit()
        {
            OnResetEdit();
            // The hook runs before the container receives the data, so OnResetEdit can prepare
            // widgets the reset then fills.
            baseWidgetContainer.ResetEdit(data);
            baseWidgetContainer.UpdateState();
        }

        public sealed override bool CanConfirm()
        {
            // Both conditions are needed: a configured container with a failing CheckCanConfirm
            // still blocks the owner's confirm button.
            return baseWidgetContainer.IsConfigured && CheckCanConfirm();
        }

        public sealed override void Confirm()
        {
            OnConfirm();
        }
        
        protected virtual void OnInit()
        {
            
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

        private void OnConfiguredStateChanged()
        {
            if (ObjectUtility.IsNotNull(owner))
            {
                owner.UpdateCanConfirm();
            }
        }
    }
}
