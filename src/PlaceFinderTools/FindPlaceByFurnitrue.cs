/*
 * Four place-finding configurations each override Find to turn a start grid position into a Place.
 * Two of them ask the map module for furniture near the start, by template id or by furniture
 * type, and can filter by the facility of the owning room. They build a Place at the first
 * furniture that passes, with slots grouped by slot type. The other two build a Place without
 * searching, either offset from the start or at a fixed world position. The searches borrow a
 * pooled list and dictionary through using scopes, so both are returned when Find exits.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs;
using FrameworkNs;

namespace PlaceFinderTools
{
    public class FindPlaceByFurnitrueTemplete : FindPlaceConfig , ISerializationCallbackReceiver
    {
        [FacilitySelector]
        public long FacilityId;
        [FurnitureSelector]
        public long FurnitureId;
        /// <summary>
        /// Legacy serialized fields, read only by OnAfterDeserialize to fill the id fields.
        /// </summary>
        [SerializeField,ObsoleteAttribute]
        string FacilityGuid;
        [SerializeField,ObsoleteAttribute]
        PlaceableBase furnitureTemplete;
        /// <summary>
        /// Search radius; Find treats zero as 50.
        /// </summary>
        public float range = 50; 
        private bool debug { get; set; }
        public Vector3Int CreatePlaceSize;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Migration runs only while the id is still zero, so an id that is already set is
            // never overwritten; an unparsable FacilityGuid leaves FacilityId at zero.
            if (FacilityId == 0 && Guid.TryParse(FacilityGuid, out var guid))
            {
                FacilityId = Utilities.ConvertGuid2Int64(guid);
            }

            if (FurnitureId == 0 && furnitureTemplete != null)
            {
                FurnitureId = furnitureTemplete.Id;
            }
        }

        public override Place Find(Vector3Int StartPos) 
        {
            // The replacement is written back to the field, so later calls see 50 rather than
            // zero.
            if (range == 0)range = 50;
            // The pooled list goes back to the pool when Find returns, so the Place keeps arrays
            // copied from it, never the list itself.
            using var find = CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var findFurnitureList);
            // StartPos is passed as a grid position here, while the type-based finder converts it
            // to a world position first.
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTempleteAndGridPos(findFurnitureList, FurnitureId, StartPos, range);
            if (findFurnitureList.Count <= 0)
            {
                return null;
            }

            for (int i = 0; i < findFurnitureList.Count; i++)
            {
                FurnitureInstance findFurnInstance = findFurnitureList[i];
                //如果没找到对的设施
                if (FacilityId != 0)
                {
                    var findFurnitureMap = findFurnInstance.Owner as Room;
                    if (findFurnitureMap == null || findFurnitureMap.facility == null || findFurnitureMap.facility.Facility == null ||
                        findFurnitureMap.facility.Facility.Id != FacilityId)
                    {
                        continue;
                    }                   
                }

                // The Place takes the furniture's position and direction, with the configured
                // size.
                var place = new Place();
                var b = place.bounds;
                b.position = findFurnInstance.pos;
                b.size = CreatePlaceSize;
                place.bounds = b;
                place.dir = findFurnInstance.dir;
                    
                using var basePools = CollectionPool.GetCollectionScope<Dictionary<InteractiveSlotSelectorV2, List<InteractiveSlot>>>(out var baseGroups);
                // Slots are collected from every furniture in the search result, not only from the
                // one that passed the filter. Slots of types A and B on one furniture and type A
                // on another give A holding two slots and B holding one.
                foreach (var basePlace in findFurnitureList)
                {
                    foreach (var mapStatue in basePlace.interactiveSlot)
                    {
                        if (!baseGroups.TryGetValue((InteractiveSlotSelectorV2)mapStatue.Type, out var group))
                        {
                            group = new List<InteractiveSlot>();
                            baseGroups.Add((InteractiveSlotSelectorV2)mapStatue.Type, group);
                        }

                        group.Add(mapStatue);
                    }
                }

                place.furnitures = new Dictionary<InteractiveSlotSelectorV2, InteractiveSlot[]>();
                foreach (var mapStatueStubGroup in baseGroups)
                {
                    place.furnitures.Add(mapStatueStubGroup.Key, mapStatueStubGroup.Value.ToArray());
                }

                // Only the first furniture that passes the filter is used, in the order the search
                // returned them.
                return place;
            }

            // Reached when furniture was found but none passed the facility filter.
            return null;
        }
    }

    [OdinSerializeFlag]
    public class FindPlaceByFurnitrueType : FindPlaceConfig
    {
        public FacilityTypeSelector FacilityType;
        public FurnitureTypeSelector furnitureType;
        public float range = 50; 
        public InteractiveSlotSelector InteractiveSlotSelector;
        public bool SetPlaceToSlot;
        public Vector3Int CreatePlaceSize;

        public override Place Find(Vector3Int StartPos)
        {
            if (range == 0)range = 50;
            using var find = CollectionPool.GetCollectionScope<List<FurnitureInstance>>(out var findFurnitureList);
            // Unlike the template finder, the start is converted to a world position before the
            // search.
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByTypeAndPos(findFurnitureList, furnitureType, StartPos.GridPosToworldPos(), range);
            if (findFurnitureList.Count <= 0)
            {
                return null;
            }

            for (int i = 0; i < findFurnitureList.Count; i++)
            {
                FurnitureInstance findFurnInstance = findFurnitureList[i];
                //如果没找到对的设施
                if (FacilityType.FacilityTypeID != 0)
                {
                    var findFurnitureMap = findFurnInstance.Owner as Room;
                    if (findFurnitureMap == null || findFurnitureMap.facility == null || findFurnitureMap.facility.Facility == null ||
                        findFurnitureMap.facility.Facility.facilityType != FacilityType)
                    {
                        continue;
                    }
                }
                
                InteractiveSlot stub = null;

                // With a slot type chosen, furniture is skipped unless it has a slot of that type,
                // and the first such slot is taken. With none chosen, the first slot is taken if
                // there is one, else stub stays null.
                if (this.InteractiveSlotSelector.InteractiveSlotTypeID != 0)
                {
                    if (findFurnInstance.interactiveSlot.IsNullOrEmpty())
                    {
                        continue;
                    }
                    
                    foreach (var mapStub in findFurnInstance.interactiveSlot)
                    {
                        if (mapStub.Type == this.InteractiveSlotSelector)
                        {
                            stub = mapStub;
                            break;
                        }
                    }

                    if (stub == null)
                    {
                        continue;
                    }
                }
                else if (!findFurnInstance.interactiveSlot.IsNullOrEmpty())
                {
                    stub = findFurnInstance.interactiveSlot[0];
                }
                
                var place = new Place();
                var b = place.bounds;
                b.position = findFurnInstance.pos;
                b.size = CreatePlaceSize;
                place.bounds = b;
                place.dir = findFurnInstance.dir;
                
                // Only when a slot was chosen does the Place get an offset to it.
                if (this.SetPlaceToSlot && stub)
                {
                    // A slot at (3,0,5) with a ground center at (2,0,4) gives an offset of
                    // (1,0,1).
                    var placeOffsetFromStubPos = stub.GetPosition() - place.GetWorldGroundCenter();
                    place.PlaceOffset = placeOffsetFromStubPos;
                }
                
                using var basePools = CollectionPool.GetCollectionScope<Dictionary<InteractiveSlotSelectorV2, List<InteractiveSlot>>>(out var baseGroups);
                // As in the template finder, slots from every found furniture are grouped by type,
                // including furniture that failed the filters.
                foreach (var basePlace in findFurnitureList)
                {
                    foreach (var mapStatue in basePlace.interactiveSlot)
                    {
                        if (!baseGroups.TryGetValue((InteractiveSlotSelectorV2)mapStatue.Type, out var group))
                        {
                            group = new List<InteractiveSlot>();
                            baseGroups.Add((InteractiveSlotSelectorV2)mapStatue.Type, group);
                        }

                        group.Add(mapStatue);
                    }
                }

                place.furnitures = new Dictionary<InteractiveSlotSelectorV2, InteractiveSlot[]>();
                foreach (var mapStatueStubGroup in baseGroups)
                {
                    place.furnitures.Add(mapStatueStubGroup.Key, mapStatueStubGroup.Value.ToArray());
                }

                // The first furniture that passes both filters decides the Place; null follows
                // only if none passes.
                return place;
            }

            return null;
        }
    }

    public class JustCreateNewOne : FindPlaceConfig
    {
        public Vector3Int CreatePlaceSize;
        public Vector3Int offset;
        public override Place Find(Vector3Int StartPos) 
        {
            var place = new Place();
            // A start of (10,0,4) with an offset of (1,0,-2) puts the Place at (11,0,2).
            place.bounds.position = StartPos + offset;
            place.bounds.size = CreatePlaceSize;
            // No furniture is involved, so the Place has no direction and no slot groups.
            place.dir = FourDirAxis.None;
            return place;
        }
    }
     public class WorldStaticPosition : FindPlaceConfig
    {
        public Vector3 worldpos;
        public Vector3Int CreatePlaceSize;
        public FourDirAxis dir;

        public override Place Find(Vector3Int StartPos) 
        {
            var place = new Place();
            // StartPos is ignored; the stored world position is converted to a grid position on
            // every call.
            place.bounds.position = worldpos.WorldPosToGridPosToVector3Int();
            place.bounds.size = CreatePlaceSize;
            // The direction comes from the configured field rather than from any furniture.
            place.dir = dir;
            return place;
        }
    }
}
