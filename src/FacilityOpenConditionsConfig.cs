/*
 * Asset holding facility open conditions, which SortByPriority reorders in place by ascending
 * priority.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "DataTable/MapData/Facility/FacilityOpenConditionsConfig")]
public class FacilityOpenConditionsConfig : SerializedScriptableObject
{
	[I18nText(true)]
	public List<FacilityOpenConditions> OperatingConditions;
	public void SortByPriority()
	{
		// List.Sort is unstable, so entries with equal priority may change relative order; a null
		// list throws here.
		OperatingConditions.Sort((FacilityOpenConditions a, FacilityOpenConditions b) => a.priority.CompareTo(b.priority));
	}
}
