/*
 * Base asset for anything that can be placed on the map. It holds the id, level, health, name and
 * comment texts, icon, type, panel category, organization properties, environment changes, prices
 * and events. Subclasses supply the prefab, the pad occupancy, the build condition and the slot
 * types, and TakePrefabInstance instantiates whatever TakePrefab returns. Prices are derived from
 * BuyPrice through the game preset and the per-panel factors held by the furniture map sub-module;
 * the repair and sell prices build on the buy price.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.Map.Object;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs.MapNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    public abstract class PlaceableBase : SerializedScriptableObject, ISearchFilterable
    {
        public enum UIPanelType
        {
            common,
            especial,
            decorate,
            storage,
            hygiene,
            entertainment,
            windowsAndDoors,
            other,
            all,
            roof,
            plants,
            light,
            safety,
            publicChair,
            stairs,
            pillar,
            hidden,
            temperature,
            diningAndDrinking,
            festival,
        }

        [UniqueId] public long Id;
        public int Level = 1;
        public float MaxHp = 100;
        public float FireCoefficient = 1;
        // 图标之类的显示
        public I18nText FurnitureNameI18n;

        public Sprite icon;
        [Multiline(10)]
        public I18nText CommentsI18n;
        public FurnitureTypeSelectorV2 FurnitureType;

        public bool isFestival
        {
            // This depends only on the panel type, not on the festival id field.
            get { return uIPanelType == UIPanelType.festival; }
        }
        public OrganizationPorperty organizationProperty;
        [SerializeReference]
        public OrganizationPorperty.OrganizationPorpertyOverwride organizationPorpertyOverwride;
        public double AugmentBright;
        public float augmentnoise;
        public float augmenttTmperature;
        public bool isAutoTemperature;
        public float BuyPrice;
        public float TradeValue;
        public bool allowPlaceOutside;

        /// <summary>
        /// NonSerialized, so this is not stored with the asset.
        /// </summary>
        [NonSerialized] public I_GameContentSources sources;
        [I18nText(true)]
        public PlaceableEventBase onBuildEvent;

        [I18nText(true)]
        public PlaceableEventBase onTickEvent;

        [I18nText(true)]
        public PlaceableEventBase onDestoryEvent;

        [CharacterCommandSelector] public List<long> CommandIds;

        public bool IsEspecial;
        public UIPanelType uIPanelType;

        [FestivalSelector] public long festival;

        public int GetBuyPrice
        {
            get
            {
                // For example, BuyPrice 100, preset factor 1.2, panel factor 0.5 and delta 10 give
                // 100*1.2*0.5+10 = 70. A panel with no entry uses factor 1 and delta 0, and the
                // result is truncated and never goes below 1.
                return Mathf.Max(1, (int)(BuyPrice * Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor * (Module<MapModule>.Instance.MapFurnitureSubModule.priceFactorDict.GetValueOrDefault(uIPanelType)?.Value ?? 1) + (Module<MapModule>.Instance.MapFurnitureSubModule.deltaPriceDict.GetValueOrDefault(uIPanelType)?.Value ?? 0)));
            }
        }

        public int GetRepairPrice()
        {
            // Repairing costs the same as buying.
            return GetBuyPrice;
        }

        public int GetSellPrice(FurnitureInstance cur = null)
        {
            // Without an instance, the price is the buy price times the preset's selling loss
            // factor. For example, 70 with a factor of 0.5 gives 35.
            if (cur == null)
            {
                return (int)(this.GetBuyPrice * Module<GameModeModule>.Instance.GameStartParameter.Preset.SellingLossFactor);
            }

            float e = 0;
            // A quality of 0 or less adds nothing. Otherwise the curve value times the buy price
            // is added before the loss factor is applied: buy 70 and curve 0.2 give 14 extra, then
            // (70+14)*0.5 = 42.
            if (cur.quality > 0)
            {
                e = GetBuyPrice * Module<MapModule>.Instance.MapFurnitureSubModule.furnitureSubModuleConfig.priceByQualityCurve.Evaluate(cur.quality);
            }
            return (int)((this.GetBuyPrice + e) * Module<GameModeModule>.Instance.GameStartParameter.Preset.SellingLossFactor);
        }

        public abstract GameObject TakePrefab(Area owner);

        [PostI18nText]
        public string GetFurnitureName()
        {
            return FurnitureNameI18n.GetText();
        }

        [PostI18nText]
        public string GetComments()
        {
            return CommentsI18n.GetText();
        }

        public GameObject TakePrefabInstance(Area owner = null)
        {
            GameObject prefab = TakePrefab(owner);

            // Returns null when the subclass gives no prefab, so callers have to check the result.
            return prefab ? UnityEngine.Object.Instantiate(prefab) : null;
        }

        /// <summary>
        /// 老版的 占领块 大格子
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public abstract PadBlock[] GetPadOccupy(Vector3 pos, FourDirAxis dir);

        /// <summary>
        /// 获取可建筑条件
        /// </summary>
        /// <returns></returns>
        public abstract MapStateTempleteV2 GetBuildCondition();

        public bool IsMatch(string searchString)
        {
            // Matches against the text "Id_Name" with a case-sensitive search, so a query can hit
            // the id, the name, or a span across the underscore.
            return $"{Id}_{FurnitureNameI18n.Value}".Contains(searchString);
        }

        public abstract void GetSlotType(ICollection<int> selectors);
    }
}
