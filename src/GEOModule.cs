/*
 * Builds a lookup from control ID to GeoGroupConfig out of the built-in collection when the module
 * is created, and serves lookups through static helpers. Until the module instance exists, those
 * helpers search the same collection list one entry at a time.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;


/// <summary>
/// 注：这个模组用于管理着色器可调特征，地理数据以及地理数据特征设置函数
/// GEO模组启动于游戏启动后
/// </summary>
[ModuleScene(-1)]
public class GEOModule:Module<GEOModule> {

	private GeoGroupCollection config;
	
	public static GeoGroupConfig DefualtCharacterPartGroup => GetGeoConfig(0);

	protected override void OnLoad()
	{
		base.OnLoad();
	}

	protected override void OnCreate()
	{
		base.OnCreate();
		LoadBuiltinGeoData();
	}

	/// <summary>
	/// Null entries are skipped. On a duplicate ControlID the first entry stays and an error is
	/// logged.
	/// </summary>
	private void LoadBuiltinGeoData()
	{
		config = ResourcesLoader.geoGroupCollection;
		
		foreach (var configItem in config.GeoGroupConfigDic)
		{
			if (configItem == null) 
				continue;
			if (Linker.ContainsKey(configItem.ControlID))
			{
				Debug.LogError("ControllID Conflict");
			}else
				Linker.Add(configItem.ControlID,configItem);
		}
	}
	
	/// <summary>
	/// 辅助基建mod设计者操作游戏内可能会使用的地理函数
	/// </summary>
	/// <param name="config"></param>
	public void AddThridPartyGeoData(GeoGroupConfig config)
	{
		// Unlike the built-in load, this overwrites any entry that already holds the same
		// ControlID.
		Linker[config.ControlID] = config;
	}
	
	/// <summary>
	/// 获取当前内建角色的配置
	/// </summary>
	/// <param name="id"></param>
	public static GeoGroupConfig GetGeoConfig(int id)
	{
		// Both paths give null for an unknown ID, because List.Find returns the default and a
		// failed TryGetValue sets result to null.
		if (Module<GEOModule>.Instance == null)
		{
			return ResourcesLoader.geoGroupCollection.GeoGroupConfigDic.Find(a => a.ControlID == id);
		}
		
		Module<GEOModule>.Instance.Linker.TryGetValue(id,out GeoGroupConfig result);
		return result;
	}
	
	public static bool TryGetValue(int id, out GeoGroupConfig config)
	{
		if (Module<GEOModule>.Instance == null)
		{
			 config = ResourcesLoader.geoGroupCollection.GeoGroupConfigDic.Find(a => a.ControlID == id);
			 return config != null;
		}
		
		// Succeeds only if the key exists and the stored config also converts to true.
		return Module<GEOModule>.Instance.Linker.TryGetValue(id,out config) && config;
	}

	private Dictionary<int,GeoGroupConfig> Linker = new Dictionary <int,GeoGroupConfig>();
}
