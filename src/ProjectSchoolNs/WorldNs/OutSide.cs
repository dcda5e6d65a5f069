/*
 * Area for the space outside rooms; it holds furniture, window and interaction-slot lists that
 * stay null until they are assigned. Adding furniture registers its slots so FindInteractiveSlot
 * can search them, and removing it drops them again. OnFurnitureListChanged fires after either
 * call when asked to, and the area never selects a map layer.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zennerix.Map;

namespace ProjectSchoolNs.WorldNs
{
    public  class OutSide:Area
    {
        /// <summary>
        /// AddFurniture, RemoveFurniture and FindInteractiveSlot use these lists without a null
        /// check, so they must be assigned first; only FindFurnitures accepts a null list.
        /// </summary>
        public List<FurnitureInstance> furnitureList = null;//只做容器
        public List<FurnitureInstance> windowList = null;
        public List<InteractiveSlot> InteractiveSlotList = null;

        [CanBeNull] public Action OnFurnitureListChanged;

        /// <summary>
        /// Duplicate furniture returns before any slot is added, so one furniture's slots are not
        /// registered twice.
        /// </summary>
        public override void AddFurniture(FurnitureInstance furniture, bool InvokeAction)
        {
            if (furnitureList.Contains(furniture))
            {
                return;
            }

            furnitureList.Add(furniture);

            if (furniture.interactiveSlot != null)
            {
                foreach (var i in furniture.interactiveSlot)
                {
                    InteractiveSlotList.Add(i);
                }
            }

            if (InvokeAction)
                OnFurnitureListChanged?.Invoke();
        }

        /// <summary>
        /// Slots are removed even when the furniture was not in the list, and the callback fires
        /// whenever InvokeAction is set.
        /// </summary>
        public override void RemoveFurniture(FurnitureInstance furniture, bool InvokeAction)
        {
            if (furniture.interactiveSlot != null)
            {
                foreach (var i in furniture.interactiveSlot)
                {
                    InteractiveSlotList.Remove(i);
                }
            }

            furnitureList.Remove(furniture);
            if (InvokeAction)
                OnFurnitureListChanged?.Invoke();
        }

        /// <summary>
        /// Appends matches to the caller's list without clearing it, and skips null entries and
        /// entries without furniture data.
        /// </summary>
        public override void FindFurnitures(FurnitureTypeSelectorV2 type, List<FurnitureInstance> furnitureInstances)
        {
            if (furnitureList == null)
                return;
            foreach (var i in furnitureList)
            {
                if (i != null)
                    if (i.furniture != null && i.furniture.FurnitureType == type)
                    {
                        furnitureInstances.Add(i);
                    }
            }
        }

        /// <summary>
        /// Returns the first slot of the given type in insertion order, skips full slots when
        /// NeedNoFull is set, and returns null if no slot qualifies.
        /// </summary>
        public override InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
        {
            InteractiveSlot Result = null;

            foreach (InteractiveSlot i in InteractiveSlotList)
            {
                if (i.Type == SlotType)
                {
                    if (NeedNoFull)
                    {
                        if (i.isFull)
                        {
                            continue;
                        }
                    }

                    Result = i;
                    break;
                }
            }

            return Result;
        }

        public override string GetName()
        {
            return "OutSide";
        }

        public override MapLayer SelectedType => MapLayer.none;

        public OutSide() : base()
        {
        }
    }
}
