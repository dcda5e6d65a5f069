/*
 * Holds one instance of each building tool, exposes them through static properties and through a
 * dictionary keyed by each tool's own type, and tracks which tool is current and which one is
 * queued to start next. Awake fills both the statics and the dictionary, so other code can use
 * them only after it has run. The module also owns the buildable-cell grid. A floor change, or a
 * periodic tick while the grid is shown, recomputes the grid through a replaceable delegate or the
 * default rule. The grid and two colours then go to the map's grid module for drawing.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using ProjectSchoolNs;

public class GlobalToolsModule : MonoBehaviour
{
    public static GlobalToolsModule instance { get; private set; }

    /// <summary>
    /// None is an alias of empty with the same value, so either one counts as no tool in the checks
    /// below.
    /// </summary>
    public enum BuilderType
    {
        empty,
        None = empty,
        furnitureBuilder,
        OrganizationBuilder,
        BuildingBuilder,
        GroundBuilder,
        ObjectDeleter,
        furnitureMover,
        furnitureBuilderV2,
        furnitureReplacer,
        OrganizationMover,
        AOERelaser,
        BrushRelaser,
        StructureBuilder,
        HollowDigger,
        SingleSelectionRelaser,
        LinkRelaser,
    }
    
    [SerializeField]
    FurnitureBuilder _furnitureBuilder;

    public static FurnitureBuilder furnitureBuilder { get; private set; }

    [SerializeField]
    BuildingBuilder _buildingBuilder;
    public static BuildingBuilder buildingBuilder { get; private set; }

    [SerializeField]
    GroundBuilder _groundBuilder;
    public static GroundBuilder groundBuilder { get; private set; }

    [SerializeField]
    MapObjectDeleter _mapObjectDeleter;
    public static MapObjectDeleter mapObjectDeleter { get; private set; }

    [SerializeField]
    FurnitureMover _furnitureMover;
    public static FurnitureMover furnitureMover { get; private set; }

    [SerializeField]
    OrganizationBuilder _organizationBuilder;
    public static OrganizationBuilder organizationBuilder { get; private set; }

    [SerializeField]
    StructureBuilder _structureBuilder;
    public static StructureBuilder structureBuilder { get; private set; }

    [SerializeField]
    FurnitureBuilderV2 _furnitureBuilderV2;
    public static FurnitureBuilderV2 furnitureBuilderV2 { get; private set; }

    [SerializeField]
    FurnitureReplacer _furnitureReplacer;
    public static FurnitureReplacer furnitureReplacer { get; private set; }

    [SerializeField]
    OrganizationMover _OrganizationMover;
    public static OrganizationMover organizationMover { get; private set; }

    [SerializeField]
    Zennerix.GameItemSystem.AOEItemReleaser _aOEItemReleaser;
    public static AOEItemReleaser aOEItemReleaser { get; private set; }

    [SerializeField]
    Zennerix.GameItemSystem.BrushReleaser _brushReleaser;
    public static BrushReleaser brushReleaser { get; private set; }
    
    [SerializeField]
    HollowDigger _hollowDigger;
    public static HollowDigger hollowDigger { get; private set; }

    [SerializeField]
    Zennerix.GameItemSystem.SingleSelectionReleaser _singleSelectionReleaser;
    public static SingleSelectionReleaser singleSelectionReleaser { get; private set; }
    
    [SerializeField]
    Zennerix.GameItemSystem.LinkReleaser _linkSelectionReleaser;
    public static LinkReleaser linkSelectionReleaser { get; private set; }
    
    /// <summary>
    /// A handler fills buildGrids in place for the given floor and must assign both out colours.
    /// When a handler is set, it replaces DefaultRefreshBuildableGrid entirely.
    /// </summary>
    public delegate void OnRefreshBuildableGrid(bool[,] buildGrids, int CurrentFloor, out Color GridColor, out Color SubGridColor);
    public static OnRefreshBuildableGrid onRefreshBuildableGrid;
    /// <summary>
    /// Indexed [x, z] over the map's width and depth, and true where building is allowed on the
    /// floor last refreshed. It is static, so every instance shares it.
    /// </summary>
    public static bool[,] BuildableGrid;
    /// <summary>
    /// Looked up by name in the scene library on every access; the result is not cached.
    /// </summary>
    public static GameObject RotateMark
    {
        get
        {
            return SceneObjectLibrary.Instance.GetGameObject("旋转表示");
        }
    }

    #region 用于显示建造范围的方块
    public Color DefaultBuildGridColor;
    public Color DefaultBuildSubGridColor;

    public Transform OverBox;
    public Transform SelectBox;

    /// <summary>
    /// Shader ID for _Color, resolved once and shared by both box colour setters.
    /// </summary>
    static readonly int ColorPropertyIndex = Shader.PropertyToID("_Color");
    MaterialPropertyBlock selectBoundMaterialPropertyBlock;
    MaterialPropertyBlock overBoundMaterialPropertyBlock;
    //基建工具是否被锁定，此状态下无法使用基建工具
    public bool locked { get; private set; }

    /// <summary>
    /// Colours from the last refresh, written by the delegate or the default rule and then passed
    /// to the grid texture.
    /// </summary>
    Color GridColor;
    Color SubGridColor;
    public Zennerix.Procedural.ProceduralRenderer bluePaintRoomDrawer;

    public bool godMode { get; private set; }

    public BuilderType currentBuilderType { get; private set; } = BuilderType.empty;

    /// <summary>
    /// Creates the property block on first use and reuses it afterwards. Setting the colour through
    /// a block changes only this box's renderer and does not create a material copy. SelectBox must
    /// carry a MeshRenderer.
    /// </summary>
    public void SetSelectBoundColor(Color color)
    {
        if (selectBoundMaterialPropertyBlock == null)
        {
            selectBoundMaterialPropertyBlock = new MaterialPropertyBlock();
        }

        selectBoundMaterialPropertyBlock.SetColor(ColorPropertyIndex, color);
        SelectBox.GetComponent<MeshRenderer>().SetPropertyBlock(selectBoundMaterialPropertyBlock);
    }

    public void SetOverBoundColor(Color color)
    {
        if (overBoundMaterialPropertyBlock == null)
        {
            overBoundMaterialPropertyBlock = new MaterialPropertyBlock();
        }

        overBoundMaterialPropertyBlock.SetColor(ColorPropertyIndex, color);
        OverBox.GetComponent<MeshRenderer>().SetPropertyBlock(overBoundMaterialPropertyBlock);
    }
    #endregion

    /// <summary>
    /// Filled once in Awake from child builders, keyed by the type each builder reports rather than
    /// by the serialized field that holds it.
    /// </summary>
    readonly Dictionary<BuilderType, BaseBuilder> builders = new Dictionary<BuilderType, BaseBuilder>();
    void Awake()
    {
        instance = this;
        furnitureBuilder = _furnitureBuilder;
        buildingBuilder = _buildingBuilder;
        groundBuilder = _groundBuilder;
        mapObjectDeleter = _mapObjectDeleter;
        furnitureMover = _furnitureMover;
        organizationBuilder = _organizationBuilder;
        furnitureBuilderV2 = _furnitureBuilderV2;
        furnitureReplacer = _furnitureReplacer;
        organizationMover = _OrganizationMover;
        aOEItemReleaser = _aOEItemReleaser;
        brushReleaser = _brushReleaser;
        structureBuilder = _structureBuilder;
        hollowDigger = _hollowDigger;
        singleSelectionReleaser = _singleSelectionReleaser;
        linkSelectionReleaser = _linkSelectionReleaser;
        
        // Inactive children are included. If two children report the same type, Dictionary.Add
        // throws and the builders after it are not registered.
        foreach (var builder in GetComponentsInChildren<BaseBuilder>(true))
        {
            builders.Add(builder.type, builder);
        }
    }

    /// <summary>
    /// Does nothing when no tool is current. Otherwise it stops the registered builder, and a type
    /// with no child builder throws KeyNotFoundException. It does not reset currentBuilderType
    /// itself.
    /// </summary>
    public void StopActiveBuilder()
    {
        if (currentBuilderType == BuilderType.empty)
        {
            return;
        }

        builders[currentBuilderType].StopBuild();
    }

    /// <summary>
    /// Returns null instead of throwing when no child builder reported the requested type.
    /// </summary>
    public BaseBuilder GetBuilder(BuilderType builderType)
    {
        if (builders.TryGetValue(builderType, out var result))
        {
            return result;
        }
        return null;
    }

    /// <summary>
    /// Only records the type; it neither starts the new builder nor stops the previous one.
    /// </summary>
    public void SetActiveBuilder(BuilderType BuilderType)
    {
        currentBuilderType = BuilderType;
    }

    public void SetEmptyBuilder()
    {
        currentBuilderType = BuilderType.empty;
    }


    //关闭开启基建工具功能
    public void Lock()
    {
        // Only sets the flag; nothing in this class reads it.
        locked = true;
    }
    public void Unlock()
    {
        locked = false;
    }

    void Start()
    {
        // Recomputes the grid whenever the viewed floor changes; OnDestroy removes this handler.
        Module<MapModule>.Instance.FloorViewSubModule.OnCurrentFloorChangeDelegate += RefreshBuildableGrid;
    }


    /// <summary>
    /// One-slot queue: a later BufferNextTool overwrites an earlier one, and StartNextBuilder
    /// clears the slot after starting, so a buffered tool starts at most once.
    /// </summary>
    BuilderType nextBuilder = BuilderType.empty;
    public void BufferNextTool(BuilderType type)
    {
        nextBuilder = type;
    }

    public void StartNextBuilder()
    {
        if (nextBuilder != BuilderType.empty)
        {
            // Throws if no child builder registered this type, and in that case the slot is not
            // cleared.
            builders[nextBuilder].StartBuild();
            nextBuilder = BuilderType.empty;
        }
    }

    /// <summary>
    /// While the grid is visible, this runs on frames 0, 59, 118 and so on, about once a second at
    /// 60 frames per second, even without a floor change.
    /// </summary>
    private void LateUpdate()
    {
        //经常刷新，不然有些地方不能建筑了，在网格开启的时候刷新
        if (Module<MapModule>.Instance.GridSubModule.ShowGrid
            && Time.frameCount % 59 == 0)//质数
        {
            RefreshBuildableGrid(Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor);
        }
    }

    private void OnDestroy()
    {
        Module<MapModule>.Instance.FloorViewSubModule.OnCurrentFloorChangeDelegate -= RefreshBuildableGrid;
    }

    /// <summary>
    /// Reuses the static grid, fills it for the given floor, then pushes it with the two colours to
    /// the grid module, so the texture shows this call's result.
    /// </summary>
    public void RefreshBuildableGrid(int currentFloor)
    {
        var area = Module<MapModule>.Instance.MapSize.x * Module<MapModule>.Instance.MapSize.z;
        if (BuildableGrid == null || BuildableGrid.GetLength(0) + BuildableGrid.GetLength(1) != area)
        {
            // Allocated as MapSize.x by MapSize.z, the same bounds the loops in
            // DefaultRefreshBuildableGrid use.
            BuildableGrid = new bool[Module<MapModule>.Instance.MapSize.x, Module<MapModule>.Instance.MapSize.z];
        }

        if (onRefreshBuildableGrid != null)
        {
            onRefreshBuildableGrid(BuildableGrid, currentFloor, out GridColor, out SubGridColor);
        }
        else
        {
            DefaultRefreshBuildableGrid(BuildableGrid, currentFloor, out GridColor, out SubGridColor);
        }

        Module<MapModule>.Instance.GridSubModule.RefreshGridTexture(BuildableGrid, GridColor, SubGridColor);
    }

    /// <summary>
    /// Floor 0 is buildable everywhere. On a higher floor a cell is buildable only if the block
    /// directly beneath it has buildableBase above zero, so floor 2 reads block (x, 1, z). Both out
    /// colours are the inspector defaults.
    /// </summary>
    void DefaultRefreshBuildableGrid(bool[,] buildGrids, int floor, out Color _gridColor, out Color _subGridColor)
    {
        if (floor == 0)
        {
            for (int i = 0; i < Module<MapModule>.Instance.MapSize.x; i++)
            {
                for (int j = 0; j < Module<MapModule>.Instance.MapSize.z; j++)
                {
                    buildGrids[i, j] = true;
                }
            }
        }
        else
        {
            for (int i = 0; i < Module<MapModule>.Instance.MapSize.x; i++)
            {
                for (int j = 0; j < Module<MapModule>.Instance.MapSize.z; j++)
                {
                    buildGrids[i, j] = Module<MapModule>.Instance.GetBlock(i, floor - 1, j).buildableBase > 0;
                }
            }
        }

        _gridColor = DefaultBuildGridColor;
        _subGridColor = DefaultBuildSubGridColor;
    }
}
