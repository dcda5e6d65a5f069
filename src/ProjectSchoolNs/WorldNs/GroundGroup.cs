/*
 * Asset holding a named list of integer ground IDs, created from the DataTable/MapData/GroundGroup
 * menu; the code here does not check the IDs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map.Object;
using Sirenix.OdinInspector;
using UnityEditor;
using UnityEngine;


namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/GroundGroup")]
    public class GroundGroup : ScriptableObject
    {
        public string groupName;
        public List<int> groundList = new List<int>();
    }
}
