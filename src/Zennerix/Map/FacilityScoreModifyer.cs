/*
 * Defines pluggable rules that adjust a furniture item's score within a facility. Each subclass
 * receives the running score and tests its own condition against the furniture, the furniture
 * around it, its room or the facilities linked to that room. When the condition holds it adds
 * value or multiplies by value according to method; otherwise the score passes through unchanged.
 * No rule reads another, so results can be fed from one GetValue into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using PlaceFinderTools;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.Map
{
    [Serializable]
    public abstract class FacilityScoreModifyer
    {
        public abstract int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility);

        /// <summary>
        /// Values other than Add and Mutiply match no case and leave the score unchanged.
        /// </summary>
        public enum Method
        {
            Add,
            Mutiply
        }

        /// <summary>
        /// Contain applies a rule when its test holds and notContain when it does not;
        /// SameFurnitureInFacility instead reads them as the two sides of a count threshold.
        /// </summary>
        public enum Include
        {
            Contain,
            notContain,
        }
    }

    /// <summary>
    /// 固定數值的分數加成
    /// </summary>
    public class SetaticValue : FacilityScoreModifyer
    {
        public Method method;
        public int value;

        public override int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility)
        {
            // Applies with no condition; the compound assignment only changes the local parameter
            // and its result is returned, so Mutiply with value 3 turns 5 into 15.
            return method switch
            {
                Method.Add => CurrentValue += value,
                Method.Mutiply => CurrentValue *= value,
                _ => CurrentValue,
            };
        }
    }

    /// <summary>
    /// 家具附近有相同家具加成
    /// </summary>
    public class SameFurnitureInRange : FacilityScoreModifyer
    {
        public FurnitureTypeSelector furnitureSelect;
        public Method method;
        public int value;
        public int maxSearchRadius;

        public override int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility)
        {
            // PointSearch supplies the cells within maxSearchRadius of the furniture's position.
            var set = PlaceFinder.PointSearch(furniture.pos, maxSearchRadius);
            // A pooled HashSet gathers furniture from all those cells, so an item covering several
            // cells is checked once; it goes back to the pool before the score changes.
            var ICollection = FrameworkNs.PoolNs.CollectionPool.GetHashSet<FurnitureInstance>();
            bool has = false;
            foreach (var point in set)
            { MapModule.Instance.AddAllFurniture(point, ICollection); }
            foreach (var item in ICollection)
            {
                // The furniture itself is skipped, so only another item of the selected type
                // triggers the bonus.
                if (item == furniture)
                    continue;
                if (item.PlaceableBase.FurnitureType == furnitureSelect)
                {
                    has = true;
                    break;
                }
            }
            FrameworkNs.PoolNs.CollectionPool.Recycle(ICollection);
            if (has)
                switch (method)
                {
                    case Method.Add:
                        return CurrentValue += value;
                    case Method.Mutiply:
                        return CurrentValue *= value;
                }
            return CurrentValue;
        }
    }

    /// <summary>
    /// 家具計算同一棟房間內相同家具數量甚麼值做計算
    /// </summary>
    public class SameFurnitureInFacility : FacilityScoreModifyer
    {
        public FurnitureTypeSelector furnitureSelect;

        public int NeedSameCount;
        public Method method;
        public int value;
        public Include include = Include.Contain;

        public override int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility)
        {
            int c = 0;
            //對房間以內的途行
            foreach (var item in facility.Room.FurnitureInstances)
            {
                if (item.PlaceableBase.FurnitureType == furnitureSelect)
                    c++;

                if (item == furniture)
                    break;
            }
            bool isRange = false;
            switch (include)
            {
                case Include.Contain:
                    // With NeedSameCount 2, the third matching item gets c 3 and the bonus under
                    // Contain, while the first two get it only under notContain.
                    isRange = c > NeedSameCount;
                    break;
                case Include.notContain:
                    isRange = c <= NeedSameCount;
                    break;
            }
            if (isRange)
                switch (method)
                {
                    case Method.Add:
                        return CurrentValue += value;
                    case Method.Mutiply:
                        return CurrentValue *= value;
                }
            return CurrentValue;
        }
    }

    /// <summary>
    /// 是否設置在特定的房間內
    /// </summary>
    public class PutOnSpecifiedFacility : FacilityScoreModifyer
    {
        public List<FacilityTypeSelector> facilityType;
        public Include include = Include.Contain;
        public Method method;

        public int value;

        public override int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility)
        {
            bool isTrueType = false;
            switch (include)
            {
                case Include.Contain:
                    // facilityType lists the accepted types and the facility's own type is tested
                    // against it.
                    isTrueType = facilityType.Contains(facility.Facility.facilityType);
                    break;

                case Include.notContain:
                    isTrueType = !facilityType.Contains(facility.Facility.facilityType);
                    break;
            }
            if (isTrueType)
                switch (method)
                {
                    case Method.Add:
                        return CurrentValue += value;

                    case Method.Mutiply:
                        return CurrentValue *= value;
                }
            return CurrentValue;
        }
    }

    public class FacilityLinkToFacility : FacilityScoreModifyer
    {
        public List<FacilityTypeSelector> facilityType;
        public Include include = Include.Contain;
        public Method method;
        public int value;

        public override int GetValue(int CurrentValue, FurnitureInstance furniture, MapFacility facility)
        {
            bool isTrueType = false;
            // Only linked areas that are rooms with a registered MapFacility are tested, and the
            // first matching type ends the scan.
            foreach (var item in facility.Room.linkArea)
            {
                if (item is not Room room)
                    continue;
                if (!MapModule.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out var mapFacility))
                    continue;
                if (facilityType.Contains(mapFacility.Facility.facilityType))
                {
                    isTrueType = true;
                    break;
                }
            }
            switch (include)
            {
                case Include.Contain:
                    break;

                case Include.notContain:
                    // Inverting after the scan means notContain applies when no linked facility
                    // matches, which includes a room with no links at all.
                    isTrueType = !isTrueType;
                    break;
            }
            if (isTrueType)
                switch (method)
                {
                    case Method.Add:
                        return CurrentValue += value;
                    case Method.Mutiply:
                        return CurrentValue *= value;
                }
            return CurrentValue;
        }
    }
}
