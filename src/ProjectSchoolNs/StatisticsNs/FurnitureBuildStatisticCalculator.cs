/*
 * Counts furniture build changes reported by the map module. The build flag picks which direction
 * of change counts, and checkType picks the filter applied before AddOne: any furniture, one
 * furniture type or one furniture id.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{

    [System.Serializable]
    public class FurnitureBuildStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// Defaults to counting any furniture; furnitureType and furnitureId are read only by their
        /// matching check type.
        /// </summary>
        [SerializeField]
        private CheckType checkType = CheckType.AnyFurniture;
        /// <summary>
        /// Compared with the event's isBuild flag: true counts events reported as builds, and false
        /// counts events reported with isBuild false.
        /// </summary>
        [SerializeField]
        private bool build;
        [SerializeField]
        private FurnitureTypeSelectorV2 furnitureType;
        [SerializeField]
        private long furnitureId;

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
            if (build != isBuild) return;
            // Map units that are not furniture are ignored before any check type is applied.
            if (!(mapUnit is FurnitureInstance furnitureInstance)) return;

            switch (checkType)
            {
                case CheckType.FurnitureType:
                    // A unit with no furniture data never matches the type or id filters.
                    if (furnitureInstance.furniture != null && furnitureType == furnitureInstance.furniture.FurnitureType)
                        AddOne();
                    break;
                case CheckType.FurnitureId:
                    if (furnitureInstance.furniture != null && furnitureId == furnitureInstance.furniture.Id)
                        AddOne();
                    break;
                case CheckType.AnyFurniture:
                    AddOne();
                    break;
            }
        }

        private enum CheckType
        {
            AnyFurniture,
            FurnitureType,
            FurnitureId,
        }
    }
}
