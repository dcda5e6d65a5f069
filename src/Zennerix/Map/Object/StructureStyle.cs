/*
 * Base asset for structure styles, holding an id, localized text, an icon and a base price.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
    public abstract class StructureStyle : ScriptableObject
    {
        [UniqueId]
        public long id;
        public I18nText nameI18n;
        public I18nText descriptionI18n;
        public Sprite icon;
        public int buyPrice;

        [NonSerialized]
        public I_GameContentSources sources;

        /// <summary>
        /// The base price is scaled by BuyValueFactor, truncated and floored at 1. For example, 3 ×
        /// 0.2 = 0.6 truncates to 0 and becomes 1. Repair costs the same, and selling applies
        /// SellingLossFactor.
        /// </summary>
        public int GetBuyPrice => Mathf.Max(1, (int)(buyPrice * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor));

        public int GetRepairPrice()
        {
            return GetBuyPrice;
        }

        public int GetSellPrice()
        {
            return (int)(GetBuyPrice * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset.SellingLossFactor);
        }
    }
}
