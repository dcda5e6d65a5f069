/*
 * Draws a batch of furniture instances with GPU instancing, without spawning GameObjects. AddData
 * replaces the whole batch. It makes one draw config for each mesh, from the item's prefab and
 * from its build GUI, and fills a pooled matrix list per config with one world matrix per
 * instance. Update redraws every config each frame until ClearData empties the batch. Each
 * material is a copy bound to one shared ComputeBuffer with one Vector4 per instance. ClearData
 * destroys those copies and returns configs and lists to their pools.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using JetBrains.Annotations;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Rendering;

public class BatchFurnitureDrawer : SingletonMonoBehaviour<BatchFurnitureDrawer>
{
    private readonly List<FurnitureDrawConfig> furnitureDrawConfigs = new List<FurnitureDrawConfig>();
    /// <summary>
    /// Holds one matrix list per config, taken from CollectionPool and returned to it in ClearData.
    /// </summary>
    private readonly Dictionary<FurnitureDrawConfig, List<Matrix4x4>> currentMatrixDic =
        new Dictionary<FurnitureDrawConfig, List<Matrix4x4>>();
    private ReplaceShaderConfig replaceShaderConfig;

    private static readonly int CustomBufferId = Shader.PropertyToID("_CustomBuffer");
    private ComputeBuffer dataBuffer;

    private void Start()
    {
        replaceShaderConfig = FrameworkNs.Framework.ConfigMgr.GetConfig<MapModuleConfig>().BuilderReplaceShaderConfig;
        // Starts with 256 elements of 16 bytes, one Vector4 each; AddData replaces it when a batch
        // has more instances.
        dataBuffer = new ComputeBuffer(256, 4*4);
    }

    private void OnDestroy()
    {
        // Releases the GPU buffer before ClearData destroys the materials that reference it.
        dataBuffer.Release();
        dataBuffer = null;
        ClearData();
    }

    public void AddData(Furniture furniture, ICollection<FurnitureInstance> furnitureInstances)
    {
        // Drops the previous batch first, so calling AddData again replaces it rather than adding
        // to it.
        ClearData();
        if (furnitureInstances.Count > dataBuffer.count)
        {
            dataBuffer.Release();
            dataBuffer = new ComputeBuffer(furnitureInstances.Count, 4*4);
        }
        //获得家具本体的drawconfig
        MeshFilter[] meshFilters = furniture.prefab.GetComponentsInChildren<MeshFilter>();
        // Mesh filters and renderers are paired by index, so each renderer's material goes with
        // the mesh at the same position.
        var renderes = furniture.prefab.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            var mesh = meshFilters[i].sharedMesh;
            if (mesh)
            {
                var shareMat = renderes[i].sharedMaterial;
                if (shareMat)
                {
                    var drawConfig = FurnitureDrawConfig.Pool.TakeOne();
                    drawConfig.mesh = mesh;

                    // The shared material is copied so that swapping its shader and binding the
                    // buffer leave the asset untouched; ClearData destroys the copy.
                    var mat = new Material(shareMat);
                    if (replaceShaderConfig.TryReplaceShader(mat.shader, out Shader replaceShader))
                    {
                        mat.shader = replaceShader;
                    }
                    mat.enableInstancing = true;
                    mat.SetBuffer(CustomBufferId, dataBuffer);
                    drawConfig.mat = mat;
                    // This is the part's offset within the prefab, applied before the instance's
                    // own placement.
                    drawConfig.localMatrix = meshFilters[i].transform.localToWorldMatrix;

                    furnitureDrawConfigs.Add(drawConfig);
                }
            }
        }

        //获得家具建造界面的可视化模型的drawconfig
        meshFilters = furniture.GetBuildGUI().GetComponentsInChildren<MeshFilter>();
        renderes = furniture.GetBuildGUI().GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshFilters.Length; i++)
        {
            var mesh = meshFilters[i].sharedMesh;
            if (mesh)
            {
                var shareMat = renderes[i].sharedMaterial;
                if (shareMat)
                {
                    var drawConfig = FurnitureDrawConfig.Pool.TakeOne();
                    drawConfig.mesh = mesh;

                    var mat = new Material(shareMat);
                    if (replaceShaderConfig.TryReplaceShader(mat.shader, out Shader replaceShader))
                    {
                        mat.shader = replaceShader;
                    }
                    mat.enableInstancing = true;
                    mat.SetBuffer(CustomBufferId, dataBuffer);
                    drawConfig.mat = mat;
                    drawConfig.localMatrix = meshFilters[i].transform.localToWorldMatrix;

                    furnitureDrawConfigs.Add(drawConfig);
                }
            }
        }

        var worldMat = TiledMapTransfrom.localToWorld;
        //创建提供给shader的数据
        Vector4[] data = new Vector4[furnitureInstances.Count];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = new Vector4(1, 0, 0, 0);
        }
        dataBuffer.SetData(data);
        foreach (var config in furnitureDrawConfigs)
        {
            List<Matrix4x4> matrix4X4List = CollectionPool.GetCollection<List<Matrix4x4>>();
            currentMatrixDic.Add(config, matrix4X4List);
            //给meshrenderer提供mesh,材质，和数据
            foreach (var instance in furnitureInstances)
            {
                var localMat =
                    Matrix4x4.TRS(TiledMapTransfrom.GridPosToLocalPos((Vector3)instance.pos), Quaternion.Euler(instance.dir.FourDirAxis2Euler()),
                        Vector3.one);
                // Read right to left: the part's offset within the prefab, then the instance's
                // grid position and facing in map space, then map space to world space.
                matrix4X4List.Add(worldMat * localMat * config.localMatrix);
            }
        }
    }

    public void ClearData()
    {
        // Destroys the copied materials made by AddData and returns every config and matrix list
        // to its pool, leaving both collections empty.
        foreach (var drawConfig in furnitureDrawConfigs)
        {
            if (drawConfig.mat!=null)
            {
                DestroyImmediate(drawConfig.mat, true);
            }

            drawConfig.mat = null;
            FurnitureDrawConfig.Pool.Recycle(drawConfig);
        }

        foreach (var (config, transformList) in currentMatrixDic)
        {
            CollectionPool.Recycle(transformList);
        }

        furnitureDrawConfigs.Clear();
        currentMatrixDic.Clear();
    }

    private void Update()
    {
        // With no batch loaded, nothing is drawn.
        if (furnitureDrawConfigs.Count<=0)
        {
            return;
        }
        foreach (var config in furnitureDrawConfigs)
        {
            if (config.mesh == null)
                continue;
            if (currentMatrixDic.TryGetValue(config,out var matrix4X4List))
            {
                // Draws submesh 0 of each part once per instance, casting and receiving no
                // shadows, on layer 5.
                Graphics.DrawMeshInstanced(config.mesh, 0, config.mat, matrix4X4List, null, ShadowCastingMode.Off, false, 5);
            }
        }
    }
    
    
}

public class FurnitureDrawConfig:FrameworkNs.PoolNs.IPoolObject
{
    public Mesh mesh;
    public Matrix4x4 localMatrix;
    public Material mat;
    public bool isFurnitureItself = false;

    /// <summary>
    /// The private constructor makes this pool the only way to get an instance.
    /// </summary>
    private static readonly FrameworkNs.PoolNs.IObjectPool<FurnitureDrawConfig> pool =
        new FrameworkNs.PoolNs.ObjectPool<FurnitureDrawConfig>(() => new FurnitureDrawConfig());

    public static FrameworkNs.PoolNs.IObjectPool<FurnitureDrawConfig> Pool => pool;
    
    private FurnitureDrawConfig()
    {
        
    }

    void FrameworkNs.PoolNs.IPoolObject.OnTake()
    {
    }

    /// <summary>
    /// Clears every field so that a reused config does not keep the mesh, material or matrix of its
    /// last use.
    /// </summary>
    void FrameworkNs.PoolNs.IPoolObject.OnRecycle()
    {
        mesh = null;
        mat = null;
        isFurnitureItself = false;
        localMatrix = default;
    }
}
