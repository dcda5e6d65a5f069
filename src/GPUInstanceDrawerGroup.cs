/*
 * Keeps one drawer group per pair of control ID and material index, each owning five
 * GPUInstanceDrawer children named for 128 to 2048 triangles, and routes queued instances to the
 * child whose bucket fits. GetDrawer builds a group on first use from the control's
 * GeoGroupConfig: it uploads the vertex data once, gives every child its own material copy and
 * parents the group under a shared root. Destroying the root resets the static flag, so the next
 * CreateRoot builds a new one. Static state also holds the body-modify config and the stature
 * texture made from it.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.GPUInstanceNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics.CodeAnalysis;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.DynamicAssetNs;

[ExecuteInEditMode]
public class GPUInstanceDrawerGroup : SerializedMonoBehaviour
{
	[ExecuteAlways]
	class GroupMono : MonoBehaviour
	{
		/// <summary>
		/// Clearing isInited when the root dies makes the next CreateRoot build a fresh root
		/// instead of reusing the destroyed one.
		/// </summary>
		private void OnDestroy()
		{
			isInited = false;
		}
	}

	/// <summary>
	/// Key for DrawerDic; the XOR hash puts swapped pairs such as (1, 2) and (2, 1) in one bucket,
	/// but Equals still tells them apart.
	/// </summary>
	public struct InternalKey : IEquatable<InternalKey>
	{
		public int ControlId;
		public int MaterialId;

		public InternalKey(int controlId, int materialId)
		{
			this.ControlId = controlId;
			this.MaterialId = materialId;
		}

		public override bool Equals(object obj)
		{
			if (obj is InternalKey)
			{
				InternalKey other = (InternalKey)obj;
				return this.Equals(other);
			}

			return false;
		}

		public bool Equals(InternalKey other)
		{
			return this.ControlId == other.ControlId && this.MaterialId == other.MaterialId;
		}

		public override int GetHashCode()
		{
			return this.ControlId.GetHashCode() ^ this.MaterialId.GetHashCode();
		}
	}


	static bool isInited;

	public static GameObject DrawerRootV2;

	public static Dictionary<InternalKey, GPUInstanceDrawerGroup> DrawerDic;


	public GPUInstanceDrawer Drawer128;
	public GPUInstanceDrawer Drawer256;
	public GPUInstanceDrawer Drawer512;
	public GPUInstanceDrawer Drawer1024;
	public GPUInstanceDrawer Drawer2048;

	ComputeBuffer VertexDataBuffer;

	static BodyModifyConfig bodyModifyConfig;
	/// <summary>
	/// 用于记录角色骨骼程序化修改的贴图
	/// </summary>
	static Texture2D statureTexture;

	/// <summary>
	/// Nulling the field first gets past the setter's equality check, so the texture is rebuilt
	/// even when the loaded config is the same object.
	/// </summary>
	public static void ResetBodyModifyConfig()
	{
		bodyModifyConfig = null;
		BodyModifyConfig = Zennerix.ResourcesLoader.characterConfig.characterAnimationConfig.StatureMapConfig.config;
	}


	/// <summary>
	/// Assigning a new config destroys the previous stature texture, builds one from the config and
	/// publishes it as the global shader texture CharacterStatureMap; assigning the current value
	/// does nothing.
	/// </summary>
	public static BodyModifyConfig BodyModifyConfig
	{
		get => bodyModifyConfig;
		set
		{
			if (bodyModifyConfig == value)
			{
				return;
			}

			bodyModifyConfig = value;
			if (statureTexture)
				DestroyImmediate(statureTexture, true);
			statureTexture = bodyModifyConfig.GenStatureTexture();
			Shader.SetGlobalTexture("CharacterStatureMap", statureTexture);
		}
	}

	/// <summary>
	/// The first call removes any leftover GroupMono object, creates the root, keeps it across
	/// scene loads in play mode and loads the body config if none is set. Later edit-mode calls
	/// rebuild the root when it sits outside the active scene, recursing once with isInited
	/// cleared.
	/// </summary>
	public static void CreateRoot()
	{
		if (!isInited)
		{
			var Mono = UnityEngine.Object.FindObjectOfType<GroupMono>();
			if (Mono)
			{
				DestroyImmediate(Mono.gameObject);
			}

			var root = new GameObject("GPUInstanceDrawerRoot");
			root.AddComponent<GroupMono>();
			root.hideFlags = HideFlags.DontSaveInEditor;
			if (Application.isPlaying) // 游戏时，确保DontDestroyOnLoad
				UnityEngine.Object.DontDestroyOnLoad(root);
			DrawerRootV2 = root;
			if (bodyModifyConfig == null)
				ResetBodyModifyConfig();
			isInited = true;
		}
		else
		{
			if (!Application.isPlaying)
			{
				var scene = DrawerRootV2.scene;
				if (scene != SceneManager.GetActiveScene())
				{
					DestroyImmediate(DrawerRootV2);
					isInited = false;
					DrawerRootV2 = null;
					CreateRoot();
				}
			}
		}
	}


	/// <summary>
	/// Returns the cached group unless it was destroyed; otherwise drops the stale entry and builds
	/// a new one. Returns null, creating nothing, when GEOModule has no config for controlID.
	/// </summary>
	public static GPUInstanceDrawerGroup GetDrawer(int controlID, int materialID)
	{
		var key = new InternalKey(controlID, materialID);
		if (DrawerDic == null)
		{
			DrawerDic = new Dictionary<InternalKey, GPUInstanceDrawerGroup>();
		}

		GPUInstanceDrawerGroup group;
		if (DrawerDic.TryGetValue(key, out group) && !group.isDistroy)
		{
			return group;
		}

		DrawerDic.Remove(key);
		if (!GEOModule.TryGetValue(controlID, out var config))
		{
			return null;
		}

		CreateRoot();
		group = ObjectTable.GetGameObjectDataInstanceComponment<GPUInstanceDrawerGroup>("GPUInstanceDrawerGroup");
		DrawerDic[key] = group;
		if (controlID == 100)
		{
			config.InitMat();
		}

		group.Inlt(config, materialID);

		group.transform.SetParent(DrawerRootV2.transform);
		return group;
	}

	/// <summary>
	/// The vertex buffer gets at least one 64-byte element, so an empty vertex list still yields a
	/// buffer, and all five drawers share it. Each drawer gets its own material copy because every
	/// drawer binds its own buffers on its material. An out-of-range materialID skips drawer setup.
	/// </summary>
	public void Inlt(GeoGroupConfig config, int materialID)
	{
		VertexDataBuffer?.Release();
		VertexDataBuffer = null;
		VertexDataBuffer = new ComputeBuffer(Mathf.Max(config.geoVertexData.vertexData.Count, 1), sizeof(float) * 16);
		VertexDataBuffer.SetData(config.geoVertexData.vertexData);
		if (config != null && config.material != null && materialID < config.material.Length)
		{
			
			Drawer128.instanceMaterial = new Material(config.material[materialID]);
			Drawer256.instanceMaterial = new Material(config.material[materialID]);
			Drawer512.instanceMaterial = new Material(config.material[materialID]);
			Drawer1024.instanceMaterial = new Material(config.material[materialID]);
			Drawer2048.instanceMaterial = new Material(config.material[materialID]);
			Drawer128.Inlt(VertexDataBuffer, config);
			Drawer256.Inlt(VertexDataBuffer, config);
			Drawer512.Inlt(VertexDataBuffer, config);
			Drawer1024.Inlt(VertexDataBuffer, config);
			Drawer2048.Inlt(VertexDataBuffer, config);
			if (FrameworkNs.Singleton<DynamicAssetManager>.HasInstance)
			{
				FrameworkNs.Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(
					Drawer128.instanceMaterial);
				FrameworkNs.Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(
					Drawer256.instanceMaterial);
				FrameworkNs.Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(
					Drawer512.instanceMaterial);
				FrameworkNs.Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(
					Drawer1024.instanceMaterial);
				FrameworkNs.Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(
					Drawer2048.instanceMaterial);
				
			}
		}
	}

	private void OnDisable()
	{
		VertexDataBuffer?.Release();
		VertexDataBuffer = null;
	}

	/// <summary>
	/// Routes by k: k 64 goes to Drawer128, k 512 to Drawer512. Above 2048 the object is split into
	/// 2048-triangle pieces, each re-entering this overload with the same group; the pooled list
	/// goes back when the using scope ends.
	/// </summary>
	public static void AddInstanceObject(GPUInstanceDrawer.InstanceObject obj, [NotNull] GPUInstanceDrawerGroup drawer)
	{
		if (GPUInstanceDrawer.disableDrawer) return;
		if (obj.ControlID < 0) return;
		switch (obj.k)
		{
			case <= 128:
				drawer.Drawer128.InstanceObjectList.Add(obj);
				break;

			case <= 256:
				drawer.Drawer256.InstanceObjectList.Add(obj);
				break;

			case <= 512:
				drawer.Drawer512.InstanceObjectList.Add(obj);
				break;

			case <= 1024:
				drawer.Drawer1024.InstanceObjectList.Add(obj);
				break;

			case <= 2048:
				drawer.Drawer2048.InstanceObjectList.Add(obj);
				break;

			default:
				using (CollectionPool.GetCollectionScope(out List<GPUInstanceDrawer.InstanceObject> spltList))
				{
					obj.Split(2048, spltList);
					for (int i = 0; i < spltList.Count; i++)
					{
						AddInstanceObject(spltList[i], drawer);
					}
				}

				break;
		}
	}

	/// <summary>
	/// Same routing after resolving the group from the object's IDs; instances whose group can't be
	/// built are skipped.
	/// </summary>
	public static void AddInstanceObject(GPUInstanceDrawer.InstanceObject obj)
	{
		if (GPUInstanceDrawer.disableDrawer) return;
		if (obj.ControlID < 0) return;
		var drawer = GetDrawer(obj.ControlID, obj.materialID);
		if (drawer == null) return;
		switch (obj.k)
		{
			case <= 128:
				drawer.Drawer128.InstanceObjectList.Add(obj);
				break;

			case <= 256:
				drawer.Drawer256.InstanceObjectList.Add(obj);
				break;

			case <= 512:
				drawer.Drawer512.InstanceObjectList.Add(obj);
				break;

			case <= 1024:
				drawer.Drawer1024.InstanceObjectList.Add(obj);
				break;

			case <= 2048:
				drawer.Drawer2048.InstanceObjectList.Add(obj);
				break;

			default:
				using (CollectionPool.GetCollectionScope(out List<GPUInstanceDrawer.InstanceObject> spltList))
				{
					obj.Split(2048, spltList);
					for (int i = 0; i < spltList.Count; i++)
					{
						AddInstanceObject(spltList[i], drawer);
					}
				}

				break;
		}
	}

	public bool isDistroy = false;

	void OnDestroy()
	{
		isDistroy = true;
		VertexDataBuffer?.Release();
		VertexDataBuffer = null;
	}

	/// <summary>
	/// Destroying the root destroys every group under it; DrawerDic keeps the dead entries, which
	/// GetDrawer replaces on next use.
	/// </summary>
	public static void RefreshAll()
	{
		if (DrawerRootV2) DestroyImmediate(DrawerRootV2);
		isInited = false;
	}

	/// <summary>
	/// Runs each drawer's LateUpdate now, uploading, drawing and clearing its queue; destroyed
	/// groups compare equal to null under Unity's equality and are skipped.
	/// </summary>
	public static void ForceDraw()
	{
		if (DrawerDic == null) return;

		foreach (var kv in DrawerDic)
		{
			if (kv.Value != null)
			{
				kv.Value.Drawer128.LateUpdate();
				kv.Value.Drawer256.LateUpdate();
				kv.Value.Drawer512.LateUpdate();
				kv.Value.Drawer1024.LateUpdate();
				kv.Value.Drawer2048.LateUpdate();
			}
		}
	}
}
