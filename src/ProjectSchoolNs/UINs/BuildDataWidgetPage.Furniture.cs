/*
 * Shows the furniture build catalogue as a grid of entries. Each entry is either one furniture or
 * one group: any furniture listed in a collect box is folded into its box's single group entry.
 * The entries come from the unlocked furniture filtered by panel type, or from an override list
 * when one is set. Clicking a group fills the linked sub page with that box's templates, with
 * grouping turned off, and shows it. Clicking a single item starts the furniture builder. OnEnable
 * refreshes the grid and follows unlock changes; OnDisable stops any running build and hides the
 * sub page.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FurniturePartPage : BuildDataPartPage<FurnitureUIAgent>, IUITreeElement
    {
        /// <summary>
        /// With all, CollectDatas takes every unlocked furniture whose panel type is not hidden;
        /// any other value keeps only items whose uIPanelType equals it exactly.
        /// </summary>
        [SerializeField] private PlaceableBase.UIPanelType dataFillType;
        [SerializeField] private FurnitureUIWidget furnitureUIWidgetPrefab;
        /// <summary>
        /// Set only by the parent page's Awake on its subPage. When it is non-null, this page is a
        /// sub page: a click on a single item hides the page before building.
        /// </summary>
        public FurniturePartPage Owner { get; private set; }

        public PlaceableBase.UIPanelType DataFillType
        {
            get => dataFillType;
            set => dataFillType = value;
        }

        /// <summary>
        /// When non-null, this list replaces the unlock query in both NeedDisplay and CollectDatas,
        /// and an empty list makes NeedDisplay return false.
        /// </summary>
        private List<Furniture> overrideDatas;

        public FurniturePartPage subPage;
        public new MapFacility MapFacility;
        
        public FurnitureStyleSelectUI furnitureStyleSelectUI;
        /// <summary>
        /// When true, TryAddData adds every furniture as its own entry even if it belongs to a
        /// collect box; the parent sets it on the sub page so a group opens as its members.
        /// </summary>
        public bool disableGroup;
        
        private void Awake()
        {
            if (subPage != null)
            {
                subPage.Owner = this;
            }
        }

        /// <summary>
        /// Unlike CollectDatas, this loop does not skip the hidden panel type, so with all it
        /// returns true as soon as any unlocked furniture exists.
        /// </summary>
        public override bool NeedDisplay()
        {
            if (overrideDatas != null)
            {
                return overrideDatas.Count > 0;
            }

            foreach (var item in Module<SchoolModule>.Instance.GetUnlockFurnitures())
            {
                if (dataFillType == PlaceableBase.UIPanelType.all)
                {
                    return true;
                }
                else
                {
                    if (dataFillType == item.uIPanelType)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void OnInitGridView(GridView gridView)
        {
            base.OnInitGridView(gridView);
            gridView.SetCellComponentPrefab(furnitureUIWidgetPrefab);
        }

        protected override void OnCellClicked(FurnitureUIAgent data)
        {
            // Each id in the box is looked up as a template, ids with no template are skipped, and
            // each template found is cast to Furniture.
            if (subPage != null && data.isFurnitureGroup)
            {
                subPage.gameObject.SetActive(true);
                var furnitures = new List<Furniture>();
                foreach (var furnitureId in data.furnitureBox.Ids)
                {
                    Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureId,
                        out var placeableBase);
                    if (placeableBase != null)
                    {
                        var furniture = (Furniture)placeableBase;
                        furnitures.Add(furniture);
                    }
                }

                if (subPage.furnitureStyleSelectUI != null)
                {
                    subPage.furnitureStyleSelectUI.SetData(data.furnitureBox.style);
                }

                // SetActive(true) above may already have run the sub page's OnEnable refresh with
                // its old list, so the new list and disableGroup are set first and the grid is
                // refreshed again.
                subPage.overrideDatas = furnitures;
                subPage.disableGroup = true;
                subPage.RefreshDatas();
                return;
            }

            // Reaching here means a single item was picked, so any open group sub page is closed.
            if (subPage != null)
            {
                subPage.gameObject.SetActive(false);
            }

            // The sub page hides itself, which runs its OnDisable and stops any active build;
            // EnterBuildMode is then queued for the end of the frame instead of being called
            // directly.
            if (Owner != null)
            {
                gameObject.SetActive(false);
                Singleton<TimerManager>.Instance.AddEndFrameCall(() => { EnterBuildMode(data.furniture); });
                return;
            }

            EnterBuildMode(data.furniture);
        }

        private void EnterBuildMode(Furniture furniture)
        {
            // The builder gets the furniture and starts before build mode is pushed; the optional
            // zoom to 1 needs both the auto-zoom input setting and focus mode.
            GlobalToolsModule.furnitureBuilderV2.SetData(furniture, true);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();

            PushBuildModeFC.EnterBuildMode();


            if (Singleton<GameSettingManager>.Instance.GameSettings.InputSettings.AutoZoomInFurnitureBuilder.RawValue &&
                Singleton<FocusManager>.Instance.IsFocusMode)
            {
                Module<CameraModule>.Instance.MainControl.SetZoom(1);
            }

            // The style comes from this page's own selector only when it holds data; otherwise the
            // builder's selection is cleared so an earlier choice is not reused.
            if (furnitureStyleSelectUI != null && furnitureStyleSelectUI.data != null)
            {
                GlobalToolsModule.furnitureBuilderV2.StyleSelection = furnitureStyleSelectUI.CurrentSelection;
            }
            else
            {
                GlobalToolsModule.furnitureBuilderV2.StyleSelection = null;
            }

            // When an organization is selected and its inspector is open, the inspector switches
            // to its furniture page on the next frame.
            if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget is OrganizationalNs.OrganizationBase &&
                ObjectInspectorPanel.Instance.organizationInspector.gameObject.activeSelf)
            {
                Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
                {
                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.FurniturePageIndex);
                });
            }
        }

        /// <summary>
        /// Matches by case-insensitive substring of the entry's name, which is the group name for
        /// group entries; for example "DESK" matches "Desk lamp". An entry with a null or empty
        /// name never matches.
        /// </summary>
        protected override bool IsMatchSearch(FurnitureUIAgent data, string searchString)
        {
            var dataGetFurnitureName = data.GetName;

            if (String.IsNullOrEmpty(dataGetFurnitureName))
            {
                return false;
            }

            if (dataGetFurnitureName.Contains(searchString, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only stores the list; the grid shows it on the next RefreshDatas.
        /// </summary>
        public void SetFurnitureGroup(List<Furniture> resualt)
        {
            overrideDatas = resualt;
        }

        protected override void CollectDatas()
        {
            // Both caches are cleared so each collection starts with no groups seen and an empty
            // index list.
            list.Clear();
            boxs.Clear();
            if (overrideDatas != null)
            {
                foreach (var item in overrideDatas)
                {
                    TryAddData(item);
                }
            }
            else
            {
                foreach (var item in Module<SchoolModule>.Instance.GetUnlockFurnitures())
                {
                    if (item.uIPanelType != PlaceableBase.UIPanelType.hidden)
                    {
                        if (dataFillType == PlaceableBase.UIPanelType.all)
                        {
                            TryAddData(item);
                        }
                        else
                        {
                            if (dataFillType == item.uIPanelType)
                            {
                                TryAddData(item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// boxs records the collect boxes already added in this collection so that each box yields
        /// one entry; list keeps the agents in the order they were added, and ShowElement uses it
        /// to turn an id into a grid index.
        /// </summary>
        private readonly HashSet<FurnitureCollectBox> boxs = new HashSet<FurnitureCollectBox>();
        private readonly List<FurnitureUIAgent> list = new List<FurnitureUIAgent>();

        /// <summary>
        /// Example: with items A, B and C, where A and B map to box X and grouping is on, the
        /// result is one group entry for X at A's position, followed by a single entry for C.
        /// </summary>
        private void TryAddData(Furniture item)
        {
            FurnitureCollectBox furnitureBox = null;
            Module<MapModule>.Instance.MapFurnitureSubModule.furnitureBoxLink.TryGetValue(item.Id, out furnitureBox);

            if (furnitureBox != null && !disableGroup)
            {
                if (!boxs.Contains(furnitureBox))
                {
                    var furnitureUIAgent = new FurnitureUIAgent()
                    {
                        isFurnitureGroup = furnitureBox != null,
                        furnitureBox = furnitureBox
                    };

                    AddData(furnitureUIAgent);
                    list.Add(furnitureUIAgent);
                    boxs.Add(furnitureBox);
                }
            }
            else
            {
                var furnitureUIAgent = new FurnitureUIAgent()
                {
                    isFurnitureGroup = false,
                    furniture = item
                };
                AddData(furnitureUIAgent);
                list.Add(furnitureUIAgent);
            }
        }

        private void OnEnable()
        {
            Module<SchoolModule>.Instance.OnUnlockFurnitureChanged += OnUnlockFurnitureChanged;
            RefreshDatas();
        }

        private void OnUnlockFurnitureChanged()
        {
            RefreshDatas();
        }

        private void OnDisable()
        {
            Module<SchoolModule>.Instance.OnUnlockFurnitureChanged -= OnUnlockFurnitureChanged;
            // A build is stopped whenever the builder's State is nonzero, so leaving the page does
            // not leave the builder running.
            if (GlobalToolsModule.furnitureBuilderV2.State != 0)
            {
                GlobalToolsModule.furnitureBuilderV2.StopBuild();
            }

            if (subPage != null)
            {
                subPage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The path must parse as a long furniture id, or nothing happens. Only single-furniture
        /// entries are searched, so a furniture folded into a group entry is not found; on a match
        /// the grid scrolls linearly to that index with duration 0.
        /// </summary>
        public void ShowElement(string path)
        {
            if (!long.TryParse(path, out var id))
            {
                return;
            }

            var indexOf = list.FindIndex(tmp => tmp.furniture && tmp.furniture.Id == id);
            if (indexOf >= 0)
            {
                GridView.ScrollTo(indexOf, 0f, EasingCore.Ease.Linear);
            }
        }
    }

    /// <summary>
    /// Wraps a grid entry: isFurnitureGroup decides whether the icon, sources and name getters read
    /// furnitureBox or furniture, and TryAddData sets only the field that is read.
    /// </summary>
    public class FurnitureUIAgent
    {
        public bool isFurnitureGroup;
        public Furniture furniture;
        public FurnitureCollectBox furnitureBox;

        public Sprite GetIcon()
        {
            if (isFurnitureGroup)
            {
                return furnitureBox.BoxIcon;
            }

            return furniture.icon;
        }

        public I_GameContentSources GetSources()
        {
            if (isFurnitureGroup)
            {
                return furnitureBox.sources;
            }

            return furniture.sources;
        }

        public string GetName
        {
            get
            {
                if (isFurnitureGroup)
                {
                    return furnitureBox.GroupName.GetText();
                }

                return furniture.GetFurnitureName();
            }
        }
    }
}
