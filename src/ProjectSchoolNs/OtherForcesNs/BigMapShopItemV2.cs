/*
 * Shop listing for one game item: base price, unlock smooth level, and the daily restock amount
 * and cap that Shop.AddItem applies.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [Serializable]
    public class BigMapShopItemV2
    {
        [ItemSelector]
        public long ItemId;
        public int Price = 10;
        /// <summary>
        /// The result truncates, so 10 × 1.25 = 12.5 gives 12.
        /// </summary>
        public int GetPrice { get => (int)(Price * Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor); }
        public float UnlocksmoothLv;
        public int AddCountPerDay;
        public int MaxCount;
    }
}
