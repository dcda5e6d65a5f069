/*
 * Base for list-view cells that show one data item and keep side effects in step with it: a
 * scene-object alias registration, an automatic red-point binding, hover tips and highlight
 * clearing. OnSetData compares against its own oldData copy. Equal values only redraw, while a
 * change calls BeforeChangeData with the old value, then AfterChangeData with the new one, then
 * RefreshUI. OnDisable unregisters the side effects and OnEnable replays the stored value, so
 * registrations exist only while the cell is enabled. Subclasses opt in by overriding TryGetAlias
 * and TryGetRedPoint.
 */
using System;
using FrameworkNs;
using UnityEngine;
using UnityEngine.EventSystems;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs
{
    public abstract class DataUIWidgetBase<TData> : ListViewCell<TData>, I_Tipsable, IHighlightFrameTarget,
        IPointerEnterHandler, IDataWidget<TData>
    {
        /// <summary>
        /// 旧数据
        /// </summary>
        [NonSerialized]
        private TData oldData = default;


        /// <summary>
        /// 有新值(红点专用，区分是不是新加的)
        /// </summary>
        [NonSerialized] protected bool hasNewValue;

        [HideInInspector] [SerializeField] private RedPointView redPointView;
        
        [SerializeField]
        private RedPointDisplay redPointDisplay;
        
        public RedPointDisplay RedPointDisplay => redPointDisplay;

        /// <summary>
        /// 刷新UI显示
        /// </summary>
        protected abstract void RefreshUI(TData data);

        protected virtual bool DisableRefreshWhenNotActivated => false;
        
        /// <summary>
        /// 是否应该自动管理红点（数据转换成全名）
        /// </summary>
        protected virtual bool ManageRedDotsAutomatically => true;
        
        /// <summary>
        /// 刷新UI显示
        /// </summary>
        public void RefreshUI()
        {
            RefreshUI(GenericData);
            // Every redraw path in this class sets IsTipsDirty, and nothing here clears it.
            IsTipsDirty = true;
        }

        protected virtual void BeforeChangeData(TData oldData)
        {
            if (TryGetAlias(oldData, out var alias, out var go))
            {
                // Removes the alias entry registered for the old data, if the subclass maps that
                // data to one.
                SceneObjectLibrary.RemoveAliasEntities(alias, go);
            }
        }

        protected virtual void AfterChangeData(TData newData)
        {
            // The hidden red-point view is always reset to zero. The red-point display is rebound
            // instead, and set to null when the new data has no node.
            redPointView.UpdateState(0);
            if (ManageRedDotsAutomatically && redPointDisplay)
            {
                redPointDisplay.FullName = TryGetRedPoint(newData, out var nodeFullName) ? nodeFullName : null;
            }

            if (TryGetAlias(newData, out var newAlias, out var newGo))
            {
                SceneObjectLibrary.AddAliasEntities(newAlias, newGo);
            }
        }

        protected virtual bool TryGetRedPoint(TData data, out string nodeFullName)
        {
            nodeFullName = null;
            return false;
        }

        protected virtual bool TryGetAlias(TData data, out string alias, out GameObject go)
        {
            alias = null;
            go = null;
            return false;
        }

        protected override void OnSetData(TData data)
        {
            // While inactive, only oldData is updated and no hooks run; OnEnable then clears it
            // and reapplies the value through SetData.
            if (DisableRefreshWhenNotActivated && !isActiveAndEnabled)
            {
                oldData = data;
                return;
            }
            
            // 判空
            if (oldData != null && data != null)
            {
                // 数据没有变化就刷新下UI就行
                if (oldData.Equals(data))
                {
                    RefreshUI(data);
                    IsTipsDirty = true;
                    return;
                }
            }

            // Set only on the change path: true for non-null new data, untouched when the data is
            // equal, and reset in OnDisable.
            hasNewValue = data != null;
            
            // 数据不同就直接刷新新数据
            BeforeChangeData(oldData);
            AfterChangeData(data);
            RefreshUI(data);

            // oldData is updated after the hooks so that BeforeChangeData above still received the
            // previous value.
            oldData = data;
            IsTipsDirty = true;
        }

        protected virtual void OnEnable()
        {
            var data = oldData;
            oldData = default;
            // Null stored data is not replayed, so a cell disabled while empty stays without
            // hooks.
            if (data != null)
            {
                SetData(data);
            }
        }

        protected virtual void OnDisable()
        {
            hasNewValue = false;
            BeforeChangeData(oldData);
            AfterChangeData(default);
        }

        protected virtual bool Tipsable => false;

        protected virtual GameObject GetTipsData()
        {
            return null;
        }

        protected virtual void DestoryTipsData(GameObject destoryObject)
        {
            Destroy(destoryObject);
        }

        bool I_Tipsable.Tipsable => Tipsable;

        GameObject I_Tipsable.GetTipsData()
        {
            return GetTipsData();
        }

        void I_Tipsable.DestoryTipsData(GameObject destoryObject)
        {
            DestoryTipsData(destoryObject);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            HighlightUtility.CleanHeightLightFrame(this);
            
            // Hovering clears the red-point node derived from GenericData through the manager's
            // ClearAllRedPoint.
            if (TryGetRedPoint(GenericData, out var nodeFullName))
            {
                Singleton<RedPointManager>.Instance.ClearAllRedPoint(nodeFullName);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            oldData = default;
        }

        void IDataWidget<TData>.SetData(TData data)
        {
            SetData(data);
        }

        public bool IsTipsDirty { get; set; }
    }
}
