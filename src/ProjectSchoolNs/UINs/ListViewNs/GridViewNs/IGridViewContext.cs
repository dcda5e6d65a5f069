/*
 * Grid context contract that adds the adaptive-size getters. Its default properties return false
 * or 0 when a getter is not set.
 */
using System;
using FancyScrollView;

namespace ProjectSchoolNs.UINs.ListViewNs.GridViewNs
{
    public interface IGridViewContext : IFancyGridViewContext, IFancyScrollRectContext, IFancyCellGroupContext
    {
        Func<bool> GetAutomaticallyAdaptsToSize { get; set; }
        Func<float> GetAutomaticallyAdaptsSize { get; set; }
        
        public bool AutomaticallyAdaptsToSize => GetAutomaticallyAdaptsToSize?.Invoke() ?? false;
        public float AutomaticallyAdaptsSize => GetAutomaticallyAdaptsSize?.Invoke() ?? 0f;
    }
}
