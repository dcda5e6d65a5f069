/*
 * Builds two 3D render textures from the map size and exposes both to all shaders as global
 * textures: one holds per-block state, and the other holds light intensity at twice the resolution
 * in x and z. Block changes reported by MapModule are queued by position. On the next update they
 * are packed into a compute buffer and written into the state texture by the first kernel. Every
 * update also runs the second kernel over the lighting grid, refreshes ambient colours and global
 * lighting parameters such as sunlight, and moves the floor to update up one layer, wrapping at
 * the map height. Inlt runs when MapModule raises OnMapCreate and must come before any update,
 * because it creates the textures, looks up the kernels and reads their thread-group sizes.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;


namespace ProjectSchoolNs.LightingNs
{
    public class MapLightingModule : Module<MapLightingModule>, IUpdatable
    {
        public RenderTexture MapStateLayout;
        public RenderTexture LightingIntensityMap;

        private NativeArray<Vector4> readBackDataAsync;


        #region 更新强度相关的参数

        [Range(0, 1)] public float decayRate; //衰减率

        /// <summary>
        /// Not read from the config; it keeps whatever value it was given and is pushed to shaders
        /// as GorundIntensity on every update.
        /// </summary>
        [HideInInspector] public float groundIntensity; //地面光强度 用于让物体落点处的传播光强大于0

        [HideInInspector] public float insideDarkIntensity;

        public Vector2 VoxelLightRange;


        #region 颜色参数

        //天空颜色
        public Color DaySky;

        //内部环境光的颜色
        public Color DayEquator;

        //室内天花板颜色
        public Color DayGround;


        #endregion

        #endregion

        /// <summary>
        /// Assigned from the config on load; Inlt looks up both kernels on it, so it must be set
        /// before the map is created.
        /// </summary>
        public ComputeShader shader;

        //0 SetDataKernel 1 UpdateKernel
        private int[] Kernel;

        // 0 SetData 1 UpdateKernel
        public ComputeBuffer buffer;
        //用于对齐buff
        uint[] groupSizeX;
        /// <summary>
        /// Together with groupSizeX, these hold the thread-group sizes per kernel index, filled in
        /// Inlt; FillDataBuffer pads the data count to a multiple of the x size of entry 0.
        /// </summary>
        uint[] groupSizeY;
        uint[] groupSizeZ;

        public bool pause;

        [Serializable]
        struct BuildingData
        {
            public int data; //方块状态
            public uint light; //光照衰减强度 f(I)  值越大衰减越快
            public uint transparency; //透光率  f(T) 取值 0-1 值越大越透明
            public Vector4 pos;
        }

        /// <summary>
        /// Layout uploaded to the compute buffer: two Vector4s, eight floats per element, which
        /// matches the stride given when the buffer is created; the integer fields of BuildingData
        /// become floats in dataGroup.
        /// </summary>
        struct CSBuildingData
        {
            public Vector4 dataGroup; //方块数据.x 方块状态.y 光照衰减强度 f(I)  值越大衰减越快.z 透光率  f(T) 取值 0-1 值越大越透明
            public Vector4 pos;
        }

        /// <summary>
        /// Pending block changes keyed by block position: several changes to one block before the
        /// next update collapse into the last one, and the whole set is cleared after each upload.
        /// </summary>
        private readonly Dictionary<Vector3Int, BuildingData> SetDataList =
            new Dictionary<Vector3Int, BuildingData>();
        private MapLightingModuleConfig config;

        protected override void OnLoad()
        {
            base.OnLoad();
            //加载地图
            Module<MapModule>.Instance.OnMapCreate += Inlt;
            // Config values overwrite anything set in the inspector; the map-creation hook is
            // registered first so Inlt runs whenever MapModule builds a map.
            config = GetConfig<MapLightingModuleConfig>();
            decayRate = config.decayRate;
            insideDarkIntensity = config.insideDarkIntensity;
            VoxelLightRange = config.VoxelLightRange;
            shader = config.shader;
        }

        protected override void OnUnload()
        {
            Module<MapModule>.Instance.OnMapCreate -= Inlt;
            // The global binding is cleared before the texture is destroyed below, so it does not
            // point at a destroyed texture.
            Shader.SetGlobalTexture("LightingIntensityMap", null);
            buffer?.Release();
            buffer = null;

            if (readBackDataAsync.IsCreated)
            {
                readBackDataAsync.Dispose();
            }

            if (MapStateLayout)
            {
                UnityEngine.Object.DestroyImmediate(MapStateLayout, true);
            }

            if (LightingIntensityMap)
            {
                UnityEngine.Object.DestroyImmediate(LightingIntensityMap, true);
            }

            base.OnUnload();
        }

        ~MapLightingModule()
        {
            if (readBackDataAsync.IsCreated)
            {
                readBackDataAsync.Dispose();
            }
        }

        /// <summary>
        /// Thread-group counts for the diffusion kernel: x and z use the doubled sizes of
        /// LightingIntensityMap, and each count is divided by 8 and clamped to at least 2; a
        /// 20×10×30 map gives (5, 2, 7).
        /// </summary>
        private Vector3Int numthreads
        {
            get { return new Vector3Int(Mathf.Max(Module<MapModule>.Instance.MapSize.x * 2 / 8, 2), Mathf.Max(Module<MapModule>.Instance.MapSize.y / 8, 2), Mathf.Max(Module<MapModule>.Instance.MapSize.z * 2 / 8, 2)); }
        }


        /// <summary>
        /// 初始化地图
        /// </summary>
        private void Inlt(Vector3Int mapSize)
        {
            //监听
            Module<MapModule>.Instance.OnStructureStateChanged += AddSetDataList;
          
            // Building for a new map first destroys textures left from a previous one.
            if (MapStateLayout)
            {
                UnityEngine.Object.DestroyImmediate(MapStateLayout, true);
            }

            if (LightingIntensityMap)
            {
                UnityEngine.Object.DestroyImmediate(LightingIntensityMap, true);
            }

            // One texel per block, point-filtered so neighbouring block states are never blended
            // when sampled.
            MapStateLayout = new RenderTexture(Module<MapModule>.Instance.MapSize.x,
                Module<MapModule>.Instance.MapSize.y,
                0, RenderTextureFormat.ARGBFloat) //使用ToRGBA8Unorm会导致地图光照闪烁，不知道为什么
            {
                name = "MapStateLayout",
                enableRandomWrite = true,
                dimension = UnityEngine.Rendering.TextureDimension.Tex3D,
                volumeDepth = Module<MapModule>.Instance.MapSize.z,
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
            };

            MapStateLayout.Create();
            Shader.SetGlobalTexture("MapStateLayout", MapStateLayout);

            // **一些必要数据的初始化
            LightingIntensityMap = new RenderTexture(Module<MapModule>.Instance.MapSize.x * 2,
                Module<MapModule>.Instance.MapSize.y, 0, RenderTextureFormat.ARGBFloat)
            {
                name = "LightingIntensityMap",
                enableRandomWrite = true,
                dimension = UnityEngine.Rendering.TextureDimension.Tex3D,
                volumeDepth = Module<MapModule>.Instance.MapSize.z * 2,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            // Twice the map resolution in x and z but not y, bilinear-filtered so sampled light
            // varies smoothly between texels.
            LightingIntensityMap.Create();
            Shader.SetGlobalTexture("LightingIntensityMap", LightingIntensityMap);

            //光照情况
            Kernel = new int[2];
            // Kernel indices are stored by position, 0 for writing block data and 1 for diffusion;
            // DataDispatch and Update rely on this order.
            Kernel[0] = shader.FindKernel("SetBuildingData");
            Kernel[1] = shader.FindKernel("LightDiffusion");
            groupSizeX = new uint[2];
            groupSizeY = new uint[2];
            groupSizeZ = new uint[2];
      
            shader.GetKernelThreadGroupSizes(0, out groupSizeX[0], out groupSizeY[0], out groupSizeZ[0]);
            shader.GetKernelThreadGroupSizes(1, out groupSizeX[1], out groupSizeY[1], out groupSizeZ[1]);
            shader.SetTexture(Kernel[0], "MapStateLayout", MapStateLayout);
            shader.SetTexture(Kernel[0], "LightingIntensityMap", LightingIntensityMap);
            
        }

        /// <summary>
        /// Turns a changed block into a queued entry; the Vector3 conversion makes the stored pos a
        /// Vector4 with w set to 0.
        /// </summary>
        public void AddSetDataList(Block data)
        {
            var tempData = new BuildingData()
            {
                pos = (Vector3)data.pos,
                data = data.State,
                light = data.lightIntensityCompressed,
                transparency = data.transparencyCompressed,
            };
   
            SetDataList[data.pos] = tempData;
        }
     
        private void Update()
        {
            //应用颜色参数
            RenderSettings.ambientSkyColor = DaySky;
            RenderSettings.ambientEquatorColor = DayEquator;
            RenderSettings.ambientGroundColor = DayGround;
            RenderSettings.subtractiveShadowColor = Color.red;
            shader.Dispatch(Kernel[1], numthreads.x, numthreads.y, numthreads.z);
            shader.SetFloat(decayRateNameId, decayRate);
            // isDay is 0 while TimeModule reports rest time and 1 otherwise.
            shader.SetFloat(isDayPropertyId, Module<TimeModule>.Instance.IsRest ? 0 : 1);
            var sun = Module<EnvironmentModule>.Instance.sun;
            // Sunlight scales with how directly the sun points down: straight down gives 1, while
            // a horizontal or upward sun gives 0 and so a black sunlight vector.
            var angleFactor = Mathf.Max(0, Vector3.Dot(Vector3.down, sun.transform.forward));
            Shader.SetGlobalVector(sunlightPropertyId, sun.color * sun.intensity * angleFactor);
            Shader.SetGlobalVector(VoxelLightRangePropertyId, VoxelLightRange);
            Shader.SetGlobalFloat(InsideDarkIntensityPropertyId, insideDarkIntensity);
            Shader.SetGlobalFloat(UpdateYProperty, UpdateFloor);
            Shader.SetGlobalFloat(GorundIntensityPropertyId, groundIntensity);
            Shader.SetGlobalFloat(interiorSunlightFactorId, config.interiorSunlightFactor);
            // Block data is uploaded only when changes are pending, so FillDataBuffer always gets
            // at least one entry from here.
            if (SetDataList.Count > 0)
            {
                DataDispatch();
            }

            // The floor sent as UpdateY is advanced after use and wraps at the map height; with a
            // height of 10 the sent values run 0 to 9 and then 0 again.
            UpdateFloor++;

            if (UpdateFloor >= Module<MapModule>.Instance.MapSize.y)
            {
                UpdateFloor = 0;
            }
        }

        /// <summary>
        /// Uploads all pending changes in one dispatch and empties the queue, so each change is
        /// written once.
        /// </summary>
        public void DataDispatch()
        {
            var numThreadsGroup = FillDataBuffer(0, SetDataList);
            shader.SetBuffer(Kernel[0], dataBufferNameId, buffer);
            shader.Dispatch(Kernel[0], numThreadsGroup.x, numThreadsGroup.y, numThreadsGroup.z);
            SetDataList.Clear();
        }

        /// <summary>
        /// Pads the element count up to a multiple of the kernel's x group size: 10 entries with a
        /// group size of 64 give a 64-element buffer and one group. The buffer and staging array
        /// are reused while that length stays the same and rebuilt when it changes.
        /// </summary>
        private Vector3Int FillDataBuffer(int kernalIndex, Dictionary<Vector3Int, BuildingData> dict)
        {
            //对齐至对应线程数
            var expectLen = (int)(Mathf.CeilToInt((float)dict.Count / groupSizeX[kernalIndex]) * groupSizeX[kernalIndex]);
            if (buffer != null && buffer.count != expectLen)
            {
                buffer.Release();
                buffer = null;
            }

            if (buffer == null)
            {
                buffer = new ComputeBuffer(expectLen, sizeof(float) * 8);
            }

            // A freshly built staging array starts with every position at -1.
            if (buffDataArr == null || buffDataArr.Length != buffer.count)
            {
                buffDataArr = new CSBuildingData[buffer.count];

                for (int i = 0; i < buffDataArr.Length; i++)
                {
                    buffDataArr[i].pos = Vector4.one * -1;
                }
            }

            int index = 0;

            // Entries fill the array from index 0 in dictionary order; slots past the entry count
            // are handled by the fill below.
            foreach (var (pos, data) in dict)
            {
                ref var csBuildingData = ref buffDataArr[index++];
                csBuildingData.pos = data.pos;
                csBuildingData.dataGroup = new Vector4(data.data, data.light, data.transparency, 0);
            }

            //后续的数据全填充为第一个元素的数据
            if (buffDataArr.Length > dict.Count)
            {
                // Padding slots repeat element 0, so the extra threads rewrite the first block
                // with identical data instead of using leftover entries.
                Array.Fill(buffDataArr, buffDataArr[0], dict.Count, buffDataArr.Length - dict.Count);
            }

            //两者排列的方式相同
            buffer.SetData(buffDataArr);

            // The dispatch is one-dimensional: expectLen divided by the x group size.
            return new Vector3Int((int)(expectLen / groupSizeX[kernalIndex]), 1, 1);
        }


        #region 更新方法

        /// <summary>
        /// Names built with nameof follow the field names, so renaming VoxelLightRange,
        /// insideDarkIntensity or decayRate changes the shader property that receives them.
        /// </summary>
        private static readonly int VoxelLightRangePropertyId = Shader.PropertyToID(nameof(VoxelLightRange));
        private static readonly int InsideDarkIntensityPropertyId = Shader.PropertyToID(nameof(insideDarkIntensity));
        private static readonly int UpdateYProperty = Shader.PropertyToID("UpdateY");
        private static readonly int GorundIntensityPropertyId = Shader.PropertyToID("GorundIntensity");
        private static readonly int sunlightPropertyId = Shader.PropertyToID("sunlight");

        private static readonly int isDayPropertyId = Shader.PropertyToID("isDay");

        /// <summary>
        /// dt is not used; each call performs one full update step and advances the floor by one.
        /// </summary>
        public void OnUpdate(float dt)
        {
            Update();
        }


        #endregion

        #region 结构体兼容

        private CSBuildingData[] buffDataArr;
        private static readonly int dataBufferNameId = Shader.PropertyToID("dataBuffer");
        private static readonly int decayRateNameId = Shader.PropertyToID(nameof(decayRate));
        /// <summary>
        /// Floor index sent to shaders as UpdateY and cycled by Update.
        /// </summary>
        private int UpdateFloor;
        private static readonly int interiorSunlightFactorId = Shader.PropertyToID("interiorSunlightFactor");

        #endregion
    }
}
