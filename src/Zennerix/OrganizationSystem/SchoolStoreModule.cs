/*
 * Runs a school store organization. OnInit creates one SchoolStoreItemSlot for each configured
 * type count and registers each slot globally. It binds the slots to the room's furniture slots
 * that carry a buy effect, fills slots with default items and follows facility availability. Items
 * are assigned through SetItem by index or loaded from the save data. OnUpdate fires once per
 * timeCycle seconds while the store is working, and each slot whose item actively attracts
 * customers then triggers a range behaviour around its furniture. OnRelease clears the slots and
 * removes them from the global list.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using Zennerix.Map.Object;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    public class SchoolStoreModule : OrganizationWidget
    {
        /// <summary>
        /// Each pair yields count slots of that sale type; for example, [(A,2),(B,1)] produces
        /// three slots with slotTypes [A,A,B].
        /// </summary>
        [SerializeField] (GameItemSaleType, int)[] slotCounts;

        public ProjectSchoolNs.GameItemNs.GameItem[] defaultItems;

        private RangeAddBehaviour range;
        public float timeCycle = 10;
        private CommonModuleConfig config;
        
        public List<GameItemSaleType> slotTypes { get; private set; }
        public List<SchoolStoreItemSlot> slots { get; private set; }
        public BusinessStatusWidget statusWidget { get; private set; }
        public Property<float> sellPriceFactor { get; private set; }
        public Property<float> extraAttractChance { get; private set; }

        public event Action onItemChange;

        public HashSet<ProjectSchoolNs.GameItemNs.GameItem> specialSellable;

        private float currentProgress;

        public JobSlot jobSlot { get; private set; }
        /// <summary>
        /// Combines the price factor with organization efficiency; for example, 1.2 × 0.5 gives
        /// 0.6.
        /// </summary>
        public float finalPriceFactor => sellPriceFactor.Value * organization.efficiency;

        /// <summary>
        /// Enumerates lazily over the room's furniture, yielding only interactive slots that have
        /// at least one BuyItemEffect function.
        /// </summary>
        public IEnumerable<InteractiveSlot> GetInteractiveSlots()
        {
            // 展平家具占用网格
            foreach (FurnitureInstance furnitureInstance in organization.MapFacility.Room.FurnitureInstances)
            {
                // 检查槽位
                foreach (InteractiveSlot interactiveSlot in furnitureInstance.interactiveSlot)
                {
                    if (interactiveSlot.interactiveFuncation?.Any(f => f is BuyItemEffect) == true)
                    {
                        yield return interactiveSlot;
                    }
                }
            }
        }

        protected override void OnInit()
        {
            base.OnInit();

            

            extraAttractChance = new Property<float>();
            sellPriceFactor = new Property<float>() { RawValue = 1f };

            slots = new List<SchoolStoreItemSlot>();
            {
                slotTypes = new List<GameItemSaleType>();
                specialSellable = new HashSet<ProjectSchoolNs.GameItemNs.GameItem>();
                if (slotCounts != null)
                {
                    foreach ((GameItemSaleType type, int count) in slotCounts)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            slotTypes.Add(type);
                            var slot = new SchoolStoreItemSlot(this);
                            slots.Add(slot);
                            // Every slot added here is removed from storeSlots again in OnRelease.
                            Module<OrganizationModule>.Instance.storeSlots.Add(slot);
                        }
                    }
                }
            }

            CollectFurnitureAndInteractiveSlot();

            range = new RangeAddBehaviour();
            config = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            
            foreach (var module in organization.modules)
            {
                if (module is BusinessStatusWidget widget)
                {
                    statusWidget = widget;
                    break;
                }
            }

            // Defaults fill slots by position and skip slots that already hold an item; defaults
            // beyond the slot count are ignored.
            if (defaultItems != null)
            {
                for (int i = 0; i < defaultItems.Length; i++)
                {
                    if (i >= slots.Count)
                    {
                        break;
                    }

                    if (!slots[i].item)
                    {
                        SetItem(defaultItems[i], i);
                    }
                }
            }

            // 监听设施启用状态

            organization.MapFacility.OnStateChanged += OnFacilityStateChanged;


            // Picks the first job slot flagged isRegulatorOrSingle; it is null when none matches.
            jobSlot = organization.JobSlotDict.Values.FirstOrDefault(j => j.isRegulatorOrSingle);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Binding is repeated on start so that furniture present by then gets attached to the
            // slots.
            CollectFurnitureAndInteractiveSlot();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            // Re-applying each slot's own interactive slot runs the checks again, clearing any
            // slot whose furniture is gone and refreshing its service.
            foreach (SchoolStoreItemSlot slot in slots)
            {
                slot.SetInteractiveSlot(slot.interactiveSlot);
            }
        }

        void OnFacilityStateChanged(IFacilityState state)
        {
            // Only slots that already have a service are toggled between joining and leaving it,
            // so this must follow RefreshSlotAndService.
            bool available = state.IsServiceAvailable;
            foreach (SchoolStoreItemSlot slot in slots)
            {
                if (slot.service)
                {
                    if (available)
                    {
                        slot.service.TryAddSource(slot);
                    }
                    else
                    {
                        slot.service.TryRemoveSource(slot);
                    }
                }
            }
        }


        private void CollectFurnitureAndInteractiveSlot()
        {
            if (organization == null || organization.MapFacility == null)
                return;
            // Furniture slots are assigned to store slots in enumeration order; for example, five
            // buy slots with three store slots bind the first three.
            int availibleSlotCount = 0;
            foreach (InteractiveSlot slot in GetInteractiveSlots())
            {
                var tradeEffect = slot.interactiveFuncation?.FirstT<BuyItemEffect>();
                if (tradeEffect is BuyItemEffect buy)
                {
                    if (availibleSlotCount < slots.Count)
                    {
                        slots[availibleSlotCount].SetInteractiveSlot(slot);
                        buy.slot = slots[availibleSlotCount];
                        ++availibleSlotCount;
                    }
                    else
                    {
                        // Surplus furniture slots are reset to an empty selector and lose their
                        // link to a store slot.
                        slot.ChangeSlotType(new InteractiveSlotSelector());
                        buy.slot = null;
                    }
                }
            }
        }

        public bool CanSell(ProjectSchoolNs.GameItemNs.GameItem item)
        {
            // Items that need a special chef are only sellable once they are listed in
            // specialSellable.
            if (item.needSpecialChef && !specialSellable.Contains(item))
            {
                return false;
            }
            
            // With no required furniture, the item is sellable. Otherwise any single matching
            // furniture is enough; for example, requiring [10, 20] with only furniture 20 in the
            // room gives true.
            bool need = item.requiredFurnitureIds == null || item.requiredFurnitureIds.Length == 0;
            if (!need)
            {
                foreach (var furnitureId in item.requiredFurnitureIds)
                {
                    need |= organization.MapFacility.Room.FurnitureInstances.Any(fi => fi.furniture.Id == furnitureId);
                }
            }

            return need;
        }

        /// <summary>
        /// 配置时的方法
        /// </summary>
        public void SetItem(ProjectSchoolNs.GameItemNs.GameItem item, int index)
        {
            // An index out of range logs an error and changes nothing.
            if (index < 0 || index >= slots.Count)
            {
                Debug.LogError("设置的Index超出范围");
                return;
            }
            else
            {
                if (item)
                {
                    slots[index].SetItem(item);
                    // The global shop-item event fires only when an item is set, not when a slot
                    // is cleared.
                    Module<OrganizationModule>.Instance.OnSetShopItem?.Invoke();
                }
                else
                {
                    slots[index].SetItem(null);
                }

                // Each furniture's additional service capacity change is removed and then
                // re-applied after the item change, before onItemChange listeners run.
                foreach (var furniture in organization.MapFacility.Room.FurnitureInstances)
                {
                    furniture.ModifyAddtionalServiceCapcity(false);
                    furniture.ModifyAddtionalServiceCapcity(true);
                }
                onItemChange?.Invoke();
                return;
            }
        }


        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            inspectorWidgetProviders.Add(
                new InspectorWidgetProvider<SchoolStoreBar>(0)
                {
                    OnCreated = t => t.SetData(this),
                });
        }


        protected override void OnRelease()
        {
            base.OnRelease();
            foreach (var slot in slots)
            {
                slot.SetItem(null);
                Module<OrganizationModule>.Instance.storeSlots.Remove(slot);
            }
        }

        /// <summary>
        /// 刷新价格
        /// </summary>
        public void RefreshPrices()
        {
            foreach (SchoolStoreItemSlot itemSlot in slots)
            {
                itemSlot.RefreshPrice();
            }
        }

        #region 店铺存档系统

        
        public override bool NeedSaveData => true;

        [System.Serializable]
        [PersistentObject]
        public class SavePO
        {
            public List<long> slotItem;
            public float timeCycle = 10;
        }

        public override void OnReadWidgetData(WidgetData widgetData)
        {
            // Assumes the slots already exist, since saved items are applied by position. Entries
            // beyond the slot count are skipped.
            SavePO savePO = JsonUtility.FromJson<SavePO>(widgetData.Json);
            this.timeCycle = savePO.timeCycle;
            
            if (savePO.slotItem != null)
            {
                for (int i = 0; i < savePO.slotItem.Count; i++)
                {
                    if (i >= slots.Count)
                    {
                        break;
                    }
                
                    // Slots whose saved ID is not found are left unchanged.
                    if (Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.TryGetGameItemById(
                            savePO.slotItem[i],
                            out var item)
                       )
                    {
                        this.slots[i].SetItem(item);
                    }
                }
            }
        }

        public override void OnWriteWidgetData(ref WidgetData widgetData)
        {
            SavePO savePO = new SavePO();

            savePO.timeCycle = this.timeCycle;
            
            savePO.slotItem = new List<long>();

            foreach (var slot in this.slots)
            {
                // Empty slots are written as 0, so the list always has one entry per slot.
                savePO.slotItem.Add(slot.item ? slot.item.Id : 0);
            }

            widgetData.Json = JsonUtility.ToJson(savePO);
        }

        #endregion

        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            // Time accumulates until it reaches timeCycle; for example, with timeCycle 10 and
            // 0.5-second updates, the attraction pass runs every 20 updates.
            currentProgress += deltaTime;

            if (currentProgress < timeCycle)
            {
                return;
            }

            // A missing status widget counts as working. When the store is not working, the
            // progress is not reset, so the pass runs on the first update after work resumes.
            if (statusWidget?.IsWork ?? true)
            {
                currentProgress = 0;
                foreach (SchoolStoreItemSlot slot in slots)
                {
                    ProjectSchoolNs.GameItemNs.GameItem item = slot.item;
                    if (item == null)
                    {
                        continue;
                    }

                    if (!slot.interactiveSlot)
                    {
                        Debug.LogError("没有交互槽位");
                        continue;
                    }

                    // Only items flagged to actively attract customers spread a behaviour. The
                    // shared range object has every setting overwritten for each slot, so no
                    // values carry over between slots.
                    if (item.InitiativeAttract)
                    {
                        // 以槽位为中心给收纳盒插入行为
                        range.BehaviourId = config.schoolShopBehaviour.Id;
                        range.memory = new CharacterBehaviour.MemoryLink[]
                        {
                            new(slot.interactiveSlot, "交互槽位"),
                            new(item, "购买物品"),
                            new(organization, "店铺"),
                            new(statusWidget, "状态"),
                            new(item.DialogueOnUse.GetText(), "台词"),
                        };

                        range.actionFrequency = item.actionFrequency;
                        if(item.type == GameItemSelfUseFuncationType.dessert)
                        {
                            // Dessert items get the store-wide extra chance added on top of their
                            // own frequency.
                            range.actionFrequency += extraAttractChance.Value;
                        }
                        range.spreadRadius = item.spreadRadius;
                        range.maxFindCharacterCount = item.maxFindCharacterCount;

                        range.FindCharacterCondition = item.salesTargetcondition;
                        var catchedItem = item;
                        // Characters who already carry an instance of this item in their bag are
                        // excluded. The lambda captures this iteration's item.
                        range.overwrideCharacterCondition = c =>
                        {
                            foreach (GameItemInstance gameItemInstance in c.BagItem)
                            {
                                if (gameItemInstance.template == catchedItem)
                                {
                                    return false;
                                }
                            }

                            return true;
                        };
                        // The behaviour spreads from the furniture that owns the slot.
                        range.Invoke(slot.interactiveSlot.OwnerFurniture);
                    }
                }
            }
        }
        
    }
}
