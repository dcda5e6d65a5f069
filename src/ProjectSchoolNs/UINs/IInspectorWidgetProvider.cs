/*
 * Providers report a page and red-point names, and take or recycle a widget under a parent
 * Transform; typed widgets add one data item's red-point names to a collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public interface IInspectorWidgetProvider
    {
        public int Page { get; }
        public IList<string> RedPointFullNames { get; }

        public void TakeWidget(Transform parent);
        public void RecycleWidget();
    }

    public interface IInspectorWidget<T>
    {
        public void GetRedPointFullNames(T data, ICollection<string> fullNames);
    }
}
