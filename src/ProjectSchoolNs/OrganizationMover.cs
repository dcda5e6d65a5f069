/*
 * Lets the player move an existing organization's room, clone it, or create one from a blueprint,
 * all with a cursor-following preview. StartMove, TryClone and CreateFromTemplate store the
 * config, price and mode; StartBuild then leads to StartBuildInternal, which records the original
 * cells and prepares the furniture for that mode. While the state is draging, each frame turns the
 * cursor offset and rotation into CurrentOccupy, checks it, and draws the furniture previews. A
 * left-button release commits through EndPlaceObject and PutOrganization, and a short right click
 * undoes through CancelPut. StopBuildInternal releases the locks, events and UI priority that the
 * start set up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using FrameworkNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Builder that works in one of three modes, move, clone or template, and that also takes
    /// rotate and place input.
    /// </summary>
    public class OrganizationMover : BaseBuilder, IBuilderRotateObject, IBuilderPlaceObject
    {
        public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.OrganizationMover;

        /// <summary>
        /// Goes from draging to close when the placement is committed or cancelled;
        /// StopBuildInternal uses close to tell whether a cancel is still needed.
        /// </summary>
        private BuilderState state = BuilderState.idle;

        public Organization curOrganization => config.curOrganization;
        public MapFacility curMapFacility => config.curFacility;
        public Zennerix.Map.Room curRoom => config.curRoom;

        /// <summary>
        /// Holds the room, facility and organization being worked on; clone and template modes
        /// replace its contents with newly created objects during StartBuildInternal.
        /// </summary>
        private OrganizationBuilder.OrganzationBuildConfig config;

        /// <summary>
        /// Set to the frame after StartBuildInternal; the cursor cell is captured on that frame and
        /// previews are drawn only after it.
        /// </summary>
        int startFrame;

        /// <summary>
        /// Cursor cell captured on startFrame; Offset is measured from here.
        /// </summary>
        Vector3Int initialPos;
        private Zennerix.FourDirAxis dir;
        Vector3Int Offset;

        /// <summary>
        /// Cells before the drag; in template mode these are the blueprint cells shifted to the
        /// cursor cell at start.
        /// </summary>
        List<Vector3Int> originalOccupy;
        private Vector3Int originalCenter;
        /// <summary>
        /// The same list object is handed to the blue paint drawer as its Bound property, so it is
        /// cleared and refilled in place and never replaced.
        /// </summary>
        List<Vector3Int> CurrentOccupy;
        private Vector3Int CurrentCenter;


        List<FurnitureInstance> tempFurnitureList;
        /// <summary>
        /// Filled by RevomveFacility in move mode with each furniture piece's position and
        /// direction before it is hidden.
        /// </summary>
        private List<(Vector3Int pos, Zennerix.FourDirAxis dir)> originalFurnitureTransforms;

        /// <summary>
        /// Result of the most recent CheckOrganizationCanPut; EndPlaceObject places only when this
        /// is true.
        /// </summary>
        bool CheckCanPut;

        AreaBuilder.ModifiMode originalModifier;

        /// <summary>
        /// Floor of the first original cell; its nav mesh is rebuilt when the room is lifted and
        /// again when it is placed.
        /// </summary>
        int oldFloor;

        /// <summary>
        /// lastSnapPos and lastDir hold the cell and rotation of the last recompute, so the cells
        /// are rebuilt only when one of them changes or needUpdate is set.
        /// </summary>
        Vector3Int lastSnapPos;
        Zennerix.FourDirAxis lastDir;
        bool needUpdate;
        /// <summary>
        /// True from StartBuildInternal until the first EndPlaceObject or StartPlaceObject; while
        /// true, a left release is ignored instead of placing.
        /// </summary>
        bool isStartDragging;

        private void Awake()
        {
            // Created once here and only cleared afterwards, so the drawer's reference stays
            // valid.
            CurrentOccupy = new List<Vector3Int>();
        }

        Mode mode = Mode.move;


        private enum Mode
        {
            move,
            clone,
            template,
        }

        /// <summary>
        /// Only stores the config, the modifier and the mode; the build itself is started
        /// elsewhere. originalModifier is passed back to the organization builder when the move
        /// ends while the editing panel is open.
        /// </summary>
        public void StartMove(AreaBuilder.ModifiMode originalModifier, OrganizationBuilder.OrganzationBuildConfig config)
        {
            if (CheckCanStartBuild() == false)
            {
                return;
            }
            this.config = config;
            this.originalModifier = originalModifier;
            mode = Mode.move;
        }

        public bool CanClone(Organization org)
        {
            // A MaxBuildCount of zero or less means no limit; with a limit of 3 and 3 already
            // built this returns false.
            if (org.MaxBuildCount > 0 && Module<OrganizationModule>.Instance.GetBuildOrganizationCount(org) >= org.MaxBuildCount)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Totals the copy price, checks the count limit and the money, and starts the build only
        /// when both pass. The config is stored even when a check fails.
        /// </summary>
        public void TryClone(OrganizationBuilder.OrganzationBuildConfig config)
        {
            if (CheckCanStartBuild() == false)
            {
                return;
            }
            this.config = config;

            // The price is the cell count times the facility buy price, plus the owned furniture
            // that passes CheckMaxCount; 12 cells at 50 with two pieces at 100 gives 800. It is
            // charged only in PutOrganization.
            totalMoney = curRoom.Occupy.Count * curMapFacility.Facility.GetBuyPrice;
            // Uses the same filter as the clone step in StartBuildInternal, so the price matches
            // the furniture that is actually copied.
            totalMoney += curRoom.FurnitureInstances.Where(f => f.Owner == curRoom && Module<MapModule>.Instance.MapFurnitureSubModule.CheckMaxCount(f.furniture)).Sum(f => f.furniture.GetBuyPrice);

            if (curOrganization.MaxBuildCount > 0 && Module<OrganizationModule>.Instance.GetBuildOrganizationCount(curOrganization) >= curOrganization.MaxBuildCount)
            {
                Singleton<UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("key该组织已达到数量上限", "该类型组织已达到数量上限"));
                return;
            }

            if (totalMoney > Module<SchoolModule>.Instance.money)
            {
                Singleton<UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("key没有足够的钱复制设施", "没有足够的钱复制设施"));
                return;
            }

            mode = Mode.clone;
            StartBuild();
        }

        /// <summary>
        /// Works as a toggle: when the builder is already active, this call stops it instead of
        /// starting a second build.
        /// </summary>
        public void CreateFromTemplate(FacilityBlueprint template)
        {
            if (CheckCanStartBuild() == false)
            {
                return;
            }

            if (isActive)
            {
                StopBuild();
                return;
            }

            totalMoney = Module<MapModule>.Instance.FacilitySubModule.GetBlueprintPrice(template);
            blueprint = template;
            mode = Mode.template;
            StartBuild();
        }

        /// <summary>
        /// FMOD event paths played at the start of a drag, on each recompute, and on release.
        /// </summary>
        [FMODUnity.EventRef]
        public string Audio_BeginDrag;

        [FMODUnity.EventRef]
        public string Audio_Drag;

        [FMODUnity.EventRef]
        public string Audio_EndDrag;


        /// <summary>
        /// Price charged on placement in clone and template modes; template mode also compares it
        /// with the school's money on every check.
        /// </summary>
        int totalMoney;

        FacilityBlueprint blueprint;

        protected override void StartBuildInternal()
        {
            Singleton<CursorNs.CursorManager>.Instance.CursorState = CursorNs.CursorState.Crawling;
            Singleton<CursorNs.CursorManager>.Instance.CursorVisible = false;
            // Deferring by one frame keeps the frame on which the tool was opened from being used
            // as the drag origin.
            startFrame = Time.frameCount + 1;
            state = BuilderState.draging;

            Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(Audio_BeginDrag);

            dir = Zennerix.FourDirAxis.PositiveZ;
            // dir and lastDir differ on purpose, so the first dragging frame always triggers a
            // recompute.
            lastDir = Zennerix.FourDirAxis.PositiveX;

            // Template mode has no existing room to copy from; its cells are built from the
            // blueprint further down.
            if (mode != Mode.template)
            {
                originalOccupy = new List<Vector3Int>(curRoom.Occupy);
                originalCenter = Vector3Int.RoundToInt(curRoom.GetCenter());
                if (originalOccupy.Count > 0)
                {
                    oldFloor = originalOccupy[0].y;
                }
            }

            tempFurnitureList = new List<FurnitureInstance>();

            switch (mode)
            {
                case Mode.move:
                    // Removes furniture the room does not own from its set, so only owned pieces
                    // are carried along and restored.
                    curRoom.FurnitureInstances.RemoveWhere(f => f.Owner != curRoom);
                    originalFurnitureTransforms = new List<(Vector3Int pos, Zennerix.FourDirAxis dir)>();
                    tempFurnitureList.AddRange(curRoom.FurnitureInstances);
                    // Hides the furniture and clears the room's cells, then rebuilds the old
                    // floor's nav mesh. Subscribing to the rebake event makes the preview check
                    // itself again after the map changes.
                    RevomveFacility();
                    Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(oldFloor, false, true);
                    Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += NeedUpdate;
                    break;
                case Mode.clone:
                    foreach (var f in curRoom.FurnitureInstances)
                    {
                        if (f.Owner == curRoom && Module<MapModule>.Instance.MapFurnitureSubModule.CheckMaxCount(f.furniture))
                        {
                            tempFurnitureList.Add(Module<MapModule>.Instance.MapFurnitureSubModule.CloneFurniture(f));
                        }
                    }

                    // From here config points at the new copy, but originalOccupy and
                    // originalCenter were taken from the source room above, so the copy starts on
                    // the source's cells.
                    config.curRoom = Module<MapModule>.Instance.CreateNewRoomFromFacility(config.templeteFacility);
                    config.curFacility = Module<MapModule>.Instance.FacilitySubModule.CreateNewFacility(curRoom, config.templeteFacility);
                    config.templeteOrganization = Module<OrganizationModule>.Instance.GetOrganizationTemplete(curOrganization.TemplateId) as Organization;
                    config.curOrganization = Module<OrganizationModule>.Instance.CreateOrganizationFromTemplate(config.templeteOrganization, curMapFacility, 0);
                    curOrganization.SetNewInstanceNumber();
                    // A non-root clone is attached to the root for now; PutOrganization may later
                    // give it a different parent.
                    if (Module<OrganizationModule>.Instance.IsRoot(curOrganization) == false)
                    {
                        curOrganization.SetParent(Module<OrganizationModule>.Instance.RootOrganization, -1);
                    }
                    break;
                case Mode.template:
                    var templateOrg = Module<OrganizationModule>.Instance.GetOrganizationTemplete(blueprint.typeOrgID) as Organization;
                    var facility = templateOrg.BuildFacility.facility;
                    var templateOccupy = Module<MapModule>.Instance.CreateNewRoomFromFacility(facility);
                    var map_facility = Module<MapModule>.Instance.FacilitySubModule.CreateNewFacility(templateOccupy, facility);

                    config = new OrganizationBuilder.OrganzationBuildConfig()
                    {
                        templeteOrganization = templateOrg,
                        templeteFacility = facility,
                        curRoom = templateOccupy,
                        curFacility = map_facility
                    };

                    // A root template reuses the existing root organization and attaches it to the
                    // new facility instead of creating another root.
                    if (Module<OrganizationModule>.Instance.IsRoot(templateOrg))
                    {
                        config.curOrganization = Module<OrganizationModule>.Instance.RootOrganization;
                        if (config.curOrganization != null)
                        {
                            config.curOrganization.RefreshInstanceName();
                            config.curOrganization.SetMapFacility(map_facility);
                        }
                    }
                    else
                    {
                        config.curOrganization = Module<OrganizationModule>.Instance.CreateOrganizationFromTemplate(templateOrg, map_facility, 0);
                    }

                    curOrganization.SetMapFacility(curMapFacility);
                    curOrganization.SetNewInstanceNumber();

                    // The blueprint's cells and furniture are stored relative to a centre, and the
                    // cursor cell at start becomes that centre.
                    originalCenter = this.GridPosFloor;

                    originalOccupy = new List<Vector3Int>();
                    for (int i = 0; i < blueprint.occupy.Length; i++)
                    {
                        originalOccupy.Add(blueprint.occupy[i] + originalCenter);
                    }

                    foreach (var f in blueprint.furnitures)
                    {
                        // Pieces for which CreateTemp returns null are skipped, so the template
                        // may bring fewer pieces than the blueprint lists.
                        var instance = Module<MapModule>.Instance.MapFurnitureSubModule.CreateTemp(f, originalCenter);
                        if (instance != null)
                        {
                            tempFurnitureList.Add(instance);
                        }
                    }

                    break;
                default:
                    break;
            }

            // Starts the preview empty; the first recompute fills it.
            CurrentOccupy.Clear();
            GPUInstanceDrawerGroupV3.GetDrawer(2, 1).CullY = false;
            GlobalToolsModule.instance.bluePaintRoomDrawer.porperty.SetPorperty("Bound", CurrentOccupy);
            GlobalToolsModule.instance.bluePaintRoomDrawer.gameObject.SetActive(true);
            isStartDragging = true;

            IsStartPlaceObject = true;

            // Builds the draw data for the new temporary furniture list.
            CalculateFurnitureDrawConfigDic();

            Singleton<CursorNs.CursorManager>.Instance.CursorState = CursorNs.CursorState.Crawling;
            // The map field and the selector stay locked until StopBuildInternal undoes both.
            Module<MapModule>.Instance.mapFieldModule.locked = true;
            Module<MapModule>.Instance.MapSelecterSubModule.Disable(true);

            // Registered under the same key that StopBuildInternal unregisters.
            Singleton<UINs.UIManager>.Instance.RegisterPriorityReason("OrganizationMover", 20);
        }

        private void NeedUpdate()
        {
            needUpdate = true;
        }

        /// <summary>
        /// Used only in move mode. It lifts the room off the map, keeping the furniture instances
        /// in tempFurnitureList for the preview and for restoring later.
        /// </summary>
        private void RevomveFacility()
        {
            foreach (var f in tempFurnitureList)
            {
                f.ClearMapData(false);
                f.visable = false;
                // Records the position and direction before the piece is hidden.
                originalFurnitureTransforms.Add((f.pos, f.dir));
            }

            curRoom.ClearAreaPoints(false);
            curRoom.RefreshRoomDisplay();

            // The room is detached from its building after the building's inside area and walls
            // are refreshed without it.
            if (curRoom.ParientBuilding != null)
            {
                curRoom.ParientBuilding.RefreshPadInsideArea();
                curRoom.ParientBuilding.RefrenshPadWallDisplay();
                curRoom.ParientBuilding = null;
            }


            // Outdoor rooms also reset the ground on every original cell.
            if (curRoom.roomtype == Zennerix.Map.roomType.outside)
            {
                foreach (var p in originalOccupy)
                {
                    Module<MapModule>.Instance.SetGround(p, 1);
                }
            }
        }

        public enum BuilderState
        {
            idle,
            draging,
            close
        }

        private void Update()
        {
            // Runs every frame; RenderObject checks the state itself.
            RenderObject();
            if (state == BuilderState.draging)
            {
                UpdateDraging();
            }
        }

        private void OnEnable()
        {
            // The rotate input is subscribed for as long as the component is enabled, regardless
            // of the builder state.
            Module<InputModule>.Instance.OnRotateObject += RotateObject;
        }
        private void OnDisable()
        {
            Module<InputModule>.Instance.OnRotateObject -= RotateObject;
        }

        /// <summary>
        /// Only changes dir; the cells are rebuilt on the next dragging frame, because dir then
        /// differs from lastDir.
        /// </summary>
        public void RotateObject(bool isRight)
        {
            dir = Zennerix.DirToolKit.FourDirOffect(dir, !isRight);
            Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(GlobalToolsModule.furnitureMover.Audio_OnRotate, Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
        }

        float middleDownTime;
        void UpdateDraging()
        {
            // A middle click shorter than 0.2 seconds rotates; a longer hold does not.
            if (Module<InputModule>.Instance.MiddleButtonDown)
            {
                middleDownTime = Time.unscaledTime;
            }
            else if (Module<InputModule>.Instance.MiddleButtonUp)
            {
                if (Time.unscaledTime - middleDownTime < 0.2f)
                {
                    RotateObject(true);
                }
            }

            // On startFrame, GridPosFloor equals initialPos, so the first Offset is zero.
            if (Time.frameCount == startFrame)
            {
                initialPos = GridPosFloor;
            }

            if (needUpdate == false)
            {
                needUpdate = GridPosFloor != lastSnapPos || dir != lastDir;
            }


            // Example: originalCenter (5,0,5), initialPos (10,0,10), cursor (12,0,10) give Offset
            // (2,0,0) and CurrentCenter (7,0,5). Cell (4,0,5) becomes (-1,0,0) relative to the
            // centre, is rotated by dir, and has (7,0,5) added back, so the room turns around its
            // moved centre.
            if (Time.frameCount >= startFrame && needUpdate)
            {
                Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(Audio_Drag);
                lastSnapPos = GridPosFloor;
                lastDir = dir;
                Offset = GridPosFloor - initialPos;

                CurrentOccupy.Clear();

                CurrentCenter = originalCenter + Offset;
                foreach (var p in originalOccupy)
                {
                    Vector3Int curP = Zennerix.DirToolKit.RotateVector3Int(p + Offset - CurrentCenter, dir) + CurrentCenter;
                    CurrentOccupy.Add(curP);
                }

                CheckCanPut = CheckOrganizationCanPut();
                UpdateDisplay();
                needUpdate = false;
            }

            // Each left release tries to place; EndPlaceObject decides whether it counts.
            if (Module<InputModule>.Instance.LeftButtonUp)
            {
                EndPlaceObject();
            }

            if (Module<InputModule>.Instance.RightButtonDown)
            {
                rightDownTime = Time.unscaledTime;
            }
            else if (Module<InputModule>.Instance.RightButtonUp)
            {
                // Only a right click shorter than 0.2 seconds cancels.
                if (Time.unscaledTime - rightDownTime < 0.2f)
                {
                    CancelPut(true);
                }
            }

        }

        float rightDownTime;

        /// <summary>
        /// Sets close first, so StopBuildInternal does not cancel a second time. callStopBuild is
        /// false when StopBuildInternal itself is the caller.
        /// </summary>
        void CancelPut(bool callStopBuild)
        {
            state = BuilderState.close;
            switch (mode)
            {
                // Furniture positions were never changed during the drag, so putting the original
                // cells and map data back restores the room as it was.
                case Mode.move:
                    Module<MapModule>.Instance.AddRoomPoints(curRoom, originalOccupy);
                    foreach (var f in tempFurnitureList)
                    {
                        f.SetMapData(true);
                        f.visable = true;
                    }
                    GlobalToolsModule.instance.bluePaintRoomDrawer.gameObject.SetActive(false);

                    // With the editing panel open, control returns to the organization builder
                    // with the stored modifier and config; otherwise the tool ends.
                    if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                    {
                        GlobalToolsModule.organizationBuilder.StartBuild(originalModifier, config);
                    }
                    else {
                        DisableSimpleMove(callStopBuild);
                    }
                    break;
                case Mode.clone:
                // The copy was created in StartBuildInternal, so cancelling deletes its facility
                // and temporary furniture.
                case Mode.template:
                    GlobalToolsModule.mapObjectDeleter.RemoveFacility(curMapFacility);
                    foreach (var f in tempFurnitureList)
                    {
                        Module<MapModule>.Instance.MapFurnitureSubModule.DeleteTempFurniture(f);
                    }
                    DisableSimpleMove(callStopBuild);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Commits the placement: it writes the new cells and furniture to the map, hands control
        /// back, rebuilds nav meshes and, for new rooms, charges totalMoney.
        /// </summary>
        void PutOrganization()
        {
            state = BuilderState.close;
            int nextFloor;

            if (mode == Mode.move)
            {
                // In move mode the room's cells are cleared before the new cells are added.
                curRoom.ClearAreaPoints(true);
            }
            else
            {
                if (Module<OrganizationModule>.Instance.IsRoot(curOrganization) == false)
                {
                    // A parent is assigned only when none is set. The organization builder's
                    // ParentOrganization is preferred, then the root, and an organization is never
                    // made its own parent.
                    if (curOrganization.parent == false)
                    {
                        Organization newParent = GlobalToolsModule.organizationBuilder.ParentOrganization;
                        if (newParent == null)
                        {
                            newParent = Module<OrganizationModule>.Instance.RootOrganization;
                        }
                        if (newParent.Id != curOrganization.Id)
                        {
                            curOrganization.SetParent(newParent, -1);
                        }
                    }
                }
            }


            Module<MapModule>.Instance.AddRoomPoints(curRoom, CurrentOccupy);
            // Uses the same offset, rotate and add-back transform as the preview, so each piece
            // lands where it was drawn.
            foreach (var f in tempFurnitureList)
            {
                Vector3Int newpos = f.pos + Offset;
                newpos -= CurrentCenter;
                newpos = Zennerix.DirToolKit.RotateVector3Int(newpos, dir);
                newpos += CurrentCenter;
                var newdir = Zennerix.DirToolKit.FourDirAdded(f.dir, dir);

                if (mode == Mode.move)
                {
                    // Existing pieces are moved; cloned and template pieces are initialised at the
                    // new spot instead.
                    f.MoveFurniture(newpos, newdir);
                }
                else
                {
                    f.Init(newpos, newdir, f.size);
                }

                f.visable = true;
            }

            GlobalToolsModule.instance.bluePaintRoomDrawer.gameObject.SetActive(false);

            if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
            {
                GlobalToolsModule.organizationBuilder.StartBuild(originalModifier, config);
            }
            else
            {
                DisableSimpleMove(true);
            }

            // Reads the floor from the first cell, which relies on the room owning at least one
            // cell after AddRoomPoints.
            var nextPos = curRoom.Occupy[0];
            nextFloor = nextPos.y;

            if (mode == Mode.move)
            {
                // The old floor is rebuilt because the room left it; the new floor is rebuilt too
                // only when it differs.
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(oldFloor, false, true);
                if (oldFloor != nextFloor)
                {
                    Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(nextFloor, false, true);
                }
            }
            else
            {
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(nextFloor, false, true);
                // New rooms are charged here and shown with a floating money icon at the average
                // of their cells.
                Module<SchoolModule>.Instance.AddMoney(-totalMoney, SchoolNs.MoneyUseType.Facility, curOrganization);
                SceneIconElementGroup.CreateIconCount("money", -totalMoney, new Vector3Agent(WorldNs.TiledMapTransfrom.GridPosToworldPos(VectorInt3Tool.Average(curRoom.Occupy))),
                "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount, default(Vector3), 1f, true, true);

                Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(GlobalToolsModule.organizationBuilder.Audio_OnBuildRoom);
                Module<OrganizationModule>.Instance.NotifyBuildNewOrganization(curOrganization);
                Module<MapModule>.Instance.NotifyMapUnitBuildChanged(curOrganization.MapFacility, true);

                if (mode == Mode.template)
                {
                    // A template with an entry in the wonder dictionary gets its OnPut call after
                    // placement.
                    if (Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(curOrganization.Id, out var wonder))
                    {
                        wonder.OnPut();
                    }
                }
            }

        }

        /// <summary>
        /// Ends the tool and selects the organization, or clears the selection when the
        /// organization is marked destroyed.
        /// </summary>
        private void DisableSimpleMove(bool callStopBuild)
        {
            if (callStopBuild)
            {
                StopBuild();
            }

            if (curOrganization.isDestroy)
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
            else
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(curOrganization);
            
            Singleton<CursorNs.CursorManager>.Instance.CursorState = CursorNs.CursorState.Default;
        }

        /// <summary>
        /// Preview draw data for each temporary furniture piece; the materials it holds are
        /// destroyed when it is rebuilt.
        /// </summary>
        Dictionary<FurnitureInstance, FurnitureDrawUtility.FurnitureDrawer.ObjectDrawPartGroup> drawerConfig;

        private void CalculateFurnitureDrawConfigDic()
        {
            // Materials from the previous run are destroyed before new ones are built.
            if (drawerConfig != null)
            {
                foreach (var v in drawerConfig.Values)
                {
                    if (v.parts != null)
                    {
                        foreach (var p in v.parts)
                        {
                            if (p.mat)
                            {
                                GameObject.DestroyImmediate(p.mat, true);
                            }
                        }
                    }
                }
            }

            drawerConfig = new Dictionary<FurnitureInstance, FurnitureDrawUtility.FurnitureDrawer.ObjectDrawPartGroup>();
            foreach (var f in tempFurnitureList)
            {
                drawerConfig.Add(f, FurnitureDrawUtility.FurnitureDrawer.CalculateFurnitureDrawConfigs(new[] { f.PlaceableBase.TakePrefab(null).transform }));
            }
        }

        /// <summary>
        /// Draws each furniture preview with the same transform as placement, turned by dir and
        /// placed through the map's local-to-world matrix.
        /// </summary>
        void RenderObject()
        {
            if (state == BuilderState.draging)
            {
                // On startFrame, Update calls this before UpdateDraging has computed Offset and
                // CurrentCenter, so drawing starts on the next frame.
                if (Time.frameCount <= startFrame)
                    return;
                if (drawerConfig == null)
                    return;
                foreach (var f in drawerConfig)
                {
                    Matrix4x4 parentMatrix = WorldNs.TiledMapTransfrom.localToWorld;

                    Vector3Int pos = Zennerix.DirToolKit.RotateVector3Int(f.Key.pos + Offset - CurrentCenter, dir) + CurrentCenter;
                    Zennerix.FourDirAxis curDir = Zennerix.DirToolKit.FourDirAdded(f.Key.dir, dir);
                    Matrix4x4 localMatrix = Matrix4x4.TRS(WorldNs.TiledMapTransfrom.GridPosToLocalPos(pos), Quaternion.Euler(Zennerix.DirToolKit.FourDirAxis2Euler(curDir)), Vector3.one);

                    FurnitureDrawUtility.FurnitureDrawer.DrawObjectPartGroup(f.Value, parentMatrix * localMatrix);
                }
            }
        }

        void UpdateDisplay()
        {
            GlobalToolsModule.instance.bluePaintRoomDrawer.UpdateInstance(true);
        }

        /// <summary>
        /// The checks run in a fixed order; the first failure shows a tip and returns false. Money
        /// applies only in template mode. The height and ground-only checks use the cursor floor,
        /// not each cell.
        /// </summary>
        bool CheckOrganizationCanPut()
        {
            if (mode == Mode.template)
            {
                if (totalMoney > Module<SchoolModule>.Instance.money)
                {
                    Singleton<UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("key没有足够的钱创建设施", "没有足够的钱创建设施"));
                    return false;
                }
            }

            if (lastSnapPos.y > Module<MapModule>.Instance.MaxBuildingFloor)
            {
                Singleton<UINs.UIManager>.Instance.ShowTips(tooHighMessage);
                return false;
            }
            if (curOrganization.MapFacility.Facility.groundOnly && lastSnapPos.y > 0)
            {
                Singleton<UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("只能建造在地面", null));
                return false;
            }

            var wonderSubModule = Module<MapModule>.Instance.wonderSubModule;
            bool checkMainfurniture = wonderSubModule.orgDict.ContainsKey(curOrganization.Id);

            int i_y = 0;
            // The pooled list goes back to the pool when this scope ends.
            using (FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<WorldNs.MapNs.I_MapStateCheckable>>(out var furnitureCheckerList))
            {
                buildMessageSb.Clear();
                bool hasError = false;
                // Every cell must be on the map and on held land, inside a building only when the
                // room is an inside room, free of any other non-pad room, and free of main
                // furniture when the organization has a wonder entry.
                foreach (var p in CurrentOccupy)
                {
                    int i_x = p.x;
                    int i_y2 = p.y;
                    int i_z = p.z;
                    i_y = i_y2;
                    if (Module<MapModule>.Instance.CheckPointInMap(i_x, i_y2, i_z) == false)
                    {
                        buildMessageSb.Append(Framework.I18nMgr.GetText("建造区域超出地图", null));
                        hasError = true;
                        break;
                    }
                    var block = Module<MapModule>.Instance.GetBlockUnsafe(p);
                    if (Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(i_x, i_y2, i_z) == false)
                    {
                        buildMessageSb.Append(Framework.I18nMgr.GetText("建造区域超出地图", null));
                        hasError = true;
                        break;
                    }
                    var building = Module<MapModule>.Instance.GetBuilding(i_x, i_y2, i_z);
                    if (building == null)
                    {
                        if (curRoom.roomtype == Zennerix.Map.roomType.inside)
                        {
                            buildMessageSb.Append(Framework.I18nMgr.GetText("建造区域不位于建筑内", null));
                            hasError = true;
                            break;
                        }
                    }
                    else
                    {
                        if (curRoom.roomtype == Zennerix.Map.roomType.outside)
                        {
                            buildMessageSb.Append(Framework.I18nMgr.GetText("建造区域位于建筑内", null));
                            hasError = true;
                            break;
                        }
                    }
                    var uncheckArea = Module<MapModule>.Instance.GetAreaUncheckPoint(i_x, i_y2, i_z);
                    if (uncheckArea != null)
                    {
                        if (uncheckArea != curRoom)
                        {
                            var roomArea = uncheckArea as Zennerix.Map.Room;
                            if (roomArea != null && !roomArea.isBuildingPad && roomArea != curRoom)
                            {
                                buildMessageSb.Append(Framework.I18nMgr.GetText("建造区域存在其他房间", null));
                                hasError = true;
                                break;
                            }
                        }
                    }
                    if (checkMainfurniture)
                    {
                        if (block.haveMainFurniture)
                        {
                            buildMessageSb.Append(Framework.I18nMgr.GetText("key建造区域存在障碍物", "建造区域存在障碍物"));
                            hasError = true;
                            break;
                        }
                    }
                }
                // Furniture is checked only after all cells pass, and the loop stops at the first
                // piece that fails.
                if (hasError == false)
                {
                    log.Clear();
                    foreach (var f in tempFurnitureList)
                    {
                        furnitureCheckerList.Clear();
                        furnitureCheckerList.AddRange(staticCheckerList);
                        if (f.furniture.alongBoundary)
                        {
                            furnitureCheckerList.Add(WorldNs.MapNs.CheckSchoolBoundary.Instance);
                        }
                        Vector3Int pos = f.pos + Offset;
                        pos -= CurrentCenter;
                        pos = Zennerix.DirToolKit.RotateVector3Int(pos, dir);
                        pos += CurrentCenter;
                        var curDir = Zennerix.DirToolKit.FourDirAdded(f.dir, dir);
                        var condition = f.PlaceableBase.GetBuildCondition();
                        (staticCheckerList[1] as WorldNs.MapNs.CheckMapStateData).furniture = f.furniture;
                        // On failure, i_y takes the piece's floor, so the message can name the
                        // floor where the problem is.
                        if (condition.CheckStateFromMapData(pos, curDir, log, furnitureCheckerList) == false)
                        {
                            foreach (var str in log)
                            {
                                buildMessageSb.Append(str);
                            }
                            i_y = pos.y;
                            hasError = true;
                            break;
                        }
                    }
                }
                if (hasError == false)
                {
                    return true;
                }
                // Example: a failure at y 3 while viewing floor 1 gives 2, and the prefix is
                // formatted with 3. Failures at or below the viewed floor get no prefix.
                int floorDifferent = i_y - Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor;
                if (floorDifferent > 0)
                {
                    string floorStr = Framework.I18nMgr.GetFormartText("key设施的某层楼", "设施的第{0}层", floorDifferent + 1);
                    buildMessageSb.Insert(0, floorStr);
                }
                Singleton<UINs.UIManager>.Instance.ShowTips(buildMessageSb.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reused for every check; cleared at the start of each cell pass.
        /// </summary>
        StringBuilder buildMessageSb = new StringBuilder();

        /// <summary>
        /// Static and shared by every instance. Index 1 must stay the CheckMapStateData, because
        /// the furniture check casts it and sets its furniture for each piece.
        /// </summary>
        private static readonly List<WorldNs.MapNs.I_MapStateCheckable> staticCheckerList = new List<WorldNs.MapNs.I_MapStateCheckable> {
            WorldNs.MapNs.CheckPointInMap.Instance,
            new WorldNs.MapNs.CheckMapStateData()
        };

        /// <summary>
        /// A set, so the same message from one check is added only once.
        /// </summary>
        HashSet<string> log = new HashSet<string>();

        /// <summary>
        /// Cancels first if nothing was committed, then unlocks the map, re-enables selection,
        /// drops the rebake handler, shows the cursor, empties the preview and releases the UI
        /// priority.
        /// </summary>
        protected override void StopBuildInternal()
        {
            if (state != BuilderState.close)
            {
                CancelPut(false);
            }

            Module<MapModule>.Instance.MapSelecterSubModule.Enable();
            Module<MapModule>.Instance.mapFieldModule.locked = false;
            Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= NeedUpdate;
            Singleton<CursorNs.CursorManager>.Instance.CursorVisible = true;

            CurrentOccupy.Clear();
            GlobalToolsModule.instance.bluePaintRoomDrawer.UpdateInstance(true);

            Singleton<UINs.UIManager>.Instance.UnregisterPriorityReason("OrganizationMover");
        }

        public bool AllowDrag => false;

        public bool IsStartPlaceObject { get; set; }

        /// <summary>
        /// Marks that a fresh press has begun, so the next release counts as a placement attempt.
        /// </summary>
        public void StartPlaceObject()
        {
            IsStartPlaceObject = true;
            isStartDragging = false;
        }
        /// <summary>
        /// Forces a recompute on the next frame. The release that closes the opening press is
        /// swallowed. A failed check leaves the tool dragging, with its tip already shown.
        /// </summary>
        public void EndPlaceObject()
        {
            IsStartPlaceObject = false;
            needUpdate = true;
            Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(Audio_EndDrag);

            if (isStartDragging)
            {
                isStartDragging = false;
                return;
            }
            if (CheckCanPut)
            {
                PutOrganization();
            }
        }

    }
}
