/*
 * Draws one batch of GPU instances per frame with a single indirect call, using per-instance data
 * that callers queue into InstanceObjectList. Inlt binds a shared vertex buffer and allocates
 * buffers of MaxCount entries on instanceMaterial. LateUpdate copies each queued InstanceObject
 * field into parallel staging lists, uploads them, fills the indirect argument buffer and issues
 * the draw. It then clears the queue, so instances must be re-added every frame. The three
 * optional custom buffers exist only when the matching config flag is on, and each use of them
 * checks that flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using System.Diagnostics;
using ProjectSchoolNs.GPUInstanceNs;
using UnityExtensions;
using Debug = UnityEngine.Debug;

#pragma warning disable CS0162
#pragma warning disable CS0219


[ExecuteInEditMode]
public class GPUInstanceDrawer : SerializedMonoBehaviour
{
	/// <summary>
	/// Index into a geometry config's material list; Normal is the default materialID 0.
	/// </summary>
	public enum InstanceMaterialType
	{
		Normal,
		OverWriteColor,
	}

	// 给外部的开关
	public static bool disableDrawer = false;
	private int lastPartCount = -1;


	public GeoGroupConfig config;
	/// <summary>
	/// Each buffer pairs with the staging list declared after it; vector buffers hold 16-byte
	/// float4 entries and the offset matrix buffer 64-byte ones, all MaxCount long.
	/// </summary>
	private ComputeBuffer positionBuffer;
	private List<Vector4> positions;
	private ComputeBuffer rotationBuffer;
	private List<Vector4> rotation;
	private ComputeBuffer GeoDataBuffer;
	private List<Vector4> geoData;
	private ComputeBuffer CustomBuffer;
	private List<Vector4> customValue;
	private ComputeBuffer CustomBuffer2;
	private List<Vector4> customValue2;

	private ComputeBuffer CustomBuffer3;
	private List<Vector4> customValue3;

	private ComputeBuffer CustomBuffer4;
	private List<Vector4> customValue4;

	private ComputeBuffer OffsetMatrixBuffer;

	private List<Matrix4x4> OffsetMatrixValue;
	/// <summary>
	/// Layout read by DrawMeshInstancedIndirect: index count per instance, instance count, start
	/// index, base vertex, start instance; the last slot is never written and stays 0.
	/// </summary>
	private uint[] args = new uint[5];
	private ComputeBuffer argsBuffer;

	/// <summary>
	/// Needs instanceMaterial and MaxCount set beforehand, since each buffer is sized from MaxCount
	/// and bound on that material under the shader names below. The group calls this for every
	/// drawer with one shared vertex buffer.
	/// </summary>
	public void Inlt(ComputeBuffer VertexDataBuffer, GeoGroupConfig config)
	{
		this.config = config;
		layer = config.layer;
		InstanceObjectList = new List<InstanceObject>(10240);
		positions = new List<Vector4>();
		rotation = new List<Vector4>();
		geoData = new List<Vector4>();
		customValue = new List<Vector4>();
		OffsetMatrixValue = new List<Matrix4x4>();

		positionBuffer?.Release();
		rotationBuffer?.Release();
		CustomBuffer?.Release();
		GeoDataBuffer?.Release();
		OffsetMatrixBuffer?.Release();

		CustomBuffer = new ComputeBuffer(MaxCount, sizeof(float) * 4);
		GeoDataBuffer = new ComputeBuffer(MaxCount, sizeof(float) * 4);
		positionBuffer = new ComputeBuffer(MaxCount, sizeof(float) * 4);
		rotationBuffer = new ComputeBuffer(MaxCount, sizeof(float) * 4);
		OffsetMatrixBuffer = new ComputeBuffer(MaxCount, sizeof(float) * 16);
		argsBuffer = new ComputeBuffer(1, args.Length * 4, ComputeBufferType.IndirectArguments);
		instanceMaterial.SetBuffer("_VertexDataBuffer", VertexDataBuffer);
		instanceMaterial.SetBuffer("_CustomBuffer", CustomBuffer);
		instanceMaterial.SetBuffer("_GeoBuffer", GeoDataBuffer);
		instanceMaterial.SetBuffer("_PosBuffer", positionBuffer);
		instanceMaterial.SetBuffer("_RotBuffer", rotationBuffer);
		instanceMaterial.SetBuffer("_OffsetMatrixBuffer", OffsetMatrixBuffer);
		// Filled with the identity mapping, entry i holding i for each i below MaxCount; nothing
		// in this class writes it again.
		if (config.EnableGPUCulling)
		{
			uint[] indices = new uint[MaxCount];
			for (uint i = 0; i < MaxCount; i++)
			{
				indices[(int)i] = i;
			}

			cullingBuffer = new ComputeBuffer(MaxCount, sizeof(uint));
			cullingBuffer.SetData(indices);
			instanceMaterial.SetBuffer("cullingBuffer", cullingBuffer);
		}

		if (config.EnableCustomBuffer2)
		{
			customValue2 = new List<Vector4>();
			CustomBuffer2?.Release();
			CustomBuffer2 = new ComputeBuffer(MaxCount, sizeof(float) * 4);
			instanceMaterial.SetBuffer("_CustomBuffer2", CustomBuffer2);
		}
		
		if (config.EnableCustomBuffer3)
		{
			customValue3 = new List<Vector4>();
			CustomBuffer3?.Release();
			CustomBuffer3 = new ComputeBuffer(MaxCount, sizeof(float) * 4);
			instanceMaterial.SetBuffer("_CustomBuffer3", CustomBuffer3);
		}
		
		if (config.EnableCustomBuffer4)
		{
			customValue4 = new List<Vector4>();
			CustomBuffer4?.Release();
			CustomBuffer4 = new ComputeBuffer(MaxCount, sizeof(float) * 4);
			instanceMaterial.SetBuffer("_CustomBuffer4", CustomBuffer4);
		}
	}

	/// <summary>
	/// With argsBuffer nulled, LateUpdate returns before any upload until Inlt runs again.
	/// </summary>
	public void OnDisable()
	{
		positionBuffer?.Release();
		this.positionBuffer = null;
		rotationBuffer?.Release();
		this.rotationBuffer = null;
		CustomBuffer?.Release();
		this.CustomBuffer = null;
		GeoDataBuffer?.Release();
		this.GeoDataBuffer = null;
		argsBuffer?.Release();
		this.argsBuffer = null;

		if (config != null)
		{
			if(config.EnableCustomBuffer2){ CustomBuffer2?.Release();}
			if(config.EnableCustomBuffer3){ CustomBuffer3?.Release();}
			if(config.EnableCustomBuffer4){ CustomBuffer4?.Release();}	
		}
		OffsetMatrixBuffer?.Release();
	}

	/// <summary>
	/// Length of every per-instance buffer and the most instances drawn in one frame; read when
	/// Inlt allocates, so set it first.
	/// </summary>
	public int MaxCount;
	public Mesh mesh;
	public Material instanceMaterial;
	public int PartCount = 0;
	public List<InstanceObject> InstanceObjectList = null;
	private ComputeBuffer cullingBuffer;

	[Layer]
	public int layer = 0;

	/// <summary>
	/// Lets a LateUpdate called directly, as ForceDraw does, do nothing once the component is
	/// destroyed.
	/// </summary>
	bool isDestroy = false;

	void OnDestroy()
	{
		isDestroy = true;

		positionBuffer?.Release();
		this.positionBuffer = null;
		rotationBuffer?.Release();
		this.rotationBuffer = null;
		CustomBuffer?.Release();
		this.CustomBuffer = null;
		GeoDataBuffer?.Release();
		this.GeoDataBuffer = null;
		argsBuffer?.Release();
		this.argsBuffer = null;
		cullingBuffer?.Release();
		this.cullingBuffer = null;
		CustomBuffer2?.Release();
		this.CustomBuffer2 = null;
		CustomBuffer3?.Release();
		this.CustomBuffer3 = null;
		CustomBuffer4?.Release();
		this.CustomBuffer4 = null;
		OffsetMatrixBuffer?.Release();
		OffsetMatrixBuffer = null;
	}

	/// <summary>
	/// Per-instance record; every field except ControlID and materialID is uploaded to its own GPU
	/// buffer, while those two only pick the drawer group.
	/// </summary>
	[System.Serializable]
	public struct InstanceObject
	{
		public int ControlID;
		public int materialID;
		//xyz:顶点范围索引 w 时间偏移
		public Vector4 GeoCfg;
		//xyz:位置 w 缩放
		public Vector4 PosCfg;
		//xyz:旋转欧拉角
		public Vector4 rotCfg;
		//偏移矩阵
		public Matrix4x4 offsetTransform;
		// 自定义数据0
		public Vector4 CustomData;
		// 自定义数据1
		public Vector4 CustomData2;
		// 自定义数据2
		public Vector4 CustomData3;
		// 自定义数据3
		public Vector4 CustomData4;


		/// <summary>
		/// this = default zeroes all fields, so CustomData2 to CustomData4 stay zero; only this
		/// overload fixes offsetTransform to identity.
		/// </summary>
		public InstanceObject(int ControlID, Vector4 GeoCfg, Vector4 PosCfg, Vector4 rotCfg, Vector4 CustomData)
		{
			this = default;
			this.ControlID = ControlID;
			this.materialID = 0;
			this.GeoCfg = GeoCfg;
			this.PosCfg = PosCfg;
			this.rotCfg = rotCfg;
			this.offsetTransform = Matrix4x4.identity;
			this.CustomData = CustomData;
		}

		public InstanceObject(int ControlID, Vector4 GeoCfg, Vector4 PosCfg, Vector4 rotCfg, Vector4 CustomData,
			Matrix4x4 offsetTransform, Vector4 CustomData2)
		{
			this = default;
			this.ControlID = ControlID;
			this.materialID = 0;
			this.GeoCfg = GeoCfg;
			this.PosCfg = PosCfg;
			this.rotCfg = rotCfg;
			this.offsetTransform = offsetTransform;
			this.CustomData = CustomData;
			this.CustomData2 = CustomData2;
		}
		
		public InstanceObject(int ControlID, Vector4 GeoCfg, Vector4 PosCfg, Vector4 rotCfg, Vector4 CustomData,
			Matrix4x4 offsetTransform, Vector4 CustomData2, Vector4 CustomData3)
		{
			this = default;
			this.ControlID = ControlID;
			this.materialID = 0;
			this.GeoCfg = GeoCfg;
			this.PosCfg = PosCfg;
			this.rotCfg = rotCfg;
			this.offsetTransform = offsetTransform;
			this.CustomData = CustomData;
			this.CustomData2 = CustomData2;
			this.CustomData3 = CustomData3;
		}
		
		public InstanceObject(int ControlID, Vector4 GeoCfg, Vector4 PosCfg, Vector4 rotCfg, Vector4 CustomData,
			Matrix4x4 offsetTransform, Vector4 CustomData2, Vector4 CustomData3, Vector4 CustomData4)
		{
			this = default;
			this.ControlID = ControlID;
			this.materialID = 0;
			this.GeoCfg = GeoCfg;
			this.PosCfg = PosCfg;
			this.rotCfg = rotCfg;
			this.offsetTransform = offsetTransform;
			this.CustomData = CustomData;
			this.CustomData2 = CustomData2;
			this.CustomData3 = CustomData3;
			this.CustomData4 = CustomData4;
		}


		public int range => (int)GeoCfg.y - (int)GeoCfg.x;

		/// <summary>
		/// Triangle count ceil(range / 3) rounded up to a power of two by smearing the top bit down
		/// and adding one. Example: range 600 gives 200, n = 199, the shifts make 255, so k = 256;
		/// range 768 gives exactly 256 and stays 256. Range 0 gives n = -1 and k = 0.
		/// </summary>
		public int k
		{
			get
			{
				int n = Mathf.CeilToInt(range / 3f) - 1;
				n |= n >> 1;
				n |= n >> 2;
				n |= n >> 4;
				n |= n >> 8;
				n |= n >> 16;
				return n + 1;
			}
		}

		/// <summary>
		/// Cuts the index range into pieces of maxTriangleRange triangles (3 × maxTriangleRange
		/// indices), copying every other field and appending to spltList without clearing it; piece
		/// ends are inclusive and the last is clamped to GeoCfg.y. Example with x = 0, y = 15000
		/// and 2048: 15000 / 3 / 2048 ≈ 2.44, so 3 pieces, [0, 6143], [6144, 12287] and [12288,
		/// 15000], whose k values are 2048, 2048 and 1024.
		/// </summary>
		public void Split(int maxTriangleRange, List<InstanceObject> spltList)
		{
			var s123 = Mathf.CeilToInt(range / 3f / maxTriangleRange);
			var start = (int)GeoCfg.x;
			for (int i = 0; i < s123; i++)
			{
				var spl = new InstanceObject();
				var newGeoCfg = GeoCfg;
				newGeoCfg.x = start + i * maxTriangleRange * 3;
				newGeoCfg.y = Math.Min(start + (i + 1) * maxTriangleRange * 3 - 1, GeoCfg.y);
				spl.ControlID = ControlID;
				spl.materialID = materialID;
				spl.GeoCfg = newGeoCfg;
				spl.PosCfg = PosCfg;
				spl.rotCfg = rotCfg;
				spl.CustomData = CustomData;
				spl.offsetTransform = offsetTransform;
				spl.CustomData2 = CustomData2;
				spl.CustomData3 = CustomData3;
				spl.CustomData4 = CustomData4;
				spltList.Add(spl);
			}
		}

	}
    
	/// <summary>
	/// When set, the next LateUpdate copies the whole queue into KeepData and resets the flag, so
	/// the snapshot is taken once.
	/// </summary>
	public bool DebugCatch = false;

	List<InstanceObject> KeepData;

	/// <summary>
	/// Returns early when destroyed, unconfigured, switched off, empty or before Inlt. Otherwise it
	/// uploads at most MaxCount queued instances and draws them, then clears the whole queue, so
	/// entries past MaxCount are not drawn this frame.
	/// </summary>
	public void LateUpdate()
	{
		if (isDestroy) return;
		if (config == null) return;
		if (disableDrawer)
		{
			InstanceObjectList?.Clear();
			customValue?.Clear();
			geoData?.Clear();
			positions?.Clear();
			rotation?.Clear();
			if(config.EnableCustomBuffer2){customValue2?.Clear();}
			if(config.EnableCustomBuffer3){customValue3?.Clear();}
			if(config.EnableCustomBuffer4){customValue4?.Clear();}
			OffsetMatrixValue?.Clear();
			return;
		}

		if (this.InstanceObjectList == null)
			this.InstanceObjectList = new List<InstanceObject>();
		PartCount = this.InstanceObjectList.Count;
		if (PartCount == 0) return;
		if (instanceMaterial == null) return;
		if (argsBuffer == null) return;
		if (this.customValue == null) this.customValue = new List<Vector4>();
		if (this.geoData == null) this.geoData = new List<Vector4>();
		if (this.positions == null) this.positions = new List<Vector4>();
		if (this.rotation == null) this.rotation = new List<Vector4>();
		if (this.OffsetMatrixValue == null) this.OffsetMatrixValue = new List<Matrix4x4>();
		if (config.EnableCustomBuffer2 && this.customValue2 == null) this.customValue2 = new List<Vector4>();
		if (config.EnableCustomBuffer3 && this.customValue3 == null) this.customValue3 = new List<Vector4>();
		if (config.EnableCustomBuffer4 && this.customValue4 == null) this.customValue4 = new List<Vector4>();

		// Clamping keeps SetData within the MaxCount-long buffers: with 12000 queued and MaxCount
		// 10240, 10240 are uploaded and drawn.
		var count = Mathf.Min(MaxCount, InstanceObjectList.Count);
		for (int i = 0; i < count; i++)
		{
			var r = InstanceObjectList[i];
			this.customValue.Add(r.CustomData);
			this.geoData.Add(r.GeoCfg);
			this.positions.Add(r.PosCfg);
			this.rotation.Add(r.rotCfg);
			this.OffsetMatrixValue.Add(r.offsetTransform);
			if (config.EnableCustomBuffer2) this.customValue2.Add(r.CustomData2);
			if (config.EnableCustomBuffer3) this.customValue3.Add(r.CustomData3);
			if (config.EnableCustomBuffer4) this.customValue4.Add(r.CustomData4);
		}

		CustomBuffer.SetData(customValue);
		GeoDataBuffer.SetData(geoData);
		positionBuffer.SetData(positions);
		rotationBuffer.SetData(rotation);
		OffsetMatrixBuffer.SetData(OffsetMatrixValue);
		if(config.EnableCustomBuffer2) CustomBuffer2.SetData(customValue2);
		if(config.EnableCustomBuffer3) CustomBuffer3.SetData(customValue3);
		if(config.EnableCustomBuffer4) CustomBuffer4.SetData(customValue4);


		if (mesh)
		{
			// Argument buffer used by DrawMeshInstancedIndirect.
			args[0] = mesh.GetIndexCount(0);
			// This uses the clamped count, so the draw never asks for more instances than were
			// uploaded.
			args[1] = (uint)count;
			args[2] = mesh.GetIndexStart(0);
			args[3] = mesh.GetBaseVertex(0);
		}
		else
		{
			// Without a mesh every argument is zero, so the draw emits no instances.
			args[0] = args[1] = args[2] = args[3] = 0;
		}


		argsBuffer.SetData(args);
		// The whole batch is culled against fixed 2000-unit bounds around the origin, because
		// instance positions exist only in the GPU buffers; the draw casts and receives shadows on
		// the configured layer.
		Graphics.DrawMeshInstancedIndirect(mesh, 0, instanceMaterial, new Bounds(Vector3.zero, new Vector3(2000, 2000, 2000)), argsBuffer, 0, null, UnityEngine.Rendering.ShadowCastingMode.On, true, layer);

		if (DebugCatch)
		{
			KeepData = new List<InstanceObject>();
			foreach (var test in InstanceObjectList)
			{
				KeepData.Add(test);
			}

			DebugCatch = false;
		}


		// Clearing ends the frame's batch; ForceDraw relies on it so the regular LateUpdate that
		// follows finds an empty queue.
		InstanceObjectList.Clear();
		customValue.Clear();
		geoData.Clear();
		positions.Clear();
		rotation.Clear();
		if(config.EnableCustomBuffer2) customValue2.Clear();
		if(config.EnableCustomBuffer3) customValue3.Clear();
		if(config.EnableCustomBuffer4) customValue4.Clear();
		OffsetMatrixValue.Clear();
	}
}
