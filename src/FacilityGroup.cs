/*
 * A serialized asset, created from the Unity asset menu, that holds an editable list of Facility
 * references.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using FrameworkNs;
using Sirenix.OdinInspector;
using ProjectSchoolNs.WorldNs;

[CreateAssetMenu(menuName = "DataTable/MapData/Facility/FacilityGroup")]
public class FacilityGroup : SerializedScriptableObject
{
	public List<Facility> facilityGroup = new List<Facility>();
}
