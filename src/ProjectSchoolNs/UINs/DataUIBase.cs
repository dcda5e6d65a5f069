/*
 * Holds one data value for a plain, non-list UI widget and redraws it through the abstract
 * RefreshUI. SetData skips the change hooks when the new value equals the current one. OnDisable
 * and OnEnable tear down and reapply the hooks while keeping GenericData.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 数据UI基类(与ListView无关的布局)
    /// </summary>
    public abstract class DataUIBase<TData> : MonoBehaviour, IDataWidget<TData>, IDataWidget
    {
        /// <summary>
        /// 刷新UI显示
        /// </summary>
        protected abstract void RefreshUI(TData data);

        /// <summary>
        /// 泛型数据
        /// </summary>
        public TData GenericData { get; private set; }

        protected virtual bool DisableRefreshWhenNotActivated => false;

        /// <summary>
        /// GenericData is cleared before SetData so the equality check cannot match, which makes
        /// the change hooks run again for the restored value.
        /// </summary>
        protected virtual void OnEnable()
        {
            var data = GenericData;
            GenericData = default;
            SetData(data);
        }

        protected virtual void OnDisable()
        {
            // GenericData is kept and only the hooks are told it went away, so OnEnable can
            // restore it.
            BeforeChangeData(GenericData);
            AfterChangeData(default);
        }

        public void RefreshUI()
        {
            if (!this)
            {
                return;
            }
            RefreshUI(GenericData);
        }

        public void SetData(TData data)
        {
            if (!this)
            {
                return;
            }
            
            // An inactive widget only stores the value, and OnEnable applies it later.
            if (DisableRefreshWhenNotActivated && !isActiveAndEnabled)
            {
                GenericData = data;
                return;
            }
            
            // Equal non-null values only redraw. If either side is null the full change path runs,
            // so going from null to null still calls both hooks.
            if (GenericData != null && data != null)
            {
                if (GenericData.Equals(data))
                {
                    RefreshUI(data);
                    return;
                }
            }

            var oldData = GenericData;
            GenericData = data;
            
            BeforeChangeData(oldData);
            AfterChangeData(GenericData);
            
            RefreshUI(GenericData);
        }

        protected virtual void BeforeChangeData(TData oldData)
        {
        }

        protected virtual void AfterChangeData(TData newData)
        {
        }

        public void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }
    }
}
