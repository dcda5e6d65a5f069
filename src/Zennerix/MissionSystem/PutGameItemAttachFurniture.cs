/*
 * Mission node that creates count copies of a game item. Each copy is attached to a randomly
 * chosen furniture of the selected type, at that furniture's position plus an offset and with a
 * random yaw. SaveItem sets the items' NeedSave and IsMissionItem flags.
 */
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class PutGameItemAttachFurniture : MissionActionNode
    {
        public GameItem item;

        public int count;

        public Vector3 offset;

        public bool SaveItem;
        public FurnitureTypeSelectorV2 furnitureType;
        public int holdStyleID;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The list is borrowed from a pool and returned when the using scope ends.
            using var collectionScope = CollectionPool.GetCollectionScope(out List<FurnitureInstance> list);

            Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(furnitureType,list);
            if (list == null || list.Count <= 0)
            {
                return;
            }
            var listCount = list.Count;
            // Choices are independent, so one furniture can receive several items; for example,
            // count 3 with 2 furniture puts at least two items on the same one.
            for (int i = 0; i < this.count; i++)
            {
                int index = UnityEngine.Random.Range(0, listCount);
                var furniture = list[index];
                var resultItem = Module<GameItemModule>.Instance.CreateGameItem(item, furniture.GetPosition() + offset,
                   UnityEngine.Random.Range(0, 360), true);
                resultItem.AttchFurnitureByHoldStyleID(furniture, holdStyleID);


                resultItem.NeedSave = SaveItem;
                resultItem.IsMissionItem = SaveItem;

                // The colliders of selectable behaviours are reset after the item is attached.
                foreach (var itemBahaviour in resultItem.behaviourList)
                {
                    if(itemBahaviour is SelectableGameItem selecter)
                    {
                        selecter.ResetCollider();
                    }
                }
            }
        }
    }
}
