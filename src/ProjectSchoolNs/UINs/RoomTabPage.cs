/*
 * A build-menu page that lists facilities by organization type and switches between two
 * FacilityPartPage lists: one for new facilities and one for saved blueprints. Awake wires each
 * type tab to OnSelectTab with its array index as the OrganizationType. The all-types tab passes
 * the investment committee type with isAllType set to true. OnEnable resets to the create view,
 * subscribes to facility, blueprint and unlock events (removed again in OnDisable) and refreshes
 * the tabs. That refresh updates the president-management readout and hides tabs whose type has no
 * unlocked, non-obsolete organization. Per-type red points use "Build.Facility.{type}" nodes,
 * which are gathered onto the all-types tab.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.OrganizationSystem;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    ///常规TabPage
    ///CTab = check TabTitle （复选组件）
    /// </summary>
    public class RoomTabPage : BuildTabPage
    {
        [SerializeField]
        CTabTitle allType = null;
        [SerializeField]
        CTabTitle[] types = null;
        [SerializeField]
        FacilityPartPage facilityPartPage = null;
        [SerializeField]
        FacilityPartPage facilityPartPageBlueprint = null;
        [SerializeField]
        private TextMeshProUGUI presidentManagementText = null;
        [SerializeField]
        Button Org_btn = null;
        [SerializeField]
        TipsBlock tipsBlock = null;
        public TweenPlayer tween;

        [SerializeField]
        private Button createButton;
        [SerializeField]
        private Button instantiateButton;

        public bool isShowingTemplate { get; private set; }

        /// <summary>
        /// Selection and search go to whichever list is visible. Switching views therefore
        /// re-selects a tab so the newly shown list receives the current type.
        /// </summary>
        private FacilityPartPage currentPage => isShowingTemplate ? facilityPartPageBlueprint : facilityPartPage;

        public override void ShowElement(string path)
        {
            // Matches the path against tab GameObject names and selects the first match. If
            // nothing matches, the selection is left unchanged.
            for (int i = 0; i < tabControl.TabTitles.Count; i++)
            {
                var tabTitle = tabControl.TabTitles[i];
                if (tabTitle.name == path)
                {
                    tabControl.SelectTab(tabTitle);
                    break;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            allType.SetOpenCallback((OrganizationType.投资委员会investmentCommittee, true), OnSelectTab);
            List<string> allTypeSubRedPointFullNames = new List<string>();

            for (int i = 0; i < types.Length; i++)
            {
                var classify = types[i];
                if (!classify)
                {
                    continue;
                }
                // The array slot doubles as the enum value, so types must be ordered by
                // OrganizationType values. Empty slots are skipped.
                var orgType = (OrganizationType)i;
                classify.SetOpenCallback((orgType, false), OnSelectTab);
                // 校长室不参与GenaralAffairsOffice的筛选和红点显示（数量太少，且直接放在最前面） 
                if (orgType != OrganizationType.校长室PresidentsOffice)
                {
                    classify.RedPointDisplay.FullName = string.Format("Build.Facility.{0}", orgType);
                    allTypeSubRedPointFullNames.Add(classify.RedPointDisplay.FullName);
                }
            }

            facilityPartPage.OnErrorTips = OnErrorTips;
            facilityPartPageBlueprint.OnErrorTips = OnErrorTips;

            // The all-types red point aggregates the type node names collected above.
            allType.RedPointDisplay.SetFullNames(allTypeSubRedPointFullNames);

            if (Org_btn)
            {
                // Clears any listeners already on the button so that only OpenOrganizationPanel
                // runs on click.
                Org_btn.onClick.RemoveAllListeners();
                Org_btn.onClick.AddListener(OpenOrganizationPanel);
            }
            
            createButton.onClick.AddListener(() =>
            {
                ToggleShowingTemplate(false);
            });
            instantiateButton.onClick.AddListener(() =>
            {
                ToggleShowingTemplate(true);
            });

            // The blueprint list starts hidden, matching isShowingTemplate starting out false.
            facilityPartPageBlueprint.gameObject.SetActive(false);
        }

        private void OnErrorTips()
        {
            tween.SetForwardDirectionAndEnabled();
        }

        private void OnEnable()
        {
            // Invoking the create button runs ToggleShowingTemplate(false), so the page always
            // reopens in the create view. It does nothing if that view is already showing.
            createButton.onClick.Invoke();
            
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged += RefreshTabTitles;
            Module<MapModule>.Instance.FacilitySubModule.onBlueprintChange += RefreshBlueprints;
            Module<OrganizationModule>.Instance.OnOrganizationUnlock += RefreshTabTitles;
            RefreshTabTitles();
        }

        private void RefreshTabTitles()
        {
            // Shows "Difficulty/Ability". For example, 12/15 gets the good colour and the normal
            // tip, and 16/15 gets the bad colour and the advice tip. Equal values count as normal.
            presidentManagementText.text =
                $"{Module<OrganizationModule>.Instance.RootOrganization.BearStress.Difficulty}/{Module<OrganizationModule>.Instance.RootOrganization.BearStress.Ability}";

            if (Module<OrganizationModule>.Instance.RootOrganization.BearStress.Difficulty <= Module<OrganizationModule>.Instance.RootOrganization.BearStress.Ability)
            {
                presidentManagementText.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
                tipsBlock.OverrideTipsData = FrameworkNs.Framework.I18nMgr.GetText("当前校长室管理状态正常");
            }
            else
            {
                presidentManagementText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                tipsBlock.OverrideTipsData =
                    FrameworkNs.Framework.I18nMgr.GetText("管理异常文本",
                        "当前校长室管理状态异常，可采取以下方案：\n1.提升校长和其他管理教师的管理能力\n2.建造“班级组”等中层管理设施并合理安排分担管理压力");
            }

            // The pooled set goes back to the pool when the scope is disposed at the end of the
            // method.
            using var _ = CollectionPool.GetHashSetScope(out HashSet<OrganizationType> unlockTypes);
            foreach (var orgId in Module<OrganizationModule>.Instance.UnlockOrganizationIds)
            {
                var org = Module<OrganizationModule>.Instance.GetOrganizationTemplete(orgId) as Organization;
                if (org == null || org.isObsolete)
                {
                    continue;
                }
                OrganizationType orgType = org.type;
                // Because of this mapping the set never holds the president's office type, so a
                // tab in that slot is hidden by the loop below. Unlocking the president's office
                // shows the General Affairs tab instead.
                if (orgType == OrganizationType.校长室PresidentsOffice)
                {
                    orgType = OrganizationType.总务部GeneralAffairsDepartment;
                }
                unlockTypes.Add(orgType);
            }

            for (int i = 0; i < types.Length; i++)
            {
                var tab = types[i];
                if (tab == null)
                {
                    continue;
                }
                tab.gameObject.SetActive(unlockTypes.Contains((OrganizationType)i));
            }
        }

        private void OnDisable()
        {
            Module<MapModule>.Instance.FacilitySubModule.OnFacilityChanged -= RefreshTabTitles;
            Module<MapModule>.Instance.FacilitySubModule.onBlueprintChange -= RefreshBlueprints;
            Module<OrganizationModule>.Instance.OnOrganizationUnlock -= RefreshTabTitles;
        }

        private void OnSelectTab((OrganizationType type, bool isAllType) obj)
        {
            // Closing before the new filter is set and reopening afterwards makes the list reload
            // for the new type.
            currentPage.Close();
            currentPage.OrganizationType = obj.type;
            currentPage.IsAllType = obj.isAllType;
            currentPage.Open();
        }

        /// <summary>
        /// 界面变更时,改变搜索状态
        /// </summary>
        protected override void RefreshState()
        {
            base.RefreshState();
            // Search is switched on after the base refresh, whatever the base set.
            allowSearch = true;
        }

        public override void SetSearchString(string searchString)
        {
            base.SetSearchString(searchString);
            // Only the visible list receives the search string.
            currentPage.SetSearchString(searchString);
        }

        private void OpenOrganizationPanel()
        {
            // Clears the UI state stack first, so the organization panel becomes the only pushed
            // state.
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
            UI_Main.Instance.OrganizationPanel.OpenPanel();
        }

        public void SelectTab(OrganizationType type)
        {
            // All selects the all-types tab. Any other value indexes types by its enum number, and
            // the highlight element is searched among inactive children too.
            CTabTitle tabTitle = type == OrganizationType.All ? allType : types[(int)type];
            tabTitle.SelectTab();
            var highlightUIElement = tabTitle.GetComponentInChildren<HighlightUIElement>(true);
            if (highlightUIElement)
            {
                highlightUIElement.HighLight(tabTitle);
            }
        }

        protected override void OnGetRedPointFullNames(List<string> fullNames)
        {
            base.OnGetRedPointFullNames(fullNames);
            for (int i = 0; i < types.Length; i++)
            {
                if (!types[i])
                {
                    continue;
                }
                OrganizationType orgType = (OrganizationType)i;
                // Skipped so the names stay in line with the red-point nodes assigned in Awake.
                if (orgType == OrganizationType.校长室PresidentsOffice)
                {
                    continue;
                }
                fullNames.Add(string.Format("Build.Facility.{0}", orgType));
            }
        }

        private void ToggleShowingTemplate(bool show)
        {
            // Repeated requests for the current view do nothing.
            if (isShowingTemplate == show)
            {
                return;
            }
            isShowingTemplate = show;
            facilityPartPage.gameObject.SetActive(!show);
            facilityPartPageBlueprint.gameObject.SetActive(show);

            // Slot 9 of types is hidden in blueprint view. If it was the selected tab, selection
            // moves to All.
            CTabTitle tabTitle = types[9];
            tabTitle.gameObject.SetActive(!show);
            if (tabControl.GetCurrentSelectTab() == tabTitle)
            {
                SelectTab(OrganizationType.All);
            }
            else
            {
                var currentTab = tabControl.GetCurrentSelectTab();
                if (currentTab)
                {
                    // 强制刷新
                    currentTab.IsOn = false;
                    currentTab.SelectTab();
                }
            }
        }

        void Update()
        {
            // Each frame re-applies the selected look to the current view's button and the
            // deselected look to the other.
            if (isShowingTemplate)
            {
                createButton.OnDeselect(null);
                instantiateButton.OnSelect(null);
            }
            else
            {
                createButton.OnSelect(null);
                instantiateButton.OnDeselect(null);
            }
        }

        private void RefreshBlueprints()
        {
            // Only the blueprint view is reloaded, by re-selecting its current tab. Without a
            // selected tab nothing happens.
            if (!isShowingTemplate)
            {
                return;
            }
            var currentTab = tabControl.GetCurrentSelectTab();
            if (!currentTab)
            {
                return;
            }
            // 强制刷新
            currentTab.IsOn = false;
            currentTab.SelectTab();
        }
    }
}
