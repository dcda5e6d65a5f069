/*
 * Counts map units built on floors that pass a comparison against the configured floor. It uses
 * the map module's build-changed event, and events with isBuild false are ignored.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class MapUnitFloorBuildStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private CompareType compareType;
        [SerializeField]
        private int floor;

        protected override void OnSetup()
        {
            Module<MapModule>.Instance.OnMapUnitBuildChanged += OnMapUnitBuildChanged;
        }

        protected override void OnShutdown()
        {
            Module<MapModule>.Instance.OnMapUnitBuildChanged -= OnMapUnitBuildChanged;
        }

        private void OnMapUnitBuildChanged(IMapUnit mapUnit, bool isBuild)
        {
            if (!isBuild) return;
            if (mapUnit.IsNull()) return;
            try
            {
                // Adds one to GridPosition.y before comparing, so y 0 is treated as floor 1; e.g.
                // a unit at y 1 is compared as floor 2 against the configured floor.
                if(!(mapUnit.GridPosition.y + 1).Compare(floor, compareType)) return;
                AddOne();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
