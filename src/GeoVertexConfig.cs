/*
 * Asset wrapping a list of GEOVertexData, with a readable summary of how many entries it holds.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "DataTable/GeoRender/GeoGroupConfig")]
public class GeoVertexConfig : ScriptableObject
{
	public string vertexDataInfo
	{
		get
		{
			if (vertexData == null)
			{
				return "无数据";
			}

			// The summary is the entry count followed by 个顶点数据, so three entries give 3个顶点数据.
			return vertexData.Count + "个顶点数据";
		}
	}

	public List<GEOVertexData> vertexData;
}
