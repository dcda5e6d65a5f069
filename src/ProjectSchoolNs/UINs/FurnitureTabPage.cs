/*
 * Builds the furniture list of the build panel. RefreshDatas collects unlocked furniture into a
 * cache and weights and tags it against the current facility's needs. BuildDropDown turns the
 * property types, service layers and owned DLCs found there into dropdown options.
 * RefreshFilterDatas applies the chosen option and the selected tab to fill the list shown in
 * furniturePartPage. RefreshTabActiveState then hides tabs that the option leaves empty. OnEnable,
 * unlock changes and SetFcilityAndUIType run this chain in that order, because each step reads
 * sets the previous one fills. Tabs map to UIPanelType by their index in types.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.DLCNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ProjectSchoolNs.WorldNs.PlaceableBase;

#endregion

namespace ProjectSchoolNs.UINs
{
    public class FurnitureTabPage : BuildTabPage
    {
        /// <summary>
        /// Tab for UIPanelType.all. The dropdown handlers always return to it after a filter
        /// change.
        /// </summary>
        [SerializeField] private CTabTitle allType;
        /// <summary>
        /// Tab selected by OnEnable when the all tab is not already the current one.
        /// </summary>
        [SerializeField] private CTabTitle defaultTab;
        /// <summary>
        /// Indexed by (int)UIPanelType, so slot i is the tab for that enum value. Null slots are
        /// skipped everywhere.
        /// </summary>
        [SerializeField] private CTabTitle[] types;
        [SerializeField] private FurniturePartPage furniturePartPage;
        [SerializeField] private TMP_Dropdown dropdown;
        /// <summary>
        /// Result of the last RefreshFilterDatas: cached furniture that passes the dropdown filter
        /// and the current tab, in descending priority order.
        /// </summary>
        private List<Furniture>                     filterFurnitures               = new List<Furniture>();
        /// <summary>
        /// Kept index-aligned with furnitureFilters, so a dropdown index picks the matching filter.
        /// </summary>
        private List<TMP_Dropdown.OptionData>       optionDatas                    = new List<TMP_Dropdown.OptionData>();
        private List<FurnitureFilter>               furnitureFilters               = new List<FurnitureFilter>();
        /// <summary>
        /// Property types offered in the dropdown. RefreshDatas fills it from the cache, and only
        /// LevelPoints升级点 is added there.
        /// </summary>
        private HashSet<OrganizationPorpertyType>   filterOrganizationPorpertyTypes = new HashSet<OrganizationPorpertyType>();
        /// <summary>
        /// Service and range-field layers of cached furniture. Each one becomes a dropdown option.
        /// </summary>
        private HashSet<MapFieldLayer>              filterFacilityServiceTypes     = new HashSet<MapFieldLayer>();
        /// <summary>
        /// Furniture the page can list. With a facility it holds each furniture at most once.
        /// Duplicates are blocked through especialFurnitures, or, for ordinary pieces, through the
        /// especial checks just before they are added.
        /// </summary>
        private List<Furniture>                     furnitureCache                 = new List<Furniture>();
        /// <summary>
        /// UIPanelType values that have at least one furniture passing the dropdown filter,
        /// whatever the tab. RefreshTabActiveState uses it to show tabs.
        /// </summary>
        private HashSet<UIPanelType>                filterUITypes                  = new HashSet<UIPanelType>();
        /// <summary>
        /// Active dropdown filter. Its default (OrganizationPorpertyType with value 0) lets every
        /// cached furniture through.
        /// </summary>
        private FurnitureFilter                     propertyType;
        private UIPanelType                         currentSelectUIPanelType;
        /// <summary>
        /// Scratch set reused for each furniture's slot types in RefreshDatas.
        /// </summary>
        private HashSet<int>                        slotSelector = new HashSet<int>();
        /// <summary>
        /// Sort weight per furniture id. A specifically needed furniture gets +2; being
        /// recommended, matching a needed type or matching a needed slot add +1 each. Example: a
        /// piece that is both specifically needed and recommended ends at 3 and sorts above one
        /// that only matches a needed type (1).
        /// </summary>
        private Dictionary<long, int>               priorityDict = new Dictionary<long, int>();
        /// <summary>
        /// Ids required by the facility's operating conditions, whether named directly or matched
        /// by type or slot. Widgets read it through OnNecessaryCheck.
        /// </summary>
        private HashSet<long>                       necessaryFurnitures               = new HashSet<long>();
        /// <summary>
        /// Recommended ids that are also unlocked, a subset of recommendedAllFurnitures.
        /// </summary>
        private HashSet<long>                       recommendedFurnitures             = new HashSet<long>();
        /// <summary>
        /// Every id from the facility's recommendation groups, unlocked or not.
        /// </summary>
        private HashSet<long>                       recommendedAllFurnitures          = new HashSet<long>();
        /// <summary>
        /// In the facility case, ids already added to furnitureCache as recommended or necessary.
        /// It guards against adding them a second time.
        /// </summary>
        private HashSet<long>                       especialFurnitures                = new HashSet<long>();
        private HashSet<int>                        necessaryFurnitureTypeSelectors   = new HashSet<int>();
        private HashSet<int>                        necessarySlotSelectors            = new HashSet<int>();

        /// <summary>
        /// Facility being edited, read from the organization-mode panel rather than passed in.
        /// </summary>
        private MapFacility facility => UI_BuildMode_OrganizationModePanel.instance.currentFacility;

        private Facility currentFacility => facility?.Facility;



        /// <summary>
        /// Selects the tab whose GameObject name equals path. Nothing happens when no tab matches.
        /// </summary>
        public override void ShowElement(string path)
        {
            for (int i = 0; i < tabControl.TabTitles.Count; i++)
            {
                var    tab  = tabControl.TabTitles[i];
                string name = tab.name;
                if (name == path)
                {
                    tabControl.SelectTab(tab);
                    return;
                }
            }
        }

        /// <summary>
        /// Wires the dropdown and every tab callback. Each typed tab gets the red point name
        /// Build.Furniture.{type}, plus a second RedPoint_Perfect node named
        /// BuildMode.FurnitureTab.{type}. That node is spawned under the same parent and copies the
        /// existing red point's local transform, so the two overlap.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            dropdown.onValueChanged.AddListener(OnDropdownChanged);
            allType.SetOpenCallback(UIPanelType.all, OnSelectTab);
            List<string> fullNames = new List<string>();
            for (int i = 0; i < types.Length; i++)
            {
                var test = types[i];
                if (test)
                {
                    var type = (UIPanelType)i;
                    test.SetOpenCallback(type, OnSelectTab);
                    test.RedPointDisplay.FullName = $"Build.Furniture.{type}";
                    fullNames.Add(test.RedPointDisplay.FullName);
                    var rp           = test.RedPointDisplay;
                    var redPointNode = ObjectTable.GetUIDataInstanceComponment<RedPointDisplay>("RedPoint_Perfect",
                        UILayer.MiddleUI, rp.transform.parent);
                    redPointNode.FullName            = $"BuildMode.FurnitureTab.{type.ToString()}";
                    redPointNode.transform.localPosition = rp.transform.localPosition;
                    redPointNode.transform.localRotation = rp.transform.localRotation;
                    redPointNode.transform.localScale    = rp.transform.localScale;
                }
            }
            // The all tab's red point also aggregates the common name, matching
            // OnGetRedPointFullNames.
            fullNames.Add($"Build.Furniture.{UIPanelType.common}");
            // Each list cell is handed the lookup delegates just before its content updates, so
            // widgets query the current sets at display time.
            furniturePartPage.GridView.ListViewContext.OnBeforeUpdateContent += OnBeforeUpdateContent;
            allType.RedPointDisplay.SetFullNames(fullNames);
        }

        /// <summary>
        /// Gives FurnitureUIWidget cells access to the necessary and recommended sets and the owner
        /// facility. Other cell types are left untouched.
        /// </summary>
        private void OnBeforeUpdateContent(IListViewCell obj)
        {
            if (obj is FurnitureUIWidget cg)
            {
                cg.NecessaryCheck   = OnNecessaryCheck;
                cg.RecommendedCheck = OnRecommendedCheck;
                cg.GetOwnerFacility = GetOwnerFacility;
            }
        }

        private MapFacility GetOwnerFacility()
        {
            return facility;
        }

        private bool OnRecommendedCheck(Furniture arg)
        {
            return recommendedFurnitures.Contains(arg.Id);
        }

        private bool OnNecessaryCheck(Furniture arg)
        {
            if (arg == null)
                return false;
            return necessaryFurnitures.Contains(arg.Id);
        }

        /// <summary>
        /// Rebuilds the dropdown from the sets filled by RefreshDatas, so it must run after
        /// RefreshDatas. The order is: option 0 (all, property type 0), then the collected property
        /// types in OrganizationPorpertyTypes order, then the service layers in set enumeration
        /// order, then each owned DLC. optionDatas and furnitureFilters are appended together so
        /// indices stay aligned.
        /// </summary>
        private void BuildDropDown(bool selectDefault)
        {
            dropdown.ClearOptions();
            optionDatas.Clear();
            furnitureFilters.Clear();
            FurnitureFilter fertilityType = default;
            fertilityType.type                    = FurnitureFilter.Type.OrganizationPorpertyType;
            fertilityType.organizationPorpertyType = 0;
            furnitureFilters.Add(fertilityType);
            optionDatas.Add(new TMP_Dropdown.OptionData(Framework.I18nMgr.GetText(nameof(TextTable.全部)),
                SpriteTable.GetSprite(nameof(SpriteTable.ToggleDefault))));
            for (int i = 0; i < OrganizationPorperty.OrganizationPorpertyTypes.Length; i++)
            {
                OrganizationPorpertyType type = OrganizationPorperty.OrganizationPorpertyTypes[i];
                if (filterOrganizationPorpertyTypes.Contains(type))
                {
                    fertilityType                    = default;
                    fertilityType.type                    = FurnitureFilter.Type.OrganizationPorpertyType;
                    fertilityType.organizationPorpertyType = type;
                    furnitureFilters.Add(fertilityType);
                    optionDatas.Add(new TMP_Dropdown.OptionData
                    {
                        image = SpriteTable.GetOrganizationPorpertyTypeIcon(type),
                        text = TextTable.GetOrganizationPorpertyTypeText(type),
                    });
                }
            }
            foreach (MapFieldLayer service in filterFacilityServiceTypes)
            {
                fertilityType         = default;
                fertilityType.type         = FurnitureFilter.Type.ServiceTypes;
                fertilityType.service      = service;
                furnitureFilters.Add(fertilityType);
                optionDatas.Add(new TMP_Dropdown.OptionData
                {
                    image = service.icon,
                    text = service.NameI18n.GetText()
                });
            }

            foreach (var keyValuePair in Singleton<DLCManager>.Instance.OwnedDlcConfig)
            {
                fertilityType      = default;
                fertilityType.type = FurnitureFilter.Type.dlc;
                fertilityType.dlc  = keyValuePair.Value;
                furnitureFilters.Add(fertilityType);
                optionDatas.Add(new TMP_Dropdown.OptionData
                {
                    image = keyValuePair.Value.DLCIcon,
                    text  = keyValuePair.Value.GetName,
                });
            }
            dropdown.AddOptions(optionDatas);
            // Only a default rebuild resets the active filter to option 0. With false,
            // propertyType keeps its previous value and the caller restores the index.
            if (selectDefault)
            {
                propertyType                    = default;
                propertyType.type                    = FurnitureFilter.Type.OrganizationPorpertyType;
                propertyType.organizationPorpertyType = 0;
                // SetValueWithoutNotify keeps OnDropdownChanged from running during the rebuild.
                dropdown.SetValueWithoutNotify(0);
                dropdown.RefreshShownValue();
            }
        }

        /// <summary>
        /// When TryGetValue finds a filter for the index it becomes the active filter; otherwise
        /// the previous one stays. The list is then rebuilt under the all tab. If that tab is
        /// already current, OnSelectTab is called directly; otherwise the all tab is selected
        /// through tabControl.
        /// </summary>
        private void OnDropdownChanged(int selectIndex)
        {
            if (furnitureFilters.TryGetValue(selectIndex, out var propType))
            {
                propertyType = propType;
            }
            if (tabControl.GetCurrentSelectTab() == allType)
            {
                OnSelectTab(UIPanelType.all);
            }
            else
            {
                tabControl.SelectTab(allType);
            }
            // Tab visibility follows filterUITypes, which the new filter has just changed.
            RefreshTabActiveState();
        }

        /// <summary>
        /// Subscribes to unlock changes for as long as the page is enabled, then rebuilds data and
        /// the dropdown with the default filter before choosing the tab.
        /// </summary>
        private void OnEnable()
        {
            Module<SchoolModule>.Instance.OnUnlockFurnitureChanged += OnUnlockFurnitureChanged;
            RefreshDatas();
            BuildDropDown(true);
            if (tabControl.GetCurrentSelectTab() == allType)
            {
                OnSelectTab(UIPanelType.all);
            }
            else
            {
                tabControl.SelectTab(defaultTab);
            }
            RefreshTabActiveState();
        }

        /// <summary>
        /// Keeps the user's dropdown choice across an unlock change. IndexOf finds the same filter
        /// in the rebuilt list by comparing struct field values. The part page is not reopened
        /// here; only filterFurnitures and tab visibility are refreshed.
        /// </summary>
        private void OnUnlockFurnitureChanged()
        {
            RefreshDatas();
            BuildDropDown(false);
            int index = furnitureFilters.IndexOf(propertyType);
            dropdown.SetValueWithoutNotify(index);
            dropdown.RefreshShownValue();
            RefreshFilterDatas();
            RefreshTabActiveState();
        }

        /// <summary>
        /// Records the tab's panel type, recomputes filterFurnitures for it and reopens the part
        /// page with the result.
        /// </summary>
        private void OnSelectTab(UIPanelType obj)
        {
            currentSelectUIPanelType = obj;
            RefreshFilterDatas();
            OpFurniturePartPage();
        }

        /// <summary>
        /// The page is closed before the group and fill type are set and opened afterwards, so it
        /// reopens with the new data.
        /// </summary>
        private void OpFurniturePartPage()
        {
            furniturePartPage.Close();
            furniturePartPage.SetFurnitureGroup(filterFurnitures);
            furniturePartPage.DataFillType = currentSelectUIPanelType;
            furniturePartPage.Open();
        }

        /// <summary>
        /// Clears all derived sets and refills them. With no facility the cache holds every
        /// unlocked furniture that is not especial, and no weights or tags are set.
        /// </summary>
        private void RefreshDatas()
        {
            furnitureCache.Clear();
            necessaryFurnitures.Clear();
            recommendedFurnitures.Clear();
            recommendedAllFurnitures.Clear();
            especialFurnitures.Clear();
            priorityDict.Clear();
            necessaryFurnitureTypeSelectors.Clear();
            necessarySlotSelectors.Clear();
            filterOrganizationPorpertyTypes.Clear();
            filterFacilityServiceTypes.Clear();
            if (!currentFacility)
            {
                furnitureCache.AddRange(Module<SchoolModule>.Instance
                                                            .GetUnlockFurnitures()
                                                            .Where(tmp => !tmp.IsEspecial));
            }
            else
            {
                // The recommendation list may be null; in that case nothing counts as recommended.
                if (currentFacility.RecommendFurniture!=null)
                {
                    foreach (FurnitureIdGroup idGroup in currentFacility.RecommendFurniture)
                    {
                        foreach (long id in idGroup.Ids)
                        {
                            recommendedAllFurnitures.Add(id);
                        }
                    }
                }
                if (currentFacility.OperatingConditions!=null)
                {
                    foreach (FacilityOpenConditions operatingCondition in currentFacility.OperatingConditions)
                    {
                        // Needed furniture types and slot types are stored as selectors matched
                        // against each furniture below. Specific furniture ids are weighted and
                        // marked necessary right away.
                        switch (operatingCondition)
                        {
                            case FurnitureNeeded  fnd:
                                necessaryFurnitureTypeSelectors.Add(fnd.tag.FurnitureTypeID);
                                break;
                            case SpecificFurnitureNeeded snd:
                                priorityDict.TryGetValue(snd.furniture, out var ec);
                                priorityDict[snd.furniture] = ec + 2; //特殊家具必须出现，给高权重
                                necessaryFurnitures.Add(snd.furniture);
                                break;
                            case SlotNeeded slotNeeded:
                                necessarySlotSelectors.Add(slotNeeded.type.InteractiveSlotTypeID);
                                break;
                        }
                    }
                }
                foreach (Furniture furniture in Module<SchoolModule>.Instance.GetUnlockFurnitures())
                {
                    // Recommended furniture enters the cache and especialFurnitures first, so the
                    // later branches see it as already added.
                    if (recommendedAllFurnitures.Contains(furniture.Id))
                    {
                        priorityDict.TryGetValue(furniture.Id, out var ec);
                        priorityDict[furniture.Id] = ec + 1; //推荐家具给普通权重
                        recommendedFurnitures.Add(furniture.Id);
                        especialFurnitures.Add(furniture.Id);
                        furnitureCache.Add(furniture);
                    }
                    // Specifically needed furniture that was already added as recommended moves on
                    // to the next furniture at once, so the type and slot checks do not add weight
                    // to it. Otherwise it is added here.
                    if (necessaryFurnitures.Contains(furniture.Id))
                    {
                        if (!especialFurnitures.Add(furniture.Id))
                            continue;
                        furnitureCache.Add(furniture);
                    }
                    // Matching a needed furniture type makes the piece necessary and adds 1 to its
                    // weight. It is added to the cache only if no earlier branch added it.
                    if (necessaryFurnitureTypeSelectors.Contains(furniture.FurnitureType.FurnitureTypeID))
                    {
                        priorityDict.TryGetValue(furniture.Id, out var ec);
                        priorityDict[furniture.Id] = ec + 1;
                        necessaryFurnitures.Add(furniture.Id);
                        if (especialFurnitures.Add(furniture.Id))
                        {
                            furnitureCache.Add(furniture);
                        }
                    }
                    else
                    {
                        // The slot check only runs for furniture whose type did not match. Its
                        // slot types are gathered into the reused scratch set and compared with
                        // the needed slots.
                        slotSelector.Clear();
                        furniture.GetSlotType(slotSelector);
                        if (slotSelector.Overlaps(necessarySlotSelectors))
                        {
                            priorityDict.TryGetValue(furniture.Id, out var ec);
                            priorityDict[furniture.Id] = ec + 1;
                            necessaryFurnitures.Add(furniture.Id);
                            if (!especialFurnitures.Add(furniture.Id))
                                continue;
                            furnitureCache.Add(furniture);
                        }
                        // What remains is ordinary furniture. It is cached unless it was already
                        // added or is flagged IsEspecial.
                        if (especialFurnitures.Contains(furniture.Id) ||
                            furniture.IsEspecial) continue;
                        furnitureCache.Add(furniture);
                    }
                }
            }
            // Collects the dropdown candidates from the final cache. A furniture may add both a
            // service layer and a range-field layer, and any positive LevelPoints adds that
            // property type.
            for (int i = 0; i < furnitureCache.Count; i++)
            {
                Furniture furniture = furnitureCache[i];
                if (Module<FacilityServiceModule>.Instance.furnitureServiceDict.TryGetValue(furniture.Id, out var fs))
                {
                    filterFacilityServiceTypes.Add(fs);
                }
                if (Module<FacilityServiceModule>.Instance.furnitureRangeFieldDict.TryGetValue(furniture.Id, out var rf))
                {
                    filterFacilityServiceTypes.Add(rf);
                }
                if (furniture.organizationProperty.LevelPoints > 0)
                {
                    filterOrganizationPorpertyTypes.Add(OrganizationPorpertyType.LevelPoints升级点);
                }
            }
        }

        /// <summary>
        /// Rebuilds filterFurnitures and filterUITypes for the current tab, using the matcher
        /// chosen by the active filter's type.
        /// </summary>
        private void RefreshFilterDatas()
        {
            UIPanelType uiPanelType = currentSelectUIPanelType;
            filterUITypes.Clear();
            filterFurnitures.Clear();
            switch (propertyType.type)
            {
                #region 按组织属性类型

                case FurnitureFilter.Type.OrganizationPorpertyType:
                    RefreshByOrganizationPorpertyType(uiPanelType);

                    #endregion

                    break;

                #region 按设施服务类型

                case FurnitureFilter.Type.ServiceTypes:
                    RefreshByFacilityServiceType(uiPanelType);
                    break;

                    #endregion

                #region dlc

                case FurnitureFilter.Type.dlc:
                    RefreshByDLC(uiPanelType);

                    #endregion

                    break;
            }
        }

        /// <summary>
        /// Keeps furniture whose sources equals the selected DLC config. The list is ordered by
        /// descending weight; OrderByDescending is stable, so equal weights keep cache order. Tab
        /// rules: all drops windowsAndDoors, roof, stairs, pillar and plants; common keeps
        /// non-especial pieces; especial keeps necessary or recommended ids; any other tab needs an
        /// exact uIPanelType match.
        /// </summary>
        private void RefreshByDLC(UIPanelType uiPanelType)
        {
            var dlcConfig = propertyType.dlc;
            foreach (var furniture in furnitureCache.OrderByDescending(t => priorityDict.GetValueSafe(t.Id)))
            {
                if (furniture.sources == dlcConfig)
                {
                    filterUITypes.Add(furniture.uIPanelType);
                    if (uiPanelType == UIPanelType.all)
                    {
                        if (furniture.uIPanelType != UIPanelType.windowsAndDoors &&
                            furniture.uIPanelType != UIPanelType.roof       &&
                            furniture.uIPanelType != UIPanelType.stairs     &&
                            furniture.uIPanelType != UIPanelType.pillar     &&
                            furniture.uIPanelType != UIPanelType.plants)
                            filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.common && furniture.IsEspecial == false)
                    {
                        filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.especial)
                    {
                        if (necessaryFurnitures.Contains(furniture.Id) ||
                            recommendedFurnitures.Contains(furniture.Id))
                        {
                            filterFurnitures.Add(furniture);
                        }
                    }
                    else
                    {
                        if (uiPanelType == furniture.uIPanelType)
                            filterFurnitures.Add(furniture);
                    }
                }
            }
        }

        /// <summary>
        /// Same ordering and tab rules as RefreshByDLC. Property type 0 (option 0) passes every
        /// furniture; otherwise the furniture's organizationProperty value for the selected type
        /// must be positive.
        /// </summary>
        private void RefreshByOrganizationPorpertyType(UIPanelType uiPanelType)
        {
            var organizationPorpertyType = propertyType.organizationPorpertyType;
            foreach (var furniture in furnitureCache.OrderByDescending(t => priorityDict.GetValueSafe(t.Id)))
            {
                if (propertyType.type != FurnitureFilter.Type.OrganizationPorpertyType || propertyType.organizationPorpertyType == default ||
                    furniture.organizationProperty[organizationPorpertyType] > 0)
                {
                    filterUITypes.Add(furniture.uIPanelType);
                    if (uiPanelType == UIPanelType.all)
                    {
                        if (furniture.uIPanelType != UIPanelType.windowsAndDoors &&
                            furniture.uIPanelType != UIPanelType.roof       &&
                            furniture.uIPanelType != UIPanelType.stairs     &&
                            furniture.uIPanelType != UIPanelType.pillar     &&
                            furniture.uIPanelType != UIPanelType.plants)
                            filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.common && furniture.IsEspecial == false)
                    {
                        filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.especial)
                    {
                        if (necessaryFurnitures.Contains(furniture.Id) ||
                            recommendedFurnitures.Contains(furniture.Id))
                        {
                            filterFurnitures.Add(furniture);
                        }
                    }
                    else
                    {
                        if (uiPanelType == furniture.uIPanelType)
                            filterFurnitures.Add(furniture);
                    }
                }
            }
        }

        /// <summary>
        /// Same ordering and tab rules as RefreshByDLC. A furniture passes when its id is in the
        /// selected layer's furnitureIds.
        /// </summary>
        private void RefreshByFacilityServiceType(UIPanelType uiPanelType)
        {
            foreach (var furniture in furnitureCache.OrderByDescending(t => priorityDict.GetValueSafe(t.Id)))
            {
                if (propertyType.service.furnitureIds.Contains(furniture.Id))
                {
                    filterUITypes.Add(furniture.uIPanelType);
                    if (uiPanelType == UIPanelType.all)
                    {
                        if (furniture.uIPanelType != UIPanelType.windowsAndDoors &&
                            furniture.uIPanelType != UIPanelType.roof       &&
                            furniture.uIPanelType != UIPanelType.stairs     &&
                            furniture.uIPanelType != UIPanelType.pillar     &&
                            furniture.uIPanelType != UIPanelType.plants)
                            filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.common && furniture.IsEspecial == false)
                    {
                        filterFurnitures.Add(furniture);
                    }
                    else if (uiPanelType == UIPanelType.especial)
                    {
                        if (necessaryFurnitures.Contains(furniture.Id) ||
                            recommendedFurnitures.Contains(furniture.Id))
                        {
                            filterFurnitures.Add(furniture);
                        }
                    }
                    else
                    {
                        if (uiPanelType == furniture.uIPanelType)
                            filterFurnitures.Add(furniture);
                    }
                }
            }
        }

        /// <summary>
        /// Shows each typed tab only if the current filter leaves it at least one furniture. The
        /// all tab is not in types and stays as it is.
        /// </summary>
        private void RefreshTabActiveState()
        {
            for (int i = 0; i < types.Length; i++)
            {
                CTabTitle phitest = types[i];
                if (phitest)
                {
                    UIPanelType test = (UIPanelType)i;
                    phitest.gameObject.SetActive(filterUITypes.Contains(test));
                }
            }
        }

        /// <summary>
        /// Search is always allowed on this page once the base state is refreshed.
        /// </summary>
        protected override void RefreshState()
        {
            base.RefreshState();
            allowSearch = true;
        }

        /// <summary>
        /// Forwards the search text to the part page as well, so its grid filters by it.
        /// </summary>
        public override void SetSearchString(string searchString)
        {
            base.SetSearchString(searchString);
            furniturePartPage.SetSearchString(searchString, true);
        }

        /// <summary>
        /// Runs the full refresh for the facility and then opens the requested tab. RefreshDatas
        /// still reads the facility from the organization-mode panel, not from mapFacility. The red
        /// point of types[1] is named after the facility's organization id, or cleared when there
        /// is no facility.
        /// </summary>
        public void SetFcilityAndUIType(MapFacility mapFacility, UIPanelType panelType)
        {
            furniturePartPage.MapFacility = mapFacility;
            types[1].RedPointDisplay.FullName = mapFacility != null
                ? $"BuildS.{mapFacility.organization.Id}.Furniture.especial"
                : null;
            RefreshDatas();
            BuildDropDown(true);
            RefreshFilterDatas();
            RefreshTabActiveState();
            // The requested tab can be hidden because the current filter leaves it with no pieces.
            // In that case the page falls back to the all tab.
            var switchTo = panelType == UIPanelType.all ? allType : types[(int)panelType];
            if (!switchTo.gameObject.activeSelf)
            {
                switchTo  = allType;
                panelType = UIPanelType.all;
            }
            if (tabControl.GetCurrentSelectTab() == switchTo)
            {
                OnSelectTab(panelType);
            }
            else
            {
                tabControl.SelectTab(switchTo);
            }
            // The active state is refreshed again once the selected tab has been applied.
            RefreshTabActiveState();
        }

        /// <summary>
        /// Unsubscribes from unlock changes and drops the part page's facility, pairing with
        /// OnEnable and SetFcilityAndUIType.
        /// </summary>
        private void OnDisable()
        {
            Module<SchoolModule>.Instance.OnUnlockFurnitureChanged -= OnUnlockFurnitureChanged;
            furniturePartPage.MapFacility                          =  null;
        }

        /// <summary>
        /// Picks the dropdown option for the given property type, or option 0 when there is none.
        /// Assigning value, unlike SetValueWithoutNotify, raises onValueChanged when the index
        /// changes, so OnDropdownChanged applies the filter.
        /// </summary>
        public void SelectTypeFilter(OrganizationPorpertyType organizationPorpertyType)
        {
            for (int i = 0; i < furnitureFilters.Count; i++)
            {
                var filter = furnitureFilters[i];
                if (filter.type == FurnitureFilter.Type.OrganizationPorpertyType &&
                    filter.organizationPorpertyType == organizationPorpertyType)
                {
                    dropdown.value = i;
                    return;
                }
            }
            dropdown.value = 0;
        }

        /// <summary>
        /// Same as the property overload, but matches a service-layer filter by equality.
        /// </summary>
        public void SelectTypeFilter(MapFieldLayer service)
        {
            for (int i = 0; i < furnitureFilters.Count; i++)
            {
                var filter = furnitureFilters[i];
                if (filter.type == FurnitureFilter.Type.ServiceTypes && filter.service == service)
                {
                    dropdown.value = i;
                    return;
                }
            }
            dropdown.value = 0;
        }

        /// <summary>
        /// Selects and highlights the typed tab for type, searching inactive children for the
        /// highlight too. An index outside types throws, and that exception, like any other here,
        /// is logged instead of propagated.
        /// </summary>
        public void SelectTab(UIPanelType type)
        {
            try
            {
                CTabTitle tab = types[(int)type];
                if (!tab)
                    return;
                tab.SelectTab();
                var hl = tab.GetComponentInChildren<HighlightUIElement>(true);
                if (hl)
                {
                    hl.HighLight(tab, true);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Reports the same Build.Furniture.{type} names that Awake assigns, plus the common name.
        /// </summary>
        protected override void OnGetRedPointFullNames(List<string> fullNames)
        {
            base.OnGetRedPointFullNames(fullNames);
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i])
                {
                    var type = (UIPanelType)i;
                    fullNames.Add($"Build.Furniture.{type}");
                }
            }
            fullNames.Add($"Build.Furniture.{UIPanelType.common}");
        }

        /// <summary>
        /// One dropdown entry. Only the field named by type is set and the others keep their
        /// defaults. List.IndexOf compares these structs by field values.
        /// </summary>
        public struct FurnitureFilter
        {
            public enum Type
            {
                OrganizationPorpertyType,
                ServiceTypes,
                dlc,
            }

            public Type                        type;
            public OrganizationPorpertyType    organizationPorpertyType;
            public MapFieldLayer               service;
            public DLCConfig                   dlc;
        }
    }
}
