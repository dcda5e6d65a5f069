/*
 * A top-level build tab that holds an inner TabControl of part pages and relays search and help to
 * the selected one. Each time it is enabled, it hides inner tabs whose BuildPartPage reports
 * NeedDisplay false. When the inner selection changes, RefreshState caches whether the new page
 * allows search and help. The Owner panel then clears the search and re-reads AllowHelp, so
 * BuildPanel must have set Owner first.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.UINs;

public class BuildTabPage : CommonTabPage, IUITreeElement
{
    [SerializeField]
    protected string wikiPage;
    [SerializeField]
    protected TabControl tabControl;

    protected bool allowSearch;
    protected bool allowHelp;

    public bool AllowSearch
    {
        get
        {
            return allowSearch;
        }
    }

    public bool AllowHelp
    {
        get
        {
            return allowHelp;
        }
    }

    public BuildPanel Owner { get; set; } 

    protected virtual void Awake()
    {
        if (tabControl)
        {
            tabControl.OnSelectChanged.AddListener(OnSelectPageChanged);
        }
    }
    void OnEnable()
    {
        // Ends up as the last inner title that needs display, and serves as the fallback when the
        // current selection has just been hidden.
        TabTitle lastTitle = null;
        foreach (TabTitle tabTitle in tabControl.TabTitles)
        {
            if (tabTitle.TabPage is BuildPartPage buildPartPage)
            {
                bool needDisplay = buildPartPage.NeedDisplay();
                tabTitle.gameObject.SetActive(needDisplay);
                if(needDisplay)
                {
                    lastTitle = tabTitle;
                }
            }
        }
        TabTitle currentTitle = tabControl.GetCurrentSelectTab();
        if(currentTitle != null)
        {
            if(!currentTitle.gameObject.activeSelf)
            {
                tabControl.UnselectTab();
                tabControl.SelectTab(lastTitle);
            }
        }
    }
    public List<string> GetRedPointFullNames()
    {
        List<string> ret = new List<string>();
        OnGetRedPointFullNames(ret);
        return ret;
    }
    protected virtual void OnGetRedPointFullNames(List<string> fullNames)
    {
        
    }

    public virtual void SetSearchString(string searchString)
    {
        if(!tabControl)
        {
            return;
        }
        TabTitle title = tabControl.GetCurrentSelectTab();
        if (title != null)
        {
            if (title.TabPage is ISearchable searchableTabPage)
            {
                if(searchableTabPage.AllowSearch)
                {
                    searchableTabPage.SetSearchString(searchString, true);
                }
            }
        }
    }

    /// <summary>
    /// Help from the selected inner page comes first when that page allows it. Otherwise the wiki
    /// page opens if one is set, and with neither, nothing happens.
    /// </summary>
    public virtual void ClickHelp()
    {
        if(tabControl)
        {
            TabTitle title = tabControl.GetCurrentSelectTab();
            if (title != null)
            {
                if (title.TabPage is IHelpable helpablePage)
                {
                    if (helpablePage.AllowHelp)
                    {
                        helpablePage.Help();
                        return;
                    }
                }
            }
        }
        if (!string.IsNullOrEmpty(wikiPage))
        {
            CommonTabPage.OpenWiki(wikiPage);
        }
    }

    public virtual void ShowElement(string path)
    {
        if (tabControl)
        {
            UITreeElementEx.ShowElement(tabControl, path);
        }
    }

    /// <summary>
    /// RefreshState runs before RefreshControlBtn so that the owner reads the updated AllowHelp.
    /// </summary>
    protected virtual void OnSelectPageChanged()
    {
        RefreshState();
        Owner.CloseSearchBox();
        Owner.RefreshControlBtn();
    }

    /// <summary>
    /// If nothing is selected, or the page is not ISearchable or IHelpable, the matching flag keeps
    /// its previous value. A non-empty wikiPage forces AllowHelp to true, matching the wiki
    /// fallback in ClickHelp.
    /// </summary>
    protected virtual void RefreshState()
    {
        if (tabControl != null)
        {
            TabTitle title = tabControl.GetCurrentSelectTab();
            if (title != null)
            {
                if (title.TabPage is ISearchable searchableTabPage)
                {
                    allowSearch = searchableTabPage.AllowSearch;
                }
            }
            if (title != null)
            {
                if (title.TabPage is IHelpable helpableTabPage)
                {
                    allowHelp = helpableTabPage.AllowHelp;
                }
            }
        }

        if(!string.IsNullOrEmpty(wikiPage))
        {
            allowHelp = true;
        }
    }

    /// <summary>
    /// BuildPanel reads this to lock tabs and to skip them when picking a tab; the base page is
    /// always unlocked.
    /// </summary>
    public virtual bool IsUnlock => true;
}
