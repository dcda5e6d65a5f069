/*
 * Mission action that selects a map object given on the target input. A single I_Selecteable is
 * selected directly. For a collection, the first non-null element that is I_Selecteable is
 * selected, and the rest are ignored. A null input or any other type does nothing.
 */
using System.Collections;
using Cinemachine;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XNode;

namespace Zennerix.MissionSystem
{
    public class SelectNode : MissionActionNode
    {
        public bool target;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var ob = GetInputValue<object>("target", null);
            if (ob.IsNull())
            {
                return;
            }

            if (ob is I_Selecteable selectable)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(selectable);
            }
            else if (ob is IEnumerable enumerable)
            {
                foreach (var o in enumerable)
                {
                    if (o.IsNull())
                        continue;
                    if (o is I_Selecteable sel)
                    {
                        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(sel);
                        // Returning after the first match means at most one object from a
                        // collection is selected.
                        return;
                    }
                }
            }
        }
    }
}
