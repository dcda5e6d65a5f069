/*
 * Save record for one mission instance: its mission id and graph state.
 */
using Zennerix.MissionSystem;
using UnityEngine;

namespace ProjectSchoolNs.MissionNs
{
    [System.Serializable]
    public class Mission_PO
    {
        public long Id;

        public MissionGraphStateData GraphStateData;
    }
}
