/*
 * Builds a grouped list of clubs and shows details, automation toggles and a match button for the
 * selected club. Each time the panel is enabled, it rebuilds one tree group per base property
 * type. Each group lists the unlocked, built clubs whose organization template resolves to an
 * Organization, and records each club's element in a dictionary. A click on an element goes
 * through OnSelectedClub to OnSelectClub, which switches between the empty and detail views and
 * binds the widgets to that club. SelectClub lets other code pick a club by club or organization,
 * but only after OnEnable has filled the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix.CharacterSystem;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.UINs
{
    public class ClubMileStonePanel : UIPanelBase
    {
        [SerializeField] private TabControl tabControl = default;
        [SerializeField] private Transform groupParent = default;
        [SerializeField] private TreeViewElement groupPrefab = default;
        [SerializeField] private GameObject emptyGo = default;
        [SerializeField] private GameObject deltailGo = default;
        [SerializeField] private ClubDetailUIWidget clubDetailUIWidget = default;
        
        /// <summary>
        /// Created on the first enable and reused on later enables.
        /// </summary>
        private SimpleElementContainer<TreeViewElement> groups;
        /// <summary>
        /// Maps each listed club to its row element. It is cleared and refilled in OnEnable, and
        /// SelectClub looks clubs up here. A club whose template is not an Organization never gets
        /// an entry.
        /// </summary>
        private Dictionary<ClubBase, TreeViewElement> treeViewElements = new Dictionary<ClubBase, TreeViewElement>();

        [SerializeField] private SimpleToggleOrgWidgetUI autoJoinToggle = default;
        [SerializeField] private SimpleToggleOrgWidgetUI autoFillPlanToggle = default;
        [SerializeField] private SimpleToggleOrgWidgetUI autoManagerToggle = default;
        [SerializeField] private ClubMatchDispatchButton Matchbutton;
        
        // ------- 覆写方法 --------

        protected override void OnEnable()
        {
            base.OnEnable();
            var module = Module<ClubModule>.Instance;

            if (groups == null)
            {
                groups = new SimpleElementContainer<TreeViewElement>(groupPrefab, groupParent);
            }
            
            // The scope hands out group elements through TakeOne. It is disposed in the finally
            // block so it is closed even if building a group throws.
            var groupScope = groups.InitVisibleElementByScope();
            try
            {
                // Cleared before rebuilding so lookups never reach elements from a previous
                // enable.
                treeViewElements.Clear();
                Matchbutton.isOpenByClubMileStone = true;
                // The order of these four calls is the order the groups appear. A property type
                // with no qualifying club adds no group, because AddElement returns early.
                AddElement(BasePropertyType.Memory);
                AddElement(BasePropertyType.Intelligence);
                AddElement(BasePropertyType.Perceptivity);
                AddElement(BasePropertyType.Corporeity);  
                void AddElement(BasePropertyType basePropertyType)
                {
                    // The pooled list is returned when the local function exits, including on the
                    // early return below.
                    using var _list = CollectionPool.GetCollectionScope(out List<ClubBase> clubs);
                    // A club is kept only if its config is unlocked, its basePropertyType matches
                    // this group and it is built.
                    clubs.AddRange(module.ClubDict.Values.Where(t => t.ClubConfig.Unlock && t.ClubConfig.basePropertyType == basePropertyType && t.IsBuild));
                    if (clubs.Count <= 0)
                    {
                        return;
                    }
                    
                    //加一个大类
                    var icon = SpriteTable.GetBasePropertyIcon(basePropertyType, SpriteTable.Size.small);
                    // The group title is the localized category name of the property type followed
                    // by a localized club suffix.
                    var groupName = TextTable.CategoryTypeText(basePropertyType.BasePropertyToCagegory()) + Framework.I18nMgr.GetText("社团");
                    var color = ColorPlatteUtil.GetColorByBasePropertyType(basePropertyType);
                    
                    TreeViewElement groupElement = groupScope.TakeOne();
                    groupElement.SetContent(icon, groupName);
                    groupElement.SetTextColor(color);
                    // Each tab title created under this group is passed to OnElementCreated so the
                    // tab control registers it.
                    groupElement.OnElementCreated = OnElementCreated;
                    
                    // Child rows for this group come from this scope, which closes when AddElement
                    // returns.
                    using var taskScope = groupElement.Elements.InitVisibleElementByScope();
                    foreach (var club in clubs)
                    {
                        // 有组织就可以加进列表
                        bool isDraw = false;
                        Organization org = null;
                        // Clubs whose template lookup fails or is not an Organization are skipped
                        // silently. They get no row and no dictionary entry.
                        if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(club.ClubConfig.OrgTemplateId, out var tOrg)
                            && tOrg is Organization tMyorg)
                        {
                            isDraw = true;
                            org = tMyorg;
                        }

                        if (isDraw)
                        {
                            var element = taskScope.TakeOne();
                            // The club is stored on the element so OnSelectedClub can get it back
                            // when the row is selected.
                            element.CacheData = club;
                            element.OnSelected = OnSelectedClub;
                            element.SetContent(org.GetIcon(), org.GetOrganizationTemplateName());
                            element.SetBgColor(color);
                            treeViewElements[club] = element;
                        }
                    }
                }
            }
            finally
            {
                groupScope.Dispose();
            }
        }

        private void OnElementCreated(TreeViewElement obj)
        {
            // Registering the title lets the tab control handle selection among rows. SelectClub
            // relies on this through TabTitle.SelectTab.
            tabControl.AddTabTitle<TabTitle>(obj.TabTitle);
        }

        private void OnSelectedClub(TreeViewElement obj)
        {
            // An element without a club shows the empty state and hides the details and the match
            // button.
            if (obj.CacheData is not ClubBase club)
            {
                if (emptyGo)
                {
                    emptyGo.SetActive(true);
                }

                if (deltailGo)
                {
                    deltailGo.SetActive(false);
                }

                if (Matchbutton)
                {
                    Matchbutton.gameObject.SetActive(false);
                }

                return;
            }

            OnSelectClub(club);
        }

        private void OnSelectClub(ClubBase club)
        {
            if (emptyGo)
            {
                emptyGo.SetActive(false);
            }

            if (deltailGo)
            {
                deltailGo.SetActive(true);
            }

            // organization stays null when the template is not an Organization. The unlock state
            // is checked separately below, so the two can differ.
            Organization organization = null;
            bool isOpen = false;
            if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(club.ClubConfig.OrgTemplateId, out var tOrg) 
                && tOrg is Organization tMyOrg)
            {
                organization = tMyOrg;
            }

            if (Module<OrganizationModule>.Instance.IsUnlockOrganization(club.ClubConfig.OrgTemplateId))
            {
                isOpen = true;
            }
            
            var isBuild = club.IsBuild;
            clubDetailUIWidget.SetData(new ClubDetailUIContext()
            {
                Club = club,
                IsUnlock = isOpen,
                IsBuild = isBuild,
                TemplatedOrganization = organization
            });
            // Each toggle shows the club's current flag and writes changes straight back to
            // club.ClubWidget through its closure.
            autoJoinToggle.SetData(Framework.I18nMgr.GetText("自动加入社团成员"), club.ClubWidget.AutoRecruit,
                b => { club.ClubWidget.AutoRecruit = b; });
            autoManagerToggle.SetData(Framework.I18nMgr.GetText("自动选择社长"), club.ClubWidget.AutoSelectCaptain,
                b => { club.ClubWidget.AutoSelectCaptain = b; });
            autoFillPlanToggle.SetData(Framework.I18nMgr.GetText("自动填充训练安排"), club.ClubWidget.AutoFillPoint,
                b => { club.ClubWidget.AutoFillPoint = b; });
            Matchbutton.SetClub(club);
        }


        /// <summary>
        /// 选择社团
        /// </summary>
        /// <param name="club"></param>
        public void SelectClub(ClubBase club)
        {
            // Clubs not listed in OnEnable are ignored. An already selected row is refreshed
            // directly, and otherwise its tab is selected, which leads to OnSelectedClub.
            if (treeViewElements.TryGetValue(club, out var element))
            {
                if (element.IsSelect)
                {
                    OnSelectClub(club);
                }
                else
                {
                    element.TabTitle.SelectTab();
                }
            }
        }

        public void SelectClub(Organization organization)
        {
            // A template id of 0 is treated as no template, so nothing is selected.
            if (organization.TemplateId == 0)
            {
                return;
            }

            // Organizations with no matching club are ignored.
            if (!Module<ClubModule>.Instance.TryGetClubFromOrganization(organization, out var club))
            {
                return;
            }

            SelectClub(club);
        }
    }
}
