/*
 * Shows each selection-frame piece only while its recorded floor is at or below the floor
 * currently viewed, and checks this again on enable and in every LateUpdate, so the pieces follow
 * floor changes.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class AreaSelectionFrame: MonoBehaviour
    {
        public readonly Dictionary<GameObject, int> floorDict = new();

        void RefreshFloor()
        {
            foreach (var (go, fl) in floorDict)
            {
                go.SetActive(fl <= Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor);
            }
        }
        
        private void OnEnable()
        {
            RefreshFloor();
        }

        private void LateUpdate()
        {
            RefreshFloor();
        }
    }
}
