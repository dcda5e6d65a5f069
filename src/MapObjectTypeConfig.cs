/*
 * ScriptableObject config asset, created from the DataTable/MapData menu, holding the facility,
 * furniture and interactive slot type blocks as three lists.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

[CreateAssetMenu(menuName = "DataTable/MapData/MapObjectTypeConfig", fileName = nameof(MapObjectTypeConfig))]
public sealed class MapObjectTypeConfig : ScriptableObject, IConfig
{
    public List<FacilityTypeBlockV2> FacilityType;
    public List<FurnitureTypeBlockV2> FurnitureType;
    public List<InteractiveSlotBlockV2> InteractiveSlotType;
}
