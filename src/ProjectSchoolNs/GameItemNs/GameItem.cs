/*
 * Defines an item data asset, created from the DataTable/GameItem menu, that holds an item's
 * display data, its desk and in-bag use settings, hold styles, shop and trade settings, and the
 * service it provides. The item also acts as an I_Effect: it reports its localized name and icon,
 * with zero value, priority and people count, so it can be shown wherever effects or rewards are
 * listed. CreateUIItem builds the matching EffectBar UI block. HoldStyleV2 is a serializable
 * attach-point description that can be built field by field from a HoldStyle.
 */
using FrameworkNs;
using ProjectSchoolNs.GPUInstanceNs;
using System;
using System.Collections.Generic;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.EventSystems;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Management;
using Zennerix;
using Zennerix.GameItemSystem;
using UnityEngine.Serialization;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.ExamNs;

namespace ProjectSchoolNs.GameItemNs
{
    [CreateAssetMenu(fileName = "new GameItem", menuName = "DataTable/GameItem/GameItem")]
    public class GameItem : SerializedScriptableObject, I_Effect, global::I_DisplayableItem, I_Tipsable
    {
        [UniqueId]
        public long Id;
        public Sprite Icon;
        public float IconScale = 0.2f;
        public float scale = 1;
        public int Level = 1;
        public I18nText DebugNameI18n;
        public I18nText CommentsI18n;
        public int PTAPoints = 1;
        public int MaxStack = 999;
        /// <summary>
        /// NonSerialized, so this reference is not saved with the asset; after load it stays null
        /// until runtime code assigns it.
        /// </summary>
        [NonSerialized]
        public I_GameContentSources sources;

        public GEOPartSelecterV2 GeoPartSelecter;
        public int TextureOffset;
        public Color Color;

        //桌面引用方式设置
        public GameItemFuncation[] FuncationOnPresidentBag;

        //背包内使用设置
        public GameItemSelfUseFuncation[] selfUseFuncation;
        public GameItemSelfUseFuncationType type;

        [CharacterBehaviourSelecter]
        public long selfUseBehaviour;

        //是否为违禁品
        public bool isContraband;

        /// <summary>
        /// FormerlySerializedAs lets Unity load data saved under the field name "style" into
        /// HoldStyle.
        /// </summary>
        [FormerlySerializedAs("style")] public List<HoldStyleV2> HoldStyle;
        public List<GameItemBehaviour> behaviour;

        public int expirationDate;

        //学校建筑依赖 若需要则设置，否则不处理
        [FurnitureSelector]
        public long[] requiredFurnitureIds;

        //是否可以出售——学校商店
        public bool saleable;

        //出售类型
        public GameItemSaleType saleType;

        //可上架的校园设施
        public FacilityTypeSelectorV2[] saleableFacilities;

        //是否需要专门的厨师
        public bool needSpecialChef;

        #region  服务

        //校园服务ID
        [FacilityServiceSelector]
        public long serviceID;

        //校园服务容量
        public int serviceCapacity;
        #endregion
        /// <summary>
        /// Data saved under the old field name "salesLicensePrice" is loaded into salesPrice.
        /// </summary>
        [FormerlySerializedAs("salesLicensePrice")] public int salesPrice;

        /// <summary>
        /// The base price is scaled by the game preset's school shop factor, the loop speed reward
        /// factor and the shop cost multiplier, then cast to int, which truncates: salesPrice 100
        /// with factors 1.25, 0.9 and 1 gives 112.5, shown as 112. All three module instances must
        /// exist when this is read.
        /// </summary>
        public int FinalSalesPrice => (int)(salesPrice * GameModeModule.Instance.GameStartParameter.Preset.SchoolShopFactor * GameLoopSpeedModule.Instance.RewardFactor * GameLoopSpeedModule.Instance.Config.ShopCostMul.GetConfig());
        public bool useItemOnBuy;
        public bool addBehaviourOnServiceBuy;
        public ConditionSelecter salesTargetcondition;
        public bool InitiativeAttract;

        /// <summary>
        /// Values saved as "buyDialogue" are loaded into DialogueOnUse.
        /// </summary>
        [FormerlySerializedAs("buyDialogue")] public I18nText DialogueOnUse;
        /// <summary>
        /// True only when the item is both saleable and set to InitiativeAttract.
        /// </summary>
        bool shouldAttract => saleable && InitiativeAttract;


        public bool isManagerFunction;
        public ManagementCoreInstance[] ManagerFunctionTempletes;

        /// <summary>
        /// An item is tradable if any one of canTrade, isManagerFunction or saleable is set.
        /// </summary>
        public bool CanTrade => canTrade || isManagerFunction||saleable;
        public bool canTrade;
        public int TradeValue;
        public InterestingnessConfig tradeInterestingness;

        public GlobalConditionGroup shopCondition;

        public int spreadRadius = 20;
        public float actionFrequency = 1;
        public int maxFindCharacterCount = int.MaxValue;

        [PostI18nText]
        public string GetName()
        {
            return DebugNameI18n.GetText();
        }

        [PostI18nText]
        public string GetComments()
        {
            return CommentsI18n.GetText();
        }

        /// <summary>
        /// Creates the list on first use. It sets scaleOffset to Vector3.one because the struct's
        /// default scale is zero, which would shrink a held item to nothing.
        /// </summary>
        private void AddHoldStyle()
        {
            HoldStyle ??= new List<HoldStyleV2>();
            HoldStyle.Add(new HoldStyleV2() { scaleOffset = Vector3.one });
        }

        /// <summary>
        /// Effect text is the localized item name. Value, priority and people count are fixed at
        /// zero below.
        /// </summary>
        string I_Effect.GetText() => GetName();

        int I_Effect.GetValue() => 0;

        float I_Effect.GetPriority() => 0;

        Sprite I_Effect.GetIcon() => Icon;

        int I_Effect.GetPeopleCount() => 0;

        /// <summary>
        /// Gets a "CommonRewardBlock" EffectBar instance on the middle UI layer under root and
        /// passes this item to it as its effect data.
        /// </summary>
        public EffectBar CreateUIItem(Transform root)
        {
            var icon = ObjectTable.GetUIDataInstanceComponment<EffectBar>("CommonRewardBlock", UILayer.MiddleUI, root);
            icon.SetData(this);
            return icon;
        }
    }

    [Serializable]
    public struct HoldStyleV2
    {
        //唯一标识
        public string name;

        //挂点
        public CharacterBonePart bone;

        //移动
        public Vector3 positionOffset;

        //旋转
        public Vector3 rotateOffset;

        //缩放
        public Vector3 scaleOffset;

        /// <summary>
        /// Copies the name, bone and all three offsets from the given HoldStyle.
        /// </summary>
        public HoldStyleV2(HoldStyle holdStyle)
        {
            this.bone = holdStyle.bone;
            this.name = holdStyle.name;
            this.positionOffset = holdStyle.positionOffset;
            this.rotateOffset = holdStyle.rotateOffset;
            this.scaleOffset = holdStyle.scaleOffset;
        }
    }
}
