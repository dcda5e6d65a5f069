/*
 * Asset describing a facility prototype: its id, localized name and description, images, slot
 * limits, wall and ground presets, room type used for connectivity checks, pricing, template,
 * opening conditions, furniture groups and event hooks. The buy price scales the base price by the
 * game preset's buy factor, adds global and per-id deltas from the facility sub-module, truncates
 * the sum and floors it at 1. The sell price scales that result by the preset's selling factor.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using Zennerix.Map.Object;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using BuildingStyleSelecter = Zennerix.Map.Object.BuildingStyleSelecter;

namespace ProjectSchoolNs.WorldNs
{
        [Serializable]
        [CreateAssetMenu(menuName = "DataTable/MapData/Facility/New Facility")]
        public class Facility : SerializedScriptableObject
        {
                /// <summary>
                /// Also the key into the facility sub-module's per-id price deltas read by
                /// GetBuyPrice.
                /// </summary>
                [UniqueId] public long Id; //该设施的原型

                public I18nText facilityNameI18n;

                //设施类型
                public FacilityTypeSelector facilityType;

                //描述
                [Multiline] public I18nText facilityDescriptionI18n;

                //图片
                public Sprite Icon;
                public Sprite IconBig;
                public Sprite Pic;

                public int MinOccupy; // minimum number of slot this faclity need
                public int MaxOccupy; //maximium numbers of slot  this faclity use
                public int wallID; //墙壁的预设
                public int[] wallIDList; //墙壁的预设
                public int groundID; //地面的预设
                public int[] groundIDList; //地面的预设

                public bool isOutBoundFacility; // true if this is a outbound only facility

                //维护费用
                public int maintenanceCost;


                //和别的设施的链接规则
                //稍微粗糙一点的分类,用来做连通性的校验.当有部分分类当连通时,可以认为整体连通
                //值得注意的是,连通性的遍历是通过inOutSide为Both的出口连接到Outside点进行的.如果一个设施的出口都不是该类型,那么这个区域虽然可能不连通,但是校验不出来.
                public Zennerix.Map.roomType roomType;
                public bool groundOnly;
                public int BuyPrice;
                public bool removeNotNeedAllow;
                public int GetBuyPrice
                {
                        // Truncates the whole sum, then floors at 1: BuyPrice 100, factor 1.2,
                        // global delta 5, per-id delta -10 gives 115; a sum of 0.7 gives 0, raised
                        // to 1.
                        get => Mathf.Max(1, (int)(BuyPrice * Module<GameModeModule>.Instance.GameStartParameter.Preset
                                .BuyValueFactor + Module<MapModule>.Instance.FacilitySubModule.globalDeltaPriceProperty
                                .Value + (Module<MapModule>.Instance.FacilitySubModule.deltaPriceDict
                                        .GetValueOrDefault(Id)?.Value ?? 0)));
                }

                /// <summary>
                /// Not floored: a buy price of 1 with a selling factor of 0.5 gives 0; 115 with 0.5
                /// gives 57.
                /// </summary>
                public int GetSellPrice => (int)(GetBuyPrice * Module<GameModeModule>.Instance.GameStartParameter.Preset
                        .SellingLossFactor);

                public bool buildFromTemplete; // true if this facility need to be build at once,without build process
                public EditorFacilityBlueprint Templete;

                private bool isOutside => roomType == Zennerix.Map.roomType.outside;

                //是否需要特定的建筑风格才能修建
                public bool requireSpecialBuilding;
                public BuildingStyleSelecter requiredBuilding;
                /// <summary>
                /// Returns requireSpecialBuilding unchanged.
                /// </summary>
                public bool lackNecessaryBuilding => this.requireSpecialBuilding;

                [I18nText(true)] public FacilityOpenConditions[] OperatingConditions;

                public FacilityOpenConditionsConfig CommonConfig;
                //事件输入输出,初始版本暂时这样

                public FurnitureIdGroup[] RecommendFurniture; //推荐家具

                public FacilityLevelLimit LevelLimit; //设施等级限制
                public FurnitureIdGroup FacilityFurniture; //家具
                public FurnitureIdGroup FacilityWindow; //窗
                public FurnitureIdGroup FacilityDoor; //门

                public PlaceableEventBase onOpenEvent;
                public PlaceableEventBase onTickEvent;
                public PlaceableEventBase onLevelUpEvent;
                public PlaceableEventBase onLevelDownEvent;
                public PlaceableEventBase onCloseEvent;
                public Color facilityColor = Color.white;

                public NavmeshAreaEnum navmeshArea;

                public void SortByPriority()
                {
                        // Sorts in place by ascending priority; Array.Sort is unstable, so entries
                        // with equal priority may change order.
                        System.Array.Sort(OperatingConditions, (a, b) => a.priority.CompareTo(b.priority));
                }

                [PostI18nText]
                public string GetFacilityName()
                {
                        return this.facilityNameI18n.GetText();
                }

                [PostI18nText]
                public string GetFacilityDescription()
                {
                        return this.facilityDescriptionI18n.GetText();
                }

                public void GenGUID() //在这一部分,生成facility的标识信息,facility被建造时,保存它
                {
                        // Replaces Id with a new value, so any per-id price delta stored under the
                        // old id no longer applies.
                        Id = Utilities.NewUniqueLongId();
                }

                public void OnSelect()
                {
                }

                public void OnDeSelect()
                {
                }
                
                public SpecialBuildableEntry[] specialEntries;
                
        }
}
