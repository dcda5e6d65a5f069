/*
 * Tracks which game item instances sit on a furniture's slots and saves them by instance id. items
 * maps a slot index to an item or null. OnInit adds one null entry per slot and registers the
 * stack in StackDic under its holdType, and OnFurnitureDestory detaches the items and unregisters
 * it. StoreItem fills the lowest empty key, or appends a key past the slots when canOverload is
 * set. isFull is recomputed after each load, store or take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
   
    
    [PersistentObject]
    public class GameItemStack : FurnitureBehaviour, I_FollowableTarget
    {
        public string holdType;
        public List<Transform> itemsSlot;
        /// <summary>
        /// Keys stay contiguous from 0, which the loops bounded by items.Count rely on.
        /// </summary>
        public Dictionary<int, GameItemInstance> items;
        public bool canOverload;
        public bool isFull = false;

        public void AutoCollect()
        {
            itemsSlot.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                itemsSlot.Add(transform.GetChild(i));
            }
        }
        
        /// <summary>
        /// Restores items by instance id. Ids not found in the item list, or past the slot count
        /// without canOverload, leave the slot empty.
        /// </summary>
        public override void LoadPO(string str)
        {
            var po = JsonUtility.FromJson<GameItemStackPO>(str);
            // All entries are cleared and each slot is reset to null before loading, so a save
            // with fewer ids leaves the remaining slots empty.
            items.Clear();
            for (int i = 0; i < itemsSlot.Count; i++)
            {
                items[i] = null;
            }
            if (po != null)
            {
                if (po.dataList != null && po.dataList.Length > 0)
                {
                    for (int i = 0; i < po.dataList.Length; i++)
                    {
                        // Without canOverload, ids beyond the slot count are dropped. For example,
                        // 5 saved ids on 4 slots keep the first 4.
                        if (i < itemsSlot.Count || canOverload)
                        {
                            GameItemInstance item = null;
                            Module<GameItemModule>.Instance.ItemList.TryGetValue(po.dataList[i], out item);
                            items[i] = item;
                            if (item != null)
                            {
                                items[i] = item;
                                item.AttchGameItemStack(this);
                            }
                        }
                    }
                }
            }
            isFull = CheckIsFull();
        }

        public override string SavePO()
        {
            GameItemStackPO po = new GameItemStackPO();
            // Empty slots keep the default 0 in dataList. Indices match slot keys, so LoadPO
            // restores each item to the same slot.
            po.dataList = new long[items.Count];
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] != null)
                    {
                        po.dataList[i] = items[i].InstanceId;
                    }
                }
            }

            return JsonUtility.ToJson(po);
        }

        protected override void OnInit()
        {
            items = new Dictionary<int,GameItemInstance>();
            for (int i = 0; i < itemsSlot.Count; i++)
            {
                items[i] = null;
            }
            base.OnInit();
            if (!Module<GameItemModule>.Instance.StackDic.ContainsKey(holdType))
                Module<GameItemModule>.Instance.StackDic[holdType] = new List<GameItemStack>();
            // Each initialized stack appends itself to the shared list for its holdType, and the
            // list is created on first use.
            Module<GameItemModule>.Instance.StackDic[holdType].Add(this);
        }

        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            // The entries are copied with ToArray before the loop, so changes made to items while
            // detaching do not disturb the iteration.
            foreach (var item in (items.ToArray()))
            {
                if (item.Value != null)
                {
                    item.Value.DeattchAll();
                }
            }
            if (Module<GameItemModule>.Instance.StackDic.ContainsKey(holdType))
                Module<GameItemModule>.Instance.StackDic[holdType].Remove(this);
        }

        public bool CheckIsFull()
        {
            // Only real slots are checked, so overload entries past itemsSlot.Count have no effect
            // on isFull.
            for (int i = 0; i < itemsSlot.Count; i++)
            {
                if (items[i] == null)
                {
                    return false;
                }
            }

            return true;
        }
        
        public int StoreItem(GameItemInstance item)
        {
            int index = -1;
            
            bool stored = false;
            // Example: with slots {0:A, 1:null, 2:B}, the item goes to key 1 and 1 is returned. If
            // all three were taken, canOverload adds key 3 and returns 3; without it, -1 is
            // returned and nothing is stored.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null)
                {
                    items[i] = item;
                    stored = true;
                    index = i;
                    break;
                }
            }
            if (!stored && canOverload)
            {
                index = items.Count;
                items[items.Count] = item;
            }

            isFull = CheckIsFull();
            return index;
        }
        
        public void TakeItem(GameItemInstance item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Every key holding this item is cleared, not just the first.
                if (items[i] == item)
                {
                    items[i] = null;
                }
            }

            isFull = CheckIsFull();
        }
        
        public Vector3 GetCurItemPosition(GameItemInstance item)
        {
            // The item's stack index is clamped to the slot range, so overload items past the last
            // slot share that slot's position.
            var index = Mathf.Clamp(item.attachStackIndex,0, itemsSlot.Count - 1);
            return itemsSlot[index].position;
        }
        
        public Quaternion GetCurItemRotation(GameItemInstance item)
        {
            var index = Mathf.Clamp(item.attachStackIndex,0, itemsSlot.Count - 1);
            return itemsSlot[index].rotation;
        }
        
        public Vector3 GetCurItemScale(GameItemInstance item)
        {
            return Vector3.one;
        }

        #region 实现火焰目标接口
        public float FireCoefficient { get; set; }
        public float HP { get; set; }
        public float MaxHP { get; set; }
        public bool IsDestroy { get; }
        public Vector3 GetPosition()
        {
            return CurrentFurniture.GetPosition();
        }
        #endregion

        [Serializable]
        public class GameItemStackPO
        {
            public long[] dataList;
        }
    }
}
