/*
 * Lets the player drag out a grid of copies of one furniture type, preview them, check each spot,
 * pay for them and place them on the map. Each Update resolves a cell and direction through
 * CalculateCurrentBuildData and tracks a start and a drag position. It expands the rectangle
 * between them into buildPosList with CalculateBuildMatrix and checks each spot into CheckList
 * with CheckCanbuild. DrawMesh draws one instanced preview per spot, marked by that CheckList
 * entry, and EndPlaceObject places the valid spots when the button is released. SetData must come
 * before StartBuild, and dataBuffer must exist before CalculateFurnitureDrawConfigs binds it to
 * the preview materials.
 */
using ProjectSchoolNs;
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.CameraNs;
using Helpers2;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.MapNs;
using UnityEngine;
using Extensions = FrameworkNs.Extensions;

/// <summary>
/// Builder that implements the rotate and place input interfaces; builderState gates both Update
/// and DrawMesh, and the close state turns both off.
/// </summary>
public class FurnitureBuilderV2 : FurniturePlacer, IBuilderRotateObject, IBuilderPlaceObject
{
    public override GlobalToolsModule.BuilderType type
    {
        get
        {
            return GlobalToolsModule.BuilderType.furnitureBuilderV2;
        }
    }

    /// <summary>
    /// Raised from StopBuildInternal after input, grid and rotate mark have been torn down, but
    /// before gizmos are cleared and the hidden prefab instance is destroyed.
    /// </summary>
    public event Action OnEndBuild;

    /// <summary>
    /// Raised once for every piece CreateFurniture makes, delayed pieces included, just before the
    /// map is told the build changed.
    /// </summary>
    public event Action<FurnitureInstance> OnCreateFurniture;

    public FurnitureBuilderV2.BuilderState State
    {
        get
        {
            return this.builderState;
        }
    }

    public UnityExtensions.GameObjectPool pool
    {
        get
        {
            return PoolManager.Instance.GameObjectPool;
        }
    }

    /// <summary>
    /// Preferred direction before any snapping; RotateObject writes it and
    /// CalculateCurrentBuildData tries it after the stack and wall cases.
    /// </summary>
    public FourDirAxis OrigDir
    {
        get
        {
            return this.origDir;
        }
        set
        {
            this.origDir = value;
        }
    }

    /// <summary>
    /// replaceShaderConfig is loaded here because CalculateFurnitureDrawConfigs reads it for every
    /// preview material.
    /// </summary>
    private void Awake()
    {
        DragPlace = new PlaceFinderTools.Place();
        origDir = FourDirAxis.PositiveZ;
        log = new HashSet<string>();
        replaceShaderConfig = Framework.ConfigMgr.GetConfig<MapModuleConfig>().BuilderReplaceShaderConfig;
    }

    private void OnEnable()
    {
        // A new compute buffer is made on every enable, and any buffer left from before is
        // released first.
        InltDataBuffer();
    }

    private void OnDisable()
    {
        ReleaseDataBuffer();
    }

    /// <summary>
    /// Does nothing when CheckCanStartBuild fails. Otherwise it rebuilds the preview draw configs
    /// and swaps the old hidden prefab copy for a new one. It collects that copy's
    /// FurnitureBehaviours and starts each of them on a temporary FurnitureInstance that is not
    /// placed on the map.
    /// </summary>
    public void SetData(Furniture buildFurniture, bool CareMoney = true)
    {
        if (!CheckCanStartBuild())
        {
            return;
        }
        base.SetData(buildFurniture);
        CalculateFurnitureDrawConfigs();
        this.CareMoney = CareMoney;
        // The replacer gets the same furniture here, since Update can hand the session over to it
        // when the cursor is on an upgradable piece.
        GlobalToolsModule.furnitureReplacer.CalculateFurnitureDrawConfigs(buildFurniture);
        ClearBehaviourGizmos();
        if (prefabInstance)
        {
            Helpers.DestroySelf(prefabInstance);
        }
        behaviours.Clear();
        stackablePart = null;
        // This copy stays inactive and is only used to find the behaviours; the earlier copy is
        // destroyed above, so only one exists at a time.
        prefabInstance = Instantiate(buildFurniture.prefab, transform, true);
        prefabInstance.gameObject.SetActive(false);
        behaviours.AddRange(prefabInstance.GetComponentsInChildren<FurnitureBehaviour>());
        FurnitureInstance t = new FurnitureInstance(buildFurniture);
        foreach (FurnitureBehaviour furnitureBehaviour in behaviours)
        {
            furnitureBehaviour.InitTemp(t);
            furnitureBehaviour.OnStartBuild();
            OtherFloorPart otherFloorPart = furnitureBehaviour as OtherFloorPart;
            // When several parts are stackable, the last one found is kept.
            if (otherFloorPart != null && otherFloorPart.stackable)
            {
                stackablePart = otherFloorPart;
            }
        }
    }

    private void AddAction()
    {
        // StartBuildInternal calls RemoveAction before this, so the handler is never added twice.
        Module<InputModule>.Instance.OnRotateObject += this.RotateObject;
    }

    private void RemoveAction()
    {
        Module<InputModule>.Instance.OnRotateObject -= this.RotateObject;
    }

    /// <summary>
    /// Resolves the cell and direction for the current frame in priority order: stacking, then the
    /// wall direction, then origDir. If all fail and the cursor has entered a new cell with
    /// snapping on, it tries the other three directions and returns the first that passes, marked
    /// as snap. log is cleared before each try, so it ends up holding the messages of the last
    /// check made.
    /// </summary>
    private FurnitureBuilderV2.TempCheckResult CalculateCurrentBuildData()
    {
        Vector3Int gridSnapPos = GridSnapPos;
        FourDirAxis fourDirAxis = origDir;
        log.Clear();
        // isStacking, stackDir, canSnapToWall and wallDir come from the base class; stacking wins
        // over every other case and counts as a snap.
        if (isStacking)
        {
            return new FurnitureBuilderV2.TempCheckResult(true, gridSnapPos, stackDir);
        }
        if (canSnapToWall && buildFurniture.BuildConditionV2.CheckStateFromMapData(gridSnapPos, wallDir, log, null, null, -1))
        {
            return new FurnitureBuilderV2.TempCheckResult(false, gridSnapPos, wallDir);
        }
        if (buildFurniture.BuildConditionV2.CheckStateFromMapData(gridSnapPos, fourDirAxis, log, null, null, -1))
        {
            return new FurnitureBuilderV2.TempCheckResult(false, gridSnapPos, fourDirAxis);
        }
        // Update stores each result's position here, and StartBuildInternal sets a far-off value
        // so the first frame always counts as a new cell.
        if (this.lastMousePosition != gridSnapPos)
        {
            this.canSnap = buildFurniture.enableSnap;
            if (this.canSnap)
            {
                foreach (FourDirAxis otherDir in DirToolKit.fourDirIndex)
                {
                    if (otherDir != fourDirAxis)
                    {
                        log.Clear();
                        if (buildFurniture.BuildConditionV2.CheckStateFromMapData(gridSnapPos, otherDir, log, null, null, -1))
                        {
                            return new FurnitureBuilderV2.TempCheckResult(true, gridSnapPos, otherDir);
                        }
                    }
                }
            }
        }
        else if (this.canSnap)
        {
            // Same cell with snapping still on: the cached result is reused so the other
            // directions aren't checked again every frame.
            return this.tempCheckResult;
        }
        return new FurnitureBuilderV2.TempCheckResult(false, gridSnapPos, fourDirAxis);
    }

    /// <summary>
    /// Frozen while paused, which EndPlaceObject sets while delayed placements are still pending;
    /// the preview is drawn before the null furniture check.
    /// </summary>
    private void Update()
    {
        if (paused)
        {
            return;
        }
        DrawMesh();
        if (this.buildFurniture == null)
        {
            return;
        }
        if (this.builderState == FurnitureBuilderV2.BuilderState.close)
        {
            return;
        }
        // Behaviours get their per-frame build callback only while this builder is the active
        // tool.
        if (GlobalToolsModule.instance.currentBuilderType == this.type)
        {
            using (List<FurnitureBehaviour>.Enumerator enumerator = this.behaviours.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.OnUpdateBuild();
                }
            }
        }
        GlobalToolsModule.RotateMark.transform.position = (Vector3)Module<InputModule>.Instance.MousePosition;
        if (Module<InputModule>.Instance.LeftButtonDown)
        {
            // isMouseDown is set before the branch below, so the press frame already takes the
            // dragging path and StartPos keeps the value it had on the last hover frame.
            StartPlaceObject();
        }
        FurnitureBuilderV2.TempCheckResult tempCheckResult = CalculateCurrentBuildData();
        this.lastMousePosition = tempCheckResult.pos;
        this.tempSource.pos = tempCheckResult.pos;
        this.tempCheckResult = tempCheckResult;
        // While hovering, start and drag both follow the cursor, so the preview is a single spot;
        // DragPlace.dir is only updated on a snapped result.
        if (!this.isMouseDown)
        {
            if (tempCheckResult.snap)
            {
                this.StartPos = tempCheckResult.pos;
                this.DragPos = tempCheckResult.pos;
                this.DragPlace.dir = this.Dir = tempCheckResult.dir;
            }
            else
            {
                this.StartPos = this.GridSnapPos;
                this.DragPos = tempCheckResult.pos;
                this.Dir = tempCheckResult.dir;
            }
            // Ceiling furniture, or any pad block with the ceiling mask, makes the raycast below
            // check air points.
            this.CheckAirPoint = (this.buildFurniture && this.buildFurniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCeiling));
            if (!this.CheckAirPoint)
            {
                foreach (PadBlock padBlock in this.buildFurniture.PadOccupy)
                {
                    if ((padBlock.PadMask & BlockState.ceiling) == BlockState.ceiling)
                    {
                        this.CheckAirPoint = true;
                        break;
                    }
                }
            }
            Vector3 hitPoint;
            FourDirAxis fourDirAxis;
            // The ray from the mouse reaches up to 200 units and tests the furniture, room and
            // building layers; a hit that is not a FurnitureInstance yields null.
            FurnitureInstance furnitureInstance = Module<MapModule>.Instance.MapCollider.RaycastOctree(Module<MapModule>.Instance.MapInputSubModule.mouseRay, 200f, MapLayer.Furniture | MapLayer.Room | MapLayer.Building, this.CheckAirPoint, out hitPoint, out fourDirAxis) as FurnitureInstance;
            if (furnitureInstance != null)
            {
                Room currentRoom = UI_BuildMode_OrganizationModePanel.instance.currentRoom;
                // Hands over to the replacer when the hit piece has the same type, a lower level
                // and a nonzero IDShow, and either no room is selected in the organization panel
                // or the piece belongs to that room. The return skips the rest of this frame.
                if (furnitureInstance.PlaceableBase.FurnitureType == this.buildFurniture.FurnitureType && furnitureInstance.PlaceableBase.Level < this.buildFurniture.Level && this.buildFurniture.FurnitureType.IDShow != 0 && (currentRoom == null || (object)furnitureInstance.Owner == (object)currentRoom))
                {
                    Furniture currentType = this.buildFurniture;
                    StopBuild();
                    GlobalToolsModule.furnitureReplacer.SetData(currentType, furnitureInstance);
                    GlobalToolsModule.furnitureReplacer.StartBuild();
                    return;
                }
            }
            else
            {
                // Reached when the ray gives no FurnitureInstance; the replacer then highlights
                // the pieces this furniture could upgrade.
                GlobalToolsModule.furnitureReplacer.ShowAllUpgradableFurnitures(this.buildFurniture);
            }
        }
        else if (tempCheckResult.snap)
        {
            // While the button is held, only the drag end follows the cursor, and StartPos stays
            // at the press point.
            this.DragPos = tempCheckResult.pos;
        }
        else
        {
            this.DragPos = this.GridSnapPos;
        }
        if (Module<InputModule>.Instance.LeftButtonPress && this.isMouseDown)
        {
            // Time is counted in unscaled seconds, so it keeps running when game time is slowed or
            // stopped.
            this.MouseDownTime += Time.unscaledDeltaTime;
            this.builderState = FurnitureBuilderV2.BuilderState.draging;
        }
        // Order matters: CheckCanbuild reads the buildPosList made by CalculateBuildMatrix, and
        // EndPlaceObject below reads this frame's CheckList.
        this.CalculateDragBound();
        this.CalculateBuildMatrix();
        this.CheckCanbuild();
        if (Module<InputModule>.Instance.LeftButtonUp)
        {
            EndPlaceObject();
        }
        // A middle click released within 0.2 seconds rotates with isRight true; longer holds do
        // not rotate.
        if (Module<InputModule>.Instance.MiddleButtonDown)
        {
            this.middleDownTime = Time.unscaledTime;
        }
        else if (Module<InputModule>.Instance.MiddleButtonUp && Time.unscaledTime - this.middleDownTime < 0.2f)
        {
            this.RotateObject(true);
        }
        // A right click released within 0.2 seconds ends the session; longer presses do not.
        if (Module<InputModule>.Instance.RightButtonDown)
        {
            this.rightDownTime = Time.unscaledTime;
        }
        else if (Module<InputModule>.Instance.RightButtonUp && Time.unscaledTime - this.rightDownTime < 0.2f)
        {
            StopBuild();
            return;
        }
        // Also ends the session once the map's count limit for this furniture is reached,
        // including right after placing.
        if (!Module<MapModule>.Instance.MapFurnitureSubModule.CheckMaxCount(this.buildFurniture))
        {
            StopBuild();
            return;
        }
    }

    public bool AllowDrag
    {
        get
        {
            return true;
        }
    }

    public bool IsStartPlaceObject
    {
        get
        {
            return this.isMouseDown;
        }
    }

    /// <summary>
    /// The timer is reset even over UI, but a press on UI starts no drag; a fresh log set is made
    /// for the new drag.
    /// </summary>
    public void StartPlaceObject()
    {
        this.MouseDownTime = 0f;
        if (UiStatic.IsOnUI)
        {
            return;
        }
        this.isMouseDown = true;
        this.builderState = FurnitureBuilderV2.BuilderState.startDraging;
        this.log = new HashSet<string>();
    }

    /// <summary>
    /// Counts the valid spots, creates or schedules a piece for each, charges the total once and
    /// shows the money icon, then gives tips or a sound and goes back to idle. If no press was
    /// started, it only resets the press fields and leaves the state at endDraging.
    /// </summary>
    public void EndPlaceObject()
    {
        this.builderState = FurnitureBuilderV2.BuilderState.endDraging;
        if (!this.isMouseDown)
        {
            this.isMouseDown = false;
            this.MouseDownTime = 0f;
            return;
        }
        int validCount = 0;
        for (int i = 0; i < this.CheckList.Count; i++)
        {
            if (this.CheckList[i])
            {
                validCount++;
            }
        }
        // Each placed piece is delayed by this step. With the defaults (total 1, single 0.1) and 4
        // valid spots, the step is min(0.1, 0.25) = 0.1, so the spots appear at 0, 0.1, 0.2 and
        // 0.3 seconds. With 20 spots it is min(0.1, 0.05) = 0.05. When no spot is valid, validCount is 0,
        // the division gives infinity, and Min falls back to maxSingleBuildTime.
        float buildStep = Mathf.Min(this.maxSingleBuildTime, this.maxTotalBuildTime / validCount);
        int scheduleIndex = 0;
        // Captured so delayed tasks create the furniture chosen at release, even if SetData
        // changes buildFurniture later.
        Furniture currentBuildFurniture = this.buildFurniture;
        int totalPrice = 0;
        Vector3 positionSum = default(Vector3);
        for (int j = 0; j < this.buildPosList.Count; j++)
        {
            if (this.CheckList[j])
            {
                Vector3Int pos = this.buildPosList[j];
                FourDirAxis curDir = this.Dir;
                // The price is negated, so totalPrice builds up as a negative total that AddMoney then
                // subtracts from the balance. With CareMoney off nothing is charged and no money
                // icon is shown.
                int value = this.CareMoney ? (-currentBuildFurniture.GetBuyPrice) : 0;
                if (this.CareMoney)
                {
                    totalPrice += value;
                    // positionSum holds the sum of the charged grid positions, not their average. It is
                    // passed to GridPosToworldPos as it is, and the spot chosen as the icon anchor
                    // is the one furthest along the camera's flattened up direction.
                    positionSum += (Vector3)pos;
                }
                // A copy per iteration, so each delayed closure keeps its own slot in the
                // schedule.
                int tempCount = scheduleIndex;
                if (currentBuildFurniture.noMultBuildDilay)
                {
                    this.CreateFurniture(currentBuildFurniture, pos, curDir);
                    // For pieces placed right away, validCount keeps growing past the valid count. That
                    // changes the later paused test and the empty-log check, both of which read
                    // validCount.
                    validCount++;
                }
                else
                {
                    // validCount is captured by reference. The delayed task that reaches tempCount == validCount
                    // - 1, the last one scheduled, is the one that clears paused, so Update stays
                    // frozen until the stagger has finished.
                    TaskRunner.Instance.RunDelayTask(tempCount * buildStep, true, delegate()
                    {
                        if (tempCount == validCount - 1)
                        {
                            this.paused = false;
                        }
                        this.CreateFurniture(currentBuildFurniture, pos, curDir);
                    });
                }
                // While an organization is selected, each placed spot queues a switch of the
                // inspector to the furniture page after 0.01 seconds.
                if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget is OrganizationBase)
                {
                    TaskRunner.Instance.RunDelayTask(0.01f, true, delegate()
                    {
                        ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.FurniturePageIndex);
                    });
                }
                scheduleIndex++;
            }
        }
        // With delayed placement, any valid spot pauses Update. For example, three spots at a step
        // of 0.1 stay paused until the third task runs at 0.2 seconds. Immediate placement never
        // pauses.
        if (!currentBuildFurniture.noMultBuildDilay)
        {
            this.paused = (validCount > 0);
        }
        else
        {
            this.paused = false;
        }
        // The money is charged once, for the whole batch; a zero total, from free furniture or no
        // valid spots, charges nothing and shows no icon.
        if (this.CareMoney && totalPrice != 0)
        {
            Module<SchoolModule>.Instance.AddMoney(totalPrice, MoneyUseType.Furniture, null);
            // Camera up flattened onto the ground plane and normalized, used as the on-screen up
            // direction on the map.
            Vector3 lhs = Extensions.SetY(Module<CameraModule>.Instance.CurrentControl.Camera.transform.up, 0f);
            Vector3 screenUp = lhs.normalized;
            Vector3 centroid = TiledMapTransfrom.GridPosToworldPos(positionSum);
            // The anchor is picked from all of buildPosList, not just the valid spots: the spot
            // furthest along screen up, pushed one unit further up.
            Vector3Agent screenStart = new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(CollectionUtility.MaxOne<Vector3Int>(this.buildPosList, (Vector3Int v) => Vector3.Dot(TiledMapTransfrom.GridPosToworldPos(v) - centroid, screenUp))) + screenUp);
            SceneIconElementGroup.CreateIconCount("money", totalPrice, screenStart, "event:/Receiving/MoneyStudents", new Func<float, Color>(ColorPlatteUtil.GetColorByMoneyCount), default(Vector3), 1f, true, true);
        }
        // Tips appear only when the log holds messages and validCount is zero; with immediate
        // placement validCount has grown, so this path only runs when nothing was placed.
        if (this.log.Count > 0 && validCount == 0)
        {
            string text = "";
            HashSet<string>.Enumerator enumerator = this.log.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string str = enumerator.Current;
                if (!string.IsNullOrEmpty(str))
                {
                    text = text + str + "\n";
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                Singleton<UIManager>.Instance.ShowTips(text);
            }
            Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.furnitureBuilder.Audio_WrongOperation, Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.furnitureBuilder.Audio_OnBuildFurniture, Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
        }
        // Back to idle, ready for the next press.
        this.builderState = FurnitureBuilderV2.BuilderState.idle;
        this.isMouseDown = false;
        this.MouseDownTime = 0f;
    }

    /// <summary>
    /// Creates one piece at the spot with the chosen styles, then shows its icons, plays the build
    /// sound at it and spawns smoke. If the piece's room belongs to a facility, the facility's
    /// owner is selected and its inspector opens on the furniture page. That only happens outside
    /// focus mode and building mode, and only if the owner is not already selected.
    /// </summary>
    private void CreateFurniture(Furniture currentBuildFurniture, Vector3Int pos, FourDirAxis curDir)
    {
        FurnitureInstance furnitureInstance = Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(currentBuildFurniture.Id, pos, curDir, Vector3.one, 0L, this.StyleSelection);
        furnitureInstance.ShowSceneIconsOnModify(0, 1, null);
        Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.furnitureBuilder.Audio_OnBuildFurniture, furnitureInstance.worldPos);
        this.SpawnSmoke(furnitureInstance);
        Room room = furnitureInstance.Owner as Room;
        MapFacility mapFacility;
        if (room != null && Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out mapFacility))
        {
            if (mapFacility.Owner != null && !Singleton<FocusManager>.Instance.IsFocusMode && (object)Module<MapModule>.Instance.MapSelecterSubModule.selectTarget != (object)mapFacility.Owner && !UI_BuildMode_BasePanel.IsBuildingMode)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(mapFacility.Owner);
                TaskRunner.Instance.RunDelayTask(0.01f, true, delegate()
                {
                    ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.FurniturePageIndex);
                });
            }
        }
        if (this.OnCreateFurniture != null)
        {
            this.OnCreateFurniture(furnitureInstance);
        }
        Module<MapModule>.Instance.NotifyMapUnitBuildChanged(furnitureInstance, true);
    }

    /// <summary>
    /// Takes a pooled object with the key "Smoke" and puts it at the new piece's transform; nothing
    /// here returns it to the pool.
    /// </summary>
    public void SpawnSmoke(FurnitureInstance furniture)
    {
        GameObject gameObject = this.pool.Spawn("Smoke");
        gameObject.transform.position = furniture.Furnitureinstance.transform.position;
    }

    /// <summary>
    /// The idle state turns Update and DrawMesh back on, and the far-off lastMousePosition makes
    /// the first frame treat the cursor's cell as new.
    /// </summary>
    protected override void StartBuildInternal()
    {
        this.builderState = FurnitureBuilderV2.BuilderState.idle;
        this.RemoveAction();
        this.AddAction();
        UI_Main.Instance.SetFacilityUIRootState(false);
        Module<MapModule>.Instance.GridSubModule.ShowGrid = true;
        GlobalToolsModule.RotateMark.SetActive(true);
        Singleton<UIManager>.Instance.RegisterPriorityReason("FurnitureBuilder", 20f);
        this.lastMousePosition = new Vector3Int(-10000, 0, 0);
    }

    /// <summary>
    /// Rotates from the last resolved direction rather than origDir, so a rotation after a snap
    /// starts from the snapped direction. Clearing canSnap keeps the new direction until the cursor
    /// moves to another cell.
    /// </summary>
    public void RotateObject(bool isRight)
    {
        this.origDir = DirToolKit.FourDirOffect(this.tempCheckResult.dir, isRight);
        Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.furnitureBuilder.Audio_OnRotate, Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
        this.canSnap = false;
    }

    /// <summary>
    /// Behaviours are told the build ended first, while the hidden prefab copy still exists; the
    /// close state then stops Update and DrawMesh.
    /// </summary>
    protected override void StopBuildInternal()
    {
        foreach (FurnitureBehaviour furnitureBehaviour in this.behaviours)
        {
            furnitureBehaviour.OnEndBuild();
        }
        base.StopBuildInternal();
        this.RemoveAction();
        this.log = new HashSet<string>();
        this.isMouseDown = false;
        this.builderState = FurnitureBuilderV2.BuilderState.close;
        UI_Main.Instance.SetFacilityUIRootState(true);
        Module<MapModule>.Instance.GridSubModule.ShowGrid = false;
        GlobalToolsModule.RotateMark.SetActive(false);
        if (this.OnEndBuild != null)
        {
            this.OnEndBuild();
        }
        this.ClearBehaviourGizmos();
        Singleton<UIManager>.Instance.UnregisterPriorityReason("FurnitureBuilder");
        if (prefabInstance)
        {
            Helpers.DestroySelf(prefabInstance);
        }
    }

    /// <summary>
    /// Renderers that Unity reports as destroyed are skipped; the list is emptied either way.
    /// </summary>
    private void ClearBehaviourGizmos()
    {
        for (int i = 0; i < this.furnitureBehaviourGizmos.Count; i++)
        {
            if (this.furnitureBehaviourGizmos[i])
            {
                this.furnitureBehaviourGizmos[i].enabled = false;
            }
        }
        this.furnitureBehaviourGizmos.Clear();
    }

    /// <summary>
    /// If the height check at StartPos fails, the result is a single false entry, buildPosList is
    /// cut down to its first spot, and the log holds one localized message. CalculateBuildMatrix
    /// always adds at least one spot, so the cut has an element to keep.
    /// </summary>
    private void CheckCanbuild()
    {
        if (!BaseFurnitureBuilder.CheckFurnitureHight(this.buildFurniture, this.StartPos))
        {
            this.CheckList = new List<bool>
            {
                false
            };
            this.buildPosList.RemoveRange(1, this.buildPosList.Count - 1);
            this.log.Clear();
            this.log.Add(Framework.I18nMgr.GetText("放置区域超出范围", null));
            return;
        }
        this.CheckList = new List<bool>();
        // index counts the spots accepted so far, the current one included, and is passed to the
        // facility limit check. For spots that go valid, invalid, valid it reads 1, then 2 and
        // back to 1, then 2.
        int index = 0;
        float rowCost = 0f;
        foreach (Vector3Int buildPos in this.buildPosList)
        {
            index++;
            // The checker list is built again for each spot; stateful checkers are new objects,
            // the others are shared Instance objects.
            List<I_MapStateCheckable> list = new List<I_MapStateCheckable>
            {
                CheckValidArea.Instance,
                CheckPointInMap.Instance,
                new CheckFacilityData(),
                CheckFurnitureData.Instance,
                new CheckMapStateData(false)
                {
                    furniture = this.buildFurniture
                },
                new CheckCeilingFurnitureData
                {
                    furniture = this.buildFurniture
                },
                new CheckFacilityFurnitureLimitData(this.buildFurniture, index)
            };
            if (UI_BuildMode_OrganizationModePanel.instance?.currentFacility != null)
            {
                list.Add(new CheckInisdeFacilityData(UI_BuildMode_OrganizationModePanel.instance.currentFacility, this.buildFurniture));
            }
            if (this.buildFurniture.groundCheckType == GroundCheckType.Floor1Only)
            {
                list.Add(CheckGroundData.Instance);
            }
            if (this.buildFurniture.alongBoundary)
            {
                list.Add(CheckSchoolBoundary.Instance);
            }
            bool canBuild = this.buildFurniture.BuildConditionV2.CheckStateFromMapData(buildPos, this.Dir, this.log, list, null, this.IgnoreFloor);
            // rowCost adds up the price of every spot that passed. With 250 money and a price of
            // 100, spots one and two pass and spot three makes it 300 and fails. Since rowCost is
            // not taken back, every later spot fails too. The log is cleared so the money message
            // replaces the earlier ones.
            if (canBuild && this.CareMoney)
            {
                rowCost += this.buildFurniture.GetBuyPrice;
                if (Module<SchoolModule>.Instance.money < rowCost)
                {
                    canBuild = false;
                    this.log.Clear();
                    this.log.Add(Framework.I18nMgr.GetText("资金不足", null));
                }
            }
            this.CheckList.Add(canBuild);
            if (!canBuild)
            {
                index--;
            }
        }
        // UpdateField gets true only when no spot logged a message.
        this.UpdateField(this.log.Count == 0);
    }

    /// <summary>
    /// Turns the start and drag cells into spots one snap step apart; a zero buildSnapSize gives
    /// only StartPos. With a rotated step of x 2, z 1, start (0,0,0) and drag (5,0,-3), stepsX is
    /// 2.5 and becomes 3, and stepsZ is -3. That gives x 0, 2, 4, 6 by z 0, -1, -2, -3, 16 spots in
    /// all, x in the outer loop.
    /// </summary>
    private void CalculateBuildMatrix()
    {
        if (this.buildPosList == null)
        {
            this.buildPosList = new List<Vector3Int>();
        }
        this.buildPosList.Clear();
        if (this.buildFurniture.buildSnapSize == Vector3Int.zero)
        {
            this.buildPosList.Add(this.StartPos);
            return;
        }
        Vector3Int snapStep = DirToolKit.RotateVector3Int(this.buildFurniture.buildSnapSize, this.Dir);
        int maxStepsX = 64;
        int maxStepsZ = 64;
        // An axis with a zero step is given a unit step and a count limit of one, so dragging
        // along it gives offsets 0 and ±1 only.
        if (snapStep.x == 0)
        {
            maxStepsX = 1;
            snapStep.x = 1;
        }
        if (snapStep.z == 0)
        {
            maxStepsZ = 1;
            snapStep.z = 1;
        }
        Vector3Int maxPos = Vector3Int.Max(this.StartPos, this.DragPos);
        Vector3Int minPos = Vector3Int.Min(this.StartPos, this.DragPos);
        int signX = System.Math.Sign(this.DragPos.x - this.StartPos.x);
        int signZ = System.Math.Sign(this.DragPos.z - this.StartPos.z);
        float stepsX = (float)(maxPos.x - minPos.x) / Mathf.Abs(snapStep.x) * signX;
        float stepsZ = (float)(maxPos.z - minPos.z) / Mathf.Abs(snapStep.z) * signZ;
        int countX = 0;
        int countZ = 0;
        if (stepsX > 0f)
        {
            countX = Mathf.Clamp(Mathf.CeilToInt(stepsX), 1, maxStepsX);
        }
        else if (stepsX < 0f)
        {
            countX = Mathf.Clamp(Mathf.FloorToInt(stepsX), -maxStepsX, -1);
        }
        if (stepsZ > 0f)
        {
            countZ = Mathf.Clamp(Mathf.CeilToInt(stepsZ), 1, maxStepsZ);
        }
        else if (stepsZ < 0f)
        {
            countZ = Mathf.Clamp(Mathf.FloorToInt(stepsZ), -maxStepsZ, -1);
        }
        if (signX == 0)
        {
            signX = 1;
        }
        if (signZ == 0)
        {
            signZ = 1;
        }
        // The end is one step past the count, in the drag's direction; with no drag both counts
        // are 0, the signs become 1 and the loops give the start spot alone.
        int endX = countX + signX;
        int endZ = countZ + signZ;
        int xStep = 0;
        while (xStep != endX)
        {
            int zStep = 0;
            while (zStep != endZ)
            {
                Vector3Int buildPos = this.StartPos + new Vector3Int(xStep * Mathf.Abs(snapStep.x), 0, zStep * Mathf.Abs(snapStep.z));
                this.buildPosList.Add(buildPos);
                zStep += signZ;
            }
            xStep += signX;
        }
    }

    /// <summary>
    /// Shifts the start by one on each axis where the drag goes negative, then forces every bound
    /// size to at least one. Example: start (3,0,3) and drag (1,0,3) give min (1,0,3) and max
    /// (4,0,3).
    /// </summary>
    private void CalculateDragBound()
    {
        Vector3Int dragDelta = this.DragPos - this.StartPos;
        int dx = dragDelta.x;
        int dy = dragDelta.y;
        int dz = dragDelta.z;
        Vector3Int startShift = Vector3Int.zero;
        startShift.x = ((dx < 0) ? 1 : 0);
        startShift.y = ((dy < 0) ? 1 : 0);
        startShift.z = ((dz < 0) ? 1 : 0);
        this.DragPlace.bounds.max = Vector3Int.Max(this.StartPos + startShift, this.DragPos);
        this.DragPlace.bounds.min = Vector3Int.Min(this.StartPos + startShift, this.DragPos);
        this.DragPlace.bounds.size = Vector3Int.Max(this.DragPlace.bounds.size, Vector3Int.one);
    }

    public void InltDataBuffer()
    {
        if (this.dataBuffer != null)
        {
            this.dataBuffer.Release();
            this.dataBuffer = null;
        }
        // 10000 elements of 16 bytes each, one Vector4 per preview spot, the same layout as
        // targetDataList.
        this.dataBuffer = new ComputeBuffer(10000, 16);
    }

    public void ReleaseDataBuffer()
    {
        if (this.dataBuffer != null)
        {
            this.dataBuffer.Release();
        }
        this.dataBuffer = null;
    }

    /// <summary>
    /// Frees the buffer, the copied materials, the pooled configs and the pooled matrix lists.
    /// </summary>
    private void OnDestroy()
    {
        this.ReleaseDataBuffer();
        this.ClearData();
    }

    /// <summary>
    /// The materials were made with new Material in CalculateFurnitureDrawConfigs, so they are
    /// destroyed here before each config goes back to its pool.
    /// </summary>
    private void ClearData()
    {
        foreach (FurnitureDrawConfig furnitureDrawConfig in this.furnitureDrawConfigs)
        {
            if (furnitureDrawConfig.mat)
            {
                UnityEngine.Object.DestroyImmediate(furnitureDrawConfig.mat, true);
            }
            FurnitureDrawConfig.Pool.Recycle(furnitureDrawConfig);
        }
        this.furnitureDrawConfigs.Clear();
        foreach (KeyValuePair<FurnitureDrawConfig, List<Matrix4x4>> keyValuePair in this.currentMatrixDic)
        {
            CollectionPool.Recycle<List<Matrix4x4>>(keyValuePair.Value);
        }
        this.currentMatrixDic.Clear();
    }

    /// <summary>
    /// ResetTRS runs on the prefab root before each child's localToWorldMatrix is read as that
    /// part's offset. Each drawable part, from the prefab and then from the build GUI, becomes a
    /// pooled config with its own material copy and an empty matrix list.
    /// </summary>
    public void CalculateFurnitureDrawConfigs()
    {
        this.ClearData();
        this.buildFurniture.prefab.transform.ResetTRS();
        MeshFilter[] meshFilters = this.buildFurniture.prefab.GetComponentsInChildren<MeshFilter>();
        Renderer[] renderers = this.buildFurniture.prefab.GetComponentsInChildren<Renderer>();
        // The i-th MeshFilter is paired with the i-th Renderer; parts on the hide-during-building
        // layer, without a mesh, without a material or with a disabled renderer are skipped.
        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (meshFilters[i].gameObject.layer != FurnitureDrawUtility.hideDuringBuilding)
            {
                Mesh sharedMesh = meshFilters[i].sharedMesh;
                if (sharedMesh)
                {
                    Material sharedMaterial = renderers[i].sharedMaterial;
                    if (sharedMaterial && renderers[i].enabled)
                    {
                        FurnitureDrawConfig furnitureDrawConfig = FurnitureDrawConfig.Pool.TakeOne();
                        furnitureDrawConfig.mesh = sharedMesh;
                        // A copy, so the shader swap, instancing and buffer binding leave the
                        // shared asset as it was.
                        furnitureDrawConfig.mat = new Material(sharedMaterial);
                        Shader target;
                        if (this.replaceShaderConfig.TryReplaceShader(furnitureDrawConfig.mat.shader, out target))
                        {
                            furnitureDrawConfig.mat.shader = target;
                        }
                        furnitureDrawConfig.mat.enableInstancing = true;
                        furnitureDrawConfig.mat.SetBuffer(CustomBufferId, this.dataBuffer);
                        furnitureDrawConfig.localMatrix = meshFilters[i].transform.localToWorldMatrix;
                        this.furnitureDrawConfigs.Add(furnitureDrawConfig);
                    }
                }
            }
        }
        // Second pass over the build GUI object, with the same rules, so its parts are drawn at
        // every spot as well.
        meshFilters = this.buildFurniture.GetBuildGUI().GetComponentsInChildren<MeshFilter>();
        renderers = this.buildFurniture.GetBuildGUI().GetComponentsInChildren<Renderer>();
        for (int j = 0; j < meshFilters.Length; j++)
        {
            if (meshFilters[j].gameObject.layer != FurnitureDrawUtility.hideDuringBuilding)
            {
                Mesh sharedMesh = meshFilters[j].sharedMesh;
                if (sharedMesh)
                {
                    Material sharedMaterial = renderers[j].sharedMaterial;
                    if (sharedMaterial && renderers[j].enabled)
                    {
                        FurnitureDrawConfig furnitureDrawConfig = FurnitureDrawConfig.Pool.TakeOne();
                        furnitureDrawConfig.mesh = sharedMesh;
                        furnitureDrawConfig.mat = new Material(sharedMaterial);
                        Shader target;
                        if (this.replaceShaderConfig.TryReplaceShader(furnitureDrawConfig.mat.shader, out target))
                        {
                            furnitureDrawConfig.mat.shader = target;
                        }
                        furnitureDrawConfig.mat.enableInstancing = true;
                        furnitureDrawConfig.mat.SetBuffer(CustomBufferId, this.dataBuffer);
                        furnitureDrawConfig.localMatrix = meshFilters[j].transform.localToWorldMatrix;
                        this.furnitureDrawConfigs.Add(furnitureDrawConfig);
                    }
                }
            }
        }
        // Each config starts with an empty pooled list of current matrices, which DrawMesh eases
        // toward the targets.
        foreach (FurnitureDrawConfig key in this.furnitureDrawConfigs)
        {
            List<Matrix4x4> collection = CollectionPool.GetCollection<List<Matrix4x4>>();
            this.currentMatrixDic[key] = collection;
        }
    }

    /// <summary>
    /// For each config, each spot's target is the map's localToWorld times the spot's grid position
    /// and Dir rotation times the part's offset. Only the first config fills targetDataList, with 0
    /// for a valid spot and 1 for an invalid one. That list is written to the buffer that every
    /// preview material shares.
    /// </summary>
    public void DrawMesh()
    {
        if (this.furnitureDrawConfigs.Count <= 0)
        {
            return;
        }
        if (this.builderState == FurnitureBuilderV2.BuilderState.close)
        {
            return;
        }
        bool isFirstConfig = true;
        foreach (FurnitureDrawConfig key in this.furnitureDrawConfigs)
        {
            List<Matrix4x4> list;
            if (this.currentMatrixDic.TryGetValue(key, out list))
            {
                this.targetMatrix.Clear();
                this.targetDataList.Clear();
                int spotIndex = 0;
                if (this.buildPosList == null)
                {
                    this.buildPosList = new List<Vector3Int>();
                }
                foreach (Vector3Int buildPos in this.buildPosList)
                {
                    Matrix4x4 localToWorld = TiledMapTransfrom.localToWorld;
                    Matrix4x4 rhs = Matrix4x4.TRS(TiledMapTransfrom.GridPosToLocalPos(buildPos), Quaternion.Euler(DirToolKit.FourDirAxis2Euler(this.Dir)), Vector3.one);
                    if (isFirstConfig)
                    {
                        if (spotIndex < this.CheckList.Count)
                        {
                            this.targetDataList.Add(new Vector4(this.CheckList[spotIndex] ? 0 : 1, 0f, 0f, 0f));
                        }
                        spotIndex++;
                    }
                    this.targetMatrix.Add(localToWorld * rhs * key.localMatrix);
                }
                // The current list is resized to the target count: new entries are copied from the
                // start of the targets, and extra entries come off the end.
                if (this.targetMatrix.Count > list.Count)
                {
                    int addCount = this.targetMatrix.Count - list.Count;
                    for (int i = 0; i < addCount; i++)
                    {
                        list.Add(this.targetMatrix[i]);
                    }
                }
                if (this.targetMatrix.Count < list.Count)
                {
                    int removeCount = list.Count - this.targetMatrix.Count;
                    for (int j = 0; j < removeCount; j++)
                    {
                        list.Remove(list[list.Count - 1]);
                    }
                }
                for (int k = 0; k < this.targetMatrix.Count; k++)
                {
                    // At 60 frames per second position moves half of the remaining way each frame
                    // and rotation about 0.83 of it; the lerps clamp at 1.
                    list[k] = FurnitureBuilderV2.Lerp(list[k], this.targetMatrix[k], Time.unscaledDeltaTime * 30f, Time.unscaledDeltaTime * 50f);
                }
                this.dataBuffer.SetData(this.targetDataList);
                // Draws on layer 5 with no shadows; lists of 1024 or more are skipped, since a
                // single instanced draw call accepts at most 1023 matrices.
                if (key.mesh != null && list.Count < 1024)
                {
                    Graphics.DrawMeshInstanced(key.mesh, 0, key.mat, list, null, UnityEngine.Rendering.ShadowCastingMode.Off, false, 5);
                }
                isFirstConfig = false;
            }
        }
    }

    /// <summary>
    /// Moves position and rotation on their own and keeps the source scale, so the previews glide
    /// toward their spots without rescaling.
    /// </summary>
    public static Matrix4x4 Lerp(Matrix4x4 from, Matrix4x4 to, float Postime, float rotateTime)
    {
        Vector3 position = from.GetPosition();
        Vector3 targetPosition = to.GetPosition();
        Quaternion rotation = from.rotation;
        Quaternion targetRotation = to.rotation;
        Vector3 lossyScale = from.lossyScale;
        Vector3 s = Vector3.Lerp(position, targetPosition, Postime);
        Quaternion q = Quaternion.Lerp(rotation, targetRotation, rotateTime);
        return Matrix4x4.TRS(s, q, lossyScale);
    }

    /// <summary>
    /// One entry per buildPosList spot, rebuilt each frame by CheckCanbuild and read by DrawMesh
    /// and EndPlaceObject.
    /// </summary>
    private List<bool> CheckList = new List<bool>();

    /// <summary>
    /// Together with maxSingleBuildTime below, this sets the delay step between staggered
    /// placements.
    /// </summary>
    [SerializeField]
    private float maxTotalBuildTime = 1f;

    [SerializeField]
    private float maxSingleBuildTime = 0.1f;

    /// <summary>
    /// Spots for the current frame, x in the outer loop and z in the inner one, each at least
    /// StartPos.
    /// </summary>
    private List<Vector3Int> buildPosList;

    private bool isMouseDown;

    private float MouseDownTime;

    /// <summary>
    /// One direction shared by every spot in the batch.
    /// </summary>
    public FourDirAxis Dir;

    private Vector3Int StartPos;

    private Vector3Int DragPos;

    private PlaceFinderTools.Place DragPlace;

    private FurnitureBuilderV2.BuilderState builderState;

    /// <summary>
    /// Messages from the checks, gathered as a set and shown as tips when a release places nothing.
    /// </summary>
    private HashSet<string> log;

    [SerializeField]
    private float draggingThreshold;

    /// <summary>
    /// When false, spots skip the money check and placement charges nothing.
    /// </summary>
    public bool CareMoney;

    private readonly List<MeshRenderer> furnitureBehaviourGizmos = new List<MeshRenderer>();

    private readonly List<FurnitureBehaviour> behaviours = new List<FurnitureBehaviour>();

    private ReplaceShaderConfig replaceShaderConfig;

    /// <summary>
    /// Passed to CreateNewFurniture for every piece placed.
    /// </summary>
    public int[] StyleSelection;

    /// <summary>
    /// Set by EndPlaceObject while delayed placements are pending and cleared by the last one.
    /// </summary>
    private bool paused;

    private static readonly int CustomBufferId = Shader.PropertyToID("_CustomBuffer");

    private readonly List<FurnitureDrawConfig> furnitureDrawConfigs = new List<FurnitureDrawConfig>();

    private readonly List<Matrix4x4> targetMatrix = new List<Matrix4x4>();

    private readonly List<Vector4> targetDataList = new List<Vector4>();

    /// <summary>
    /// Current eased matrices per draw config, owned here and returned to the pool in ClearData.
    /// </summary>
    private readonly Dictionary<FurnitureDrawConfig, List<Matrix4x4>> currentMatrixDic = new Dictionary<FurnitureDrawConfig, List<Matrix4x4>>();

    /// <summary>
    /// True while a snapped direction may be reused for the current cell; RotateObject clears it.
    /// </summary>
    private bool canSnap;

    private GameObject prefabInstance;

    /// <summary>
    /// Last resolved cell and direction, reused on the same cell and read by RotateObject.
    /// </summary>
    private FurnitureBuilderV2.TempCheckResult tempCheckResult;

    /// <summary>
    /// Press times in unscaled seconds, used to tell a quick click from a hold; rightDownTime below
    /// works the same way.
    /// </summary>
    public float middleDownTime;

    public float rightDownTime;

    private ComputeBuffer dataBuffer;

    /// <summary>
    /// Cell, direction and whether they came from a snap, as found by CalculateCurrentBuildData.
    /// </summary>
    private struct TempCheckResult
    {
        public TempCheckResult(bool snap, Vector3Int pos, FourDirAxis dir)
        {
            this.snap = snap;
            this.pos = pos;
            this.dir = dir;
        }

        public bool snap;

        public Vector3Int pos;

        public FourDirAxis dir;
    }

    /// <summary>
    /// close turns off Update and drawing, idle is hovering, startDraging is set on press, draging
    /// while the button is held and endDraging on release before going back to idle.
    /// </summary>
    public enum BuilderState
    {
        close,
        idle,
        startDraging,
        draging,
        endDraging
    }
}
