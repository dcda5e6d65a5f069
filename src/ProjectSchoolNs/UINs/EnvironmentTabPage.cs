/*
 * Gives the second inner tab the red point for plant furniture and the first tab none. It also
 * adds the same name to this page's red-point list, so the BuildPanel tab includes it.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs;

public class EnvironmentTabPage : BuildTabPage
{
    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < tabControl.TabTitles.Count; i++)
        {
            TabTitle tabTitle = tabControl.TabTitles[i];
            if (tabTitle is CTabTitle cTabTitle)
            {
                cTabTitle.RedPointDisplay.FullName = GetRedPointFullName(i);
            }
        }
    }
    /// <summary>
    /// Index 1 yields "Build.Furniture.plants"; every other index yields null.
    /// </summary>
    string GetRedPointFullName(int i)
    {
        switch (i)
        {
            case 0:
                return null;
            case 1:
                return $"Build.Furniture.{PlaceableBase.UIPanelType.plants}";
        }
        return null;
    }
    protected override void OnGetRedPointFullNames(List<string> fullNames)
    {
        base.OnGetRedPointFullNames(fullNames);
        fullNames.Add($"Build.Furniture.{PlaceableBase.UIPanelType.plants}");
    }
}
