/*
 * Batches many InstanceObject entries into one indirect instanced draw. Inlt allocates four float4
 * compute buffers and an indirect-args buffer, all sized to MaxCount, and binds them to a private
 * copy of the material. Each Update copies every object's position, rotation and two custom
 * vectors into CPU arrays, uploads them and issues one DrawMeshInstancedIndirect call. MaxCount
 * must be set before Inlt, because PartList is empty at that point and the buffers never grow.
 * Objects are added and removed by editing PartList directly, and Release frees the GPU buffers.
 */
using ProjectSchoolNs.DynamicAssetNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using FrameworkNs;

/// <summary>
/// 需要注意<br/>GPU实例化是没有传统的Transform的，如果想要添加动画效果需要自己实现
/// <list type="number">
/// <item>
/// 初始化GPUInstanceDrawer<br/>在UpdateBuffers方法中传实例化的位置，和自定义的数据块<br/>PartList就是自定义数据块
/// </item>
/// </list>
/// </summary>
public class GPUInstanceDrawerV2
{
    /// <summary>
    /// Instancing的网格体
    /// </summary>
    public Mesh mesh;
    /// <summary>
    /// Instancing的材质
    /// </summary>
    public Material instanceMaterial;
    /// <summary>
    /// 最大可允许值
    /// </summary>
    public int MaxCount;
    /// <summary>
    /// One float4 per instance, bound to the material as _PosBuffer, _RotBuffer, _GeoBuffer and
    /// _CustomBuffer.
    /// </summary>
    public ComputeBuffer positionBuffer;
    public ComputeBuffer RotationBuffer;
    public ComputeBuffer GeoDataBuffer;
    public ComputeBuffer CustomBuffer;

    public ComputeBuffer argsBuffer;
    /// <summary>
    /// Indirect draw arguments: index count, instance count, start index, base vertex and start
    /// instance. The last one stays 0.
    /// </summary>
    public uint[] args = new uint[5] { 0, 0, 0, 0, 0 };

    public Vector4[] customValue;
    public Vector4[] geoData;
    public Vector4[] positions;
    public Vector4[] rotations;
    public List<InstanceObject> PartList;


    /// <summary>
    /// 初始化
    /// </summary>
    public void Inlt(Mesh mesh, Material mat)
    {
        this.PartList = new List<InstanceObject>();
        this.mesh = mesh;
        this.instanceMaterial = mat;
        //自定义数据
        if (this.CustomBuffer != null)
        {
            this.CustomBuffer.Release();
        }

        // PartList was just recreated empty, so len equals MaxCount. PartList.Count must stay
        // within it, or UpdateBuffers writes past the arrays.
        int len = Mathf.Max(PartList.Count, this.MaxCount);
        // A stride of 16 bytes is one Vector4.
        this.CustomBuffer = new ComputeBuffer(len, sizeof(float) * 4);
        this.customValue = new Vector4[len];

        //几何数据
        if (this.GeoDataBuffer != null)
        {
            this.GeoDataBuffer.Release();
        }
        this.GeoDataBuffer = new ComputeBuffer(len, sizeof(float) * 4);
        this.geoData = new Vector4[len];

        //位置
        if (this.positionBuffer != null)
        {
            positionBuffer.Release();
        }
        this.positionBuffer = new ComputeBuffer(len, sizeof(float) * 4);
        this.positions = new Vector4[len];

        //角度
        if (this.RotationBuffer != null)
        {
            this.RotationBuffer.Release();
        }
        this.RotationBuffer = new ComputeBuffer(len, sizeof(float) * 4);
        this.rotations = new Vector4[len];

        //(DrawMeshInstancedIndirect) 
        if (this.argsBuffer != null)
        {
            this.argsBuffer.Release();
        }
        // One element of five uints, 5 × 4 = 20 bytes.
        this.argsBuffer = new ComputeBuffer(1, args.Length*4, ComputeBufferType.IndirectArguments);

        // The material is copied so that binding these buffers leaves the passed-in material
        // unchanged.
        this.instanceMaterial = new Material(instanceMaterial);
        this.instanceMaterial.SetBuffer("_CustomBuffer", this.CustomBuffer);
        this.instanceMaterial.SetBuffer("_GeoBuffer", this.GeoDataBuffer);
        this.instanceMaterial.SetBuffer("_PosBuffer", this.positionBuffer);
        this.instanceMaterial.SetBuffer("_RotBuffer", this.RotationBuffer);
        // Registered with the dynamic asset manager only when that singleton exists.
        if (Singleton<DynamicAssetManager>.HasInstance)
        {
            Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(this.instanceMaterial);
        }

    }
    /// <summary>
    /// 更新GPU Instancing<br/>
    /// </summary>
    public void Update()
    {
        // With no objects, nothing is uploaded or drawn.
        if (PartList.Count == 0)
        {
            return;
        }
        this.UpdateBuffers();
        // Culling uses fixed 2000-unit bounds around the world origin, not per-instance bounds.
        // Shadows are cast and received.
        Graphics.DrawMeshInstancedIndirect(this.mesh, 0, this.instanceMaterial, new Bounds(Vector3.zero, new Vector3(2000f, 2000f, 2000f)), this.argsBuffer, 0, null, ShadowCastingMode.On, true, 0, null, LightProbeUsage.BlendProbes);
    }

    public void UpdateBuffers()
    {
        int len = PartList.Count;
        for (int i = 0; i < len; i++)
        {
            InstanceObject instance = PartList[i];
            // The slots are swapped: CustomData2 goes to _CustomBuffer and CustomData1 to
            // _GeoBuffer.
            customValue[i] = instance.CustomData2;
            geoData[i] = instance.CustomData1;
            positions[i] = instance.PosCfg;
            rotations[i] = instance.RotCfg;
        }

        // Whole arrays are uploaded, including stale entries past len. Only the first len are
        // drawn, because args[1] holds len.
        this.CustomBuffer.SetData(customValue);
        this.GeoDataBuffer.SetData(geoData);
        this.positionBuffer.SetData(positions);
        this.RotationBuffer.SetData(rotations);
        if (mesh)
        {
            // Only submesh 0 is drawn.
            this.args[0] = this.mesh.GetIndexCount(0);
            this.args[1] = (uint)len;
            this.args[2] = this.mesh.GetIndexStart(0);
            this.args[3] = this.mesh.GetBaseVertex(0);
        }
        else
        {
            // Without a mesh all counts are zero, so the draw renders nothing.
            this.args[0] = this.args[1] = this.args[2] = this.args[3] = 0;
        }
        this.argsBuffer.SetData(this.args);
    }


    /// <summary>
    /// 释放计算缓冲区
    /// </summary>
    public void Release()
    {
        if (positionBuffer != null)
        {
            positionBuffer.Release();
        }
        // Each buffer is set to null after release, so a second Release, or a later Inlt, skips
        // it.
        positionBuffer = null;

        if (this.RotationBuffer != null)
        {
            this.RotationBuffer.Release();
        }
        this.RotationBuffer = null;

        if (this.CustomBuffer != null)
        {
            this.CustomBuffer.Release();
        }
        this.CustomBuffer = null;

        if (this.GeoDataBuffer != null)
        {
            this.GeoDataBuffer.Release();
        }
        this.GeoDataBuffer = null;

        if (this.argsBuffer != null)
        {
            this.argsBuffer.Release();
        }
        this.argsBuffer = null;
    }



    /// <summary>
    /// 实例化的元素
    /// </summary>
    public class InstanceObject
    {
        /// <summary>
        /// 类的ID
        /// </summary>
        public int ControlID = 0;
        /// <summary>
        /// 偏移坐标；Instancing位置在Shader中的拼合是：<br/>localpos - position + pos  <br/><br/>xyz是三维偏移：  yz用来做朝向的偏移<br/>w是“比例缩放”
        /// </summary>
        public Vector4 PosCfg = new Vector4();
        /// <summary>
        /// 偏移朝向；<br/>xyz对象与xyz轴的夹角；w是alpha控制，要生效的话，着色器需要自行修改使用
        /// </summary>
        public Vector4 RotCfg = new Vector4();
        /// <summary>
        /// Uploaded to _GeoBuffer. Birds store their animation range and phase here.
        /// </summary>
        public Vector4 CustomData1 = new Vector4();
        /// <summary>
        /// xyz是自定义数据的集合； w也是未知，留给以后使用
        /// </summary>
        public Vector4 CustomData2 = new Vector4();
    }
}
