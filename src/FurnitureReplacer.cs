/*
 * Runs an in-place furniture upgrade tool. While a new furniture item is set, the mouse ray picks
 * a placed piece of the same type with a lower level. Each frame that piece is checked, or with
 * Shift held the matching pieces nearby or in the edited room: does the new item fit at its spot
 * or one cell to either side, and does the running cost stay within the school's money? The
 * results live in CheckList, which RenderObject turns into instanced preview draws, writing one
 * state vector per entry to a compute buffer in the same order as the instance matrices. Releasing
 * the left button after a press off the UI swaps every ready entry for the new item and charges
 * the price difference, while hovering anything else stops this builder and hands the item to
 * furnitureBuilderV2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityExtensions;
using static GlobalToolsModule;

public class FurnitureReplacer : BaseFurnitureBuilder, IBuilderReplacerObject
{
    public override BuilderType type => BuilderType.furnitureReplacer;

    /// <summary>
    /// Shared pool, used here only to spawn the smoke effect at each upgraded piece.
    /// </summary>
    public GameObjectPool pool => SingletonMonoBehaviour<PoolManager>.Instance.GameObjectPool;
    
    
    private bool EnableSnap;
    /// <summary>
    /// Seconds of unscaled time the left button has been held while placing; reset to zero on both
    /// press and release.
    /// </summary>
    private float MouseDownTime;

    /// <summary>
    /// Set only when a left press starts off the UI; EndPlaceObject acts on CheckList only while
    /// this is true, so a press that began over the UI upgrades nothing.
    /// </summary>
    public bool IsStartPlaceObject { get; private set; }
    /// <summary>
    /// Follows Shift each frame; when true, CheckCanReplace gathers every matching piece instead of
    /// only the hovered one.
    /// </summary>
    public bool IsBatch { get; set; }

    /// <summary>
    /// Hovered candidate, replaced each frame the ray hits a same-type, lower-level piece; batch
    /// searches and the distance sort are centred on it.
    /// </summary>
    private FurnitureInstance PointedFurniture;
    private Vector3Int StartPos;
    private Zennerix.Map.Block.FurnitureSlot currentSlot;
    private BuilderState builderState;
    /// <summary>
    /// Rooms and buildings can stop the ray, but only a FurnitureInstance hit keeps this builder
    /// active.
    /// </summary>
    public const MapLayer raycastLayer = MapLayer.Furniture | MapLayer.Room | MapLayer.Building;

    // 记录 <要替换的家具，目标位置，是否合法>
    private readonly Dictionary<FurnitureInstance, (Vector3Int pos, FurnitureState canReplace)> CheckList = new();
    /// <summary>
    /// CheckList reordered by state on each render, readyToUpgrade first and upgradable last; index
    /// i here is instance i in every draw call and entry i of the compute buffer.
    /// </summary>
    private readonly List<(FurnitureInstance, Vector3Int, FurnitureState)> SortedCheckList = new();

    private FourDirAxis Dir;

    /// <summary>
    /// Scratch list, cleared and refilled by every CheckCanReplace call.
    /// </summary>
    private readonly List<FurnitureInstance> FurnituresToReplace = new();

    [SerializeField] private float maxSingleBuildTime = 0.1f;

    /// <summary>
    /// A set, so a message raised by many pieces, such as the money shortage, is shown once;
    /// replaced on each press and on stop.
    /// </summary>
    private HashSet<string> log;

    private void Awake()
    {
        log = new HashSet<string>();

        replaceShaderConfig = Framework.ConfigMgr.GetConfig<MapModuleConfig>().BuilderReplaceShaderConfig;
    }

    [SerializeField] private float draggingThreshold = 0f;

    private ReplaceShaderConfig replaceShaderConfig;

    /// <summary>
    /// Declaration order matters: RenderObject sorts by descending value, so readyToUpgrade (2) is
    /// drawn first and upgradable (0) last.
    /// </summary>
    private enum FurnitureState
    {
        upgradable,
        unableToUpgrade,
        readyToUpgrade
    }

    private void OnEnable()
    {
        InltDataBuffer();
    }

    private void OnDisable()
    {
        ReleaseDataBuffer();
    }

    /// <summary>
    /// Only stores the item and target; nothing is checked until the next Update.
    /// </summary>
    public void SetData(Furniture buildFurniture, FurnitureInstance PointedFurniture)
    {
        NewFurniture = buildFurniture;
        this.PointedFurniture = PointedFurniture;
    }

    private Furniture NewFurniture;

    private void Update()
    {
        // Runs before the early returns, so previews still draw while this builder is closed if
        // furnitureBuilderV2 is the current builder.
        RenderObject();

        if (builderState == BuilderState.close)
            return;
        if (NewFurniture == null)
            return;

        if (Module<InputModule>.Instance.LeftButtonDown)
        {
            StartPlaceObject();
        }

        if (Module<InputModule>.Instance.IsShiftDown)
        {
            IsBatch = true;
        }

        if (Module<InputModule>.Instance.IsShiftUp)
        {
            IsBatch = false;
        }

        // Casts the mouse ray up to 200 units into the map octree; the other hit outputs are
        // discarded.
        var hovered = Module<MapModule>.Instance.MapCollider.RaycastOctree(
            Module<MapModule>.Instance.MapInputSubModule.mouseRay, 200, raycastLayer,CheckAirPoint, out _, out _);

        if (hovered is FurnitureInstance fi)
        {
            // A valid target must share the new item's furniture type and have a strictly lower
            // level; equal or higher levels fall through to the normal builder.
            if (fi.PlaceableBase.FurnitureType == NewFurniture.FurnitureType &&
                fi.PlaceableBase.Level < NewFurniture.Level)
            {
                PointedFurniture = fi;
                CheckCanReplace();
            }
            else
            {
                // Switches to furnitureBuilderV2 with the same item and returns before the click
                // handling below, so no upgrade happens this frame.
                StopBuild();
                furnitureBuilderV2.SetData(NewFurniture);
                furnitureBuilderV2.StartBuild();
                return;
            }
        }
        else

        {
            StopBuild();
            furnitureBuilderV2.SetData(NewFurniture);
            furnitureBuilderV2.StartBuild();
            return;
        }


        // GridPos comes from the base builder; it is rounded to the nearest whole cell.
        StartPos = Vector3Int.RoundToInt(GridPos);

        if (IsStartPlaceObject)
        {
            MouseDownTime += Time.unscaledDeltaTime;
            builderState = BuilderState.draging;
        }

        // Handled after CheckCanReplace, so the upgrade acts on this frame's results.
        if (Module<InputModule>.Instance.LeftButtonUp)
        {
            EndPlaceObject();
        }

        if (Module<InputModule>.Instance.RightButtonDown)
        {
            StopBuild();
        }
    }

    /// <summary>
    /// Rebuilds CheckList from scratch on every hovered frame, first marking all upgradable
    /// candidates, then overwriting each piece in FurnituresToReplace with readyToUpgrade or
    /// unableToUpgrade and its target cell.
    /// </summary>
    private void CheckCanReplace()
    {
        FurnituresToReplace.Clear();

        if (IsBatch)
        {
            if (UI_BuildMode_OrganizationModePanel.instance.isEditing)
            {
                FurnituresToReplace.AddRange(
                    UI_BuildMode_OrganizationModePanel.instance.currentRoom.FurnitureInstances.Where(fi =>
                        fi.furniture == PointedFurniture.furniture));
            }
            else
            {
                // Passes the hovered piece's template Id, its world position and 5.0f to the map
                // search, which fills FurnituresToReplace.
                Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndPos(FurnituresToReplace,
                    PointedFurniture.PlaceableBase.Id, PointedFurniture.worldPos, 5.0f);
            }

            // Nearest-first order matters because the money check below is cumulative: when funds
            // run out, the pieces closest to the cursor are the ones kept.
            FurnituresToReplace.Sort((x, y) =>
                ((x.pos - PointedFurniture.pos).magnitude - (y.pos - PointedFurniture.pos).magnitude).SignInt());
        }
        else
        {
            if (!PointedFurniture.IsDestroy && !PointedFurniture.isBroken)
                FurnituresToReplace.Add(PointedFurniture);
        }

        CheckList.Clear();

        // Refills CheckList with upgradable entries; pieces checked below overwrite their own
        // entry, and the rest keep the upgradable state.
        ShowAllUpgradableFurnitures(NewFurniture);

        // Running total over all accepted pieces so far, not the cost of a single piece.
        float price = 0;

        foreach (var item in FurnituresToReplace)
        {
            if (item.IsDestroy) continue;

            // Paired with SetMapData at the end of the loop body; no continue sits between them,
            // so each item's map data is always restored.
            item.ClearMapData();
            
            Vector3Int originalPos = item.pos;
            Vector3Int pos = originalPos;
            var originalDir = item.dir;

            // First tries the piece's own cell and facing; any failure messages are added to log.
            bool CanReplace = NewFurniture.BuildConditionV2.CheckStateFromMapData(originalPos, originalDir, log);

            if (!CanReplace)
            {
                var currentArea = Module<MapModule>.Instance.GetArea(originalPos);

                // Writes the captured pos as a side effect, so after a success pos holds the
                // shifted cell that passed.
                bool CheckCanReplace(FourDirAxis dir)
                {
                    pos = originalPos + DirToolKit.DirVector(dir);
                    if (currentArea != Module<MapModule>.Instance.GetArea(pos))
                        return false;
                    if (!buildFurniture.BuildConditionV2.CheckStateFromMapData(pos, originalDir, log))
                        return false;
                    return true;
                }

                // Tries the two directions given by FourDirOffect, negative first; the
                // short-circuit stops at the first cell that is in the same area and passes the
                // build check.
                CanReplace = (
                    CheckCanReplace(originalDir.FourDirOffect(Negative: true))
                    ||
                    CheckCanReplace(originalDir.FourDirOffect(Negative: false))
                );
            }

            if (CanReplace)
            {
                price += NewFurniture.GetBuyPrice - item.PlaceableBase.GetSellPrice(item);
                // The total is not rolled back on failure. With money 100, buy price 80 and sell
                // price 20, each piece adds 60: the first totals 60 and passes, the second 120 and
                // fails, and every later one fails too.
                if (Module<SchoolModule>.Instance.money < price)
                {
                    log.Add(Framework.I18nMgr.GetText("资金不足"));
                    CanReplace = false;
                }
            }
            else
            {
                // Failed pieces are previewed at their own cell rather than a rejected neighbour.
                pos = originalPos;
            }
            

            CheckList[item] = (pos, CanReplace ? FurnitureState.readyToUpgrade : FurnitureState.unableToUpgrade);

            item.SetMapData();
        }
    }

    protected override void StartBuildInternal()
    {
        // Enters idle, blocks map selection, hides facility UI and shows the grid;
        // StopBuildInternal reverses each of these.
        builderState = BuilderState.idle;
        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
        UI_Main.Instance.SetFacilityUIRootState(false);
        Module<MapModule>.Instance.GridSubModule.ShowGrid = true;

        SetData(NewFurniture);
    }

    protected override void StopBuildInternal()
    {
        base.StopBuildInternal();
        // Clears batch mode, messages, the press flag and CheckList so a later start begins with
        // no previews or pending upgrades.
        IsBatch = false;
        log = new HashSet<string>();
        IsStartPlaceObject = false;

        builderState = BuilderState.close;
        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
        UI_Main.Instance.SetFacilityUIRootState();
        Module<MapModule>.Instance.GridSubModule.ShowGrid = false;
        CheckList.Clear();
    }

    /// <summary>
    /// Fills CheckList with every piece of the item's type that could be upgraded to it, each at
    /// its own cell in the upgradable state.
    /// </summary>
    public void ShowAllUpgradableFurnitures(Furniture furniture)
    {
        // An IDShow of 0 returns without clearing, so CheckList keeps whatever it already held.
        if (furniture.FurnitureType.IDShow == 0)
            return;

        CheckList.Clear();

        var currentRoom = UI_BuildMode_OrganizationModePanel.instance.currentRoom;

        if (Module<MapModule>.Instance.MapFurnitureSubModule.TypeDic.TryGetValue(furniture.FurnitureType.FurnitureTypeID,
                out List<FurnitureInstance> list))
        {
            foreach (var item in list)
            {
                // Skips broken pieces, pieces already at or above the target level, and pieces
                // above the floor currently viewed.
                if (item.isBroken 
                    || item.PlaceableBase.Level >= furniture.Level 
                    || item.pos.y > Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
                    continue;
                
                // While the organization panel has a current room, only pieces owned by that room
                // are listed.
                if (currentRoom != null && item.Owner != currentRoom)
                {
                    continue;
                }

                CheckList.Add(item, (item.pos, FurnitureState.upgradable));
            }
        }
    }

    #region 渲染

    
    private static readonly int CustomBufferId = Shader.PropertyToID("_CustomBuffer");
    private ComputeBuffer dataBuffer;
    /// <summary>
    /// Called from OnEnable; releases any earlier buffer first, then allocates 99 entries of four
    /// floats, one per preview instance.
    /// </summary>
    public void InltDataBuffer()
    {
        if (dataBuffer != null)
        {
            dataBuffer.Release();
            dataBuffer = null;
        }
        dataBuffer = new ComputeBuffer(99, sizeof(float) * 4);
    }
    public void ReleaseDataBuffer()
    {
        dataBuffer?.Release();
        dataBuffer = null;
    }
    
    private void OnDestroy()
    {
        ReleaseDataBuffer();
        ClearData();
    }
    
    private readonly List<FurnitureDrawConfig> furnitureDrawConfigs = new();
    private readonly List<Vector4> targetDataList = new();
    private readonly List<Matrix4x4> targetMatrix = new();
    private readonly Dictionary<FurnitureDrawConfig,List<Matrix4x4>> currentMatrixDic = new();

    /// <summary>
    /// Destroys the material copies made for each config, returns configs and matrix lists to their
    /// pools, and empties both collections.
    /// </summary>
    private void ClearData()
    {
        if (furnitureDrawConfigs != null)
        {
            foreach (var item in furnitureDrawConfigs)
            {
                if (item.mat)
                {
                    DestroyImmediate(item.mat, true);
                }
                FurnitureDrawConfig.Pool.Recycle(item);
            }

            furnitureDrawConfigs.Clear();
        }
        
        if (currentMatrixDic != null)
        {
            foreach (var (_,list) in currentMatrixDic)
            {
                CollectionPool.Recycle(list);
            }
            currentMatrixDic.Clear();
        }
    }

    /// <summary>
    /// Builds one draw config per mesh of the furniture prefab, its build GUI and the level-up
    /// arrow; each gets its own material copy bound to the shared data buffer and a pooled matrix
    /// list.
    /// </summary>
    public void CalculateFurnitureDrawConfigs(Furniture furniture)
    {
        CheckList.Clear();
        ClearData();
        // With the root reset, each child's localToWorldMatrix is its offset from the prefab root,
        // which RenderObject appends after the placement matrix.
        furniture.prefab.transform.ResetTRS();
        var meshFilters = furniture.prefab.GetComponentsInChildren<MeshFilter>();
        var meshRenderers = furniture.prefab.GetComponentsInChildren<MeshRenderer>();
        // Pairs filters and renderers by index, so it relies on both lists listing the same
        // children in the same order.
        for (int i = 0; i < meshFilters.Length; i++)
        {
            var mesh = meshFilters[i].sharedMesh;
            if (!mesh)
                continue;

            var material = meshRenderers[i].sharedMaterial;
            if (!material)
                continue;
            
            var config = FurnitureDrawConfig.Pool.TakeOne();
            config.isFurnitureItself = true;
            // A copy, so the shader swap, instancing flag and buffer binding do not alter the
            // shared asset material.
            config.mat = new Material(material);
            config.mesh = mesh;
            if (replaceShaderConfig.TryReplaceShader(config.mat.shader, out var shader))
                config.mat.shader = shader;
            config.mat.enableInstancing = true;
            config.mat.SetBuffer(CustomBufferId, dataBuffer);
            config.localMatrix = meshFilters[i].transform.localToWorldMatrix;
            furnitureDrawConfigs.Add(config);
        }

        meshFilters = furniture.GetBuildGUI().GetComponentsInChildren<MeshFilter>();
        meshRenderers = furniture.GetBuildGUI().GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            var mesh = meshFilters[i].sharedMesh;
            if (!mesh)
                continue;

            var material = meshRenderers[i].sharedMaterial;
            if (!material)
                continue;
            var config = FurnitureDrawConfig.Pool.TakeOne();
            // Only prefab meshes are marked as the furniture itself; GUI and arrow meshes stay
            // visible for upgradable entries.
            config.isFurnitureItself = false;
            config.mesh = mesh;
            config.mat = new Material(material);
            
            if (replaceShaderConfig.TryReplaceShader(config.mat.shader, out var shader))
                config.mat.shader = shader;
            
            config.mat.enableInstancing = true;
            config.mat.SetBuffer(CustomBufferId, dataBuffer);
            config.localMatrix = meshFilters[i].transform.localToWorldMatrix;
            furnitureDrawConfigs.Add(config);
        }
        
        var arrow = ObjectTable.GetGameObjectData("LevelUpArrow");
        arrow.transform.ResetTRS();
        meshFilters = arrow.GetComponentsInChildren<MeshFilter>();
        meshRenderers = arrow.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            var mesh = meshFilters[i].sharedMesh;
            if (!mesh)
                continue;
            var material = meshRenderers[i].sharedMaterial;
            if (!material)
                continue;
            var config = FurnitureDrawConfig.Pool.TakeOne();
            config.isFurnitureItself = false;
            config.mesh = mesh;
            config.mat = new Material(material);
            
            if (replaceShaderConfig.TryReplaceShader(config.mat.shader, out var shader))
                config.mat.shader = shader;
            
            config.mat.enableInstancing = true;
            config.mat.SetBuffer(CustomBufferId, dataBuffer);
            // The arrow ignores its own child transforms and floats 1.5 units above each piece's
            // origin.
            config.localMatrix = Matrix4x4.TRS(Vector3.up * 1.5f, Quaternion.identity,Vector3.one);
            furnitureDrawConfigs.Add(config);
        }
        
        //初始化集合
        foreach (var item in furnitureDrawConfigs)
        {
            // One pooled list per config, reused every frame by RenderObject and returned in
            // ClearData.
            var list = CollectionPool.GetCollection<List<Matrix4x4>>();
            currentMatrixDic[item] = list;
        }
    }

    /// <summary>
    /// Draws every CheckList entry with instanced meshes; per-instance state values go to the
    /// compute buffer in the same order as the matrices.
    /// </summary>
    public void RenderObject()
    {
        // Nothing is drawn before draw configs exist, nor while closed unless furnitureBuilderV2
        // is the current builder.
        if (furnitureDrawConfigs.Count == 0 || (builderState == BuilderState.close &&
                                                GlobalToolsModule.instance.currentBuilderType !=
                                                BuilderType.furnitureBuilderV2))
            return;

        var localToWorld = TiledMapTransfrom.localToWorld;

        SortedCheckList.Clear();
        // Descending by state puts readyToUpgrade (2), then unableToUpgrade (1), then upgradable
        // (0).
        foreach (var (item, (pos,state)) in
                 CheckList.OrderByDescending(p => p.Value.canReplace))
        {
            SortedCheckList.Add((item, pos, state));
        }
        
        targetDataList.Clear();
        foreach (var (item, pos, state) in SortedCheckList)
        {
            // The switch covers all three states, so each entry writes exactly one vector.
            var s = state switch
            {
                FurnitureState.upgradable => new Vector4(0, 1, 0),
                FurnitureState.unableToUpgrade => new Vector4(1, 0, 0),
                FurnitureState.readyToUpgrade => new Vector4(0, 0, 0)
            };

            targetDataList.Add(s);
        }

        // If SetData throws, for example when there are more entries than the 99-entry buffer
        // holds, the frame draws nothing.
        try
        {
            dataBuffer.SetData(targetDataList);
        }
        catch (Exception e)
        {
            return;
        }
        
        foreach (var item in furnitureDrawConfigs)
        {
            var matrix = currentMatrixDic[item];
            targetMatrix.Clear();
            // The break below relies on the sort: once the first upgradable entry is reached, only
            // upgradable ones follow, so furniture-body meshes skip all of them while GUI and
            // arrow meshes still cover them.
            foreach (var (furniture, pos, state) in SortedCheckList)
            {
                //家具本体建造时隐藏，防止重合。
                if (state == FurnitureState.upgradable && item.isFurnitureItself)
                    break;
                // Places the mesh at the entry's target cell with the old piece's facing, then
                // applies the map's local-to-world and the mesh's offset from the root.
                var m = Matrix4x4.TRS(
                    TiledMapTransfrom.GridPosToLocalPos((Vector3) pos),
                    Quaternion.Euler(furniture.dir.FourDirAxis2Euler()),
                    Vector3.one);
                targetMatrix.Add(localToWorld * m * item.localMatrix);
            }

            // Resizes the persistent list to the target count. With 2 stored and 5 targets, 3 are
            // appended and then all 5 are overwritten; with 5 stored and 2 targets, the last 3 are
            // removed.
            if (targetMatrix.Count > matrix.Count)
            {
                var count = targetMatrix.Count - matrix.Count;
                for (var i = 0; i < count; i++)
                    matrix.Add(targetMatrix[i]);
            }

            if (targetMatrix.Count < matrix.Count)
            {
                var count = matrix.Count - targetMatrix.Count;
                for (var i = 0; i < count; i++)
                    matrix.RemoveAt(matrix.Count - 1);
            }

            for (var i = 0; i < targetMatrix.Count; i++)
            {
                matrix[i] = targetMatrix[i];
            }

            if (item.mesh != null)
            {
                // Drawn on layer 5 with shadows neither cast nor received.
                Graphics.DrawMeshInstanced(
                    item.mesh,
                    0,
                    item.mat,
                    matrix,
                    castShadows: ShadowCastingMode.Off,
                    receiveShadows:false,
                    layer:5
                );
            }
        }
    }

    #endregion

    /// <summary>
    /// Resets the hold time on every left press, but arms placement and clears old messages only
    /// when the pointer is not over the UI.
    /// </summary>
    public void StartPlaceObject()
    {
        MouseDownTime = 0;
        if (!InputModule.IsOnUI)
        {
            IsStartPlaceObject = true;
            builderState = BuilderState.startDraging;
            this.log = new HashSet<string>();
        }
    }

    /// <summary>
    /// Turns every readyToUpgrade entry into the new furniture, shows the gathered messages, and
    /// always disarms placement afterwards.
    /// </summary>
    public void EndPlaceObject()
    {
        builderState = BuilderState.endDraging;
        if (IsStartPlaceObject)
        {
            foreach (var furniture in CheckList.Keys)
            {
                if (CheckList[furniture].canReplace == FurnitureState.readyToUpgrade)
                {
                    // Position and facing are read before deletion, so the new piece takes the
                    // checked cell and the old piece's facing.
                    var pos = CheckList[furniture].pos;
                    var dir = furniture.dir;
                    
                    furniture.DeleteFurniture(false, true);
                    var f = Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(NewFurniture.Id, pos,
                        dir, Vector3.one, 0);

                    // Charged per piece here, using the sell price from the newly created piece,
                    // rather than the running total kept by CheckCanReplace.
                    var moneyCost = NewFurniture.GetBuyPrice - furniture.PlaceableBase.GetSellPrice(f);
                    Module<SchoolModule>.Instance.AddMoney(-moneyCost, MoneyUseType.Furniture);

                    f.ShowSceneIconsOnModify(-moneyCost, 1, furniture.furniture);

                    Singleton<AudioManager>.Instance.PlayOneShot(furnitureBuilder
                        .Audio_OnBuildFurniture, f.worldPos);

                    pool.Spawn("Smoke").transform.position = f.Furnitureinstance.transform.position;

                    f.OnLevelUpFrom(furniture);
                }
            }

            // Joins all distinct messages, one per line, into one tip.
            if (log.Count > 0)
            {
                string text = "";
                foreach (var item in log)
                {
                    text += item + "\n";
                }

                Singleton<UIManager>.Instance.ShowTips(text);
            }

            builderState = BuilderState.idle;
        }

        // Runs even when no placement was armed, so a release always resets the press state.
        IsStartPlaceObject = false;
        MouseDownTime = 0;
    }

    /// <summary>
    /// Only close changes behaviour in the shown code, in Update and RenderObject; the other values
    /// record the drag phase.
    /// </summary>
    private enum BuilderState
    {
        //家具建造模式关闭
        close = 0,

        //空闲
        idle = 1,

        //准备拖动
        startDraging = 2,

        //拖动中
        draging = 3,

        //拖动结束，记录拖动
        endDraging = 4,
    }
}
