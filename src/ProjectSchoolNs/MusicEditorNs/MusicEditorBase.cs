/*
 * Gives editors their new and dirty flags. Subclasses write the copy through ModifyProperty, which
 * marks changes, and implement OnSave and OnRestore. Save and Restore call those hooks and then
 * reset the flags.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.MusicEditorNs
{
    /// <summary>
    /// 编辑器基类：编辑的是原数据的副本，Save 写回原数据，Restore 从原数据重新读取
    /// </summary>
    public abstract class MusicEditorBase
    {
        protected bool isNew;

        /// <summary>
        /// 新建、尚未保存过
        /// </summary>
        public bool IsNew => isNew;

        /// <summary>
        /// 有未保存的修改
        /// </summary>
        public bool IsDirty { get; protected set; }

        public void Save()
        {
            // The flags are reset only after OnSave returns, so if it throws the editor stays new
            // and dirty.
            OnSave();
            isNew = false;
            IsDirty = false;
        }

        public void Restore()
        {
            // isNew is left as it was, so a restored score that was never saved still counts as
            // new.
            OnRestore();
            IsDirty = false;
        }

        /// <summary>
        /// 值不同时赋值并标记有修改
        /// </summary>
        protected void ModifyProperty<T>(ref T field, T value)
        {
            // Writing an equal value does nothing: setting a BPM of 120 over 120 leaves IsDirty
            // unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            IsDirty = true;
        }

        protected abstract void OnSave();

        protected abstract void OnRestore();
    }
}
