using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A group of tab titles of which at most one is selected: selecting one closes the one before
    /// (and its page) and raises OnSelectChanged. When it starts with none selected, the first
    /// title is selected.
    /// </summary>
    public class TabControl : MonoBehaviour
    {
        [SerializeField] private List<TabTitle> tabTitles = new List<TabTitle>();
        [SerializeField] private Transform tabTitleContainer;

        private TabTitle current;
        private bool initialized;

        /// <summary>
        /// Raised after the selection changed.
        /// </summary>
        public UnityEvent OnSelectChanged { get; } = new UnityEvent();

        /// <summary>
        /// Raised after titles were added.
        /// </summary>
        public UnityEvent OnTabTitleChanged { get; } = new UnityEvent();

        public List<TabTitle> TabTitles
        {
            get
            {
                Initialize();
                return tabTitles;
            }
        }

        /// <summary>
        /// Where titles added without a parent go.
        /// </summary>
        public Transform TabTitleContainer => tabTitleContainer ? tabTitleContainer : transform;

        public bool IsSelectFirst => TabTitles.Count > 0 && GetCurrentSelectIndex() == 0;

        public bool IsSelectLast => TabTitles.Count > 0 && GetCurrentSelectIndex() == TabTitles.Count - 1;

        private void Initialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            foreach (var title in tabTitles)
            {
                if (title)
                {
                    title.Control = this;
                    if (title.TabPage && !title.IsOn)
                    {
                        title.TabPage.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            if (current == null && TabTitles.Count > 0)
            {
                SelectFirstTab();
            }
        }

        public T AddTabTitle<T>(T title) where T : TabTitle
        {
            Initialize();
            if (title.transform.parent == null)
            {
                title.transform.SetParent(TabTitleContainer, false);
            }
            title.Control = this;
            // a title destroyed or taken out of its parent (as DestroyAllChild does before destroying) leaves the control
            tabTitles.RemoveAll(t => !t || !t.transform.parent);
            if (!tabTitles.Contains(title))
            {
                tabTitles.Add(title);
            }
            OnTabTitleChanged.Invoke();
            return title;
        }

        public void AddTabTitles<T>(IEnumerable<T> titles) where T : TabTitle
        {
            foreach (var title in titles)
            {
                AddTabTitle(title);
            }
        }

        public TabTitle GetCurrentSelectTab()
        {
            return current;
        }

        /// <summary>
        /// -1 when no title of the list is selected.
        /// </summary>
        public int GetCurrentSelectIndex()
        {
            return current ? TabTitles.IndexOf(current) : -1;
        }

        /// <summary>
        /// Selecting the selected title again does nothing.
        /// </summary>
        public void SelectTab(TabTitle title)
        {
            Initialize();
            if (title == null || (title == current && title.IsOn))
            {
                return;
            }
            title.Control = this;
            var previous = current;
            current = title;
            if (previous && previous != title)
            {
                previous.SetState(false);
            }
            title.SetState(true);
            OnSelectChanged.Invoke();
        }

        public void SelectTab(int index)
        {
            if (index >= 0 && index < TabTitles.Count)
            {
                SelectTab(TabTitles[index]);
            }
        }

        /// <summary>
        /// Selects the first title whose page is named name, or else whose object is.
        /// </summary>
        public void SelectTab(string name)
        {
            var title = TabTitles.Find(t => t && t.TabPage && t.TabPage.TabPageName == name)
                ?? TabTitles.Find(t => t && t.name == name);
            if (title)
            {
                SelectTab(title);
            }
        }

        public void SelectFirstTab()
        {
            SelectTab(0);
        }

        public void SelectLastTab()
        {
            SelectTab(TabTitles.Count - 1);
        }

        public void SelectNextTab()
        {
            SelectTab(GetCurrentSelectIndex() + 1);
        }

        public void SelectPreviousTab()
        {
            int index = GetCurrentSelectIndex();
            if (index > 0)
            {
                SelectTab(index - 1);
            }
        }

        /// <summary>
        /// Closes the selected title, so that selecting it again opens it again.
        /// </summary>
        public void UnselectTab()
        {
            if (current == null)
            {
                return;
            }
            var previous = current;
            current = null;
            if (previous)
            {
                previous.SetState(false);
            }
            OnSelectChanged.Invoke();
        }
    }
}
