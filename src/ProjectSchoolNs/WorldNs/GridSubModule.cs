/*
 * Builds and shows a flat line-mesh grid over the map, masked per cell by a texture. OnLoad
 * instantiates the render prefab, takes a mesh filter and renderer from its root and from its
 * first child, and applies the config colors through property blocks. OnStart then parents the
 * instance under the map root. Once the map size is known, OnInitMapSize calls BuildGrid.
 * BuildGrid makes a mask texture and two line meshes, registers them with the dynamic asset
 * provider, and binds the texture as _GridMask on both renderers. RefreshGridTexture rewrites the
 * mask per cell, and OnUnload destroys the instance and returns the provider.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.DynamicAssetNs;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    ///   网格子模块(Grid Sub Module)，提供网格渲染功能
    /// </summary>
    public class GridSubModule : MapSubModule
    {
        private MeshFilter               gridFilter;
        private MeshFilter               subGridFilter;
        private MeshRenderer             gridRender;
        private MeshRenderer             subGridRender;
        /// <summary>
        /// Taken from DynamicAssetManager in OnLoad. BuildGrid registers every texture and mesh it
        /// creates here, and OnUnload hands the provider back.
        /// </summary>
        private IDynamicAssetProvider    dynamicAssetProvider;
        private Color                    gridColor;
        private Color                    subGridColor;
        private float                    frameWidth;
        private Mesh                     Normalmesh;
        private Mesh                     Buildingmesh;
        /// <summary>
        /// Scratch lists for vertices, UVs and line indices. Each mesh generator replaces them with
        /// new lists before filling, so nothing carries over between the two meshes.
        /// </summary>
        private List<Vector3>            vex;
        private List<Vector2>            UV;
        private List<int>                indicle;
        /// <summary>
        /// Holds one pixel per map cell, with width equal to map x and height equal to map z. Both
        /// renderers read it as _GridMask.
        /// </summary>
        private Texture2D                gridTexture;
        private GameObject               renderInstance;
        private bool                     showGrid;
        /// <summary>
        /// Each renderer has its own block, so each keeps its own color while both share the mask
        /// texture.
        /// </summary>
        private MaterialPropertyBlock    gridMpb;
        private MaterialPropertyBlock    subGridMpb;
        /// <summary>
        /// The property IDs are resolved once per type, so the setters don't look up strings on
        /// every write.
        /// </summary>
        private static readonly int      GridMask           = Shader.PropertyToID("_GridMask");
        private static readonly int      ColorPropertyIndex = Shader.PropertyToID("_Color");
        /// <summary>
        ///   普通格子颜色, APlha值表示饱和度
        /// </summary>
        public Color GridColor
        {
            get => gridColor;
            set
            {
                gridColor = value;
                // Whichever runs first, this setter or OnLoad, creates the block. gridRender must
                // already be assigned, and that only happens in OnLoad, so the setter works only
                // from OnLoad's color assignment onward.
                gridMpb   ??= new MaterialPropertyBlock();
                gridMpb.SetColor(ColorPropertyIndex, value);
                gridRender.SetPropertyBlock(gridMpb);
            }
        }

        /// <summary>
        ///   房间格子颜色, APlha值表示饱和度
        /// </summary>
        public Color SubGridColor
        {
            get => subGridColor;
            set
            {
                subGridColor = value;
                subGridMpb   ??= new MaterialPropertyBlock();
                subGridMpb.SetColor(ColorPropertyIndex, value);
                subGridRender.SetPropertyBlock(subGridMpb);
            }
        }

        /// <summary>
        ///   网格渲染实例的Transform
        /// </summary>
        public Transform GridTransform => renderInstance ? renderInstance.transform : null;

        /// <summary>
        ///  获取或设置网格显示状态
        /// </summary>
        public bool ShowGrid
        {
            get => showGrid;
            set
            {
                showGrid                         = value;
                // This goes through GridTransform, which is null once OnUnload has destroyed the
                // instance. Toggling therefore only works between OnLoad and OnUnload.
                GridTransform.gameObject.SetActive(showGrid);
            }
        }

        #region 内部实现

        // 加载回调
        protected override void OnLoad()
        {
            base.OnLoad();
            
            dynamicAssetProvider = Singleton<DynamicAssetManager>.Instance.TakeDynamicAssetProvider();

            // 初始化参数
            var gridSubModuleConfig = Owner.GetConfig<GridSubModuleConfig>();
            // The prefab needs a MeshFilter and a MeshRenderer on its root and on its first child.
            // GenSubGridMeshMesh fills the root's mesh and GenGridMesh fills the child's.
            renderInstance = Object.Instantiate(gridSubModuleConfig.RenderPrefab);
            gridFilter     = renderInstance.GetComponent<MeshFilter>();
            gridRender     = renderInstance.GetComponent<MeshRenderer>();
            var child = renderInstance.transform.GetChild(0);
            subGridFilter = child.GetComponent<MeshFilter>();
            subGridRender = child.GetComponent<MeshRenderer>();

            // The blocks are allocated before the color assignments below, so both setters write
            // into the same blocks that BuildGrid later gives the mask texture.
            gridMpb    ??= new MaterialPropertyBlock();
            subGridMpb ??= new MaterialPropertyBlock();

            frameWidth    = gridSubModuleConfig.FrameWidth;
            GridColor     = gridSubModuleConfig.GridColor;
            SubGridColor  = gridSubModuleConfig.SubGridColor;
            // The grid starts hidden. ShowGrid needs renderInstance to exist, which the
            // Instantiate above provides.
            ShowGrid      = false;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // The local transform is reset after parenting, so mesh coordinates (one unit per
            // cell) line up with the map root's space.
            renderInstance.transform.SetParent(Owner.MapRootTrans);
            renderInstance.transform.localPosition=Vector3.zero;
            renderInstance.transform.localRotation=quaternion.identity;
            renderInstance.transform.localScale=Vector3.one;
        }

        // 释放回调
        protected override void OnUnload()
        {
            base.OnUnload();
            // 释放资源
            if (renderInstance != null)
            {
                // DestroyImmediate also takes the child renderer and filter with it. The meshes
                // and texture are not destroyed here; they were registered with the provider that
                // is recycled next.
                Object.DestroyImmediate(renderInstance);
                renderInstance = null;
            }
            
            Singleton<DynamicAssetManager>.Instance.RecycleDynamicAssetProvider(ref dynamicAssetProvider);
        }
        
        /// <summary>
        ///   建造网格实例
        /// </summary>
        /// <param name="mapSize">地图Size</param>
        public void BuildGrid(Vector3Int mapSize)
        {
            // Each call creates and registers a new texture and two new meshes; earlier ones are
            // not reused. A 20 by 30 map gives a 20 by 30 texture.
            gridTexture = new Texture2D(mapSize.x, mapSize.z);
            Normalmesh   = new Mesh();
            Buildingmesh = new Mesh();
            dynamicAssetProvider.Register(gridTexture);
            dynamicAssetProvider.Register(Normalmesh);
            dynamicAssetProvider.Register(Buildingmesh);
            vex    = new List<Vector3>();
            indicle = new List<int>();

            // 建造由横纵线构成的网格
            GenGridMesh(mapSize);
            // 建造由点阵星空网格
            GenSubGridMeshMesh(mapSize);

            // Both meshes sample the same mask, so one RefreshGridTexture call updates both.
            gridMpb.SetTexture(GridMask, gridTexture);
            subGridMpb.SetTexture(GridMask, gridTexture);
            gridRender.SetPropertyBlock(gridMpb);
            subGridRender.SetPropertyBlock(subGridMpb);
            // Assigning each color to itself reruns its setter. The color is written again and the
            // block, which now also holds the mask, is pushed to the renderer.
            GridColor    = GridColor;
            SubGridColor = SubGridColor;
        }

        /// <summary>
        ///   刷新网格纹理(GridTexture)状态
        /// </summary>
        public void RefreshGridTexture(bool[,] layout, Color GridColor, Color SubGridColor)
        {
            // layout is indexed [x, z] and must be at least texture width by height, or the
            // indexing throws.
            for (int i = 0; i < gridTexture.width; i++)
            {
                for (int j = 0; j < gridTexture.height; j++)
                {
                    // true writes opaque white into the mask and false writes fully transparent
                    // black.
                    gridTexture.SetPixel(i, j, layout[i, j] ? Color.white : Color.clear);
                }
            }

            // SetPixel changes only the CPU copy; Apply uploads it so the renderers see the new
            // mask.
            gridTexture.Apply();
            // The parameters shadow the properties, so this. is needed to reach the setters that
            // update the property blocks.
            this.SubGridColor = SubGridColor;
            this.GridColor    = GridColor;
        }


        /// <summary>
        ///   建造由横纵线构成的网格
        /// </summary>
        /// <param name="mapSize">地图Size</param>
        private void GenGridMesh(Vector3Int mapSize)
        {
            vex     = new List<Vector3>();
            UV      = new List<Vector2>();
            indicle = new List<int>();
            // Adds one line per x from 0 to mapSize.x inclusive, each running along z across the
            // full depth. A 4-wide map gives 5 lines at x = 0..4. Each pair of consecutive indices
            // forms one segment under MeshTopology.Lines.
            for (int i = 0; i < mapSize.x + 1; i++)
            {
                vex.Add(new Vector3(i, 0, 0));
                // U runs from 0 to 1 across the map width. V is 0 at one end of the line and 1 at
                // the other.
                UV.Add(new Vector2(((float)i / mapSize.x), 0));
                indicle.Add(vex.Count - 1);
                vex.Add(new Vector3(i, 0, mapSize.z));
                UV.Add(new Vector2(((float)i / mapSize.x), 1));
                indicle.Add(vex.Count - 1);
            }

            // The same is done for lines of constant z spanning the full width, with V carrying
            // the z fraction.
            for (int i = 0; i < mapSize.z + 1; i++)
            {
                vex.Add(new Vector3(0, 0, i));
                UV.Add(new Vector2(0, (float)i / mapSize.z));
                indicle.Add(vex.Count - 1);
                vex.Add(new Vector3(mapSize.x, 0, i));
                UV.Add(new Vector2(1, (float)i / mapSize.z));
                indicle.Add(vex.Count - 1);
            }

            // These eight vertices, with each corner appearing twice, form four segments. Together
            // they outline a rectangle that sits frameWidth outside the map on every side, and all
            // their UVs are zero.
            vex.Add(new Vector3(-frameWidth, 0, -frameWidth));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, -frameWidth));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, -frameWidth));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, frameWidth + mapSize.z));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, frameWidth + mapSize.z));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, frameWidth + mapSize.z));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, frameWidth + mapSize.z));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, -frameWidth));
            UV.Add(new Vector2(0, 0));
            indicle.Add(vex.Count - 1);

            // Shifting by -0.5 centres cell (x, z) on integer coordinates, so on the 4-wide map
            // the lines sit at -0.5..3.5. The 0.01 lift raises them just above y = 0.
            for (int i = 0; i < vex.Count; i++)
            {
                vex[i] += new Vector3(-0.5f, 0.01f, -0.5f);
                UV[i]  += new Vector2((1 / mapSize.x) * (-0.5f), (1 / mapSize.z) * (-0.5f));
            }

            // The mesh uses one submesh in Lines topology. SetIndices comes after SetVertices
            // because the indices must refer to vertices that already exist.
            Normalmesh.subMeshCount = 1;
            Normalmesh.SetVertices(vex);
            Normalmesh.SetIndices(indicle.ToArray(),MeshTopology.Lines,0);
            Normalmesh.uv           = UV.ToArray();
            // This line mesh, which has a line at every cell boundary, goes to the child's filter.
            subGridFilter.sharedMesh = Normalmesh;
        }

        /// <summary>
        ///   建造由点阵星空网格
        /// </summary>
        /// <param name="mapSize">地图Size</param>
        private void GenSubGridMeshMesh(Vector3Int mapSize)
        {
            vex     = new List<Vector3>();
            UV      = new List<Vector2>();
            indicle = new List<int>();
            // Lines appear only every second unit: x = 2i + 1 for i below mapSize.x / 2 (integer
            // division), running from z = 1 to z = mapSize.z - 1. A 6 by 6 map gets lines at x =
            // 1, 3 and 5, each from z = 1 to z = 5.
            for (int i = 0; i < (mapSize.x / 2); i++)
            {
                vex.Add(new Vector3(i * 2, 0, 0) + new Vector3(1, 0, 1));
                indicle.Add(vex.Count - 1);
                vex.Add(new Vector3(i * 2, 0, mapSize.z - 2) + new Vector3(1, 0, 1));
                indicle.Add(vex.Count - 1);
            }

            // Lines of constant z use the same spacing and run from x = 1 to x = mapSize.x - 1.
            for (int i = 0; i < (mapSize.z / 2); i++)
            {
                vex.Add(new Vector3(0, 0, i * 2) + new Vector3(1, 0, 1));
                indicle.Add(vex.Count - 1);
                vex.Add(new Vector3(mapSize.x - 2, 0, i * 2) + new Vector3(1, 0, 1));
                indicle.Add(vex.Count - 1);
            }

            // This is the same frame outline as in GenGridMesh.
            vex.Add(new Vector3(-frameWidth, 0, -frameWidth));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, -frameWidth));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, -frameWidth));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, frameWidth + mapSize.z));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(frameWidth + mapSize.x, 0, frameWidth + mapSize.z));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, frameWidth + mapSize.z));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, frameWidth + mapSize.z));
            indicle.Add(vex.Count - 1);
            vex.Add(new Vector3(-frameWidth, 0, -frameWidth));
            indicle.Add(vex.Count - 1);

            // After the same half-cell shift and lift, each UV is the pre-shift position divided
            // by the map size. For example, x = 5 on a 6-wide map gets U = 5/6, and frame vertices
            // get UVs outside 0..1.
            for (int i = 0; i < vex.Count; i++)
            {
                vex[i] += new Vector3(-0.5f, 0.01f, -0.5f);
                UV.Add(new Vector2((vex[i].x + 0.5f) / mapSize.x, (vex[i].z + 0.5f) / mapSize.z));
            }

            Buildingmesh.subMeshCount = 1;
            Buildingmesh.SetVertices(vex);
            Buildingmesh.SetIndices(indicle.ToArray(),MeshTopology.Lines,0);
            Buildingmesh.uv        = UV.ToArray();
            // This sparser mesh goes to the root's filter, the reverse of GenGridMesh's
            // assignment.
            gridFilter.sharedMesh = Buildingmesh;
        }

        /// <summary>
        /// Runs when the map size is set. The texture and meshes exist only from here on, so
        /// RefreshGridTexture called earlier has no texture to write.
        /// </summary>
        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);
            BuildGrid(mapSize);
        }

        #endregion
    }


    /// <summary>
    ///   网格子模块(Grid Sub Module)数据表
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/GridSubModuleConfig", fileName = "GridSubModuleConfig")]
    public class GridSubModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        ///   渲染预制件对象
        /// </summary>
        public GameObject RenderPrefab;

        /// <summary>
        ///   网格边沿宽度
        /// </summary>
        public float FrameWidth;

        /// <summary>
        ///   网格颜色
        /// </summary>
        public Color GridColor;

        /// <summary>
        ///   格点颜色
        /// </summary>
        public Color SubGridColor;
    }
}
