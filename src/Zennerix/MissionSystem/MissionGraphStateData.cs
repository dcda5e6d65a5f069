/*
 * A serializable mission save record that adds the current checkpoint name, the graph's dynamic
 * property values and one state entry per node to MissionStateData.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Zennerix.MissionSystem
{

    [System.Serializable]
    public class MissionGraphStateData : MissionStateData
    {
        public string CurrentCheckPointName;
        public SerializeValueDict DynamicProperty = new SerializeValueDict();
        public List<MissionGraphNodeStateData> NodeStates = new List<MissionGraphNodeStateData>();
    }


}
