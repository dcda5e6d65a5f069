/*
 * Represents one sale position of a school store: it binds a game item to a furniture interactive
 * slot and registers itself as a source of the item's facility service. SetItem,
 * SetInteractiveSlot and RemoveItem all end in RefreshSlotAndService, which recomputes the price,
 * the slot type and the service, and moves this source from the old service to the new one. The
 * store module owns the list of slots and uses it to keep each item in at most one slot.
 */
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using System.Collections.Generic;

namespace Zennerix.OrganizationSystem
{
    public class SchoolStoreItemSlot : I_ServiceSource, I_MapFieldSource
    {
        [HideInInspector] public readonly SchoolStoreModule store;
        public InteractiveSlot interactiveSlot { get; private set; }
        public ProjectSchoolNs.GameItemNs.GameItem item { get; private set; }
        public FacilityService service { get; private set; }
        /// <summary>
        /// Captured when the service is attached, so later changes to the item's or furniture's
        /// capacity are not seen until the service changes again.
        /// </summary>
        public int bufferedServiceCapacity { get; private set; }

        public SchoolStoreItemSlot(SchoolStoreModule store)
        {
            this.store = store;
        }

        public void SetItem(ProjectSchoolNs.GameItemNs.GameItem item)
        {
            // The old service is dropped first, so RefreshSlotAndService always finds service null
            // and re-attaches from scratch, even when the item is unchanged.
            if (service) // 存在之前的服务
            {
                // 从原服务上移除
                service.TryRemoveSource(this);
                service = null;
            }

            if (item)
            {
                // Any slot already holding this item, including this one, is cleared, so the same
                // item never sits in two slots of one store.
                foreach (SchoolStoreItemSlot storeItemSlot in store.slots)
                {
                    if (storeItemSlot.item == item)
                    {
                        storeItemSlot.RemoveItem();
                    }
                }
            }

            this.item = item;
            // 刷新
            RefreshSlotAndService();
        }

        void RemoveItem()
        {
            if (service) // 存在之前的服务
            {
                // 从原服务上移除
                service.TryRemoveSource(this);
                service = null;
            }

            item = null;
            RefreshSlotAndService();
        }

        public void SetInteractiveSlot(InteractiveSlot interactiveSlot)
        {
            // A slot without owning furniture is treated as no slot, because pricing, capacity and
            // grids all go through OwnerFurniture.
            if (interactiveSlot)
            {
                if (interactiveSlot.OwnerFurniture == null)
                {
                    interactiveSlot = null;
                }
            }


            this.interactiveSlot = interactiveSlot;
            if (interactiveSlot)
            {
                interactiveSlot.useType = ProjectSchoolNs.SchoolNs.MoneyUseType.Sales;
            }

            RefreshSlotAndService();
        }

        void RefreshSlotAndService()
        {
            // 事先选中的服务
            FacilityService freshService = null;
            // Without an interactive slot, freshService stays null, so any current service is
            // detached below and the price is left untouched.
            if (interactiveSlot)
            {
                // 刷新价格
                RefreshPrice();
                // 刷新服务
                if (item)
                {
                    // 刷新可提供的功能
                    Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(item.serviceID, out freshService);
                }

                if (freshService)
                {
                    interactiveSlot.ChangeSlotType(freshService.slotTypeV2);
                }
                else
                {
                    // With no item or no matching service, the slot falls back to an empty
                    // selector.
                    interactiveSlot.ChangeSlotType(new InteractiveSlotSelector());
                }
            }

            // service 指向与freshService不同时
            // 通知旧服务移除自己的servicesource
            // 通知服务增加itemslot为servicesource
            if (service != freshService)
            {
                if (service) // 存在之前的服务
                {
                    // 从原服务上移除
                    service.TryRemoveSource(this);
                }

                service = freshService;
                if (service) // 存在要使用的服务
                {
                    // The item's capacity is used when it is positive, and the furniture's
                    // otherwise. For example, an item capacity of 0 with a furniture capacity of 3
                    // gives 3. Item and interactiveSlot are non-null here because freshService is
                    // only found when both exist.
                    bufferedServiceCapacity = item.serviceCapacity > 0
                        ? item.serviceCapacity
                        : interactiveSlot.OwnerFurniture.furniture.serviceCapacity;
                    //图纸未激活的MapFacility不加source。
                    if (store.organization.MapFacility.IsServiceAvailable)
                    {
                        // 塞入新服务
                        service.TryAddSource(this);
                    }
                }
            }
        }

        /// <summary>
        /// 刷新价格
        /// </summary>
        public void RefreshPrice()
        {
            if (interactiveSlot)
            {
                // The price is rounded up. For example, FinalSalesPrice 7 with sellPriceFactor 1.2
                // gives 8.4, which becomes 9. An empty slot costs 0.
                interactiveSlot.moneyCost =
                    item ? Mathf.CeilToInt(item.FinalSalesPrice * store.sellPriceFactor.Value) : 0;
            }
        }

        public void SellOne(CharacterEntity buyer)
        {
            Module<ProjectSchoolNs.GameItemNs.GameItemModule>.Instance.OnSellItem(item, 1);
        }

        MapFieldLayer I_MapFieldSource.layer => service;

        /// <summary>
        /// Reads service.range directly, so it needs a service to be attached.
        /// </summary>
        float I_MapFieldSource.range => service.range;
        int I_ServiceSource.capacity => bufferedServiceCapacity;

        IEnumerable<Vector3Int> I_MapFieldSource.GetInitialGrids()
        {
            // Without furniture, the whole room's occupied grids act as the service origin.
            if (!interactiveSlot)
            {
                return store.organization.MapFacility.Room.Occupy;
            }

            return interactiveSlot.OwnerFurniture.GetOccupy();
        }
    }
}
