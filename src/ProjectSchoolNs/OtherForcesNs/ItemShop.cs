/*
 * Runs a shop whose limited stock is built from the serialized group of item stacks. OnInitForce
 * binds the new, current and count lists to persisted data, rebuilds sellItemDict from sellItems,
 * subscribes to day start and schedules UnlockItem for the next frame. UnlockItem drops items the
 * school has already unlocked and skips items on the shelves of any surviving friendly school. It
 * adds the rest to sellItemDict with AddCountPerDay 1, MaxCount from the stack count and a price
 * of one and a half times the item's trade value.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{    
    public class ItemShop : Shop,IBeforeBuildConfig
    {
        [SerializeField]
        public List<ItemStack> group;
       
        public int FriendlySchoolLevel;
        protected override void OnInitForce(DynamicPorperty data)
        {
            // Keys combine the asset name and Id so each shop instance stores its own lists in the
            // shared data.
            NewItem = new DynamicPorpertyAgent<List<GameItem>>(data,
                  $"{name}{Id}_newItem",
                  new List<GameItem>());

            CurrentItem = new DynamicPorpertyAgent<List<GameItem>>(data,
               $"{name}{Id}_currentItem",
               new List<GameItem>());

            CurrentItemCount = new DynamicPorpertyAgent<List<int>>(data,
                 $"{name}{Id}_currentItemCount",
                 new List<int>());

            // Cleared before refilling so a repeated init keeps no entries from earlier data; a
            // later duplicate ItemId in sellItems overwrites the earlier one.
            sellItemDict.Clear();
            if(sellItems != null)
            {
                foreach(var itemInfo in sellItems)
                {
                    sellItemDict[itemInfo.ItemId] = itemInfo;
                }
            }
           
            // Deferred by one frame and passed false so the first unlock pass does not mark any
            // items as new.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
            {
                UnlockItem(false);
            });
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            isInit = true;
        }
        
        public override void AddItem()
        {
            base.AddItem();
        }
        /// <summary>
        /// 学校中各类解锁当前限量商店物品
        /// </summary>
        public override void UnlockItem(bool Notify = true)
        {
            base.UnlockItem(true);
            HashSet<ItemStack> allshelfItems = new();
            // Items unknown to GameItemModule are skipped entirely; items that are already
            // unlocked are removed from the sale list so they cannot be bought again.
            foreach(var item in group)
            {
                if(Module<GameItemModule>.Instance.TryGetGameItemById(item.GameItem.Id, out GameItem gameitem))
                {
                    if(Module<GameItemModule>.Instance.UnlockedManagermentCoreItems.Contains(item.GameItem.Id))
                    {
                        //已解锁管理核心物品
                        sellItemDict.Remove(item.GameItem.Id);
                    }
                    else if(Module<GameItemModule>.Instance.UnlockedSaleableItems.Contains(item.GameItem.Id))
                    {
                        //已解锁可出售物品
                        sellItemDict.Remove(item.GameItem.Id);
                    }
                    else if(Module<ClothModule>.Instance.unlockPart.Contains(item.GameItem))
                    {
                        //已解锁可装修物品
                        sellItemDict.Remove(item.GameItem.Id);
                    }
                    else if(Module<ClothModule>.Instance.unlockSet.Contains(item.GameItem))
                    {
                        //已解锁可装修物品
                        sellItemDict.Remove(item.GameItem.Id);
                    }
                    else
                    {
                        allshelfItems.Add(item);
                    }
                }
            }
            // Destroyed schools are ignored, so their shelf items become available here again.
            foreach(FriendlySchoolInstance f in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                if(!f.isDestory)
                {
                    //友校货架仅包含上架货架
                    if(f.items != null)
                    {
                        foreach(ItemStack item in f.items)
                        {
                            // Matches by GameItem, so every stack of the same item is removed
                            // whatever its count.
                            allshelfItems.RemoveWhere(t => t.GameItem == item.GameItem);
                        }
                    }               
                }
            }
            //最后拓展物品
            foreach(var item in allshelfItems)
            {
                // Only items not already listed get a generated entry, so configured sellItems
                // keep their own prices and limits.
                if(!sellItemDict.ContainsKey(item.GameItem.Id))
                {
                    BigMapShopItemV2 bigMapShopItem = new BigMapShopItemV2();
                    bigMapShopItem.ItemId = item.GameItem.Id;
                    bigMapShopItem.UnlocksmoothLv = 0;
                    bigMapShopItem.AddCountPerDay = 1;
                    bigMapShopItem.MaxCount = item.Count;
                    // Truncates to int: a trade value of 10 gives 15, and a trade value of 7 gives
                    // 10.
                    bigMapShopItem.Price = (int)(item.GameItem.TradeValue * 1.5);


                    if(!sellItemDict.ContainsKey(item.GameItem.Id))
                    {
                        sellItemDict.Add(item.GameItem.Id, bigMapShopItem);
                    }
                    else
                    {
                        sellItemDict[item.GameItem.Id] = bigMapShopItem;
                    }
                    if(Notify)
                    {
                        // Only added when Notify is true; the deferred init call passes false.
                        NewItem.value.Add(item.GameItem);
                    }

                    // CurrentItem and CurrentItemCount are parallel lists, so each new item
                    // appends a count of 1 at the same index.
                    if(!CurrentItem.value.Contains(item.GameItem))
                    {
                        CurrentItem.value.Add(item.GameItem);
                        CurrentItemCount.value.Add(1);
                    }
                }
            }
        }
    }
}
