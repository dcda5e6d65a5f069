/*
 * Sells unlock items for furniture the player hasn't unlocked yet. On init it rebuilds its sale
 * table from sellItems, schedules UnlockItem for the next frame and subscribes to day starts.
 * UnlockItem narrows the group's furniture to pieces that are still locked, not held by any
 * surviving friendly school, and not in any listed tech-level group. It wraps each remaining piece
 * in a GameItem and lists it as a single unit at one and a half times its trade value.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix.Common;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.OtherForcesNs
{
    
    public class FurnitureShop : Shop, IBeforeBuildConfig
    {
        public FurnitureIdGroup group;
        [FurnitureSelectorAttribute]
        public List<long> Ids
        {
            // Null when no group is assigned.
            get => group?.Ids;
        }
        public int[] TechLevel;

        public int FriendlySchoolLevel;
        protected override void OnInitForce(DynamicPorperty data)
        {
            // Stored lists are keyed by shop name plus Id, so each shop keeps its own.
            NewItem = new(data, name + Id + "_newItem", new List<GameItem>());
            CurrentItem = new(data, name + Id + "_currentItem", new List<GameItem>());
            CurrentItemCount = new(data, name + Id + "_currentItemCount", new List<int>());
            sellItemDict.Clear();
            if (sellItems != null)
            {
                for (int i = 0; i < sellItems.Length; i++)
                {
                    var item = sellItems[i];
                    sellItemDict[item.ItemId] = item;
                }
            }
            // Deferred by one frame and run without new-item notification.
            FrameworkNs.Singleton<FrameworkNs.TimerManager>.Instance.AddNextFrameCall(() => { UnlockItem(false); });
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            isInit = true;
        }
        public override void UnlockItem(bool Notify = true)
        {
            base.UnlockItem(Notify);
            var furnitureTemplate = new HashSet<Furniture>();
            foreach (var VARIABLE in group.Ids)
            {
                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(VARIABLE, out var template))
                {
                    // Already unlocked furniture is taken off sale and skipped.
                    if (Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(template as Furniture))
                    {
                        sellItemDict.Remove(VARIABLE);
                        continue;
                    }

                    furnitureTemplate.Add(template as Furniture);
                }
            }

            // Furniture held by a surviving friendly school is left for that school's death reward
            // instead of being sold here.
            foreach (var VARIABLE in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                if (VARIABLE.isDestory)
                    continue;
                if(ReferenceEquals(VARIABLE.furnitures, null))
                    continue;
                foreach (var VARIABLE1 in VARIABLE.furnitures)
                {
                    if (furnitureTemplate.Contains(VARIABLE1))
                        furnitureTemplate.Remove(VARIABLE1);
                }
            }
            // Furniture in any listed tech-level group is also excluded.
            foreach (var VARIABLE in TechLevel)
            {
                foreach (var item in FrameworkNs.Module<GameModeModule>.Instance.buildingStyleGroup.GetFurnitrueGroupByLevel(VARIABLE).Ids)
                {
                    if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(item, out var temp))
                    {
                        furnitureTemplate.Remove(temp as Furniture);
                    }
                }
            }
            foreach (var VARIABLE1 in furnitureTemplate)
            {

                GameItem tmp = null;
                if (Module<GameItemModule>.Instance.TryGetGameItemById(VARIABLE1.Id, out var item))
                {
                    tmp = item;
                }
                else
                {
                    // A missing item is created at runtime and registered by furniture Id; each
                    // creation also overwrites the single name-keyed entry.
                    tmp = ScriptableObject.CreateInstance<GameItem>();
                    Module<GameItemModule>.Instance.loadedGameItems[VARIABLE1.Id] = tmp;
                    Module<GameItemModule>.Instance.loadedNamrGameItems["ShopFurnitureItem"] = tmp;

                    tmp.Id = VARIABLE1.Id;
                    tmp.DebugNameI18n = VARIABLE1.FurnitureNameI18n;
                    tmp.CommentsI18n = VARIABLE1.CommentsI18n;
                    tmp.Icon = VARIABLE1.icon;
                    tmp.behaviour = new List<GameItemBehaviour>();

                    // Adding the item to the bag unlocks the furniture and then destroys the item.
                    var temp1 = new TriggerOnAddBag();
                    var unlockFurnitureEvent = new UnlockFurnitureEvent();
                    unlockFurnitureEvent.furniture = VARIABLE1;
                    temp1.onAddBagTrigger = unlockFurnitureEvent;
                    temp1.DestoryItemOnTrigger = true;

                    tmp.behaviour.Add(temp1);


                }
                // Items already on sale are skipped, so repeated calls neither duplicate entries
                // nor reset counts.
                if (!CurrentItem.value.Contains(tmp))
                {
                    // One unit at a time, e.g. a TradeValue of 200 gives a price of 300.
                    var shop = new BigMapShopItemV2()
                    {
                        ItemId = tmp.Id,
                        UnlocksmoothLv = 0,
                        AddCountPerDay = 1,
                        MaxCount = 1,
                        Price = (int)(1.5 * VARIABLE1.TradeValue),
                    };
                    if (sellItemDict.ContainsKey(tmp.Id) == false)
                    {
                        sellItemDict.Add(tmp.Id, shop);
                    }
                    else
                    {
                        sellItemDict[tmp.Id] = shop;
                    }
                    if (Notify)
                    {
                        NewItem.value.Add(tmp);
                    }

                    if (!CurrentItem.value.Contains(tmp))
                    {
                        CurrentItem.value.Add(tmp);
                        CurrentItemCount.value.Add(1);
                    }


                }
            }

        }
    }
}
