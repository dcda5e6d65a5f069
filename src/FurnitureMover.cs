/*
 * Moves an already placed furniture instance by letting the player drag a translucent ghost copy
 * of it across the grid. SetData clears the instance's map data, hides it, builds the ghost icon
 * and gizmo under FurnitureAgent and switches state to StartBuild, after which Update calls
 * Dragging every frame. Dragging snaps to the grid, tries the build rules for the wall direction,
 * the chosen direction and, when snapping is enabled, the remaining directions, then tints the
 * ghost and handles rotate, release and cancel input. On release EndDragging either moves the
 * instance or restores its map data, then calls StopBuild. The StopBuildInternal override tears
 * down the ghost, restores the UI, navmesh and selection, and clears currentFurniture.
 */
using System.Collections.Generic;
using FMODUnity;
using UINs = ProjectSchoolNs.UINs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using static ProjectSchoolNs.UINs.UIManager;

/// <summary>
///     和FurniturePlacer的区别是, 批量放置不会保持GUI显示
/// </summary>
public class FurnitureMover : FurniturePlacer, IBuilderRotateObject, IBuilderPlaceObject
{
    /// <summary>
    /// Idle means no move is in progress; StartBuild makes Update run Dragging each frame.
    /// </summary>
    public enum BuildState
    {
        Idle,
        StartBuild,
    }

    /// <summary>
    /// Parent of the ghost icon and gizmo, eased toward the target cell and facing every frame;
    /// when it is null UpdateFurnitutrAgent returns at once.
    /// </summary>
    [SerializeField] private Transform FurnitureAgent;
    /// <summary>
    /// Either the shared build GUI from buildGUIDict or a private copy of it, which decides whether
    /// ClearFurnitureBuildGUI hides it or destroys it.
    /// </summary>
    private Transform FurnitureGizmos;
    /// <summary>
    /// Prefab instance of the moved furniture shown as the ghost; it is destroyed whenever the
    /// build GUI is cleared.
    /// </summary>
    private GameObject FurnitureIcon;
    /// <summary>
    /// Shared material put on every gizmo mesh while the current cell passes the build check;
    /// opposeMaterial replaces it when the check fails.
    /// </summary>
    [SerializeField] private Material agreeMaterial;
    [SerializeField] private Material opposeMaterial;

    /// <summary>
    /// HDR tint written through a property block to the icon meshes while placement is allowed;
    /// furnitrueOpposeColor is used otherwise.
    /// </summary>
    [ColorUsage(true, true)] public Color furnitrueAgreeColor;

    [ColorUsage(true, true)] public Color furnitrueOpposeColor;
    public BuildState state;
    /// <summary>
    /// Candidate cell and facing worked out by Dragging; EndDragging commits its rotation.
    /// </summary>
    private GridTransform BuildTransfrom;

    private FourDirAxis lastRotation;
    /// <summary>
    /// Cells reported as blocking by the build checks, emptied at the start of every Dragging pass.
    /// </summary>
    private readonly HashSet<Vector3Int> wrongPoints = new();
    /// <summary>
    /// Result of the latest Dragging pass; EndDragging reads it to choose between moving and
    /// restoring.
    /// </summary>
    public bool furnitureCanBuild;
    public OnBuildFurniture onBuildFurniture;

    [EventRef] public string Audio_OnBuildFurniture;
    [EventRef] public string Audio_OnRotate;
    [EventRef] public string Audio_WrongOperation;

    /// <summary>
    /// Both offset methods below set this to zero, whatever furniture is passed.
    /// </summary>
    private Vector3 mouseOffset;
    /// <summary>
    /// 刚开始拖拽家具的时候, 不放置的话, enddragging会提前触发
    /// 所以加个变量判断一下
    /// </summary>
    private bool isStartDragging;
    /// <summary>
    /// Collects the reasons a build check rejects a cell; created lazily in Dragging and shown as a
    /// tip when a release fails.
    /// </summary>
    private StringBuilder sb;
    public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.furnitureMover;

    /// <summary>
    /// Set by SetData and nulled at the very end of StopBuildInternal.
    /// </summary>
    public FurnitureInstance currentFurniture { get; private set; }

    public delegate void OnBuildFurniture(FurnitureInstance createdFurniture);

    /// <summary>
    /// Invoked once when a move ends and then reset to default, so a subscriber must register again
    /// for each move.
    /// </summary>
    public event Action onFinishMoveInBuildMode;

    private void Start()
    {
        state = BuildState.Idle;
        BuildTransfrom.rotation = FourDirAxis.PositiveZ;
    }

    public void InitMouseOffset(FurnitureInstance furniture)
    {
        NoMouseOffset();
    }

    public void NoMouseOffset()
    {
        mouseOffset = Vector3.zero;
    }

    public void SetData(FurnitureInstance furniture)
    {
        // When the organization mover refuses, nothing is set up and state stays Idle.
        if (!GlobalToolsModule.organizationMover.CheckCanStartBuild()) return;
        currentFurniture = furniture;
        SetData(furniture.PlaceableBase as Furniture);

        // origDir is the player's chosen facing; rotate input changes it and Dragging falls back
        // to it.
        origDir = furniture.dir;
        BuildTransfrom.rotation = furniture.dir;

        GlobalToolsModule.RotateMark.gameObject.SetActive(true);

        // GenIcon reads currentFurniture, so it must run after the assignment above.
        GenIcon();
        state = BuildState.StartBuild;
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
        Singleton<UINs.UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("家具移动模式"));

        // Removes the instance's own cells from the map data so the build check does not reject it
        // for overlapping itself; EndDragging or StopBuildInternal write the data back.
        furniture.ClearMapData(false);

        // One immediate pass fills BuildTransfrom, then t = 1 places the agent on the target at
        // once instead of easing it there.
        Dragging();
        UpdateFurnitutrAgent(1f);


        Module<MapModule>.Instance.GridSubModule.ShowGrid = true;
        UI_Main.Instance.SetFacilityUIRootState(false);

        Singleton<CursorManager>.Instance.CursorState = CursorState.Crawling;

        //开始移动的时候, mouse position的值可能是家具本身的领地内的, 不能在这种情况下松开, 否则无法松开
        isStartDragging = true;

        // The real instance stays hidden while its ghost follows the cursor; EndDragging and
        // StopBuildInternal make it visible again.
        furniture.visable = false;
        // With the override on, the navmesh is rebuilt for each offset added to pos.y, so pos.y 2
        // with offsets {0, 1} updates floors 2 and 3; otherwise only pos.y is rebuilt.
        if (furniture.furniture.useOverwridUpdateNavMeshFloor)
            foreach (var floor in furniture.furniture.overwridUpdateNavMeshFloor)
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(furniture.pos.y + floor, false);
        else
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(furniture.pos.y, false);

        // Every behaviour receives OnStartBuild, and stackablePart ends as the last stackable
        // OtherFloorPart in the list, or null if there is none.
        stackablePart = null;
        foreach (var b in furniture.behaviourList)
        {
            b.OnStartBuild();
            if (b is OtherFloorPart otherFloorPart)
            {
                if (otherFloorPart.stackable)
                {
                    stackablePart = otherFloorPart;
                }
            }
        }
    }

    protected override void StartBuildInternal()
    {
    }

    private void OnEnable()
    {
        Module<InputModule>.Instance.OnRotateObject += RotateObject;
    }

    private void OnDisable()
    {
        Module<InputModule>.Instance.OnRotateObject -= RotateObject;
    }

    public void RotateObject(bool isRight)
    {
        // Only origDir changes here; the next Dragging pass applies it, unless a wall or snap
        // direction passes instead.
        origDir = origDir.FourDirOffect(isRight);
        Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRotate,
            Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
    }

    private void Update()
    {
        if (state == BuildState.StartBuild) Dragging();

        // Behaviours get OnUpdateBuild every frame while this mover is the active builder,
        // whatever the state.
        if (GlobalToolsModule.instance.currentBuilderType == type && currentFurniture != null)
            foreach (var b in currentFurniture.behaviourList)
                b.OnUpdateBuild();
    }

    public void Dragging()
    {
        // Recomputed each pass: true for ceiling furniture or for any pad whose mask contains the
        // ceiling bit.
        CheckAirPoint = currentFurniture != null && currentFurniture.furniture &&
                        currentFurniture.furniture.extraCondition
                            .HasFlag(ExtraFurnitureCondition.IsCeiling);

        if (!CheckAirPoint && currentFurniture != null)
            if (currentFurniture.furniture != null && currentFurniture.furniture.PadOccupy != null)
                foreach (var i in currentFurniture.furniture.PadOccupy)
                    if ((i.PadMask & BlockState.ceiling) == BlockState.ceiling)
                    {
                        CheckAirPoint = true;
                        break;
                    }


        BuildTransfrom.position = GridSnapPos;
        // Reset each pass so an earlier frame's result cannot carry over.
        wrongPoints.Clear();
        furnitureCanBuild = false;

        sb ??= new StringBuilder();

        // Directions are tried in order: wall direction, then origDir, then the other three when
        // enableSnap is set; the first passing check fixes the rotation.
        if (canSnapToWall)
        {
            furnitureCanBuild = FurnitureBuilder.CheckFurnitureCanbuild(sb, BuildTransfrom.position, wallDir,
                currentFurniture.TempleteId, false, true, null, wrongPoints);
            if (furnitureCanBuild) BuildTransfrom.rotation = wallDir;
        }

        if (!furnitureCanBuild)
        {
            // IgnoreFloor is passed only when origDir equals stackDir, otherwise -1.
            furnitureCanBuild = FurnitureBuilder.CheckFurnitureCanbuild(sb, BuildTransfrom.position, origDir,
                currentFurniture.TempleteId, false, true, null, wrongPoints,
                origDir == stackDir ? IgnoreFloor : -1);
            if (furnitureCanBuild) BuildTransfrom.rotation = origDir;
        }

        if (!furnitureCanBuild && currentFurniture.furniture.enableSnap)
        {
            foreach (var d in GridTools.FourDirList)
            {
                // origDir was already tried, and while stacking only stackDir may be used; null sb
                // and wrongPoints keep failed snap tries from adding messages or cells.
                if (d == origDir || (isStacking && d != stackDir)) continue;

                if (FurnitureBuilder.CheckFurnitureCanbuild(null, BuildTransfrom.position, d,
                        currentFurniture.TempleteId, false, true, null, null, IgnoreFloor))
                {
                    furnitureCanBuild = true;
                    BuildTransfrom.rotation = d;
                    break;
                }
            }
        }

        // t is 20 × unscaled delta, so at 60 fps the agent covers about a third of the remaining
        // distance per frame, regardless of time scale.
        UpdateFurnitutrAgent(Time.unscaledDeltaTime * 20f);


        //右键点击旋转
        if (Module<MapBuildModule>.Instance.MapBuildMouseHelper.buttons[1].IsUp(0.2F) && !UiStatic.IsOnUI)
        {
            // The new direction is checked only on the next pass, though a failing pass shows it
            // straight away below.
            origDir = origDir.FourDirOffect(true);
            Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRotate,
                Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
        }

        if (!furnitureCanBuild)
        {
            // When every check fails, the ghost still faces the player's chosen direction.
            BuildTransfrom.rotation = origDir;
        }

        if (Module<InputModule>.Instance.LeftButtonUp)
        {
            if (isStartDragging)
            {
                // The first left-button release after SetData is swallowed, because the cursor may
                // still be over the furniture's own cells.
                isStartDragging = false;
            }
            else
            {
                // Releases over UI are ignored, so clicking a panel does not drop the furniture.
                if (!InputModule.IsOnUI) EndDragging();
            }
        }

        if (Module<MapBuildModule>.Instance.MapBuildMouseHelper.IsCommonCancel()) StopBuild();

        tempSource.pos = BuildTransfrom.position;

        UpdateField(furnitureCanBuild);

        // Stored after all input handling so the next pass compares against this frame's result.
        lastMousePosition = BuildTransfrom.position;
        lastRotation = BuildTransfrom.rotation;
    }

    public void EndDragging()
    {
        // With no instance, only the cleanup runs.
        if (currentFurniture == null)
        {
            StopBuild();
            return;
        }

        // Outside the map or on land that is not held, nothing is written here, and
        // StopBuildInternal puts the instance's map data back.
        if (Module<MapModule>.Instance.CheckPointInMap(GridSnapPos) &&
            Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(GridSnapPos))
        {
            //开启碰撞的时候
            if (furnitureCanBuild)
            {
                // Uses the rotation chosen by Dragging, which may be a wall or snap direction
                // rather than origDir.
                Module<MapModule>.Instance.MapFurnitureSubModule.MoveFurniture(currentFurniture, GridSnapPos,
                    BuildTransfrom.rotation);
                onBuildFurniture?.Invoke(currentFurniture);
                Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnBuildFurniture, currentFurniture.worldPos);
            }
            else
            {
                //重置放置失败时的家具位置（失败弹UI提示）
                if (sb is { Length: > 0 })
                {
                    // Only a non-blank message shows a tip and plays the error sound; the instance
                    // is restored either way.
                    var text = sb.ToString().Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        Singleton<UINs.UIManager>.Instance.ShowTips(text);
                        Singleton<AudioManager>.Instance.PlayOneShot(Audio_WrongOperation,
                            Module<MapModule>.Instance.MapInputSubModule.worldMousePosition);
                    }
                }

                // Undoes the ClearMapData from SetData, since the instance did not move.
                currentFurniture.SetMapData();
            }
        }

        currentFurniture.visable = true;
        StopBuild();
    }

    /// <summary>
    /// t is the easing fraction: 1 jumps straight to the target. A passing cell targets
    /// BuildTransfrom.position and a failing one the raw GridSnapPos, both raised 0.05 and
    /// pixel-snapped.
    /// </summary>
    private void UpdateFurnitutrAgent(float t)
    {
        if (FurnitureAgent == null) return;


        if (furnitureCanBuild)
            FurnitureAgent.position =
                PixelPerfactHelper.PixelPerfect(
                    Vector3.Lerp(FurnitureAgent.position,
                        TiledMapTransfrom.GridPosToworldPos(BuildTransfrom.position + Vector3.up * 0.05f), t));
        else
            FurnitureAgent.position =
                PixelPerfactHelper.PixelPerfect(
                    Vector3.Lerp(FurnitureAgent.position,
                        TiledMapTransfrom.GridPosToworldPos(GridSnapPos + Vector3.up * 0.05f), t));
        FurnitureAgent.localRotation = Quaternion.Lerp(FurnitureAgent.localRotation,
            Quaternion.Euler(0, BuildTransfrom.rotation.FourDirAxistoEulerY(), 0), t);

        // Gizmo meshes swap their shared material, while icon meshes are tinted through a property
        // block, which leaves the icon's materials unchanged.
        using (CollectionPool.GetCollectionScope<List<MeshRenderer>>(out var listMeshRenderer))
        {
            if (FurnitureGizmos != null) FurnitureGizmos.GetComponentsInChildren(listMeshRenderer);

            foreach (var i in listMeshRenderer) i.sharedMaterial = furnitureCanBuild ? agreeMaterial : opposeMaterial;

            var propertyBlock = new MaterialPropertyBlock();
            propertyBlock.SetColor("_Tint", furnitureCanBuild ? furnitrueAgreeColor : furnitrueOpposeColor);
            // The pooled list is emptied before reuse so the gizmo renderers do not also get the
            // icon tint.
            listMeshRenderer.Clear();
            if (FurnitureIcon) FurnitureIcon.GetComponentsInChildren(listMeshRenderer);
            foreach (var i in listMeshRenderer) i.SetPropertyBlock(propertyBlock);

            //跟随鼠标位置
            if (GlobalToolsModule.RotateMark)
                GlobalToolsModule.RotateMark.transform.position = Module<InputModule>.Instance.MousePosition;
        }
    }


    /// <summary>
    ///     使用工具根目录下的GUI
    /// </summary>
    private void GenIcon()
    {
        // Any earlier ghost and gizmo are released first, so only one pair sits under
        // FurnitureAgent.
        ClearFurnitureBuildGUI();

        FurnitureIcon = currentFurniture.PlaceableBase.TakePrefabInstance();
        using (CollectionPool.GetCollectionScope<List<MeshRenderer>>(out var listMeshRenderer))
        {
            FurnitureIcon.GetComponentsInChildren(listMeshRenderer);
            var furnitureSubModuleConfig = Module<MapModule>.Instance.MapFurnitureSubModule.furnitureSubModuleConfig;

            //先隐藏深度模型，再开启深度模型特殊显示
            foreach (var i in listMeshRenderer)
                if (i.gameObject.layer is 29 or 27)
                {
                    // Meshes on layers 29 and 27 are switched off in the ghost.
                    i.gameObject.SetActive(false);
                }
                else
                {
                    // Gizmo-tagged meshes keep their own material and are forced visible.
                    if (i.gameObject.CompareTag(furnitureGizmosTag))
                    {
                        i.enabled = true;
                        continue;
                    }

                    //所有半透明材质替换成预先存储的半透明
                    var isCover = false;
                    // A shader name starting with FurnitureShader gets the config's transparent
                    // furniture material; every other mesh, including one with no material or
                    // shader, gets the default transparent one.
                    var material = i.sharedMaterial;
                    if (material)
                    {
                        var shader = material.shader;
                        if (shader)
                        {
                            var shaderName = shader.name;
                            if (!string.IsNullOrEmpty(shaderName))
                                if (shaderName.StartsWith("FurnitureShader"))
                                {
                                    i.sharedMaterial = furnitureSubModuleConfig.FurnitureTransparentMat;
                                    isCover = true;
                                }
                        }
                    }

                    if (!isCover) i.sharedMaterial = furnitureSubModuleConfig.FurnitureDefaultTransparentMat;
                }
        }

        using (CollectionPool.GetCollectionScope<List<Collider>>(out var listCollider))
        {
            FurnitureIcon.GetComponentsInChildren(listCollider);
            // Disabled colliders leave the ghost out of physics and raycasts.
            foreach (var i in listCollider) i.enabled = false;
        }

        using (CollectionPool.GetCollectionScope<List<Transform>>(out var listTransform))
        {
            // This runs after the layer test above; swapping the order would make every mesh pass
            // that test as Default.
            FurnitureIcon.GetComponentsInChildren(listTransform);
            foreach (var i in listTransform)
                i.gameObject.layer = LayerMask.NameToLayer("Default");
        }

        // Parented with worldPositionStays false and a zeroed local transform, so the ghost takes
        // on FurnitureAgent's eased pose.
        FurnitureIcon.transform.SetParent(FurnitureAgent, false);
        FurnitureIcon.transform.localPosition = Vector3.zero;
        FurnitureIcon.transform.localRotation = Quaternion.identity;
        FurnitureIcon.transform.localScale = Vector3.one;

        using (CollectionPool.GetCollectionScope<List<FurnitureBehaviour>>(out var listFurnitureBehaviours))
        {
            FurnitureIcon.GetComponentsInChildren(listFurnitureBehaviours);
            // The ghost's furniture behaviours are switched off so only the real instance runs
            // them.
            foreach (var i in listFurnitureBehaviours) i.enabled = false;
        }

        using (CollectionPool.GetCollectionScope<List<NavMeshLink>>(out var listNavmesh))
        {
            FurnitureIcon.GetComponentsInChildren(listNavmesh);
            // The ghost adds no links to the navigation mesh.
            foreach (var i in listNavmesh) i.enabled = false;
        }

        var currentBuildFurnitureAgent =
            currentFurniture.furniture.GetBuildGUI();

        // The shared buildGUIDict entry is reparented and reused as is; any other GUI is
        // instantiated as a private copy.
        if (currentBuildFurnitureAgent !=
            MapFurnitureSubModule.buildGUIDict.TryGet(buildFurniture))
            currentBuildFurnitureAgent =
                Instantiate(currentBuildFurnitureAgent);
        currentBuildFurnitureAgent.transform.SetParent(FurnitureAgent, false);
        currentBuildFurnitureAgent.transform.localPosition = Vector3.zero;
        currentBuildFurnitureAgent.transform.localRotation = Quaternion.identity;
        currentBuildFurnitureAgent.SetActive(true);
        FurnitureGizmos = currentBuildFurnitureAgent.transform;
    }

    /// <summary>
    ///     释放的时候隐藏, 但是不对buildGUIDict中的对象做操作
    /// </summary>
    private void ClearFurnitureBuildGUI()
    {
        //释放临时模型
        if (FurnitureIcon) Destroy(FurnitureIcon);

        if (FurnitureGizmos)
        {
            if (FurnitureGizmos.gameObject ==
                MapFurnitureSubModule.buildGUIDict.TryGet(buildFurniture))
            {
                // The shared entry goes back under buildGUIRoot with a reset transform and is
                // hidden, ready for the next move; a private copy is destroyed.
                FurnitureGizmos.parent = MapFurnitureSubModule.buildGUIRoot;
                FurnitureGizmos.localScale = Vector3.one;
                FurnitureGizmos.localPosition = Vector3.zero;
                FurnitureGizmos.localRotation = Quaternion.identity;
                FurnitureGizmos.gameObject.SetActive(false);
            }
            else
            {
                Destroy(FurnitureGizmos.gameObject);
            }

            FurnitureGizmos = null;
        }
    }

    protected override void StopBuildInternal()
    {
        // A destroyed instance gets no drag flag reset and no map data write.
        if (!currentFurniture.IsDestroy)
        {
            currentFurniture.draging = false;
            currentFurniture.SetMapData();
        }

        Module<MapModule>.Instance.MapSelecterSubModule.EndDrag(Module<InputModule>.Instance.MousePosition);
        Singleton<CursorManager>.Instance.CursorState = CursorState.Default;

        ClearFurnitureBuildGUI();

        // Behaviours get OnEndBuild before the base cleanup runs.
        foreach (var b in currentFurniture.behaviourList) b.OnEndBuild();

        base.StopBuildInternal();

        if (!currentFurniture.visable) currentFurniture.visable = true;

        GlobalToolsModule.RotateMark.SetActive(false);

        state = BuildState.Idle;
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);

        Module<MapModule>.Instance.GridSubModule.ShowGrid = false;
        Module<MapModule>.Instance.mapFieldModule.locked = false;

        UI_Main.Instance.SetFacilityUIRootState(true);


        // Rebuilds the navmesh at the instance's current pos, which reflects any move just made,
        // using the same floor rule as SetData.
        if (currentFurniture.furniture.useOverwridUpdateNavMeshFloor)
            foreach (var floor in currentFurniture.furniture.overwridUpdateNavMeshFloor)
                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(currentFurniture.pos.y + floor, false);
        else
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(currentFurniture.pos.y, false);


        // The moved furniture is selected again unless the organization panel is editing or the
        // instance was destroyed.
        if (!UI_BuildMode_OrganizationModePanel.instance.isEditing && !currentFurniture.IsDestroy) Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(currentFurniture);

        onFinishMoveInBuildMode?.Invoke();
        // Cleared after the call, so handlers from this move never fire for the next one.
        onFinishMoveInBuildMode = default;
        // Nulled last because every step above reads it.
        currentFurniture = null;
    }

    #region IBuilderPlaceObject

    public bool IsStartPlaceObject { get; set; }
    public bool AllowDrag => false;

    public void StartPlaceObject()
    {
        IsStartPlaceObject = true;
    }

    public void EndPlaceObject()
    {
        IsStartPlaceObject = false;
        // Ending placement moves or restores the instance through EndDragging, which then stops
        // the build.
        EndDragging();
    }

    #endregion
}
