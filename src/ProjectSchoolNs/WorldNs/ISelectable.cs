/*
 * Lets a map object be selected and focused: SelectAndFocus ignores null objects, passes the
 * object to the map module's selection submodule, then calls its Focus at speed 0.1. The interface
 * supplies default members, so an implementer that allows selecting and hovering only has to
 * provide its layer and its select, hover and focus callbacks.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public static class SelectableExtensions
    {
        public static void SelectAndFocus(this I_Selecteable selectable)
        {
            if (selectable.IsNull())
                return;
            
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(selectable);

            selectable.Focus(0.1f);
        }
    }
    public interface I_Selecteable : I_SelectableOctreeAgent
    {
        MapLayer SelectedType { get;  }
        
        bool canSelect => true; 
        bool canOver => true;

        I_Selecteable I_SelectableOctreeAgent.Selectable => this;

        /// <summary>
        /// 进入二级检视窗口时是否弹出所有已选择对象（如建筑垫，用于编辑）
        /// </summary>
        public bool popAllIfInSecondInspector => true;

        void Select();

        void DeSelect();

        void OnOverTarget();

        void OnLeaveOverTarget();

        void Focus(float speed = 0.1f);
    }
}
