/*
 * ScriptableObject asset holding the list of GeoGroupConfig entries that GEOModule indexes by
 * ControlID.
 */
using System.Collections.Generic;
using System;
using FrameworkNs.ConfigNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs;
using CydaLin;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "DataTable/GeoRender/GeoGroupCollection")]
public class GeoGroupCollection : SerializedScriptableObject,IConfig
	{
		/// <summary>
		/// The loader is read on the first access to globalGeoGroupCollection and the result is
		/// cached, so later changes to ResourcesLoader.geoGroupCollection are not seen here.
		/// </summary>
		private static Lazy<GeoGroupCollection> value = new Lazy<GeoGroupCollection>(() => ResourcesLoader.geoGroupCollection);

		public static GeoGroupCollection globalGeoGroupCollection => value.Value;

		public List<GeoGroupConfig> GeoGroupConfigDic;
		
	}
