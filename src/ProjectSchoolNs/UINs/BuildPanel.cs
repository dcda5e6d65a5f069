/*
 * Hosts the top-level build tabs and links the search box and help button to the selected
 * BuildTabPage. Awake sets itself as Owner of the tab pages, which they call when their inner
 * selection changes, and gives each CTabTitle its red-point names. While enabled it follows unlock
 * changes from SchoolModule. Locked tabs get a lock overlay and become non-interactable, and the
 * selection moves to the first unlocked tab when the current one is locked. Search text goes only
 * to the selected page and is cleared on every tab change.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map.Object;
using TMPro;
using UnityExtensions.Tween;
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs;

public class BuildPanel : UIPanelBase, IUITreeElement
{
    public TabControl TabControl => tabControl;

    string searchString;
    int onlyShowIndex = -1;

    [SerializeField]
    GameObject[] lockGos;
    [SerializeField]
    TabControl tabControl;
    [SerializeField]
    Button helpBtn;
    [SerializeField]
    Button closeBtn;
    [SerializeField]
    Button clearSearchBtn;
    [SerializeField]
    GameObject searchGo;
    [SerializeField]
    TMP_InputField searchInputField;

    public BuildingTabPage buildingTabPage;
    public RoomTabPage roomTabPage;
    public FacilityPartPage facilityPartPage;
    public FurniturePartPage furniturePartPage;

    public TweenPlayer ViewTween;

    void Awake()
    {
        helpBtn.onClick.AddListener(OnClickHelp);
        clearSearchBtn.onClick.AddListener(OnClickClearSearch);
        searchInputField.onValueChanged.AddListener(OnSearchChanged);
        tabControl.OnSelectChanged.AddListener(OnSelectPageChanged);

        // Only titles that are CTabTitle get an Owner and red-point names, so the page of a plain
        // TabTitle keeps a null Owner.
        for (int i = 0; i < tabControl.TabTitles.Count; i++)
        {
            TabTitle tabTitle = tabControl.TabTitles[i];
            if (tabTitle is CTabTitle cTabTitle)
            {
                if (tabTitle.TabPage is BuildTabPage buildTabPage)
                {
                    buildTabPage.Owner = this;
                    cTabTitle.RedPointDisplay.SetFullNames(buildTabPage.GetRedPointFullNames());
                }
            }
        }
    }

    /// <summary>
    /// Merges the red-point names of every build tab page under a CTabTitle. The set drops repeats,
    /// so a name reported by two pages appears once.
    /// </summary>
    public List<string> GetRedPointFullNames()
    {
        List<string> ret = new List<string>();
        HashSet<string> fullNames = new HashSet<string>();
        for (int i = 0; i < tabControl.TabTitles.Count; i++)
        {
            TabTitle tabTitle = tabControl.TabTitles[i];
            if (tabTitle is CTabTitle cTabTitle)
            {
                if (tabTitle.TabPage is BuildTabPage buildTabPage)
                {
                    fullNames.AddRange(buildTabPage.GetRedPointFullNames());
                }
            }
        }

        ret.AddRange(fullNames);

        return ret;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Module<SchoolModule>.Instance.OnUnlockBuildingStyleChanged += UnlockStateChanged;
        // Runs once right away so the lock state is current before the selection check below reads
        // IsUnlock.
        UnlockStateChanged();
        TabTitle currentTitle = tabControl.GetCurrentSelectTab();
        if (currentTitle == null)
        {
            // With no tab unlocked, SelectFirstUnlockTab selects nothing.
            SelectFirstUnlockTab();
        }
        else
        {
            if (currentTitle.TabPage is BuildTabPage buildTabPage && !buildTabPage.IsUnlock)
            {
                SelectFirstUnlockTab();
            }
        }
    }

    protected override void OnDisable()
    {
        Module<SchoolModule>.Instance.OnUnlockBuildingStyleChanged -= UnlockStateChanged;
        base.OnDisable();
    }

    void SelectFirstUnlockTab()
    {
        foreach (TabTitle tabTitle in tabControl.TabTitles)
        {
            if (tabTitle.TabPage is BuildTabPage buildTabPage)
            {
                if (buildTabPage.IsUnlock)
                {
                    tabControl.SelectTab(tabTitle);
                    return;
                }
            }
        }
    }

    void OnSearchChanged(string value)
    {
        SetSearchString(value);
    }
    void OnClickClearSearch()
    {
        SetSearchString(null);
    }

    public void CloseSearchBox()
    {
        SetSearchString(null);
    }

    /// <summary>
    /// A null value clears the search both in the box and on the selected page.
    /// SetTextWithoutNotify keeps the box update from firing onValueChanged, which would re-enter
    /// this method through OnSearchChanged.
    /// </summary>
    public void SetSearchString(string searchString)
    {
        this.searchString = searchString;
        searchInputField.SetTextWithoutNotify(searchString);
        TabTitle title = tabControl.GetCurrentSelectTab();
        if (title)
        {
            if (title.TabPage is BuildTabPage buildPage)
            {
                buildPage.SetSearchString(searchString);
            }
        }
    }

    void OnClickHelp()
    {
        TabTitle title = tabControl.GetCurrentSelectTab();
        if (title)
        {
            if (title.TabPage is BuildTabPage buildPage)
            {
                buildPage.ClickHelp();
            }
        }
    }
    void OnSelectPageChanged()
    {
        // Clears the search so the new tab does not start out filtered by the old tab's text, then
        // syncs the help button to the new page.
        CloseSearchBox();
        RefreshControlBtn();
    }

    /// <summary>
    /// The help button shows only when the selected page is a BuildTabPage whose AllowHelp is true.
    /// Any other case, including no selection, hides it.
    /// </summary>
    public void RefreshControlBtn()
    {
        TabTitle tabTitle = tabControl.GetCurrentSelectTab();
        if (tabTitle != null)
        {
            if (tabTitle.TabPage is BuildTabPage buildPage)
            {
                helpBtn.gameObject.SetActive(buildPage.AllowHelp);
                return;
            }
        }
        helpBtn.gameObject.SetActive(false);
    }

    public void ShowElement(string path)
    {
        UITreeElementEx.ShowElement(tabControl, path);
    }

    public void SetPage(string page)
    {
        UITreeElementEx.ShowElement(tabControl, page);
    }
    public void SetPage(int index)
    {
        tabControl.SelectTab(index);
    }

    /// <summary>
    /// Walks the first four tab titles. With isOn, every one is shown; otherwise only the one at
    /// index is. For example, index 2 with isOn false leaves just the third title visible. The
    /// close button follows isOn.
    /// </summary>
    public void SetTypeSelectionState(int index,bool isOn)
    {
        for(int i = 0; i < 4; i++)
        {
            tabControl.TabTitles[i].gameObject.SetActive(i == index || isOn);
        }
        closeBtn.gameObject.SetActive(isOn);
    }
    public void UnlockStateChanged()
    {
        // Only the first min(lockGos, tabs) titles are updated. With 3 lock objects and 5 tabs,
        // the last two titles keep their current state.
        int length = Mathf.Min(lockGos.Length, tabControl.TabTitles.Count);
        for (int i = 0; i < length; i++)
        {
            if (tabControl.TabTitles[i].TabPage is BuildTabPage pageScpt)
            {
                if (lockGos[i])
                {
                    lockGos[i].SetActive(!pageScpt.IsUnlock);
                }
                tabControl.TabTitles[i].interactable = pageScpt.IsUnlock;
            }
        }
    }
}
