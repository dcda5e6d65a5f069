/*
 * Container that turns plain UI controls into focus elements. It runs at Awake and again whenever
 * its direct children change. It gathers either the direct children or, with AnyDeep, the
 * Transforms from GetComponentsInChildren. Each gathered object that has no FocusElement gets a
 * ButtonFE, with an invoke handle matching the first control found. The checks go in this order:
 * Button, SButton, TabTitle, Toggle. Objects with none of these are left untouched.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.PoolNs;
    using FrameworkNs.UINs;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    [AddComponentMenu("FEC/CommonBtnFEC")]
    public class CommonBtnFEC : CommonFEC
    {
        /// <summary>
        /// When true, the scan uses GetComponentsInChildren, which includes the container's own
        /// transform and skips inactive descendants.
        /// </summary>
        public bool AnyDeep;

        private void Awake()
        {
            RefreshChilds();
        }

        private void OnTransformChildrenChanged()
        {
            // Unity calls this only when the list of direct children changes, so with AnyDeep a
            // change deeper down does not trigger a rescan.
            RefreshChilds();
        }

        private void RefreshChilds()
        {
            // The pooled list is given back when the scope is disposed at the end of the method.
            using var scope = CollectionPool.GetCollectionScope(out List<Transform> tempList);

            if(AnyDeep)
            {
                transform.GetComponentsInChildren(tempList);
            }
            else
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform child = transform.GetChild(i);
                    tempList.Add(child);
                }
            }

            foreach (var child in tempList)
            {
                // Any object that already carries a FocusElement of any kind is skipped.
                if (!child.TryGetComponent(out FocusElement _))
                {
                    if (child.TryGetComponent(out Button button))
                    {
                        // An object with both a Button and a Toggle gets a
                        // DefaultButtonInvokeHandle, because Button is checked first.
                        child.gameObject.AddComponent<ButtonFE>().ButtonInvokeHandle = new DefaultButtonInvokeHandle()
                        {
                            Button = button
                        };
                    }
                    else if (child.TryGetComponent(out SButton sButton))
                    {
                        child.gameObject.AddComponent<ButtonFE>().ButtonInvokeHandle = new SButtonInvokeHandle()
                        {
                            Button = sButton
                        };
                    }
                    else if (child.TryGetComponent(out TabTitle tabTitle))
                    {
                        child.gameObject.AddComponent<ButtonFE>().ButtonInvokeHandle = new TabTitleInvokeHandle()
                        {
                            TabTitle = tabTitle
                        };
                    }
                    else if (child.TryGetComponent(out Toggle toggle))
                    {
                        child.gameObject.AddComponent<ButtonFE>().ButtonInvokeHandle = new ToggleInvokeHandle()
                        {
                            TabTitle = toggle
                        };
                    }
                }
            }
        }
    }
}
