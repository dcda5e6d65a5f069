/*
 * Shop listing for one furniture item; GetPrice scales the base Price by the current game preset's
 * BuyValueFactor, truncating toward zero.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [Serializable]
    public class BigMapShopFurnitureV2
    {
        [FurnitureSelector]
        public long ItemId;
        public int Price = 10;
        public int GetPrice { get => (int)(Price * Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor); }

        public float UnlocksmoothLv;
    }
}
