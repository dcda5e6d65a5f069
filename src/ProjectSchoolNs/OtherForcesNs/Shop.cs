/*
 * Shop force that keeps a stock of game items, restocks it each game day and turns purchases into
 * currency spending and relation growth. OnInitForce builds sellItemDict from sellItems, binds
 * three data-backed lists and subscribes to the day start; OnReleaseForce unsubscribes. Each day,
 * UnlockItem lists newly eligible items with zero stock, and then AddItem raises stock.
 * CurrentItem and CurrentItemCount are parallel lists: index i of one matches index i of the
 * other.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Common;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [CreateAssetMenu(fileName = "OtherForces_Shop", menuName = "DataTable/GamePlay/OtherForces/OtherForces_Shop")]
    public class Shop : OtherForces
    {
        /// <summary>
        /// Rebuilt from sellItems in OnInitForce and keyed by item id, so a duplicate id keeps the
        /// later entry.
        /// </summary>
        public Dictionary<long, BigMapShopItemV2> sellItemDict = new();
        public Dictionary<long, BigMapShopItemV2> SellItemDict => sellItemDict;
        [NonSerialized] public bool isInit;
        [SerializeField] public BigMapShopItemV2[] sellItems;
        public CurrencyType useCurrencyType;

        /// <summary>
        /// 当前上货
        /// </summary>
        [NonSerialized] public DynamicPorpertyAgent<List<GameItem>> CurrentItem;

        /// <summary>
        /// 当前存货
        /// </summary>
        [NonSerialized] public DynamicPorpertyAgent<List<int>> CurrentItemCount;

        /// <summary>
        /// 新上货
        /// </summary>
        [NonSerialized] public DynamicPorpertyAgent<List<GameItem>> NewItem;

        /// <summary>
        /// 覆盖 存在时会覆盖默认曲线
        /// </summary>
        public bool overwrideShop = false;

        /// <summary>
        /// 覆盖曲线
        /// </summary>
        public AnimationCurve ShopRelationGrowCurve = null;

        /// <summary>
        /// 购买商品
        /// </summary>
        /// <param name="item">商品信息</param>
        public void BuyItem(GameItem item, int BuyCount)
        {
            // An item missing from sellItemDict costs 0 but is still granted, and its stock is
            // still reduced.
            int price = GetPrice(item) * BuyCount;
            for (int i = 0; i < CurrentItem.value.Count; i++)
            {
                if (CurrentItem.value[i] == item)
                {
                    CurrentItemCount.value[i] -= BuyCount;
                    // Stock is clamped at zero; buying more than is in stock is not blocked here.
                    CurrentItemCount.value[i] = Mathf.Max(CurrentItemCount.value[i], 0);
                }
            }
            Module<SchoolModule>.Instance.ModifyCurrency(useCurrencyType, -price, MoneyUseType.other);
            for (int i = 0; i < BuyCount; i++)
            {
                Module<GameItemModule>.Instance.GetOrUnlockItem(item);
            }
            AnimationCurve curve = Framework.ConfigMgr.GetConfig<OtherForcesModuleConfig>().ShopRelationGrowCurve;
            if (overwrideShop)
            {
                curve = ShopRelationGrowCurve;
            }

            // Spending becomes relation: the curve gives the currency needed per relation point,
            // and each pass pays for the rest of the current point. Example: Relation 0.253 gives
            // CurrKValue 25.3 and floatK 0.7; if the curve needs 50 and remain is 20, floatK
            // becomes 20/50 × 0.7 = 0.28, and relation rises by 0.0028.
            float remain = price;
            while (remain > 0)
            {
                float CurrKValue = Relation * 100;
                float needKValue = curve.Evaluate(CurrKValue);

                int IntKValue = (int)CurrKValue;
                float floatK = 1 - (CurrKValue - IntKValue);
                if (needKValue > remain)
                {
                    floatK = remain / needKValue * floatK;
                    remain = 0;
                }
                else
                {
                    remain -= needKValue;
                }
                ModifyRelation(floatK / 100);

                if (remain <= 0) break;
            }
        }

        public override string InspectorUIName => "ShopInspector";
        /// <summary>
        /// 获取价格
        /// </summary>
        /// <param name="item">商品信息</param>
        /// <returns>价格</returns>
        private int GetPrice(GameItem item)
        {
            if (sellItemDict.ContainsKey(item.Id))
            {
                // Example: a GetPrice of 10 with a coefficient of 0.85 gives floor(8.5) = 8.
                return Mathf.FloorToInt(sellItemDict[item.Id].GetPrice * GetPriceCoefficient());
            }
            return 0;
        }

        public float GetPriceCoefficient() => Framework.ConfigMgr.GetConfig<OtherForcesModuleConfig>().ShopValueByRelationCurve.Evaluate(Relation);

        protected override void OnInitForce(DynamicPorperty data)
        {
            base.OnInitForce(data);
            NewItem = new(data, $"{name}{Id}_newItem", new());
            CurrentItem = new(data, $"{name}{Id}_currentItem", new());
            CurrentItemCount = new(data, $"{name}{Id}_currentItemCount", new());
            sellItemDict.Clear();
            if (sellItems != null)
            {
                for (int i = 0; i < sellItems.Length; i++)
                {
                    var item = sellItems[i];
                    sellItemDict[item.ItemId] = item;
                }
            }
            // Removed again in OnReleaseForce; isInit keeps OnDataStart from acting before this
            // point.
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            isInit = true;
        }

        public bool LoadArchiveRefresh;

        protected override void OnReleaseForce()
        {
            if (Module<TimeModule>.Instance != null)
                Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
            base.OnReleaseForce();
        }
        public void OnGameDayStart(int day)
        {
            // Exceptions are logged rather than rethrown, so a failing shop does not stop later
            // OnGameDayStart handlers.
            try
            {
                OnDataStart(day);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        void OnDataStart(int day)
        {
            if (!isInit) return;
            if (!sellItemDict.IsNotNullOrEmpty()) return;
            // Unlocking runs before restocking, so an item unlocked today gets its first
            // AddCountPerDay in the same call.
            UnlockItem(true);
            AddItem();
        }


        /// <summary>
        /// 解锁物品
        /// </summary>
        public virtual void UnlockItem(bool Notify = true)
        {
            bool smoothLvChanged = false;
            foreach (var (_, config) in sellItemDict)
            {
                // Items whose unlock level is above the school's SmoothLv are skipped until a
                // later day.
                if (Module<SchoolModule>.Instance.SmoothLv < config.UnlocksmoothLv) continue;
                // Only items not already listed by id are considered, so repeated days do not
                // duplicate entries.
                if (CurrentItem.value.FindIndex(t => t.Id == config.ItemId) < 0)
                {
                    if (!Module<GameItemModule>.Instance.TryGetGameItemById(config.ItemId, out GameItem gameItem)) continue;
                    if (gameItem.shopCondition != null)
                    {
                        if (!gameItem.shopCondition.CheckCondition(new()).IsPassed) continue;
                    }
                    if (Notify)
                    {
                        NewItem.value.Add(gameItem);
                    }
                    if (!CurrentItem.value.Contains(gameItem))
                    {
                        CurrentItem.value.Add(gameItem);
                        // The zero count is added together with the item to keep the parallel
                        // lists aligned.
                        CurrentItemCount.value.Add(0);
                    }
                    if (config.UnlocksmoothLv != 0)
                    {
                        smoothLvChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// 增加物品
        /// </summary>
        public virtual void AddItem()
        {
            for (int i = 0; i < CurrentItem.value.Count; i++)
            {
                GameItem item = CurrentItem.value[i];
                if (!sellItemDict.TryGetValue(item.Id, out var s))
                {
                    continue;
                }
                int current = CurrentItemCount.value[i];
                GameItem gameItem = CurrentItem.value[i];
                // Items whose shop condition fails today are not restocked. Example: stock 3,
                // AddCountPerDay 2 and MaxCount 4 give Clamp(5, 0, 4) = 4.
                if (!gameItem || gameItem.shopCondition == null || gameItem.shopCondition.CheckCondition(new()).IsPassed)
                    CurrentItemCount.value[i] = Mathf.Clamp(current + s.AddCountPerDay, 0, s.MaxCount);
            }
        }
    }
}
