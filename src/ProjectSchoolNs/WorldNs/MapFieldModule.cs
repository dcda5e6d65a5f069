/*
 * Draws map field overlays and tracks range fields such as security and fireproofing. Service
 * layers are computed on the CPU: a thread-pool task runs UpdateLayersActually, then Show colours
 * FacilityRangeTexture from serviceLayerRuntime's blocks. Range layers are computed by a compute
 * shader. SetRangeFieldSource queues source cells, each OnUpdate dispatches them and iterates the
 * field, and an asynchronous readback feeds TryGetField, IsSecure and IsFireProof. OnStart must
 * run before the map-load callback, because that callback builds the GPU resources from the config
 * that OnStart reads. Show and Hide switch the global shader state, the renderer feature, room and
 * building walls, and facility titles on and off together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FrameworkNs;
using Zennerix;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.UINs;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

namespace ProjectSchoolNs.WorldNs;

public class MapFieldModule : MapSubModule, IUpdatable
{
    /// <summary>
    /// Layers by id. A layer must be here before OnStart, because only then does layerSources get a
    /// set for it, and UpdateLayersActually looks that set up with the indexer.
    /// </summary>
    public readonly Dictionary<long, MapFieldLayer> idDict = new();
    /// <summary>
    /// The whole source set for a layer is passed to serviceLayerRuntime.Update when that layer is
    /// recomputed.
    /// </summary>
    public readonly Dictionary<long, HashSet<I_MapFieldSource>> layerSources = new();
    public readonly Dictionary<long, FurnitureResourceLayer> furnitureResourceLayers = new();

    public readonly Dictionary<long, FurnitureResourceRuntime> furnitureResourceRuntimeData = new();

    /// <summary>
    /// 屏蔽黑名单内的来源
    /// </summary>
    public readonly List<I_MapFieldSource> blacklist = new();

    /// <summary>
    /// 用于筛出重复服务。
    /// </summary>
    public readonly HashSet<Room> tempSourceRooms = new();

    /// <summary>
    /// Holds the per-cell block array that Show turns into FacilityRangeTexture colours;
    /// UpdateLayersActually refreshes it off the main thread.
    /// </summary>
    public readonly MapFieldLayerRuntime serviceLayerRuntime = new();
    /// <summary>
    /// The source that opened the current display. OnUpdate hides the overlay once this source's
    /// layer differs from currentDisplayLayer, and its range sets how many field iterations run per
    /// frame.
    /// </summary>
    private I_MapFieldSource currentDisplaySource_;
    private RangeFieldLayer securityLayer, fireproofLayer;
    /// <summary>
    /// needUpdate asks OnUpdate to start a background recompute; that recompute sets
    /// needUpdateDisplay so the next OnUpdate repaints through Show.
    /// </summary>
    private bool needUpdate, needUpdateDisplay;
    internal bool smooth;
    /// <summary>
    /// Makes walls and titles get set up once per display, so repeated Show calls do not stack
    /// duplicate titles.
    /// </summary>
    private bool isDisplaying;
    /// <summary>
    /// Background recompute; a new one starts only after the previous one has completed.
    /// </summary>
    private Task task;
    /// <summary>
    /// Captured on the main thread before the task starts, so the task works on one layer even if
    /// the display changes meanwhile.
    /// </summary>
    private MapFieldLayer updatingLayer;

    /// <summary>
    /// First renderer feature of the first renderer in the pipeline asset; it is active only while
    /// an overlay is shown.
    /// </summary>
    private UnityEngine.Rendering.Universal.ScriptableRendererFeature feature;

    private List<FacilityMapFieldEditTitle> titleList = new();


    public MapFieldModule()
    {
    }

    /// <summary>
    /// Null when nothing is shown; OnUpdate skips all overlay work in that case.
    /// </summary>
    public MapFieldLayer currentDisplayLayer { get; private set; }

    /// <summary>
    /// While set, Show, Hide and NeedUpdateLayers return at once, so the current overlay stays as
    /// it is.
    /// </summary>
    public bool locked { private get; set; }

    /// <summary>
    /// Property ids are resolved once; the strings must match the shader property names.
    /// </summary>
    private static readonly int MapFieldAreaColor = Shader.PropertyToID("MapFieldAreaColor");
    private static readonly int MapFieldAreaColorOtherSource = Shader.PropertyToID("MapFieldAreaColorOtherSource");
    private static readonly int CoveredRoomColor = Shader.PropertyToID("CoveredRoomColor");
    private static readonly int UncoveredRoomColor = Shader.PropertyToID("UncoveredRoomColor");
    private static readonly int SourceRoomColor = Shader.PropertyToID("SourceRoomColor");
    private static readonly int InsufficientColor = Shader.PropertyToID("InsufficientColor");
    private static readonly int MapFieldMode = Shader.PropertyToID("MapFieldMode");
    private static readonly int MapFieldPower = Shader.PropertyToID("MapFieldPower");
    private static readonly int ServiceSufficientID = Shader.PropertyToID("ServiceSufficient");
    private static readonly int UseV2ID = Shader.PropertyToID("MapFieldV2");
    private static readonly int RangeFieldIndexID = Shader.PropertyToID("RangeFieldIndex");
    private static readonly int RangeFieldMaskID = Shader.PropertyToID("RangeFieldMask");
    private static readonly int fieldTextureID = Shader.PropertyToID("FacilityRangeTexture");

    protected override void OnStart()
    {
        // A navmesh rebake marks the layers stale so the shown service coverage is recomputed.
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += OnNavmeshRebake;

        // The renderer list is not public on the pipeline asset, so it is read by reflection from
        // the private m_RendererDataList field.
        var r = (UniversalRenderPipelineAsset)GraphicsSettings.renderPipelineAsset;
        var rendererData = (ScriptableRendererData[])r.GetType()
            .GetField("m_RendererDataList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            ?.GetValue(r); // 私有字段
        var mainRenderer = rendererData?[0];
        if (mainRenderer != null) feature = mainRenderer.rendererFeatures[0];

        // The game starts with the overlay off: the feature is inactive and MapFieldMode is 0.
        feature.SetActive(false);
        Shader.SetGlobalFloat(MapFieldMode, 0);
        foreach (var l in idDict.Values)
        {
            layerSources.Add(l.Id, new HashSet<I_MapFieldSource>());
        }

        // config has to be loaded here because InitComputeShader reads its compute shader when the
        // map finishes loading.
        config = GetConfig<MapFieldModuleConfig>();
        // The as cast yields null when the configured id belongs to a layer that is not a
        // RangeFieldLayer.
        securityLayer = idDict.GetValueOrDefault(config.securityLayerID) as RangeFieldLayer;
        fireproofLayer = idDict.GetValueOrDefault(config.fireproofLayerID) as RangeFieldLayer;
        Module<MapModule>.Instance.OnLoadMapCompelete += OnLoadMapCompelete;
        if (!securityLayer) Debug.LogError("没有安保层");
    }

    /// <summary>
    /// Each step has its own try block, so a failing compute shader setup still lets Init create
    /// FacilityRangeTexture.
    /// </summary>
    private void OnLoadMapCompelete()
    {
        try
        {
            InitComputeShader();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        try
        {
            Init();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void Init()
    {
        var size = Module<MapModule>.Instance.MapSize;
        // One texel per map cell. Point filtering and clamping keep a cell's colour from blending
        // into its neighbours.
        FacilityRangeTexture = new Texture3D(size.x, size.y, size.z, TextureFormat.RGBAHalf, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(FacilityRangeTexture);
        Shader.SetGlobalTexture(fieldTextureID, FacilityRangeTexture);
    }

    protected override void OnUnload()
    {
        // readbackNativeData is static and persistently allocated, so it is disposed here;
        // resetting it to default makes TryGetField return false until the next readback.
        if (readbackNativeData.IsCreated)
        {
            readbackNativeData.Dispose();
        }

        readbackNativeData = default;
        base.OnUnload();
    }

    protected override void OnStop()
    {
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= OnNavmeshRebake;
        DisposeComputeShader();
        UnityEngine.Object.Destroy(FacilityRangeTexture);
    }

    private void InitLazy()
    {
        serviceLayerRuntime.InitLazy();
    }

    /// <summary>
    /// A null source, or a source without a layer, is ignored.
    /// </summary>
    public void Show(I_MapFieldSource source)
    {
        if (locked) return;
        if (!source?.layer) return;
        currentDisplaySource_ = source;

        Show(source.layer);
    }

    public void Show(MapFieldLayer layer)
    {
        // Switching to a different layer schedules a recompute in OnUpdate.
        if (currentDisplayLayer != layer) needUpdate = true;
        currentDisplayLayer = layer;
        if (!UI_BuildMode_OrganizationModePanel.instance.isEditing) UI_Main.Instance.serviceCounter.SetData(layer);

        // Range layers sample the GPU fieldTexture and pick one channel by index: 0 gives mask
        // (1,0,0,0), 1 gives (0,1,0,0), 2 gives (0,0,1,0), and any other index gives a zero mask.
        // Other layers sample the CPU-written FacilityRangeTexture.
        var rayer = layer as RangeFieldLayer;
        Shader.SetGlobalFloat(UseV2ID, rayer ? 1 : 0);
        Shader.SetGlobalTexture(fieldTextureID, !rayer ? FacilityRangeTexture : fieldTexture);
        if (rayer)
        {
            Shader.SetGlobalInt(RangeFieldIndexID, rayer.index);
            var layerMask = rayer.index switch
            {
                0 => new Vector4(1, 0, 0, 0),
                1 => new Vector4(0, 1, 0, 0),
                2 => new Vector4(0, 0, 1, 0),
                _ => default
            };

            Shader.SetGlobalVector(RangeFieldMaskID, layerMask);
        }
        else
        {
            // A non-range layer waits while a recompute is pending or running; once it finishes,
            // needUpdateDisplay makes OnUpdate call Show again.
            if (needUpdate || (task != null && !task.IsCompleted)) return;
        }

        // 临时改颜色
        if (layer.DrawCharacterColor)
        {
            // The layer supplies the colour callback for characters; Hide clears it again.
            CharacterDrawSubModule.EnableOverWrideColor = true;
            CharacterDrawSubModule.GetOverWrideColor = layer.GetCharacterColor;
        }
        UI_Main.Instance.SetFacilityUIRootState(false);
        var service = layer as FacilityService;
        if (service)
        {
            // 1 when this service's runtime data reports enough capacity, otherwise 0; layers that
            // are not services always get 1. runtimeData must contain the service id.
            Shader.SetGlobalFloat(ServiceSufficientID, Module<FacilityServiceModule>.Instance.runtimeData[service.Id].CheckIsSufficient() ? 1 : 0);
        }
        else
            Shader.SetGlobalFloat(ServiceSufficientID, 1);
        feature.SetActive(true);
        Shader.SetGlobalFloat(MapFieldMode, 1);
        UpdateShaderProperties(layer);
        // Walls and titles are set up only on the first Show of a display; later calls only
        // refresh shader state and colours.
        if (!isDisplaying)
        {
            foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict.Values)
            {
                room.ShowMapFieldWall();
                //显示标题
                if (!room.facility?.organization || room.facility.organization.modules == null) continue;
                // A store facility gets a title when any of its slots offers this service. The
                // continue statement stops the same room from also getting a provider title.
                if (room.facility.organization.TryGetModule<SchoolStoreModule>(out var builder))
                {
                    if (builder.slots.Any(s => s.service == service))
                    {
                        var component = ObjectTable.GetUIDataInstanceComponment<FacilityMapFieldEditTitle>("FacilityMapFieldEditTitle", UILayer.SceneUI);
                        component.SetData(new FacilityMapFieldEditTitleData
                        {
                            facility = room.facility,
                            store = builder,
                            service = layer
                        });
                        titleList.Add(component);
                        continue;
                    }
                }

                if (room.facility.organization.TryGetModule<ServiceProviderWidget>(out var widget))
                {
                    if (widget.service == layer.Id)
                    {
                        var component = ObjectTable.GetUIDataInstanceComponment<FacilityMapFieldEditTitle>("FacilityMapFieldEditTitle", UILayer.SceneUI);
                        component.SetData(new FacilityMapFieldEditTitleData
                        {
                            facility = room.facility,
                            service = layer
                        });
                        titleList.Add(component);
                        continue;
                    }
                }
            }

            foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic)
            {
                building.Value.ShowMapFieldWall();
            }
        }

        needUpdateDisplay = false;
        isDisplaying = true;
        // Range layers stop here because the compute shader produces their data.
        if (rayer) return;

        // Each block's colour is derived as follows. A special-state block gets r=1, plus b=1 if
        // its source is furniture consuming this layer's resource, otherwise a = specialState. A
        // block with a source gets b=1, with r=0 for a FacilityService and r=1 for other layers.
        // Any other block is cleared. Example: a covered cell of a service layer becomes
        // (0,0,1,0).
        var length = serviceLayerRuntime.layerData.Array.Length;
        for (int i = 0; i < length; i++)
        {
            ref var block = ref serviceLayerRuntime.layerData.Array[i];
            Color color = default;
            if (block.specialState != default)
            {
                color.r = 1;
                if (block.source is FurnitureInstance furnitureInstance && furnitureInstance.furniture.consumeResourceType == layer.Id)
                    color.b = 1;
                else
                    color.a = (float)block.specialState;
            }
            else if (block.source != null)
            {
                color.b = 1;
                if (service)
                {
                    color.r = 0;
                }
                else
                {
                    color.r = 1;
                }
            }

            // Only changed texels are written, and the single Apply call afterwards uploads them
            // all at once.
            if (block.color != color)
            {
                block.color = color;
                FacilityRangeTexture.SetPixel(block.position.x, block.position.y, block.position.z, color);
            }
        }

        FacilityRangeTexture.Apply();
    }

    private void ClearMapFieldTitle()
    {
        // Every collected title is closed, then the list is emptied for the next display.
        for (int i = titleList.Count - 1; i >= 0; i--)
        {
            titleList[i].Close();
        }

        titleList.Clear();
    }

    private void UpdateShaderProperties(MapFieldLayer layer)
    {
        Shader.SetGlobalFloat(MapFieldPower, layer.mapFieldPower);
        Shader.SetGlobalColor(MapFieldAreaColor, layer.mapFieldAreaColor);
        // The other-source area colour reuses the layer's own area colour.
        Shader.SetGlobalColor(MapFieldAreaColorOtherSource, layer.mapFieldAreaColor);
        Shader.SetGlobalColor(SourceRoomColor, layer.SourceRoomColor);
        if (layer is FacilityService service)
        {
            Shader.SetGlobalColor(CoveredRoomColor, service.CoveredRoomColor);
            Shader.SetGlobalColor(UncoveredRoomColor, service.UncoveredRoomColor);
            Shader.SetGlobalColor(InsufficientColor, service.InsufficientColor);
        }
    }

    public void Hide()
    {
        // Returns when nothing is shown. When locked, the overlay stays even though Hide was
        // called.
        if (!currentDisplayLayer) return;
        if (locked) return;
        if (currentDisplayLayer is FacilityService)
        {
            UI_Main.Instance.serviceCounter.Hide();
        }

        feature.SetActive(false);
        Shader.SetGlobalFloat(MapFieldMode, 0);
        CharacterDrawSubModule.EnableOverWrideColor = false;
        CharacterDrawSubModule.GetOverWrideColor = null;
        foreach (var room in Module<MapModule>.Instance.RoomSubModule.roomDict)
        {
            room.Value.HideMapFieldWall();
        }

        foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic)
        {
            building.Value.HideMapFieldWall();
        }

        UI_Main.Instance.SetFacilityUIRootState(true);
        ClearMapFieldTitle();
        // Clearing both layer and source stops OnUpdate's overlay work until the next Show.
        currentDisplayLayer = null;
        currentDisplaySource_ = null;
        isDisplaying = false;
    }

    void IUpdatable.OnUpdate(float dt)
    {
        // The compute field and furniture resources update every frame, even with no overlay
        // shown, so IsSecure and IsFireProof keep getting fresh data.
        UpdateComputeShader();
        foreach (var r in furnitureResourceRuntimeData.Values)
        {
            r.Update();
        }

        if (!currentDisplayLayer) return;
        // If the source has moved to another layer, or lost its layer, the overlay is closed.
        if (currentDisplaySource_ != null && currentDisplaySource_.layer != currentDisplayLayer)
        {
            Hide();
            return;
        }

        if (needUpdate)
        {
            // While a previous task is still running, needUpdate stays true, so the recompute is
            // retried next frame.
            if (task != null && !task.IsCompleted) return;
            updatingLayer = currentDisplayLayer;
            needUpdate = false;
            // Runs on a thread-pool thread and works only on updatingLayer, which was captured
            // just before.
            task = Task.Run(UpdateLayersActually);
        }

        if (needUpdateDisplay) Show(currentDisplayLayer);
    }

    private void OnNavmeshRebake()
    {
        NeedUpdateLayers();
    }

    public void NeedUpdateLayers()
    {
        // Stale marks are dropped while locked, and nothing recomputes until the next call arrives
        // after unlocking.
        if (locked) return;

        needUpdate = true;
    }

    private void UpdateLayersActually()
    {
        var layer = updatingLayer;
        // Range layers are produced on the GPU and need no CPU recompute.
        if (layer is RangeFieldLayer) return;
        InitLazy();

        tempSourceRooms.Clear();
        // For service layers, the room owning each source is collected. The owner is taken from
        // the furniture itself, or from the furniture owning a store slot's interactive slot.
        foreach (var source in layerSources[layer.Id])
        {
            var furnitureInstance = source as FurnitureInstance;
            furnitureInstance ??= (source as SchoolStoreItemSlot)?.interactiveSlot.OwnerFurniture;

            if (layer is FacilityService)
            {
                if (furnitureInstance?.Owner is Room r)
                {
                    tempSourceRooms.Add(r);
                }
            }
        }

        // The display flag is set only after the runtime update finishes, so the main thread
        // repaints from complete data.
        serviceLayerRuntime.Update(layerSources[layer.Id], layer);
        needUpdateDisplay = true;
    }

    /// <summary>
    /// The group counts are the map size divided by eight and rounded up, with at least two per
    /// axis. A 20x4x20 map dispatches 3x2x3 groups.
    /// </summary>
    private Vector3Int numthreads => new(Mathf.Max((Module<MapModule>.Instance.MapSize.x + 7) / 8, 2), Mathf.Max((Module<MapModule>.Instance.MapSize.y + 7) / 8, 2),
        Mathf.Max((Module<MapModule>.Instance.MapSize.z + 7) / 8, 2));

    private MapFieldModuleConfig config;
    private UnityEngine.Texture3D FacilityRangeTexture;
    private ComputeShader computeShader;
    private RenderTexture sourceTexture;
    private RenderTexture fieldTexture;
    private ComputeBuffer fieldReadbackBuffer;
    private int updateSourceKernel, updateFieldKernel, resetKernel;
    /// <summary>
    /// Thread group sizes are stored per kernel, indexed by the kernel index that FindKernel
    /// returns.
    /// </summary>
    private uint[] groupSizeX, groupSizeY, groupSizeZ;


    /// <summary>
    /// Eight floats per entry, matching the stride of the compute buffer that FillFieldBuffer
    /// creates.
    /// </summary>
    private struct FieldData
    {
        public Vector4 data;
        public Vector4 pos;
    }

    private void InitComputeShader()
    {
        computeShader = config.computeShader;
        updateSourceKernel = computeShader.FindKernel("SetFieldSource");
        updateFieldKernel = computeShader.FindKernel("UpdateField");
        resetKernel = computeShader.FindKernel("ResetAll");
        groupSizeX = new uint[3];
        groupSizeY = new uint[3];
        groupSizeZ = new uint[3];
        computeShader.GetKernelThreadGroupSizes(updateSourceKernel, out groupSizeX[updateSourceKernel],
            out groupSizeY[updateSourceKernel],
            out groupSizeZ[updateSourceKernel]);
        computeShader.GetKernelThreadGroupSizes(updateFieldKernel, out groupSizeX[updateFieldKernel],
            out groupSizeY[updateFieldKernel],
            out groupSizeZ[updateFieldKernel]);
        computeShader.GetKernelThreadGroupSizes(resetKernel, out groupSizeX[resetKernel], out groupSizeY[resetKernel],
            out groupSizeZ[resetKernel]);

        // Eight horizontal neighbour directions (four straight, four diagonal), all with y = 0.
        Vector4[] directions =
        {
            new(0, 0, 1, 0), new(1, 0, 0, 0), new(0, 0, -1, 0), new(-1, 0, 0, 0), new(1, 0, 1, 0), new(1, 0, -1, 0),
            new(-1, 0, -1, 0), new(-1, 0, 1, 0)
        };
        computeShader.SetVectorArray("directionVectors", directions);
        var size = Module<MapModule>.Instance.MapSize;
        // Both render textures are 3D through volumeDepth and allow random writes so the compute
        // kernels can write to them.
        fieldTexture = new RenderTexture(size.x, size.y, 0, RenderTextureFormat.ARGBHalf)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
            dimension = TextureDimension.Tex3D,
            enableRandomWrite = true,
            volumeDepth = size.z
        };
        fieldTexture.Create();
        Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(fieldTexture);
        sourceTexture = new RenderTexture(size.x, size.y, 0, RenderTextureFormat.ARGBHalf)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp,
            dimension = TextureDimension.Tex3D,
            enableRandomWrite = true,
            volumeDepth = size.z
        };
        sourceTexture.Create();
        Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(sourceTexture);

        Shader.SetGlobalTexture("MapFieldSource", sourceTexture);
        Shader.SetGlobalTexture("MapFieldTexture", fieldTexture);
        // Clears both textures after they are created, before any source is written.
        ResetComputeShader();
        // Each axis is rounded up to a multiple of the UpdateField group size, and the results are
        // multiplied. Example: a 20x4x20 map with 8x8x8 groups gives 24*8*24 = 4608 entries of
        // four floats.
        var readbackBufferSize = (int)(Mathf.CeilToInt((float)size.x / groupSizeX[updateFieldKernel]) *
                                       groupSizeX[updateFieldKernel] * (Mathf.CeilToInt((float)size.y / groupSizeY[updateFieldKernel]) *
                                                                        groupSizeY[updateFieldKernel]) * (Mathf.CeilToInt((float)size.z / groupSizeZ[updateFieldKernel]) *
                                           groupSizeZ[updateFieldKernel]));
        fieldReadbackBuffer = new ComputeBuffer(readbackBufferSize, sizeof(float) * 4);
        Shader.SetGlobalBuffer("fieldReadBackBuffer", fieldReadbackBuffer);
        computeShader.SetBuffer(updateFieldKernel, "fieldReadBackBuffer", fieldReadbackBuffer);
    }

    private void DisposeComputeShader()
    {
        fieldReadbackBuffer?.Release();
        fieldReadbackBuffer = null;
        UnityEngine.Object.Destroy(fieldTexture);
        UnityEngine.Object.Destroy(sourceTexture);
    }

    private readonly List<FieldData> SetDataList = new List<FieldData>();
    private int UpdateFloor = 0;
    private int computeUpdateTime = 1;

    private void UpdateComputeShader()
    {
        // Queued source cells are flushed first, then UpdateField runs once, or once per unit of
        // the shown source's range. Example: range 5.7 casts to 5 dispatches.
        computeUpdateTime = 1;
        if (SetDataList.Count > 0)
        {
            DataDispatch();
        }

        if (currentDisplaySource_ != null) computeUpdateTime = (int)currentDisplaySource_.range;
        for (int i = 0; i < computeUpdateTime; i++)
        {
            computeShader.Dispatch(updateFieldKernel, numthreads.x, numthreads.y, numthreads.z);
        }

        UpdateFloor++;
        if (UpdateFloor >= Module<MapModule>.Instance.MapSize.y)
        {
            UpdateFloor = 0;
        }

        // A readback is requested about every 59 frames, so query results can lag by that much.
        if (Time.frameCount % 59 == 0)
        {
            ReadBackData();
        }
    }

    public void ResetComputeShader()
    {
        computeShader.Dispatch(resetKernel, numthreads.x, numthreads.y, numthreads.z);
    }

    private readonly Dictionary<Vector3Int, I_MapFieldSource> fieldRangeSourceDict = new();

    /// <summary>
    /// Each cell keeps one source. A TempMapFieldSource there is replaced by a permanent source;
    /// any other second add is ignored. A removal applies only when the given source is the one
    /// stored for that cell.
    /// </summary>
    public void SetRangeFieldSource(Vector3Int pos, I_MapFieldSource source, bool add)
    {
        if (source?.layer is not RangeFieldLayer rayer) return;
        if (add)
        {
            if (!fieldRangeSourceDict.TryAdd(pos, source))
            {
                // 如果现在不是临时的，不允许
                if (fieldRangeSourceDict[pos] is TempMapFieldSource && source is not TempMapFieldSource)
                {
                    fieldRangeSourceDict[pos] = source;
                }
                else
                {
                    return;
                }
            }
        }
        else
        {
            if (fieldRangeSourceDict.GetValueOrDefault(pos) != source) return;
            fieldRangeSourceDict.Remove(pos);
        }

        // The range is stored in the channel of the layer index (0 to x, 1 to y, 2 to z), and w
        // holds the index; a removal sends w = -1. Example: index 1 with range 3 gives (0,3,0,1).
        var value = new Vector4();
        if (add)
        {
            switch (rayer.index)
            {
                case 0:
                    value.x = source.range;
                    break;
                case 1:
                    value.y = source.range;
                    break;
                case 2:
                    value.z = source.range;
                    break;
                default:
                    return;
            }

            value.w = rayer.index;
        }
        else
        {
            value.w = -1;
        }

        var finished = false;
        // An entry already queued for the same cell is overwritten with the new value.
        for (int i = 0; i < SetDataList.Count; i++)
        {
            var item = SetDataList[i];
            var point = new Vector3Int(Mathf.RoundToInt(item.pos.x), Mathf.RoundToInt(item.pos.y), Mathf.RoundToInt(item.pos.z));
            if (point == pos)
            {
                item.data = value;
                SetDataList[i] = item;
            }
        }

        if (!finished)
        {
            SetDataList.Add(new FieldData
            {
                pos = (Vector3)pos,
                data = value
            });
        }
    }

    private void DataDispatch()
    {
        // The list is padded to a whole number of thread groups, dispatched along x only, and then
        // cleared for the next frame.
        var v = FillFieldBuffer(SetDataList);

        computeShader.Dispatch(updateSourceKernel, v.x, v.y, v.z);
        SetDataList.Clear();
    }

    private ComputeBuffer buffer;

    private Vector3Int FillFieldBuffer(List<FieldData> data)
    {
        // Rounded up to a multiple of the kernel's x group size. Example: 5 entries with a group
        // size of 64 gives 64.
        var count = (int)(Mathf.CeilToInt((float)data.Count / groupSizeX[updateSourceKernel]) * groupSizeX[updateSourceKernel]);
        // The buffer only grows. A larger one replaces it when needed and is bound to the kernel
        // again.
        if (buffer != null && buffer.count < count)
        {
            buffer.Release();
            buffer = null;
        }

        if (buffer == null)
        {
            buffer = new ComputeBuffer(count, sizeof(float) * 8);
            computeShader.SetBuffer(updateSourceKernel, "fieldBuffer", buffer);
        }

        // Padding entries are default FieldData, so every thread has an entry to read.
        while (data.Count < count)
        {
            data.Add(default);
        }

        buffer.SetData(data);
        // count is a multiple of the group size, so this division is exact.
        return new Vector3Int((int)(count / groupSizeX[updateSourceKernel]), 1, 1);
    }

    private static NativeArray<Vector4> readbackNativeData;
    private AsyncGPUReadbackRequest readbackRequest;

    public void ReadBackData()
    {
        // Only one readback is in flight at a time; a request still running skips this call.
        if (!readbackRequest.done) return;
        var length = fieldReadbackBuffer.count;
        // The native array is reallocated whenever the readback buffer's length differs from it.
        if (readbackNativeData.IsCreated && readbackNativeData.Length != length)
        {
            readbackNativeData.Dispose();
        }

        if (!readbackNativeData.IsCreated)
        {
            readbackNativeData = new NativeArray<Vector4>(length, Allocator.Persistent);
        }

        readbackRequest = AsyncGPUReadback.RequestIntoNativeArray(ref readbackNativeData, fieldReadbackBuffer);
    }

    /// <summary>
    /// Returns false before the first readback array exists, for points outside the map, or for an
    /// index past the array. The index from MapData.GetIndex must match the cell layout the compute
    /// shader writes.
    /// </summary>
    public bool TryGetField(Vector3Int pos, out Vector4 value)
    {
        value = default;
        if (!readbackNativeData.IsCreated) return false;
        if (!Module<MapModule>.Instance.CheckPointInMap(pos)) return false;
        var index = Module<MapModule>.Instance.MapData.GetIndex(pos);
        if (index >= readbackNativeData.Length)
        {
            return false;
        }

        try
        {
            value = readbackNativeData[index];
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Security coverage is read from the z channel and fireproofing from y; a cell counts only
    /// when its value is above zero.
    /// </summary>
    public bool IsSecure(Vector3Int pos)
    {
        if (!TryGetField(pos, out var v)) return false;
        return v.z > 0;
    }

    public bool IsFireProof(Vector3Int pos)
    {
        if (!TryGetField(pos, out var v)) return false;
        return v.y > 0;
    }
}

/// <summary>
/// A single-cell source that SetRangeFieldSource lets a permanent source replace.
/// </summary>
public class TempMapFieldSource : I_MapFieldSource
{
    public Vector3Int pos;
    public MapFieldLayer layer { get; set; }
    public float range { get; set; }

    public IEnumerable<Vector3Int> GetInitialGrids()
    {
        yield return pos;
    }
}


public abstract class MapFieldRuntimeData
{
    public int capacity;
    protected int usage;
    public ServiceReminder reminder;
    public abstract MapFieldLayer Layer { get; }

    /// <summary>
    /// Exposes the protected usage count as read-only.
    /// </summary>
    public int Population
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => usage;
    }

    public abstract void HighlightBuildingPanel();
}

/// <summary>
/// Binds the runtime data to a concrete layer type while still exposing it through the base Layer
/// property.
/// </summary>
public abstract class MapFieldRuntimeData<T> : MapFieldRuntimeData where T : MapFieldLayer
{
    public readonly T layer;

    public override MapFieldLayer Layer => layer;

    protected MapFieldRuntimeData(T layer)
    {
        this.layer = layer;
    }
}
