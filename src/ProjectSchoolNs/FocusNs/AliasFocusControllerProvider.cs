/*
 * Collects focus controllers from the components registered under each listed alias name: every
 * name is looked up in FocusComponentAlias.AliasDict, and FocusUtil searches each matching
 * component's transform subtree, adding into the caller's collection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class AliasFocusControllerProvider : MonoBehaviour, IFocusControllerProvide
    {
        public string[] Alias;
        public void GetFocusController(ICollection<IFocusController> focusControllers)
        {
            if(Alias == null || Alias.Length == 0)
            {
                return;
            }

            for (var i = 0; i < Alias.Length; i++)
            {
                // Names with no entry in the dictionary are skipped.
                if (FocusComponentAlias.AliasDict.TryGetValue(Alias[i], out var list))
                {
                    foreach (var item in list)
                    {
                        FocusUtil.GetFocusControllersInChilden(null, item.transform,focusControllers);
                    }
                }
            }
        }
    }
}
