/*
 * Keeps one floating title per map facility and decides each frame whether it appears and where.
 * Entries sit in both a list and an id-keyed dictionary that hold the same TitleUIInfo objects;
 * they are filled once loading has finished and then follow the map's add and remove facility
 * events. Update hides titles by earthquake, floor, organization state and screen bounds, and
 * positions the visible ones. For a title that does not exist yet, Update only sets IsCreating;
 * the frame-spread updater, which walks the same list, later instantiates it and pushes display
 * mode, size, refresh and selection state into each FacilityTitleUI. Event handlers only set flags
 * or call refresh methods on titles that are already created.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FacilityTitleController : MonoBehaviour, IEventListener
    {
        /// <summary>
        /// Iteration order for Update and the frame-spread updater; every entry here also sits in
        /// infoDict under its facility's InstanceId, and the handlers add to and remove from both
        /// together.
        /// </summary>
        private readonly List<TitleUIInfo> titleUIInfos = new List<TitleUIInfo>();
        /// <summary>
        /// Lookup by facility InstanceId for the event handlers; the ContainsKey checks keep one
        /// entry per facility even when Init and OnAddFacility both see the same id.
        /// </summary>
        private readonly Dictionary<long, TitleUIInfo> infoDict = new Dictionary<long, TitleUIInfo>(64);

        /// <summary>
        /// Tables indexed by zoom; the Switch runtime uses lowPlatformConfig and every other
        /// platform uses this one.
        /// </summary>
        [SerializeField] private PlatformConfig standardPlatformConfig;
        [SerializeField] private PlatformConfig lowPlatformConfig;

        /// <summary>
        /// When set, a title whose screen position falls outside screenRect is hidden like any
        /// other hidden title.
        /// </summary>
        [SerializeField] private bool enableOutsideHide;

        [SerializeField] private Vector2 hideBorder;

        [SerializeField] private Transform container;
        /// <summary>
        /// Built in Awake over titleUIInfos itself, so entries added to or removed from that list
        /// are what it processes.
        /// </summary>
        private FrameSpreadUpdater<TitleUIInfo> toUpdateFSU;
        /// <summary>
        /// Zoom seen on the previous Update; comparing against it is how a zoom change is detected
        /// and SizeChanged set on every entry.
        /// </summary>
        private int curCameraZoom;
        /// <summary>
        /// Either 0 or 1, chosen from CollapseZoom each frame; FacilityTitleUI.Refresh uses it as
        /// an index into its displays array.
        /// </summary>
        private int displayMode;
        /// <summary>
        /// Title scale for the current zoom, applied through Refresh when an entry's SizeChanged is
        /// set.
        /// </summary>
        private float currentSize;

        private void Awake()
        {
            // Loaded before any title can be created, since UpdateFacilityTitleUI instantiates
            // from it.
            prefab = ObjectTable.GetUIData<FacilityTitleUI>("FacilityTitleV3");
            // Creation and refresh of each entry run through this updater rather than directly in
            // Update, under the interval, element cap and frame limits set here.
            toUpdateFSU = new FrameSpreadUpdater<TitleUIInfo>(titleUIInfos, UpdateFacilityTitleUI)
            {
                UpdateInterval = 0.02f,
                UpdateDuration = 0.01f,
                MaxElementsPerUpdate = 30,
                MaxDurationFrame = 15
            };

            // While loading or processing an archive the facility list is not read; Init waits for
            // the loading state callback instead.
            if (Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;
            }
            else
            {
                Init();
            }

            // Example: with hideBorder (50, 30) on a 1920x1080 screen the rect spans x from -50 to
            // 1920 and y from -30 to 1080.
            screenRect = new Rect(-hideBorder.x, -hideBorder.y, Screen.width + hideBorder.x,
                Screen.height + hideBorder.y);
        }

        /// <summary>
        /// Guards Init against a second run and keeps Update idle until the entries exist.
        /// </summary>
        private bool isInit;

        private void Init()
        {
            if (isInit)
            {
                return;
            }

            isInit = true;

            // Seeds entries for facilities that already exist; it only registers them and creates
            // no titles.
            foreach (var (id, mapFacility) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
            {
                if (!infoDict.ContainsKey(id))
                {
                    var info = new TitleUIInfo()
                    {
                        MapFacility = mapFacility
                    };
                    infoDict[id] = info;
                    titleUIInfos.Add(info);
                }
            }

            // Subscribed after seeding, so later facilities arrive through OnAddFacility;
            // OnDestroy removes these handlers.
            Module<MapModule>.Instance.FacilitySubModule.OnAddFacility += OnAddFacility;
            Module<MapModule>.Instance.FacilitySubModule.OnRemoveFacility += OnRemoveFacility;
        }

        private void OnLoadingStateChanged(object sender, GameLoadingEventArgs e)
        {
            // Unsubscribes before calling Init, so Init is called from this path on the first
            // state change only.
            Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
            Init();
        }

        private void OnEnable()
        {
            // Both facility detail and operation progress events go to OnFacilityDetailChanged,
            // which only marks the entry for refresh.
            EventHelper.Register<MapLogicEvent, FacilityDetailChangedEA>(this,
                MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);

            EventHelper.Register<MapLogicEvent, FacilityOperationProgressChangedEA>(this,
                MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityDetailChanged);

            EventHelper.Register<UIEvent, I_Selecteable>(this, UIEvent.OnInspectorTargetChanged, OnOpenInspector);
            FrameworkNs.Framework.I18nMgr.OnLanguageChanged += I18nMgrOnOnLanguageChanged;
            Module<OrganizationModule>.Instance.OnOrganizationNameChanged += OnOrganizationNameChanged;
            Module<OrganizationModule>.Instance.OnOrganizationIconChanged += OnOrganizationIconChanged;
        }


        private void OnDisable()
        {
            // Removes exactly the handlers OnEnable added, so enabling again does not double them.
            EventHelper.Unregister<MapLogicEvent, FacilityDetailChangedEA>(this,
                MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);

            EventHelper.Unregister<MapLogicEvent, FacilityOperationProgressChangedEA>(this,
                MapLogicEvent.OnFacilityOperationProgressChanged, OnFacilityDetailChanged);
            EventHelper.Unregister<UIEvent, I_Selecteable>(this, UIEvent.OnInspectorTargetChanged, OnOpenInspector);
            FrameworkNs.Framework.I18nMgr.OnLanguageChanged -= I18nMgrOnOnLanguageChanged;

            Module<OrganizationModule>.Instance.OnOrganizationNameChanged -= OnOrganizationNameChanged;
            Module<OrganizationModule>.Instance.OnOrganizationIconChanged -= OnOrganizationIconChanged;
        }

        private void OnDestroy()
        {
            Module<MapModule>.Instance.FacilitySubModule.OnAddFacility -= OnAddFacility;
            Module<MapModule>.Instance.FacilitySubModule.OnRemoveFacility -= OnRemoveFacility;
            // Drops the references each entry holds before clearing both collections; this method
            // destroys no title GameObjects.
            foreach (var var in titleUIInfos)
            {
                var.FacilityTitleUI = null;
                var.MapFacility = null;
            }

            titleUIInfos.Clear();
            infoDict.Clear();
            currentSelectUIInfo = null;
        }

        private void Update()
        {
            if (!isInit)
            {
                return;
            }

            IMainCameraControl mainCameraControl = Module<CameraModule>.Instance.MainControl;
            // Without a main camera there is no zoom to index the tables with, so nothing updates
            // this frame.
            if (mainCameraControl == null)
            {
                return;
            }

            int last = curCameraZoom;
            curCameraZoom = mainCameraControl.Zoom;
            // Rebuilt every frame so a change of screen resolution is followed.
            screenRect = new Rect(-hideBorder.x, -hideBorder.y, Screen.width + hideBorder.x,
                Screen.height + hideBorder.y);
            bool zoomChanged = last != curCameraZoom;

            PlatformConfig platformConfig =
                PlatformUtil.IsPlatform(RuntimePlatform.Switch) ? lowPlatformConfig : standardPlatformConfig;
            // Example: with CollapseZoom 3, zoom 2 gives mode 1, and zoom 3 or more gives mode 0.
            displayMode = curCameraZoom < platformConfig.CollapseZoom ? 1 : 0;
            // Zoom is used directly as an array index, so HeightByZoom and SizeByZoom need an
            // entry for every zoom the camera can report.
            var height = platformConfig.HeightByZoom[curCameraZoom];
            currentSize = platformConfig.SizeByZoom[curCameraZoom];
            // Fraction of the remaining height gap closed per frame: at 60 fps about 0.083, so
            // roughly 8 percent; Mathf.Lerp clamps it, so a frame of 0.2 s or longer snaps
            // straight to the target.
            float interpolationRate = Time.unscaledDeltaTime * 5;
            bool isEarthquaking =
                Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking;


            // Shared across the loop and only read for entries that passed the position step this
            // iteration.
            var topWorldPos = new Vector3();
            foreach (var info in titleUIInfos)
            {
                var mapFacility = info.MapFacility;

                if (zoomChanged)
                {
                    // Set on every entry, shown or not; it is cleared only after a Refresh call on
                    // a shown title.
                    info.SizeChanged = true;
                }

                // An entry with no occupied cells is hidden here, which also keeps the Occupy[0]
                // read below from running on an empty list.
                var hide = isEarthquaking || mapFacility.hideTitle || mapFacility.Room.Occupy.Count == 0;

                if (!hide && mapFacility.organization)
                {
                    hide |= mapFacility.organization.isBroken;
                }

                if (!hide)
                {
                    // Inside rooms show only on a floor they list; outside rooms show on any
                    // current floor at or above one of their floors. Example: an outside room
                    // listing floors 2 and 3 is hidden while viewing floor 1 and shown from floor
                    // 2 up.
                    if (mapFacility.Room.FloorInfos.Count > 0)
                    {
                        switch (mapFacility.Facility.roomType)
                        {
                            case roomType.inside:
                                hide |= !mapFacility.Room.FloorInfos.ContainsKey(Module<MapModule>.Instance
                                    .FloorViewSubModule.CurrentFloor);
                                break;
                            case roomType.outside:
                                bool temp = false;
                                foreach (var (floor, floorInfo) in mapFacility.Room.FloorInfos)
                                {
                                    if (Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor >= floor)
                                    {
                                        temp = true;
                                        break;
                                    }
                                }

                                hide |= !temp;
                                break;
                        }
                    }
                    else
                    {
                        // Without floor data, the first occupied cell's y is taken as the room's
                        // floor, under the same inside and outside rules.
                        int floor = mapFacility.Room.Occupy[0].y;
                        switch (mapFacility.Facility.roomType)
                        {
                            case roomType.inside:
                                hide |= !(Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor == floor);
                                break;
                            case roomType.outside:
                                hide |= Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor < floor;
                                break;
                        }
                    }
                }

                if (!hide)
                {
                    var topWorldPosInt = mapFacility.GetFacilityBottomCenter(Module<MapModule>.Instance
                        .FloorViewSubModule.CurrentFloor);

                    // CurrentHeight starts at 0 for a new entry, so its title eases up toward the
                    // zoom height instead of appearing there at once.
                    info.CurrentHeight = Mathf.Lerp(info.CurrentHeight, height, interpolationRate);
                    // The grid position raised by the eased height goes to world and then to
                    // screen coordinates; created titles are placed at this point directly.
                    topWorldPos =
                        PixelPerfactHelper
                            .WorldPosToRealScreenPos(TiledMapTransfrom.GridPosToworldPos(
                                topWorldPosInt + new Vector3(0, info.CurrentHeight, 0)));


                    if (enableOutsideHide)
                    {
                        // The screen test uses the position just computed, so off-screen titles
                        // hide in the same frame.
                        hide |= !screenRect.Contains(topWorldPos);
                    }
                }

                if (hide)
                {
                    // With Show false, UpdateFacilityTitleUI skips this entry's refresh, and its
                    // pending NeedRefresh and SizeChanged stay set until it shows again.
                    info.Show = false;

                    if (info.IsCreated && info.FacilityTitleUI.gameObject.activeSelf)
                    {
                        // Deactivating makes FacilityTitleUI forget its active display, so the
                        // next Refresh shows and fully refreshes it again.
                        info.FacilityTitleUI.gameObject.SetActive(false);
                    }

                    continue;
                }


                if (info.IsCreated)
                {
                    info.Show = true;
                    info.FacilityTitleUI.transform.position = topWorldPos;
                }
                else
                {
                    // Update never instantiates; it only marks the entry, and the updater creates
                    // the title on a later pass.
                    if (!info.IsCreating)
                    {
                        info.IsCreating = true;
                    }
                }
            }

            if (titleUIInfos.Count > 0)
            {
                // Runs after every entry has its Show flag and position for this frame.
                toUpdateFSU.Update(0);
            }
        }

        private FacilityTitleUI prefab;

        /// <summary>
        /// Registers a new facility without a title; Update decides when it gets one. A null
        /// facility or an id already present is ignored.
        /// </summary>
        private void OnAddFacility(MapFacility mapFacility)
        {
            if (mapFacility == null)
            {
                return;
            }

            if (infoDict.ContainsKey(mapFacility.InstanceId))
            {
                return;
            }

            var info = new TitleUIInfo()
            {
                MapFacility = mapFacility
            };
            infoDict[mapFacility.InstanceId] = info;
            titleUIInfos.Add(info);
        }

        /// <summary>
        /// Removes the entry from both collections, destroys its title if one exists and clears its
        /// flags, so a leftover reference to the entry makes UpdateFacilityTitleUI do nothing with
        /// it.
        /// </summary>
        private void OnRemoveFacility(MapFacility mapFacility)
        {
            if (mapFacility == null)
            {
                return;
            }

            if (!infoDict.Remove(mapFacility.InstanceId, out var info))
            {
                return;
            }

            titleUIInfos.Remove(info);

            if (info.FacilityTitleUI)
            {
                Destroy(info.FacilityTitleUI.gameObject);
                info.FacilityTitleUI = null;
            }

            info.IsCreated = false;
            info.IsCreating = false;
            info.MapFacility = null;
        }

        /// <summary>
        /// Called per entry by the frame-spread updater. A creating entry whose facility the map no
        /// longer has is dropped; otherwise its title is instantiated under container, bound and
        /// marked created, and the method returns, so the first Refresh comes on a later pass.
        /// Created, shown entries get the current mode, size and flags through Refresh, and then
        /// NeedRefresh and SizeChanged are cleared.
        /// </summary>
        private void UpdateFacilityTitleUI(float dt, TitleUIInfo info)
        {
            if (info.IsCreating)
            {
                if (!info.FacilityTitleUI)
                {
                    if (!Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacility(
                            info.MapFacility.InstanceId, out var mapFacility))
                    {
                        titleUIInfos.Remove(info);
                        infoDict.Remove(info.MapFacility.InstanceId);
                        return;
                    }

                    var ui = Instantiate(prefab, container);

                    ui.SetData(mapFacility);
                    info.FacilityTitleUI = ui;
                    info.IsCreated = true;
                    info.IsCreating = false;
                    return;
                }
            }

            if (info.IsCreated)
            {
                if (info.Show)
                {
                    info.FacilityTitleUI.Refresh(displayMode, info.SizeChanged, currentSize, info.NeedRefresh,
                        info.IsSelect);
                    info.NeedRefresh = false;
                    info.SizeChanged = false;
                }
            }
        }


        /// <summary>
        /// Only Organization instances linked to a tracked facility reach a title; titles not yet
        /// created get the name through RefreshUI when their first display is shown.
        /// </summary>
        private void OnOrganizationNameChanged(OrganizationBase obj)
        {
            if (obj is not Organization organization)
            {
                return;
            }

            if (organization.MapFacility == null)
            {
                return;
            }

            if (!infoDict.TryGetValue(organization.MapFacility.InstanceId, out var info))
            {
                return;
            }

            if (info.IsCreated)
            {
                info.FacilityTitleUI.RefreshFacilityName();
            }
        }

        /// <summary>
        /// Same lookup as the name handler, but refreshes the icon.
        /// </summary>
        private void OnOrganizationIconChanged(OrganizationBase obj)
        {
            if (obj is not Organization organization)
            {
                return;
            }

            if (organization.MapFacility == null)
            {
                return;
            }

            if (!infoDict.TryGetValue(organization.MapFacility.InstanceId, out var info))
            {
                return;
            }

            if (info.IsCreated)
            {
                info.FacilityTitleUI.RefreshFacilityIcon();
            }
        }

        private void I18nMgrOnOnLanguageChanged(FrameworkNs.LocalizationNs.Language language)
        {
            // Covers every created title, hidden ones included.
            foreach (var info in titleUIInfos)
            {
                if (info.IsCreated)
                {
                    info.FacilityTitleUI.RefreshUI();
                }
            }
        }

        /// <summary>
        /// Only flags the entry; the redraw happens in Refresh the next time the updater reaches it
        /// while it is shown.
        /// </summary>
        private void OnFacilityDetailChanged(FacilityEA args)
        {
            if (infoDict.TryGetValue(args.FailityInstanceId, out var info))
            {
                info.NeedRefresh = true;
            }
        }

        /// <summary>
        /// Resolves the inspected object to a facility: an Organization through its MapFacility, a
        /// FurnitureInstance through the facility of the Room that owns it. Anything else, or a
        /// facility without an entry, clears the selection. At most one entry carries IsSelect, and
        /// Refresh later applies it to the title.
        /// </summary>
        private void OnOpenInspector(I_Selecteable obj)
        {
            MapFacility mapFacility = null;
            if (obj is Organization organization)
            {
                if (organization != null)
                {
                    if (organization.MapFacility != null)
                    {
                        mapFacility = organization.MapFacility;
                    }
                }
            }
            else if (obj is FurnitureInstance instance)
            {
                if (instance.Owner is Room room)
                {
                    if (room.facility != null)
                    {
                        mapFacility = room.facility;
                    }
                }
            }

            if (mapFacility == null || !infoDict.TryGetValue(mapFacility.InstanceId, out var info))
            {
                OnCloseInspector();
                return;
            }

            if (currentSelectUIInfo == info)
            {
                return;
            }

            if (currentSelectUIInfo != null)
            {
                currentSelectUIInfo.IsSelect = false;
            }

            currentSelectUIInfo = info;
            if (currentSelectUIInfo != null)
            {
                currentSelectUIInfo.IsSelect = true;
            }
        }

        /// <summary>
        /// The title itself deselects on its next Refresh, once it is shown.
        /// </summary>
        private void OnCloseInspector()
        {
            if (currentSelectUIInfo != null)
            {
                currentSelectUIInfo.IsSelect = false;
                currentSelectUIInfo = null;
            }
        }

        /// <summary>
        /// Per-facility state shared by Update, the updater callback and the event handlers.
        /// Creation goes from neither flag set, to IsCreating set by Update, to IsCreated set by
        /// UpdateFacilityTitleUI.
        /// </summary>
        private class TitleUIInfo
        {
            public bool IsCreating;
            public bool IsCreated;

            public MapFacility MapFacility;
            public float CurrentHeight;
            public bool IsSelect;
            public bool NeedRefresh;
            public bool SizeChanged;

            public bool Show;

            public FacilityTitleUI FacilityTitleUI;
        }


        /// <summary>
        /// The entry whose IsSelect is true, or null; OnOpenInspector and OnCloseInspector keep the
        /// two in step.
        /// </summary>
        private TitleUIInfo currentSelectUIInfo;

        [Serializable]
        private class PlatformConfig
        {
            public int CollapseZoom;
            public float[] SizeByZoom;
            public float[] HeightByZoom;
        }

        /// <summary>
        /// Refreshed in Awake and in every Update from hideBorder and the current screen size.
        /// </summary>
        private Rect screenRect;
    }
}
