/*
 * Lets the player drag out a box of grid cells to add to or remove from an area, and previews it
 * with a colored box, a plus or minus handle and a money count. Each frame Update snaps the cursor
 * to the grid. Only when the cell changes or a refresh is requested does it rerun CheckCanBuild,
 * which fills pointsToModify and buildMessage, sets canBuild and redraws the preview. State moves
 * from StartBuild (hovering) to Draging on left press, and back on release or cancel. On release
 * EndPlaceObject calls the subclass's Add or Remove, which act on pointsToModify. Subclasses
 * supply the area, the prices and the per-cell rules through abstract and virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using static FrameworkNs.Framework;

public abstract class AreaBuilder : BaseBuilder, IBuilderPlaceObject
{
    /// <summary>
    /// Preview color used when the check passes in Add mode. remove is the Remove-mode counterpart,
    /// and oppose replaces either one when the check fails.
    /// </summary>
    [SerializeField]
    protected Color add;

    [SerializeField]
    protected Color remove;

    [SerializeField]
    protected Color oppose;

    [SerializeField]
    protected Color unavailable;

    [SerializeField]
    protected Transform plus;

    [SerializeField]
    protected Transform sub;

    [SerializeField]
    protected Transform selectBox;

    [EventRef]
    [SerializeField]
    protected string Audio_OnDrag;

    [EventRef]
    [SerializeField]
    private string Audio_OnError;

    /// <summary>
    /// Raised by UseTool after every mode change, even when this builder is not the current one.
    /// </summary>
    public Action OnModifyModeChanged;

    /// <summary>
    /// Cursor snap target. Update writes its position each frame, and the drag math reads it as the
    /// current grid cell.
    /// </summary>
    protected GridTransform BuildTransfrom;

    /// <summary>
    /// pos is the cell where the drag began, and size is the signed offset from there to the
    /// cursor, so size can be negative on x or z. While hovering, size is zero.
    /// </summary>
    protected intBound dragBound;

    protected bool isMouseDown;

    private MaterialPropertyBlock boxMaterialPropertyBlock;

    private MaterialPropertyBlock handleMaterialPropertyBlock;

    private SceneIconElementGroup dragMoneyIcon;

    /// <summary>
    /// Holds the reason for a failed check. It is cleared at the start of each CheckCanBuild and
    /// shown as a tip when a failed drag is released.
    /// </summary>
    protected readonly StringBuilder buildMessage = new StringBuilder();

    /// <summary>
    /// Cells accepted by the current check. Add and Remove implementations act on this list, and
    /// its count drives the cost check and the money icon.
    /// </summary>
    protected readonly List<Vector3Int> pointsToModify = new List<Vector3Int>();

    public abstract Area currentArea { get; }

    protected abstract float buyPrice { get; }

    protected abstract float sellPrice { get; }

    protected abstract void Add();

    protected abstract void Remove();

    protected abstract PointCheckResult CheckCanAdd(Vector3Int point, bool isInternal);

    public BuildState state { get; protected set; }

    public ModifiMode modifyMode { get; protected set; }

    /// <summary>
    /// Turns the signed drag into the box of cells to check. A non-zero drag on an axis adds one
    /// cell so the start cell and the cursor cell are both covered, and a negative drag also shifts
    /// pos back by one. Example: size.x 0 keeps the normalized width and clamps it up to 1, while a
    /// non-zero size.x adds 1 before clamping to 1..20. Height is clamped to 1..15 floors.
    /// </summary>
    protected virtual intBound buildBound
    {
        get
        {
            var extendSize = Vector3Int.zero;
            var offset = Vector3Int.zero;
            if (dragBound.size.x > 0)
            {
                extendSize.x = 1;
            }
            else if (dragBound.size.x < 0)
            {
                extendSize.x = 1;
                offset.x = -1;
            }

            if (dragBound.size.z > 0)
            {
                extendSize.z = 1;
            }
            else if (dragBound.size.z < 0)
            {
                extendSize.z = 1;
                offset.z = -1;
            }

            var result = intBound.NormalizedBound(dragBound);
            result.size.y = Mathf.Clamp(result.size.y, 1, 15);
            result.size.x = Mathf.Clamp(result.size.x + extendSize.x, 1, 20);
            result.size.z = Mathf.Clamp(result.size.z + extendSize.z, 1, 20);
            result.pos += offset;
            return result;
        }
    }

    public bool failOnAnyPointFail = true;

    public bool IsSixDir = true;

    /// <summary>
    /// Cells that are actually changed. Here it equals buildBound, but an override can make it
    /// smaller, so the outer cells are only checked (isInternal false) and never modified.
    /// </summary>
    protected virtual intBound innerBound => buildBound;

    /// <summary>
    /// Variant for 2x2-aligned areas. It first rounds dragBound.pos itself by adding its remainder
    /// mod 2, so x 3 becomes 4. It then applies the same extend and clamp as buildBound, with a
    /// limit of 128. For non-negative coordinates, pos ends odd and size ends even: pos.x 4 becomes
    /// 4 + 0 - 1 = 3, pos.x 5 stays 5, and size 3 becomes 4.
    /// </summary>
    protected intBound buildBound2x2
    {
        get
        {
            var extendSize = new Vector3Int(0, 0, 0);
            var offset = new Vector3Int(0, 0, 0);
            dragBound.pos.x += dragBound.pos.x % 2;
            dragBound.pos.z += dragBound.pos.z % 2;
            var result = intBound.NormalizedBound(dragBound);
            if (dragBound.size.x > 0)
            {
                extendSize.x = 1;
            }
            else if (dragBound.size.x < 0)
            {
                extendSize.x = 1;
                offset.x = -1;
            }

            if (dragBound.size.z > 0)
            {
                extendSize.z = 1;
            }
            else if (dragBound.size.z < 0)
            {
                extendSize.z = 1;
                offset.z = -1;
            }

            result.size.y = Mathf.Clamp(result.size.y, 1, 15);
            result.size.x = Mathf.Clamp(result.size.x + extendSize.x, 1, 128);
            result.size.z = Mathf.Clamp(result.size.z + extendSize.z, 1, 128);
            result.pos += offset;
            result.pos.x += result.pos.x % 2 - 1;
            result.pos.z += result.pos.z % 2 - 1;
            result.size.x += result.size.x % 2;
            result.size.z += result.size.z % 2;
            return result;
        }
    }

    /// <summary>
    /// The builder object starts hidden. StartBuildInternal activates it, and only then does Update
    /// run.
    /// </summary>
    protected virtual void Start()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// RefreshNeedCheckState forces a check on the first Update even if the cursor has not moved.
    /// </summary>
    protected override void StartBuildInternal()
    {
        state = BuildState.StartBuild;
        Module<MapModule>.Instance.GridSubModule.ShowGrid = true;
        selectBox.gameObject.SetActive(value: true);
        RefreshNeedCheckState();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides every preview piece and re-enables the map selector.
    /// </summary>
    protected override void StopBuildInternal()
    {
        state = BuildState.Idle;
        selectBox.gameObject.SetActive(value: false);
        plus.gameObject.SetActive(value: false);
        sub.gameObject.SetActive(value: false);
        Module<MapModule>.Instance.GridSubModule.ShowGrid = false;
        Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(value: false);
        Module<MapModule>.Instance.MapSelecterSubModule.Enable();
        gameObject.SetActive(value: false);
    }

    private static readonly int ColorPropertyIndex = Shader.PropertyToID("_Color");

    /// <summary>
    /// The box color depends on canBuild and the mode, and the handles follow the same rule. Colors
    /// are set through property blocks, so the materials themselves are not edited. One pooled list
    /// serves the box renderers first and is then cleared and reused for the handles.
    /// </summary>
    protected virtual void UpdateIcon()
    {
        if (boxMaterialPropertyBlock == null)
        {
            boxMaterialPropertyBlock = new MaterialPropertyBlock();
        }

        if (canBuild)
        {
            if (modifyMode == ModifiMode.Add)
            {
                boxMaterialPropertyBlock.SetColor(ColorPropertyIndex, add);
            }
            else
            {
                boxMaterialPropertyBlock.SetColor(ColorPropertyIndex, remove);
            }
        }
        else
        {
            boxMaterialPropertyBlock.SetColor(ColorPropertyIndex, oppose);
        }

        if (handleMaterialPropertyBlock == null)
        {
            handleMaterialPropertyBlock = new MaterialPropertyBlock();
        }

        if (modifyMode == ModifiMode.Add)
        {
            handleMaterialPropertyBlock.SetColor(ColorPropertyIndex, canBuild ? add : oppose);
        }
        else
        {
            handleMaterialPropertyBlock.SetColor(ColorPropertyIndex, canBuild ? remove : oppose);
        }
        using (CollectionPool.GetCollectionScope<List<MeshRenderer>>(out var list))
        {
            selectBox.GetComponentsInChildren(list);
            foreach (var meshRenderer in list)
            {
                meshRenderer.SetPropertyBlock(boxMaterialPropertyBlock);
            }

            list.Clear();
            sub.GetComponentsInChildren(list);
            plus.GetComponentsInChildren(list);
            foreach (var handleRenderer in list)
            {
                handleRenderer.SetPropertyBlock(handleMaterialPropertyBlock);
            }
        }
    }

    private void HideDragMoneyIcon()
    {
        if (dragMoneyIcon != null)
        {
            dragMoneyIcon.Close();
            dragMoneyIcon = null;
        }
    }

    /// <summary>
    /// Rebuilds the cost label on each check, but only while dragging with a passing check. The
    /// amount is the cell count times negative buyPrice when adding, or times sellPrice when
    /// removing, truncated to int: 6 cells at buyPrice 12.5 give -75. A zero amount shows no icon.
    /// The icon sits at the world position of dragBound's center cell.
    /// </summary>
    private void UpdateDragMoneyIcon()
    {
        HideDragMoneyIcon();
        if (canBuild == false || state != BuildState.Draging)
        {
            return;
        }

        var n = (int)(pointsToModify.Count * (modifyMode == ModifiMode.Add ? -buyPrice : sellPrice));
        if (n != 0)
        {
            dragMoneyIcon = SceneIconElementGroup.CreateIconCount("money", n,
                new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(dragBound.GetCenter())),
                null, ColorPlatteUtil.GetColorByMoneyCount, default(Vector3), -1f, true, true);
        }
    }

    /// <summary>
    /// Instead of closing the icon, gives it a keep time of 1 and drops the reference, so
    /// HideDragMoneyIcon will no longer close it.
    /// </summary>
    protected void HideDragMoneyIconAfterBuild()
    {
        if (dragMoneyIcon != null)
        {
            dragMoneyIcon.isInfiniteKeep = false;
            dragMoneyIcon.keepTime = 1f;
            dragMoneyIcon = null;
        }
    }

    /// <summary>
    /// Fits the preview box to innerBound. The y position is converted from floors to world height,
    /// the box is drawn 1.5 floors tall, and x and z move back half a cell. The plus or minus
    /// handle sits at the center of the footprint, depending on the mode.
    /// </summary>
    protected virtual void UpdateBuildingAgent()
    {
        var intBound = innerBound;
        var boxSize = (Vector3)intBound.size;
        var boxPosition = (Vector3)intBound.pos;
        boxPosition.y *= TiledMapTransfrom.FloorHeight;
        boxSize.y *= 1.5f;
        selectBox.transform.localPosition = boxPosition + new Vector3(-0.5f, 0f, -0.5f);
        selectBox.transform.localScale = boxSize;
        selectBox.transform.localRotation = Quaternion.identity;
        plus.localPosition = boxPosition + new Vector3(boxSize.x / 2f, 0f, boxSize.z / 2f) + new Vector3(-0.5f, 0f, -0.5f);
        sub.localPosition = boxPosition + new Vector3(boxSize.x / 2f, 0f, boxSize.z / 2f) + new Vector3(-0.5f, 0f, -0.5f);
        switch (modifyMode)
        {
            case ModifiMode.Add:
                plus.gameObject.SetActive(value: true);
                sub.gameObject.SetActive(value: false);
                break;
            case ModifiMode.Remove:
                sub.gameObject.SetActive(value: true);
                plus.gameObject.SetActive(value: false);
                break;
        }

        if (state == BuildState.Draging)
        {
            Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(value: true);
            // The range outline is a UI rect, so grid x and z map to its x and y, and grid height
            // maps to negative z. The position is the rect's center, again offset by half a cell.
            Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.localPosition = new Vector3(boxPosition.x, boxPosition.z, 0f - boxPosition.y) + new Vector3(boxSize.x, boxSize.z, boxSize.y) / 2f + new Vector3(-0.5f, -0.5f, -0.5f);
            Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.sizeDelta = new Vector3(boxSize.x, boxSize.z, boxSize.y);
        }
        else
        {
            Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(value: false);
        }
    }

    protected bool isStartPlaceObject;

    /// <summary>
    /// Snaps to the raycast surface or to the floor cell under the mouse. A check is queued only
    /// when that cell differs from the previous frame. needCheck is never cleared here, only by
    /// CheckCanBuild.
    /// </summary>
    private void Update()
    {
        if (useRaycastPos)
        {
            BuildTransfrom.position = GridSnapPosGround;
        }
        else
        {
            BuildTransfrom.position = GridPosFloor;
        }
        if (!needCheck)
        {
            needCheck = BuildTransfrom.position != lastMousePosition;
        }
        lastMousePosition = BuildTransfrom.position;

        switch (state)
        {
            case BuildState.StartBuild:
                HideDragMoneyIcon();
                UpdateBuildMode();
                break;
            case BuildState.Draging:
                UpdateDragState();
                break;
        }
    }

    /// <summary>
    /// Hover phase: the drag is a single cell anchored at the cursor, and the anchor moves only
    /// when a check is due. A left press starts the drag unless the pointer is over UI. The common
    /// cancel input flips Add to Remove and Remove to Add.
    /// </summary>
    protected virtual void UpdateBuildMode()
    {
        dragBound.size = Vector3Int.zero;
        if (needCheck)
        {
            dragBound.pos = BuildTransfrom.position;
            CheckCanBuild();
        }

        if (InputModule.IsOnUI)
        {
            return;
        }

        if (Module<InputModule>.Instance.LeftButtonDown)
        {
            StartPlaceObject();
            return;
        }

        if (Module<MapBuildModule>.Instance.MapBuildMouseHelper.IsCommonCancel())
        {
            switch (modifyMode)
            {
                case ModifiMode.Add:
                    UseTool(ModifiMode.Remove);
                    return;
                case ModifiMode.Remove:
                    break;
                default:
                    return;
            }

            UseTool(ModifiMode.Add);
        }
    }

    public virtual bool AllowDrag => true;

    public bool IsStartPlaceObject => isStartPlaceObject;

    /// <summary>
    /// Begins a drag from the current dragBound.pos, which UpdateBuildMode last set to the hovered
    /// cell.
    /// </summary>
    public virtual void StartPlaceObject()
    {
        isStartPlaceObject = true;
        state = BuildState.Draging;
        UpdateDragMoneyIcon();
    }

    /// <summary>
    /// Cancel drops the drag and returns to hover with a forced recheck. Otherwise the size becomes
    /// the cursor minus the anchor, and the drag sound plays only when that offset changed.
    /// Releasing the left button applies the result.
    /// </summary>
    private void UpdateDragState()
    {
        if (Module<MapBuildModule>.Instance.MapBuildMouseHelper.IsCommonCancel())
        {
            isStartPlaceObject = false;
            isMouseDown = false;
            state = BuildState.StartBuild;
            pointsToModify.Clear();
            RefreshNeedCheckState();
            return;
        }

        if (needCheck)
        {
            var vector3Int = BuildTransfrom.position - dragBound.pos;
            if (vector3Int != dragBound.size)
            {
                Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnDrag);
            }

            dragBound.size = vector3Int;
            CheckCanBuild();
        }

        if (Module<InputModule>.Instance.LeftButtonUp)
        {
            EndPlaceObject();
        }
    }

    /// <summary>
    /// Applies the last check result on release. Nothing is applied or reported while a message box
    /// is open or the pointer is over UI. A passing check calls Add or Remove, and a failing one
    /// shows buildMessage as a tip and plays the error sound. In every case the tool returns to
    /// hover, with the anchor at the cursor and a recheck queued.
    /// </summary>
    public virtual void EndPlaceObject()
    {
        isStartPlaceObject = false;
        isMouseDown = false;
        if (!Singleton<UIManager>.Instance.IsDisplayingMessageBox() && InputModule.IsOnUI == false)
        {
            if (canBuild)
            {
                switch (modifyMode)
                {
                    case ModifiMode.Add:
                        Add();
                        break;
                    case ModifiMode.Remove:
                        Remove();
                        break;
                }
            }
            else
            {
                Singleton<UIManager>.Instance.ShowTips(buildMessage.ToString());
                Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnError);
            }
        }

        state = BuildState.StartBuild;
        dragBound.pos = BuildTransfrom.position;
        Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(value: false);
        RefreshNeedCheckState();
    }

    /// <summary>
    /// The mode is stored even when another builder is active, but the preview and recheck refresh
    /// only when this builder's type is the current one.
    /// </summary>
    public void UseTool(ModifiMode modifyMode)
    {
        this.modifyMode = modifyMode;
        if (GlobalToolsModule.instance.currentBuilderType == type)
        {
            UpdateIcon();
            RefreshNeedCheckState();
        }

        OnModifyModeChanged?.Invoke();
    }

    /// <summary>
    /// Set by cursor movement or by RefreshNeedCheckState, and cleared only at the start of
    /// CheckCanBuild.
    /// </summary>
    protected bool needCheck { get; private set; }

    /// <summary>
    /// canBuild stays false until the next check, so a release before that check cannot apply the
    /// previous result.
    /// </summary>
    protected void RefreshNeedCheckState()
    {
        canBuild = false;
        needCheck = true;
    }

    protected bool canBuild { get; private set; }

    /// <summary>
    /// An empty area needs no connection, so its first cells can go anywhere.
    /// </summary>
    protected virtual bool needCheckConnectedness => currentArea.Occupy.Count > 0;

    protected virtual void OnBeforeCheck(bool isAdd)
    {
    }

    /// <summary>
    /// needCheck is cleared before the lockChecking test, so a locked check is dropped rather than
    /// retried, and canBuild and the preview stay as they were. Otherwise buildMessage and
    /// pointsToModify are emptied first, because both checks append to them. FinalCheckCanBuild
    /// runs only if the mode check passes, and the preview, colors and cost are then redrawn from
    /// the result.
    /// </summary>
    protected void CheckCanBuild()
    {
        needCheck = false;
        if (lockChecking)
        {
            return;
        }

        buildMessage.Clear();
        pointsToModify.Clear();
        var isAdd = modifyMode == ModifiMode.Add;
        OnBeforeCheck(isAdd);
        canBuild = (isAdd ? CheckCanAdd() : CheckCanRemove()) && FinalCheckCanBuild(isAdd);
        UpdateBuildingAgent();
        UpdateIcon();
        UpdateDragMoneyIcon();
    }

    protected virtual bool CheckBelongToArea(Vector3Int point)
    {
        return Module<MapModule>.Instance.GetArea(point.x, point.y, point.z) == currentArea;
    }


    protected virtual bool FinalCheckCanBuild(bool isAdd)
    {
        return true;
    }

    /// <summary>
    /// Runs its gates in order: every buildBound cell inside the map and on held land, the per-cell
    /// rule, the floor limit, the neighbor rules for inner cells, connection to the existing area,
    /// then cost. The first failure returns false and appends its reason to buildMessage wherever
    /// this method has one.
    /// </summary>
    private bool CheckCanAdd()
    {
        using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var pointList))
        {
            using (CollectionPool.GetCollectionScope<List<Vector3Int>>(out var list))
            {
                buildBound.ToList(pointList);
                innerBound.ToList(list);
                var dupCheck = false;
                foreach (var item in pointList)
                {
                    var x = item.x;
                    var y = item.y;
                    var z = item.z;
                    if (!Module<MapModule>.Instance.CheckPointInMap(x, y, z))
                    {
                        buildMessage.Append(I18nMgr.GetText("建造区域超出地图"));
                        return false;
                    }

                    if (!Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(x, y, z))
                    {
                        buildMessage.Append(I18nMgr.GetText("建造区域超出地图"));
                        return false;
                    }

                    // Only inner cells are collected; outer cells are validated but not changed.
                    var isInternal = list.Contains(item);
                    switch (CheckCanAdd(item, isInternal))
                    {
                        case PointCheckResult.Fail:
                            // With failOnAnyPointFail off, a failed cell is skipped, and so is its
                            // floor-limit test below.
                            if (failOnAnyPointFail)
                            {
                                return false;
                            }

                            continue;
                        case PointCheckResult.Success:
                            if (isInternal)
                            {
                                pointsToModify.Add(item);
                            }

                            break;
                        // A duplicate cell is not collected, but it turns off the connectedness
                        // test below.
                        case PointCheckResult.Duplicate:
                            dupCheck = true;
                            break;
                    }

                    if (item.y > Module<MapModule>.Instance.MaxBuildingFloor)
                    {
                        buildMessage.Append(tooHighMessage);
                        return false;
                    }
                }

                // The straight neighbors (above, below and the four sides) of every inner cell are
                // checked before any diagonal ones. The base hook accepts every neighbor.
                foreach (var item in list)
                {
                    if (!CheckNeighborPoint(item + Vector3Int.up, NeighborPointType.Up))
                    {
                        return false;
                    }

                    if (!CheckNeighborPoint(item + Vector3Int.down, NeighborPointType.Down))
                    {
                        return false;
                    }

                    foreach (var fourDirAxis in DirToolKit.FourDir)
                    {
                        if (!CheckNeighborPoint(fourDirAxis + item, NeighborPointType.NEWS))
                        {
                            return false;
                        }
                    }
                }

                foreach (var item in list)
                {
                    foreach (var diagonalAxis in DirToolKit.DiagonalDir)
                    {
                        if (!CheckNeighborPoint(diagonalAxis + item, NeighborPointType.Diagonal))
                        {
                            return false;
                        }
                    }
                }

                // The new cells pass if any inner cell is exempted by SkipCheckConnectedness, or
                // has a neighbor already in currentArea. Neighbors are taken from fiveDir when
                // IsSixDir is set and from FourDir otherwise. One touching cell is enough for the
                // whole box.
                if (!dupCheck && needCheckConnectedness)
                {
                    var checkConnect = false;
                    foreach (var item in list)
                    {
                        if (SkipCheckConnectedness(item))
                        {
                            checkConnect = true;
                            break;
                        }
                        if (IsSixDir)
                        {
                            foreach (var fiveDirAxis in DirToolKit.fiveDir)
                            {
                                if (CheckBelongToArea(item + fiveDirAxis))
                                {
                                    checkConnect = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (var fourDirAxis in DirToolKit.FourDir)
                            {
                                if (CheckBelongToArea(item + fourDirAxis))
                                {
                                    checkConnect = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!checkConnect)
                    {
                        buildMessage.Append(I18nMgr.GetText("建造区域不连续"));
                        return false;
                    }
                }

                // Cost is buyPrice times the collected cells: 4 cells at 25 cost 100, which fails
                // against 90 money.
                if (buyPrice * pointsToModify.Count > Module<SchoolModule>.Instance.money)
                {
                    buildMessage.Append(I18nMgr.GetText("资金不足"));
                    return false;
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Idle while the tool is off, StartBuild while hovering, and Draging between left press and
    /// release or cancel.
    /// </summary>
    public enum BuildState
    {
        Idle,
        StartBuild,
        Draging
    }

    public enum ModifiMode
    {
        Add,
        Remove
    }

    /// <summary>
    /// These are flag values, but each call passes a single kind, so an override can tell which
    /// neighbor it is testing.
    /// </summary>
    [Flags]
    protected enum NeighborPointType
    {
        NEWS = 1,
        Diagonal = 2,
        Up = 4,
        Down = 8
    }

    protected virtual bool CheckNeighborPoint(Vector3Int point, NeighborPointType type)
    {
        return true;
    }

    protected virtual bool SkipCheckConnectedness(Vector3Int point)
    {
        return false;
    }

    protected virtual IEnumerable<Vector3Int> pointsToCheckConnectedness => currentArea.Occupy;

    /// <summary>
    /// Only cells of buildBound that belong to currentArea are collected; other cells are ignored,
    /// and one refused cell fails the whole removal. When connectedness matters, the area's cells
    /// minus the collected ones must pass CheckConnectedness, or the removal is refused.
    /// </summary>
    private bool CheckCanRemove()
    {
        foreach (var item in buildBound.ToList())
        {
            if (CheckBelongToArea(item))
            {
                if (!CheckCanRemove(item))
                {
                    return false;
                }

                pointsToModify.Add(item);
            }
        }

        if (needCheckConnectedness)
        {
            // The HashSet constructor copies the cells, so the trial removal does not alter the
            // area's own collection.
            var hashSet = new HashSet<Vector3Int>(pointsToCheckConnectedness);
            hashSet.RemoveRange(pointsToModify);
            if (!hashSet.CheckConnectedness())
            {
                buildMessage.Append(I18nMgr.GetText("key建造区域不再连通", "建造区域不再连通。"));
                return false;
            }
        }

        return true;
    }

    protected virtual bool CheckCanRemove(Vector3Int point)
    {
        return true;
    }

    /// <summary>
    /// When true, the cursor snaps to the first surface hit by the mouse ray instead of to the
    /// floor grid.
    /// </summary>
    public bool useRaycastPos;

    /// <summary>
    /// While set, CheckCanBuild clears needCheck and skips every check.
    /// </summary>
    protected bool lockChecking;
}
