/*
 * Runs an interactive furniture placement mode driven by the mouse. While `state` is StartBuild,
 * each Update frame snaps a build transform to the mouse grid cell and validates it through the
 * static CheckFurnitureCanbuild. It then tints a preview agent to show the result, and on a left
 * press charges money, creates the furniture instance and raises onBuildFurniture.
 * StartBuildInternal builds the preview from the template's prefab and build gizmo via GenIcon and
 * disables map selection; StopBuildInternal destroys both and restores selection and UI raycasts.
 * Facing changes through the input module's rotate event, a short middle click, or an automatic
 * search when the current facing fails.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using FMODUnity;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.AudioNs;
using System.Text;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.MapNs;
using UnityEngine;
using FrameworkNs;
using UnityEngine.Rendering;
using Sirenix.Utilities;
using UnityExtensions;
using static FrameworkNs.Framework;

/// <summary>
/// Placement tool for one furniture template at a time, chosen by FurnitureID; it also answers the
/// rotate and place-object builder interfaces.
/// </summary>
public class FurnitureBuilder :BaseBuilder,IBuilderRotateObject,IBuilderPlaceObject
{
    /// <summary>
    /// Idle leaves Update doing nothing but recording lastMousePosition; StartBuild runs the full
    /// per-frame placement loop.
    /// </summary>
    public enum BuildState
    {
        Idle,
        StartBuild,
    }

    [SerializeField]
    Transform FurnitureAgent;
    [SerializeField]
    Transform FurnitureGizmos;

    [SerializeField]
    GameObject FurnitureIcon;

    [SerializeField]
    GameObject UpdateIcon;

    [SerializeField]
    Material agreeMaterial;
    [SerializeField]
    Material opposeMaterial;
    [ColorUsageAttribute(true, true)]
    public Color furnitrueAgreeColor;
    [ColorUsageAttribute(true, true)]
    public Color furnitrueOpposeColor;
    

    public BuildState state = BuildState.Idle;
    public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.furnitureBuilder;
    public long FurnitureID = 0;

    /// <summary>
    /// Resolves FurnitureID against the map furniture submodule on every access, so it is null
    /// whenever no template with that ID exists.
    /// </summary>
    public PlaceableBase currentFurniture
    {
        get
        {
            if (MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(FurnitureID, out var result))
                return result;

            return null;
        }
    }
    public GridTransform BuildTransfrom;
    /// <summary>
    /// Recomputed each StartBuild frame; it gates building on click and selects the agree or oppose
    /// look of the preview.
    /// </summary>
    bool furnitureCanBuild;
    bool furnitureCanUpdate;
    public FurnitureInstance UpdateFurniture;
    public GameObject[] CheckBlockGizmos;
    public string BuildMessage;

   

    void Start()
    {
        state = BuildState.Idle;
        // Start runs once, so the facing chosen in one build session carries over into the next.
        BuildTransfrom.rotation = Zennerix.FourDirAxis.PositiveZ;
        buildMask = null;
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled builder stops reacting to rotate
        // input.
        FrameworkNs.Module<InputModule>.Instance.OnRotateObject += RotateObject;
    }

    private void OnDisable()
    {
        FrameworkNs.Module<InputModule>.Instance.OnRotateObject -= RotateObject;
    }

    /// <summary>
    /// Steps the facing one quarter turn clockwise or counter-clockwise through FourDirOffect and
    /// plays the rotate sound at the mouse's world position.
    /// </summary>
    public void RotateObject(bool isRight)
    {
        BuildTransfrom.rotation = Zennerix.DirToolKit.FourDirOffect(BuildTransfrom.rotation, isRight);
        Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRotate, MapModule.Instance.MapInputSubModule.worldMousePosition);
    }

    public List<MeshRenderer> CheckBlockGroup;

    private void Update()
    {
        if (state == BuildState.StartBuild)
        {
            BuildTransfrom.position = GridPos;
            furnitureCanBuild = CheckFurnitureCanbuild(null, BuildTransfrom.position, BuildTransfrom.rotation, FurnitureID);
            State = MapModule.Instance.getNeighbourhoodFurniture(BuildTransfrom.position,currentFurniture);


            // Automatic facing search runs only when the cell changed since last frame and the
            // current facing fails. It tries FourDirList in order and keeps the first facing that
            // passes, so moving onto a cell where only one facing fits turns the preview on its
            // own. If none passes, the transform saved before the loop is put back.
            if (lastMousePosition != BuildTransfrom.position && !furnitureCanBuild && !furnitureCanUpdate)
            {
                var isSuccess = false;
                var originalTransform = BuildTransfrom;
                foreach (var rot in Zennerix.GridTools.FourDirList)
                {
                    BuildTransfrom.rotation = rot;
                    if(CheckFurnitureCanbuild(null, BuildTransfrom.position, BuildTransfrom.rotation, FurnitureID))
                    {
                        isSuccess = true;
                        break;
                    }
                }

                if (!isSuccess)
                {
                    BuildTransfrom = originalTransform;
                }
            }

            // Raycasts up to 200 units against the furniture layer. Hovering a placed piece of the
            // same furniture type but a lower level ends this mode and hands the current template
            // and the hit instance to the furniture replacer, e.g. a level 1 piece hovered while
            // placing level 2.
            FurnitureInstance hitinstance = MapModule.Instance.MapCollider.RaycastOctree(MapModule.Instance.MapInputSubModule.mouseRay, 200, MapLayer.Furniture, CheckAirPoint, out Vector3 p, out var dir) as FurnitureInstance;
            if (hitinstance != null && hitinstance.PlaceableBase.FurnitureType==currentFurniture.FurnitureType && hitinstance.PlaceableBase.Level<currentFurniture.Level)
            {
                StopBuild();
                GlobalToolsModule.furnitureReplacer.SetData(currentFurniture as Furniture, hitinstance);
                GlobalToolsModule.furnitureReplacer.StartBuild();
            }
           

            UpdateFurnitutrAgent();

            // Middle-button tap detection uses unscaled time, so it works while game time is
            // paused. A release less than 0.2 s after the press rotates one step clockwise; longer
            // holds do not rotate.
            if (!UiStatic.IsOnUI && InputModule.Instance.MiddleButtonDown)
            {
                middleButtonDownTime = 0;
                middleButtonDown = true;
            }

            if (middleButtonDown)
            {
                if (InputModule.Instance.MiddleButtonPress)
                {
                    middleButtonDownTime += Time.unscaledDeltaTime;
                }

                if (InputModule.Instance.MiddleButtonUp)
                {
                    middleButtonDown = false;
                    if (middleButtonDownTime < 0.2f)
                    {
                        BuildTransfrom.rotation = Zennerix.DirToolKit.FourDirOffect(BuildTransfrom.rotation, true);
                        Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRotate, MapModule.Instance.MapInputSubModule.worldMousePosition);
                    }
                    middleButtonDownTime = 0;
                }
            }

            // Acts on every frame the left button is held, not only on the press, so dragging
            // places furniture on each cell that passes the check. The cell must lie inside the
            // map and pass the land submodule's CheckPointIsHold test.
            if (!UiStatic.IsOnUI && InputModule.Instance.LeftButtonPress)
            {
                isMouseDown = true;
                if (MapModule.Instance.CheckPointInMap(GridPos) && MapModule.Instance.MaplandSubModule.CheckPointIsHold(GridPos))
                {
                if (furnitureCanBuild)
                {
                    // Setting isShowTips after a success means a failing cell later in the same
                    // drag shows no tip until the button is released.
                    isShowTips = true;
                    // The price was already compared with current money inside
                    // CheckFurnitureCanbuild, because careMoney defaults to true.
                    Module<SchoolModule>.Instance.AddMoney(-currentFurniture.GetBuyPrice, MoneyUseType.Build);
                    FurnitureInstance furniture = MapModule.Instance.MapFurnitureSubModule.CreateNewFurniture(FurnitureID, BuildTransfrom.position, BuildTransfrom.rotation, Vector3Int.one);
                    if (GameEventRecorder.Instance.isRecord)
                    {
                        GameEventRecorder.AddEvent(new Event_CreateFurniture()
                        {
                            furiture = currentFurniture,
                            pos = GridPos,
                            dir = BuildTransfrom.rotation,
                            size = Vector3Int.one
                        });
                    }
                    // Feedback for the new piece: a negative money icon on it, a pooled smoke
                    // effect at its position, then the callback and the map change notification.
                    SceneIconElementGroup.CreateIconCount("money", -currentFurniture.GetBuyPrice, furniture, "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount);
                    pool.Spawn("Smoke").transform.position = furniture.Furnitureinstance.transform.position;
                    onBuildFurniture?.Invoke(furniture);
                    MapModule.Instance.NotifyMapUnitBuildChanged(furniture, true);

                    Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnBuildFurniture, MapModule.Instance.MapInputSubModule.worldMousePosition);
                }
                else if (!isShowTips)
                {
                    // Shows the BuildMessage field, not the reasons from the check (its
                    // StringBuilder was null), at most once per press thanks to isShowTips.
                    Singleton<UIManager>.Instance.ShowTips(BuildMessage);
                    Singleton<AudioManager>.Instance.PlayOneShot(Audio_WrongOperation, MapModule.Instance.MapInputSubModule.worldMousePosition);
                    isShowTips = true;
                }
                }
            }

            // Pressing the left button over UI while placing ends build mode.
            if (UiStatic.IsOnUI && InputModule.Instance.LeftButtonPress)
            {
                StopBuild();
            }

            if (isMouseDown && InputModule.Instance.LeftButtonUp)
            {
                    // The nav mesh is rebuilt once on release for the mouse cell's height, not
                    // after each piece placed during a drag.
                    MapModule.Instance.NavMeshSubModule.UpdateNavMesh(GridPos.y);
                    isMouseDown = false;
                    isShowTips = false;
            }

            // Right-click cancel: the press time is stored, and only a release within 0.2 s and
            // not over UI stops building, so longer right drags leave the mode running.
            if (InputModule.Instance.RightButtonDown)
            {
                rightButtonDownTime = Time.unscaledTime;
            }

            if (state != BuildState.Idle)
            {
                if (!UiStatic.IsOnUI && InputModule.Instance.RightButtonUp && (Time.unscaledTime - rightButtonDownTime) < 0.2f)
                {
                    StopBuild();
                }
            }
        }
        
        // Stored every frame, even when idle, so the next cell comparison reflects only movement
        // since the previous frame.
        lastMousePosition = BuildTransfrom.position;
    }

    //动态家具
    void UpdateFurnitutrAgent()
    {
       
        // Eases the agent toward the target cell, raised 0.05 grid units and pixel-snapped. The
        // factor is unscaledDeltaTime × 20, so at 60 fps it is about 0.33 and each frame closes
        // roughly a third of the remaining gap.
        if (furnitureCanBuild || furnitureCanUpdate)
        {
            FurnitureAgent.transform.position = Zennerix.PixelPerfactHelper.PixelPerfect(Vector3.Lerp(FurnitureAgent.transform.position, TiledMapTransfrom.GridPosToworldPos(BuildTransfrom.position + Vector3.up * 0.05f), Time.unscaledDeltaTime * 20));
        }
        else
        {
            FurnitureAgent.transform.position = Zennerix.PixelPerfactHelper.PixelPerfect(Vector3.Lerp(FurnitureAgent.transform.position, TiledMapTransfrom.GridPosToworldPos(GridPos + Vector3.up * 0.05f), Time.unscaledDeltaTime * 20));
        }
        FurnitureAgent.transform.localRotation = Quaternion.Lerp(FurnitureAgent.transform.localRotation, Quaternion.Euler(0, Zennerix.DirToolKit.FourDirAxistoEulerY(BuildTransfrom.rotation), 0), Time.unscaledDeltaTime * 20);

        UpdateIcon.gameObject.SetActive(furnitureCanUpdate);

        UpdateIcon.transform.position = TiledMapTransfrom.GridPosToworldPos(UpdateFurniture.pos) + Vector3.up * 1.5f;
        // Gizmo renderers swap to the shared agree or oppose material, while agent renderers keep
        // their own material and only change its _Tint color. Both lookups run every frame.
        MeshRenderer[] meshes = FurnitureGizmos.GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in meshes)
        {
            rend.material = furnitureCanUpdate||furnitureCanBuild ? agreeMaterial : opposeMaterial;
        }

        meshes = FurnitureAgent.GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in meshes)
        {
            if (furnitureCanBuild || furnitureCanUpdate)
            {
                rend.material.SetColor("_Tint",furnitrueAgreeColor);
            }
            else
            {
                rend.material.SetColor("_Tint", furnitrueOpposeColor);
            }
        }

        // The rotate mark follows the screen-space mouse position.
        GlobalToolsModule.RotateMark.transform.position = (Vector3)InputModule.Instance.MousePosition;
       
    }
    //放置回调
    public OnBuildFurniture onBuildFurniture;
    /// <summary>
    /// Invoked with each instance created by a successful left-button build.
    /// </summary>
    public delegate void OnBuildFurniture(FurnitureInstance createdFurniture);
    public Area buildMask = null;
    /// <summary>
    /// Static validity check that other code can call with its own arguments. An unknown template
    /// or a failed height check returns false at once. Money and condition failures only clear
    /// `result`, so `sb` (emptied first) gathers every failure message in one pass. checkMaxCount
    /// adds a facility limit checker with count 1; wrongPoints and ignoreFloor go straight to the
    /// condition check.
    /// </summary>
    static public bool CheckFurnitureCanbuild(StringBuilder sb,Vector3Int pos,Zennerix.FourDirAxis dir, long furnitureID, bool careMoney = true, bool checkMaxCount = false, FurnitureInstance furniture = null, HashSet<Vector3Int> wrongPoints = null, int ignoreFloor = -1)
    {
        if(sb!=null)
        {
            sb.Length = 0;
        }
        var result = true;

        if (!MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureID, out var furnitrue))
        {
            return false;
        }

        if (!BaseFurnitureBuilder.CheckFurnitureHight(furnitrue as Furniture, pos))
        {
            sb?.AppendLine(I18nMgr.GetText("放置区域超出范围"));
            return false;
        }

        // Does not return early, so condition messages are still collected after a money failure.
        if (careMoney)
        {
            if (Module<SchoolModule>.Instance.money < furnitrue.GetBuyPrice)
            {
                result = false;
                sb?.AppendLine(I18nMgr.GetText("资金不足"));
            }
        }

        var condition = furnitrue.GetBuildCondition();
        // With no build condition, or one without StateBoundData, only the height and money checks
        // decide the result.
        if (condition != null ) 
        {
            if (condition.StateBoundData != null)
            {
                var stateCheckers = new List<I_MapStateCheckable>
            {
                CheckValidArea.Instance,
                CheckPointInMap.Instance,
                new CheckFacilityData() { furnitureInstance = furniture }, 
                CheckFurnitureData.Instance, 
                new CheckCeilingFurnitureData() { furniture = furnitrue as Furniture },
                new CheckMapStateData(false)
                {
                    furnitureInstance = furniture,
                    furniture = furnitrue as Furniture
                }
            };

                if (checkMaxCount)
                {
                    stateCheckers.Add(new CheckFacilityFurnitureLimitData(furnitrue as Furniture, 1));
                }

                // Furniture-specific rules: Floor1Only adds the ground checker and alongBoundary
                // adds the school boundary checker to the base list.
                if (furnitrue is Furniture f)
                {
                    if (f.groundCheckType == GroundCheckType.Floor1Only)
                    {
                        stateCheckers.Add(CheckGroundData.Instance);
                    }

                    if (f.alongBoundary)
                    {
                        stateCheckers.Add(CheckSchoolBoundary.Instance);
                    }
                }

                if (sb != null)
                {
                    // A pooled HashSet de-duplicates messages reported by several checkers before
                    // they are appended, and the scope returns the set to the pool.
                    using (FrameworkNs.PoolNs.CollectionPool.GetHashSetScope(out HashSet<string> wrongMsgs))
                    {
                        result &= condition.CheckStateFromMapData(pos, dir, wrongMsgs, stateCheckers, wrongPoints, ignoreFloor);
                        foreach (var msg in wrongMsgs)
                        {
                            sb.AppendLine(msg);
                        }
                    }
                }
                else
                {
                    result &= condition.CheckStateFromMapData(pos, dir, null, stateCheckers, wrongPoints, ignoreFloor);
                }
            }

        }

        return result;
    }


    /// <summary>
    /// Rebuilds the preview from the current template, first destroying any previous icon and
    /// gizmo. Renderers on the NavMeshAgent layer are hidden and the rest use the transparent
    /// material. Mesh colliders, FurnitureBehaviour components and NavMeshLinks are disabled and
    /// every child moves to the Default layer, so the preview stays inert.
    /// </summary>
    private void GenIcon()
    {
        if (FurnitureIcon)
            Destroy(FurnitureIcon.gameObject);

        if (FurnitureGizmos)
            Destroy(FurnitureGizmos.gameObject);
        var icon = currentFurniture.TakePrefabInstance();
        foreach (var rend in icon.GetComponentsInChildren<MeshRenderer>())
        {
            if (rend.gameObject.layer != LayerMask.NameToLayer("NavMeshAgent"))
            {
                rend.material = furnitureTransparentMat;
            }
            else
            {
                rend.gameObject.SetActive(false);
            }
        }
        foreach (var col in icon.GetComponentsInChildren<MeshCollider>())
        {
            col.enabled = false;
        }
        foreach (var t in icon.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = LayerMask.NameToLayer("Default");
        }
        icon.transform.SetParent(FurnitureAgent, false);
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localRotation = Quaternion.identity;
        icon.transform.localScale = Vector3.one;
        var bhs = icon.GetComponentsInChildren<FurnitureBehaviour>();
        var navMeshLinks = icon.GetComponentsInChildren<UnityEngine.AI.NavMeshLink>();
        foreach (var bh in bhs)
        {
            bh.enabled = false;
        }
        foreach (var bh in navMeshLinks)
        {
            bh.enabled = false;
        }
        FurnitureIcon = icon;

        // The build gizmo comes from the template's GetBuildGUI and sits at the agent's origin
        // with identity rotation and scale, so it moves and turns with the preview.
        var giz = Instantiate((currentFurniture as Furniture).GetBuildGUI());
        giz.transform.SetParent(FurnitureAgent, false);
        giz.transform.localPosition = Vector3.zero;
        giz.transform.localRotation = Quaternion.identity; ;
        giz.transform.localScale = Vector3.one;
        FurnitureGizmos = giz.transform;
    }


    public Material furnitureTransparentMat;

    public GameObject AdaptivePrefab;

    public GameObjectPool pool => SingletonMonoBehaviour<PoolManager>.Instance.GameObjectPool;

    public Vector3Int GridPos => MapModule.Instance.MapInputSubModule.mouseGridPosition;

    public Vector3Int buildLastPos;

    /// <summary>
    /// Setup is guarded by state, so repeated calls while building do not regenerate the preview.
    /// The UIManager priority reason is registered on every call. Scene UI raycasts are blocked so
    /// clicks reach the map.
    /// </summary>
    protected override void StartBuildInternal()
    {
        if (state != BuildState.StartBuild)
        {

            UI_Main.Instance.SceneUIRoot.GetComponent<CanvasGroup>().blocksRaycasts = false;
            GlobalToolsModule.RotateMark.SetActive(true);
            GenIcon();
            state = BuildState.StartBuild;
            MapModule.Instance.MapSelecterSubModule.CanSelect = false;
            MapModule.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
            Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("家具建造模式"));
        }
        Singleton<UIManager>.Instance.RegisterPriorityReason("FurnitureBuilder", 20);
    }
    /// <summary>
    /// Reverses StartBuildInternal: it clears the place-object flag, destroys the preview and
    /// gizmo, returns to Idle, re-enables map selection and scene UI raycasts, and hides the update
    /// icon.
    /// </summary>
    protected override void StopBuildInternal()
    {
        IsStartPlaceObject = false;
        GlobalToolsModule.RotateMark.SetActive(false);
        if (FurnitureIcon)
            Destroy(FurnitureIcon.gameObject);

        if (FurnitureGizmos)
            Destroy(FurnitureGizmos.gameObject);
        state = BuildState.Idle;
        MapModule.Instance.MapSelecterSubModule.CanSelect = true;
        MapModule.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);

        UI_Main.Instance.SceneUIRoot.GetComponent<CanvasGroup>().blocksRaycasts = true;
        if ( UpdateIcon)
        {
            UpdateIcon.gameObject.SetActive(false);
        }
        Singleton<UIManager>.Instance.UnregisterPriorityReason("FurnitureBuilder");
    }


    [FMODUnity.EventRef]
    public string Audio_OnBuildFurniture;

    [FMODUnity.EventRef]
    public string Audio_OnRotate;

    [FMODUnity.EventRef]
    public string Audio_WrongOperation;

    public int State;
    public List<FurnitureInstance> nearbyFurniture;


    #region Feature
    /// <summary>
    /// Dragging is always allowed for this builder.
    /// </summary>
    public bool AllowDrag => true;

    public bool IsStartPlaceObject { get; set; } = false;

    /// <summary>
    /// StartPlaceObject and EndPlaceObject only toggle the flag, which StopBuildInternal also
    /// clears.
    /// </summary>
    public void StartPlaceObject()
    {
        IsStartPlaceObject = true;
    }

    public void EndPlaceObject()
    {
        IsStartPlaceObject = false;
    }
    #endregion


    #region Input handle
    /// <summary>
    /// Input flags and timers persist across frames to tie a press to its later release.
    /// </summary>
    private bool isMouseDown = false;
    private bool isShowTips = false;

    private float middleButtonDownTime;
    private bool middleButtonDown;
    private float rightButtonDownTime;
    #endregion

    public GameObject Icon;
}
