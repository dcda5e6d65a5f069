/*
 * Builds a lookup of `UIPanelBase` components found under this object and exposes it through a
 * static instance that is set in `Awake`.
 */
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 收集界面UI预制体
/// </summary>
public class UIPanelsCollecter : SerializedMonoBehaviour
{
    public Dictionary<string, UIPanelBase> allPanels;
    public List<UIPanelBase> noNamelist;

    private static UIPanelsCollecter instance;
    public static UIPanelsCollecter Instance
    {
        get
        {
            return instance;
        }
    }

    private void Awake()
    {
        // Each `Awake` overwrites the static instance, so the most recently awakened collector is
        // the one used.
        instance = this;
        GetAllPanels();
    }

    public static UIPanelBase GetPanel(string key)
    {
        // Assumes some collector has already run `Awake`; `GetPanel` reads the static instance
        // without a null check.
        if (instance.allPanels.ContainsKey(key))
        {
            return instance.allPanels[key];
        }
        else { return null; }
    }

    public void GetAllPanels()
    {
        noNamelist = new List<UIPanelBase>();
        allPanels = new Dictionary<string, UIPanelBase>();

        // The `true` argument includes panels on inactive objects.
        var panels = gameObject.GetComponentsInChildren<UIPanelBase>(true);
        foreach (var p in panels)
        {
            // A panel with an empty name, or a name already taken, goes to `noNamelist`. For
            // example, of two panels named "Shop", the first found is keyed and the second is
            // listed.
            if (!string.IsNullOrEmpty(p.panelName) && !allPanels.ContainsKey(p.panelName))
            {
                allPanels.Add(p.panelName, p);
            }
            else
            {
                noNamelist.Add(p);
            }
        }
    }
}
