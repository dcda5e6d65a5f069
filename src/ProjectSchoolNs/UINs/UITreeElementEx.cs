/*
 * Opens a nested UI location from a dot-separated path. The first segment selects a tab by page
 * name, and the rest of the path is handed to the tree element under that tab.
 */
using System;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.UINs;

namespace ProjectSchoolNs.UINs
{
    public static class UITreeElementEx
    {
        /// <summary>
        /// 根节点也需要递归
        /// </summary>
        public static void ShowElement(this TabControl tabControl, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            
            var thisPath = path;
            var subPath = "";
            // Splits at the first dot only: "Bag.Items.Weapon" gives "Bag" here and "Items.Weapon"
            // for the next level.
            var splitIndex = path.IndexOf('.');
            if (splitIndex >= 0)
            {
                thisPath = path[..splitIndex];
                subPath = path[(splitIndex + 1)..];
            }

            for (int i = 0; i < tabControl.TabTitles.Count; i++)
            {
                var tabTitle = tabControl.TabTitles[i];
                // Tabs without a page are skipped, and only the first tab whose page name matches
                // is used; with no match the selection is left unchanged.
                if (tabTitle.TabPage && tabTitle.TabPage.TabPageName == thisPath)
                {
                    tabControl.SelectTab(tabTitle);
                    if (!string.IsNullOrEmpty(subPath))
                    {
                        // The title is asked first, then the page, then any IUITreeElement
                        // component on the page's object. If none of them exists, the rest of the
                        // path is dropped.
                        if (tabTitle is IUITreeElement element)
                        {
                            element.ShowElement(subPath);
                        }
                        else if (tabTitle.TabPage is IUITreeElement pageElement)
                        {
                            pageElement.ShowElement(subPath);
                        }
                        else if (tabTitle.TabPage && tabTitle.TabPage.gameObject.TryGetComponent(out IUITreeElement subPageElement))
                        {
                            subPageElement.ShowElement(subPath);
                        }
                    }
                    break;
                }
            }
        }
    }
}
