/*
 * Implements the build-mode demolition tool. While the tool is in the Delete state, Update reads
 * input every frame and tracks Shift for batch mode. In batch mode it previews every copy of the
 * hovered furniture on the same floor. A left press runs StartDeleteObject, which sorts the
 * hovered object by type. Facilities, rooms and organizations are removed at once; for furniture
 * or a procedural structure it only remembers the template or style. HandleDelete then keeps
 * removing matching objects under the cursor while the button is held, rate-limited by cooldown. A
 * quick right click leaves the tool, and furniture removal goes through DeleteFurniture's dialogs
 * before DeleteFurnitureUncheck does the actual work.
 */
using FrameworkNs;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 建筑拆除工具
/// </summary>
public class MapObjectDeleter : BaseBuilder, ProjectSchoolNs.BuildNs.IBuilderDeleteObject
{
    /// <summary>
    /// Idle means Update only counts down cooldown; Delete is entered in StartBuildInternal and
    /// left in StopBuildInternal.
    /// </summary>
    public enum BuildState { Idle, Delete }
    /// <summary>
    /// Unscaled time of the last right press, compared on release so that only a click shorter than
    /// 0.2 s stops the tool.
    /// </summary>
    private float rightButtonDownTime;
    /// <summary>
    /// 拆除所有家具的音效
    /// </summary>
    [FMODUnity.EventRef] public string Audio_DeleteAllFurniture = "event:/Building/Remove All Room";
    [FMODUnity.EventRef] public string Audio_DeleteRoom;
    [FMODUnity.EventRef] public string Audio_DeleteFurniture;
    [FMODUnity.EventRef] public string Audio_get_money_remove_furniture;
    /// <summary>
    /// Lowered every frame by unscaled delta, even while Idle, so it can go well below zero;
    /// HandleDelete acts only at zero or below and sets it to 0.05 after each furniture deletion,
    /// capping drag-deletes at about one per 0.05 s.
    /// </summary>
    public float cooldown;
    private BuildState state = BuildState.Idle;
    /// <summary>
    /// Template chosen on the left press; HandleDelete removes only hovered instances whose
    /// PlaceableBase.Id equals its Id, so a drag deletes copies of the first item pressed and
    /// nothing else.
    /// </summary>
    private PlaceableBase furniture;
    /// <summary>
    /// Style of the structure pressed on; reset to null at every press so a drag that began
    /// elsewhere never removes structures.
    /// </summary>
    private ProcedureStructureStyle structureStyle;
    /// <summary>
    /// 将要被删除的家具列表
    /// </summary>
    private List<FurnitureInstance> furnituresToDelete = new List<FurnitureInstance>();
    /// <summary>
    /// 将要被提示删除的家具列表的Icon
    /// </summary>
    private List<SceneIconElementGroup> iconFurnituresToDelete = new List<SceneIconElementGroup>();
    /// <summary>
    /// 目前指向的家具
    /// </summary>
    private FurnitureInstance pointedFurniture;
    /// <summary>
    /// 是否是批量操作
    /// </summary>
    private bool isBatch;
    /// <summary>
    /// True from a left press until release or StopBuildInternal; HandleDelete does nothing while
    /// it is false.
    /// </summary>
    private bool isStartDelete;

    /// <summary>
    /// Shared pool from which the "Smoke" effects are spawned.
    /// </summary>
    public UnityExtensions.GameObjectPool pool
    {
        get
        {
            return PoolManager.Instance.GameObjectPool;
        }
    }

    public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.ObjectDeleter;

    private void Start()
    {
        this.state = BuildState.Idle;
    }

    /// <summary>
    /// Entering Delete turns off normal selection and clears the hover target, so the selector does
    /// not keep highlighting an object while deleting. The priority reason is keyed by class name;
    /// StopBuildInternal must unregister the same key.
    /// </summary>
    protected override void StartBuildInternal()
    {
        this.state = BuildState.Delete;
        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
        Module<MapModule>.Instance.MapSelecterSubModule.SetOverObject(null);
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
        Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("拆除模式"));
        Singleton<CursorManager>.Instance.CursorState = CursorState.Delete;
        if (Module<MapModule>.Instance.MapSelecterSubModule.mask == MapLayer.All)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.mask = MapLayer.All;
        }

        Singleton<UIManager>.Instance.RegisterPriorityReason(this.GetType().Name, 20);
    }

    /// <summary>
    /// Resets the press and batch flags so a later re-entry does not resume a drag. Selection is
    /// re-enabled only when no build-mode panel is editing, leaving it to that panel otherwise.
    /// </summary>
    protected override void StopBuildInternal()
    {
        this.isStartDelete = false;
        this.isBatch = false;
        this.state = BuildState.Idle;
        if (!UI_BuildMode_BasePanel.current || !UI_BuildMode_BasePanel.current.isEditing)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
        }
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
        Singleton<CursorManager>.Instance.CursorState = CursorState.Default;
        if (Module<MapModule>.Instance.MapSelecterSubModule.mask == MapLayer.All)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.mask = MapLayer.All;
        }

        Singleton<UIManager>.Instance.UnregisterPriorityReason(this.GetType().Name);
    }

    /// <summary>
    /// Undoes the batch preview by restoring layer 9 on marked furniture, closing each icon and
    /// clearing the drawer. Nulling pointedFurniture makes the next batch frame treat the hovered
    /// furniture as new and rebuild the list.
    /// </summary>
    private void ClearFurnituresToDelete()
    {
        // 反选图层
        foreach(var f in furnituresToDelete) 
        {
            // Entries already destroyed or without a GameObject are skipped, since there is no
            // layer to restore.
            if (!f.IsDestroy && f.Furnitureinstance)
            {
                f.Furnitureinstance.layer = 9;
            }
        }
        pointedFurniture = null;
        furnituresToDelete.Clear();
        foreach (var i in iconFurnituresToDelete)
        {
            i.Close();
        }
        iconFurnituresToDelete.Clear();
        // 清空绘图
        BatchFurnitureDrawer.Instance.ClearData();
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable, so a disabled tool does not react to the
    /// remove-object input.
    /// </summary>
    void OnEnable()
    {
        Module<InputModule>.Instance.OnRemoveObject += OnRemoveObject;
    }

    /// <summary>
    /// The input only enters delete mode; while already deleting, it does nothing rather than
    /// toggling the tool off.
    /// </summary>
    private void OnRemoveObject()
    {
        if (state == BuildState.Idle)
        {
            StartBuild();
        }
    }

    void OnDisable()
    {
        Module<InputModule>.Instance.OnRemoveObject -= OnRemoveObject;
    }

    /// <summary>
    /// Per frame in Delete: batch preview, then press, ongoing delete and release in that order, so
    /// a click within a single frame still selects, deletes and clears; finally the right-click
    /// exit check.
    /// </summary>
    private void Update()
    {
        this.cooldown -= Time.unscaledDeltaTime;
        if (this.state == BuildState.Delete)
        {
            if (Module<InputModule>.Instance.IsShiftDown)
            {
                isBatch = true;
            }
            if (Module<InputModule>.Instance.IsShiftUp)
            {
                isBatch = false;
            }

            // 批量操作
            if (isBatch)
            {
                // The cast yields null for anything that is not furniture, so hovering a room or
                // empty space clears the preview.
                FurnitureInstance currentFurniture = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as FurnitureInstance;
                // Rebuilt only when the hovered furniture changes, not every frame.
                if (currentFurniture != this.pointedFurniture)
                {
                    // 清空数据
                    ClearFurnituresToDelete();
                    // 指向一个新的家具
                    this.pointedFurniture = currentFurniture;
                    if (this.pointedFurniture != null)
                    {
                        // 查找所有的家具
                        if (this.pointedFurniture.Owner is Room room)
                        {
                            var targets = room.FurnitureInstances;
                            foreach (var f in targets)
                            {
                                if (f.furniture == this.pointedFurniture.furniture && f.pos.y == this.pointedFurniture.pos.y)
                                {
                                    this.furnituresToDelete.Add(f);
                                }
                            }
                        }
                        else
                        {
                            // Outside rooms, candidates come from a search by template Id around
                            // worldPos with argument 5. Those with another owner or floor are then
                            // dropped.
                            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndPos(this.furnituresToDelete, this.pointedFurniture.PlaceableBase.Id, this.pointedFurniture.worldPos, 5);
                            furnituresToDelete.RemoveAll((f) =>
                            {
                                return f.Owner != pointedFurniture.Owner || f.pos.y != pointedFurniture.pos.y;
                            });
                        }

                        // 添加绘图
                        foreach (var f in this.furnituresToDelete)
                        {
                            // Marked furniture is moved to layer 29 until ClearFurnituresToDelete
                            // sets it back to 9.
                            f.Furnitureinstance.layer = 29;
                            this.iconFurnituresToDelete.Add(SceneIconElementGroup.CreateSingleIcon("ProhibitionSymbol", f));
                        }
                        BatchFurnitureDrawer.Instance.AddData(this.pointedFurniture.furniture, this.furnituresToDelete);
                    }
                }
            }
            else
            {
                // Without Shift the preview is cleared each frame, so pointedFurniture stays null
                // and the list is rebuilt when Shift is pressed again.
                ClearFurnituresToDelete();
            }

            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                this.StartDeleteObject();
            }

            this.HandleDelete();
            if (Module<InputModule>.Instance.LeftButtonUp)
            {
                this.EndDeleteObject();
            }

            if (Module<InputModule>.Instance.RightButtonDown)
            {
                this.rightButtonDownTime = Time.unscaledTime;
            }

            // A right press-and-release under 0.2 s leaves the tool; longer holds are ignored
            // here.
            if (Module<InputModule>.Instance.RightButtonUp && Time.unscaledTime - this.rightButtonDownTime < 0.2f)
            {
                this.StopBuild();
            }
        }
    }

    /// <summary>
    /// Called every frame between press and release. A furniture deletion returns early; otherwise
    /// the batch preview is cleared and the structure branch is tried.
    /// </summary>
    private void HandleDelete()
    {
        if (this.isStartDelete)
        {
            // 删除家具
            if (furniture != null && Module<MapModule>.Instance.MapSelecterSubModule.overtarget != null && !InputModule.IsOnUI && this.cooldown <= 0f)
            {
                FurnitureInstance fi = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as FurnitureInstance;
                if (fi != null && !fi.IsDestroy)
                {
                    // Hovering furniture of another template falls through to the
                    // clear-and-structure path below.
                    if (fi.PlaceableBase.Id == furniture.Id)
                    {
                        if (isBatch)
                        {
                            // In batch mode every previewed piece is deleted, not just the hovered
                            // one. Per-item audio is off and one sound plays at the centre of
                            // their bounds: positions (0,0,0) and (4,0,2) give centre (2,0,1).
                            if (furnituresToDelete.Count > 0)
                            {
                                Bounds worldBounds = new Bounds(furnituresToDelete[0].worldPos, Vector3.zero);
                                foreach (var furnitureToDelete in furnituresToDelete)
                                {
                                    DeleteFurniture(furnitureToDelete, true, false);
                                    worldBounds.Encapsulate(furnitureToDelete.worldPos);
                                }
                                Singleton<AudioManager>.Instance.PlayOneShot(this.Audio_DeleteAllFurniture, worldBounds.center);
                            }
                        }
                        else
                        {
                            DeleteFurniture(fi, true);
                        }
                        // Return skips the structure branch this frame.
                        this.cooldown = 0.05f;
                        return;
                    }
                }
            }
            ClearFurnituresToDelete();
            if (structureStyle != null && Module<MapModule>.Instance.MapSelecterSubModule.overtarget != null && !InputModule.IsOnUI && this.cooldown <= 0f)
            {
                // No structure deletion while the organization panel is editing.
                if (UI_BuildMode_OrganizationModePanel.instance.isEditing) return;
                ProcedureStructure structure = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as ProcedureStructure;
                if (structure != null && !structure.IsRelease)
                {
                    // Only structures of the style pressed on are affected, so dragging across
                    // another style does nothing.
                    if (structure.style.id == this.structureStyle.id)
                    {
                        this.DeleteProcedureStructure(structure, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks for confirmation unless the facility allows removal without it or the organization is
    /// broken. The callback and optional return to delete mode run on confirm and cancel alike;
    /// only confirm removes the facility.
    /// </summary>
    public void DeleteOrganization(Organization organization, bool enterDeleteMode, Action oncallback = null)
    {
        if (!organization.MapFacility.Facility.removeNotNeedAllow && !organization.isBroken)
        {
            string department = Framework.I18nMgr.GetText("设施将被拆除");
            string physique = Framework.I18nMgr.GetFormartText("key设施拆除确认", "你确定要拆除<color=#148278>{0}</color>吗？将退还部分建造费用。", organization.GetName());
            CommonMessageBox.NewBox(department, physique, "removeIcon",
                new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigNegative(() =>
                {
                    RemoveFacility(organization.MapFacility);
                    if (enterDeleteMode) StartBuild();
                    oncallback?.Invoke();
                }),
            CommonButton.NewCancelConfig(() =>
            {
                if (enterDeleteMode) StartBuild();
                oncallback?.Invoke();
            })}, false, null, "CommonMessageBox2");
            return;
        }

        RemoveFacility(organization.MapFacility);
        if (enterDeleteMode) StartBuild();
        oncallback?.Invoke();
    }

    /// <summary>
    /// Checks run in order and only the first that applies acts. CanDelete failing shows its tip
    /// and stops. Broken furniture goes straight to removal with costMoney false. Club courts that
    /// have members get a warning, then the item's own destroy message if it has one, then a
    /// bag-or-sell choice. Each dialog returns at once; removal happens in its button callback.
    /// </summary>
    public void DeleteFurniture(FurnitureInstance currentFurniture, bool keepDelect=true, bool playAudio = true)
    {
        // 检查整个地图的设施
        if (!currentFurniture.CanDelete(out var tips))
        {
            Singleton<UIManager>.Instance.ShowTips(tips);
            return;
        }
        if (currentFurniture.isBroken)
        {
            // 破损的家具直接删除
            this.DeleteFurnitureUncheck(currentFurniture, false, keepDelect, playAudio);
            return;
        }

        string title = Framework.I18nMgr.GetText("家具将被拆除");
        // Courts are looked up by InstanceId; without members this check is passed and the later
        // ones still apply.
        if (Module<ClubModule>.Instance.TryGetClubCourtsByFurnitureId(currentFurniture.InstanceId, out var courts))
        {
            if (courts.Any(c => c.HasMember))
            {
                string content = Framework.I18nMgr.GetText("注意！将导致已配置的学生被撤下");
                CommonMessageBox.NewBox(title, content, "removeIcon",
                    new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigNegative(() =>
                    {
                        this.DeleteFurnitureUncheck(currentFurniture, false, keepDelect, playAudio);
                    }), CommonButton.NewCancelConfig(() => { }) });
                return;
            }
        }

        if (currentFurniture.furniture.ShowDestoryMessage)
        {
            CommonMessageBox.NewBox(title, currentFurniture.furniture.DestoryMessage.GetText(), "removeIcon", 
                new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigNegative(() =>
                {
                    this.DeleteFurnitureUncheck(currentFurniture, false, keepDelect, playAudio);
                }), CommonButton.NewCancelConfig(() => { }) });
            return;
        }
        // Storing in the bag calls AddToBag before removal and passes costMoney false; selling
        // passes true.
        if(currentFurniture.CanPushBag)
        {
            // 家具可以收进背包
            string content = Framework.I18nMgr.GetFormartText("你要如何处理{0}？", "你要如何处理{0}？", currentFurniture.furniture.GetFurnitureName());
            CommonMessageBox.NewBox(title, content, "removeIcon",
                new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfig(Framework.I18nMgr.GetText("收回背包"), () =>
                    {
                        currentFurniture.AddToBag();
                        this.DeleteFurnitureUncheck(currentFurniture, false, keepDelect, playAudio);
                    }),
                    CommonButton.NewConfig(Framework.I18nMgr.GetText("卖出"), () =>
                    {
                        this.DeleteFurnitureUncheck(currentFurniture, true, keepDelect, playAudio);
                    })
                });
            return;
        }

        // This path and the sell option above pass costMoney true; the other confirmation paths pass false.
        this.DeleteFurnitureUncheck(currentFurniture, true, keepDelect, playAudio);
    }

    /// <summary>
    /// Removes without any checks or dialogs. The world position is read before removal for the
    /// sound.
    /// </summary>
    public void DeleteFurnitureUncheck(FurnitureInstance currentFurniture, bool costMoney, bool keepDelect, bool playAudio = true)
    {
        Vector3 position = currentFurniture.worldPos;
        UnityEngine.GameObject g;
        // Smoke only when the instance has a GameObject to place it at.
        if (currentFurniture.Furnitureinstance != null)
        {
            g = this.pool.Spawn("Smoke");
            g.transform.position = currentFurniture.Furnitureinstance.transform.position;
        }
        // costMoney is passed through unchanged.
        Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(currentFurniture, costMoney);
        // The navmesh is rebuilt for the furniture's floor, or for each listed offset from it:
        // pos.y 3 with offsets {0, 1} updates floors 3 and 4.
        if (currentFurniture.furniture.useOverwridUpdateNavMeshFloor)
        {
            foreach (int i in currentFurniture.furniture.overwridUpdateNavMeshFloor)
            {
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(currentFurniture.pos.y + i, false, true);
            }
        }
        else
        {
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(currentFurniture.pos.y, false, true);
        }
        if (playAudio)
        {
            Singleton<AudioManager>.Instance.PlayOneShot(this.Audio_DeleteFurniture, position);
        }

        if (SingletonMonoBehaviour<GameEventRecorder>.Instance.isRecord)
        {
            GameEventRecorder.AddEvent(new Event_DeleteFurniture
            {
                pos = currentFurniture.pos,
                furniture = currentFurniture.PlaceableBase
            });
        }
        // Deselected and the change announced after removal so listeners see it gone.
        Module<MapModule>.Instance.MapSelecterSubModule.DeSelect(currentFurniture);
        Module<MapModule>.Instance.NotifyMapUnitBuildChanged(currentFurniture, false);

        // With keepDelect true, StartBuild is called again, as after other deletions.
        if (keepDelect)
        {
            StartBuild();
        }
    }

    /// <summary>
    /// 删程序化生成的自定义建筑
    /// </summary>
    /// <param name="structure">The structure.</param>
    /// <param name="b">if set to <c>true</c> [b].</param>
    protected void DeleteProcedureStructure(ProcedureStructure structure, bool b)
    {
        int cost;
        if (this.isBatch)
        {
            cost = structure.style.GetSellPrice() * structure.Occupy.Count;
            Module<SchoolModule>.Instance.AddMoney(cost, MoneyUseType.Build);
            SceneIconElementGroup.CreateIconCount("money", cost, new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(this.GridPosFloor)), null, ColorPlatteUtil.GetColorByMoneyCount);
            Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnRemoveBuilding);
            structure.Delete();
        }
        else
        {
            int c = structure.RemoveAreaPoints(new List<Vector3Int>() { this.GridPosFloor });
            if (c > 0)
            {
                cost = structure.style.GetSellPrice();
                Module<SchoolModule>.Instance.AddMoney(cost * c, MoneyUseType.Build);
                SceneIconElementGroup.CreateIconCount("money", cost, new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(this.GridPosFloor)), null, ColorPlatteUtil.GetColorByMoneyCount);
                Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnRemoveBuilding);
                structure.Refresh();
            }
        }
    }

    /// <summary>
    /// One smoke puff per five occupied cells by integer division, at random cells; 23 cells give 4
    /// puffs and rooms under 5 cells give none. The centre is taken before the room is deleted.
    /// </summary>
    private void RemoveRoom(Room room)
    {
        Vector3 position = room.GetRoomCenter();
        UnityEngine.GameObject g;
        for (int i = 0; i < room.Occupy.Count / 5; i++)
        {
            g = this.pool.Spawn("Smoke");
            g.transform.position = TiledMapTransfrom.GridPosToworldPos(room.Occupy[UnityEngine.Random.Range(0, room.Occupy.Count)]);
        }

        Module<MapModule>.Instance.DeleteRoom(room);
        Singleton<AudioManager>.Instance.PlayOneShot(this.Audio_DeleteRoom, position);
        StartBuild();
    }

    /// <summary>
    /// When recording, the event stores the first occupied cell, so the room needs at least one
    /// cell. Smoke count follows the same rule as RemoveRoom. Unlike RemoveRoom, this does not call
    /// StartBuild itself.
    /// </summary>
    public void RemoveFacility(MapFacility mapFacility)
    {
        Vector3 position = mapFacility.GetPosition();
        if (SingletonMonoBehaviour<GameEventRecorder>.Instance.isRecord)
        {
            GameEventRecorder.AddEvent(new Event_DeleteFacility
            {
                pos = mapFacility.Room.Occupy[0],
                facility = mapFacility.Facility
            });
        }

        for (int i = 0; i < mapFacility.Room.Occupy.Count / 5; i++)
        {
            UnityEngine.GameObject g = this.pool.Spawn("Smoke");
            g.transform.position = TiledMapTransfrom.GridPosToworldPos(mapFacility.Room.Occupy[UnityEngine.Random.Range(0, mapFacility.Room.Occupy.Count)]);
        }
        Module<MapModule>.Instance.DeleteMapFacility(mapFacility);
        Singleton<AudioManager>.Instance.PlayOneShot(Audio_get_money_remove_furniture, position);
        Singleton<AudioManager>.Instance.PlayOneShot(Audio_DeleteRoom, position);
        Module<MapModule>.Instance.NotifyMapUnitBuildChanged(mapFacility, false);
    }

    /// <summary>
    /// Lets outside code read or force batch mode; Update still overwrites it on Shift press and
    /// release.
    /// </summary>
    public bool IsBatch {
        get { return isBatch; }
        set { isBatch = value; }
    }

    /// <summary>
    /// 设置可拆除的物件
    /// </summary>
    public void StartDeleteObject()
    {
        isStartDelete = true;
        structureStyle = null;
        if (Module<MapModule>.Instance.MapSelecterSubModule.overtarget != null && !InputModule.IsOnUI)
        {
            // 判断是否是家具
            FurnitureInstance currentFurniture = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as FurnitureInstance;
            if (currentFurniture != null)
            {
                // While the organization panel edits, only doors, stairs, furniture allowed
                // outside, or items in its temporary list can be picked; anything else clears the
                // template.
                if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                {
                    // 家具来源于组织词条，不删除
                    if (!currentFurniture.furniture.FurnitureType.isDoor && !currentFurniture.furniture.FurnitureType.isStair && !currentFurniture.furniture.allowPlaceOutside && !UI_BuildMode_OrganizationModePanel.instance.tempFurnitureList.Contains(currentFurniture))
                    {
                        furniture = null;
                        return;
                    }
                }
                furniture = currentFurniture.PlaceableBase;
                return;
            }

            // 判断是否是设施
            MapFacility mapFacility = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as MapFacility;
            if (mapFacility != null)
            {
                this.RemoveFacility(mapFacility);
                return;
            }

            Room room = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as Room;
            if (room != null)
            {
                // A room that is a building pad is skipped but still ends the search.
                if (!room.isBuildingPad)
                {
                    this.RemoveRoom(room);
                }
                return;
            }

            // 判断是否是程序化生成的形状
            ProcedureStructure structure = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as ProcedureStructure;
            if (structure != null)
            {
                if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                {
                    structureStyle = null;
                    return;
                }

                this.structureStyle = structure.style;
                return;
            }

            // 判断是否是子组织
            Organization childOrg = Module<MapModule>.Instance.MapSelecterSubModule.overtarget as Organization;
            if (childOrg != null)
            {
                if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
                {
                    return;
                }

                this.DeleteOrganization(childOrg, true);
                return;
            }

            // Buildings cannot be removed. Outside building editing, the building is selected and
            // the edit button prompt is shown.
            if (Module<MapModule>.Instance.MapSelecterSubModule.overtarget is Building building)
            {
                // 建筑不能被拆除，只能够编辑
                Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("无法拆除建筑，请通过编辑建筑修改建筑墙面"));
                if (!UI_BuildMode_BuildingModePanel.instance.isEditing)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(building);
                    CommonUIToolKit.AddPromptBox("Building_EditBtn");
                }
                return;
            }
        }
        else if (InputModule.IsOnUI)
        {
            this.StopBuild();
        }
    }

    /// <summary>
    /// The template is cleared only if the release happens over a map object off the UI. Otherwise
    /// it stays, but HandleDelete is idle until the next press.
    /// </summary>
    public void EndDeleteObject()
    {
        if (Module<MapModule>.Instance.MapSelecterSubModule.overtarget != null && !InputModule.IsOnUI)
        {
            this.furniture = null;
        }

        this.isStartDelete = false;
    }
}
