/*
 * Builds one item slot widget per slot of a SchoolStoreModule and rebuilds them all whenever the
 * module raises onItemChange. SetData stores the module and subscribes. OnEnable and OnDisable
 * keep that subscription tied to whether the bar is active. Each slot reads its item from the
 * module and writes back through SetItem. GetGameItemList supplies the items a slot may hold,
 * filtered by the slot's sale type, the store's facility type and its special-sellable list.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using ProjectSchoolNs;

public class SchoolStoreBar : MonoBehaviour
{
    public Transform ItemRoot;
    /// <summary>
    /// Null until SetData runs. RefreshList returns early while it is null.
    /// </summary>
    SchoolStoreModule CurrentSchoolStore;

    public void SetData(SchoolStoreModule currentSchoolStore)
    {
        CurrentSchoolStore = currentSchoolStore;
        RefreshList();
        currentSchoolStore.onItemChange += RefreshList;
    }

    readonly List<UI_GameItemSlot> slots = new();
    /// <summary>
    /// Destroys every child of ItemRoot and clears slots before rebuilding, so the widget count
    /// always equals the store's slot count.
    /// </summary>
    private void RefreshList()
    {
        if (CurrentSchoolStore == null) return;
        Helpers.DestroyAllChild(ItemRoot);
        slots.Clear();
        for (int i = 0; i < CurrentSchoolStore.slots.Count; i++)
        {
            var item = CurrentSchoolStore.slots[i];
            var uii = Zennerix.ObjectTable.GetUIDataInstanceComponment<UI_GameItemSlot>("UI_GameItemSlot", ProjectSchoolNs.UINs.UILayer.FrontUI, ItemRoot);
            // The for-loop variable is shared by every iteration's closures. Without this copy,
            // each lambda would read the final i, which equals slots.Count, and would index past
            // the end.
            var index = i;
            // The tips proxy gets a predicate that is true only while this slot holds an item. It
            // also gets a factory that builds a GameItemCardTips for that item and the store's
            // organization.
            uii.GetOrAddComponent<TipsProxy>().SetCallback(() => CurrentSchoolStore.slots[index].item != null, () =>
                {
                    var go = Zennerix.ObjectTable.GetUIDataInstance("GameItemCardTips", ProjectSchoolNs.UINs.UILayer.MiddleUI);
                    go.GetComponent<Zennerix.GameItemSystem.GameItemCardTips>().SetData(new GameItemInstance(0, CurrentSchoolStore.slots[index].item), CurrentSchoolStore?.organization);
                    return go;
                });
            // Three delegates are passed. The first supplies the choosable items for this slot's
            // sale type. The second returns the current item, or null when the slot is empty. The
            // third stores the chosen item's template, or null if the choice is null, into this
            // slot index.
            uii.SetData(() => GetGameItemList(CurrentSchoolStore.slotTypes[index]), () =>
            {
                if (!CurrentSchoolStore.slots[index].item) return null;
                return new GameItemInstance(0, CurrentSchoolStore.slots[index].item);
            }, (item) =>
            {
                CurrentSchoolStore.SetItem(item?.template, index);
            }, CurrentSchoolStore);
            slots.Add(uii);
        }
    }
    
    private void OnEnable()
    {
        // The handler is removed before it is added, so re-enabling the bar does not add a second
        // RefreshList handler.
        if (CurrentSchoolStore != null)
        {
            CurrentSchoolStore.onItemChange -= RefreshList;
            CurrentSchoolStore.onItemChange += RefreshList;
        }
        RefreshList();
    }
    private void OnDisable()
    {
        if (CurrentSchoolStore != null)
            CurrentSchoolStore.onItemChange -= RefreshList;
    }
    /// <summary>
    /// Walks the unlocked saleable item ids. An item is kept only if it resolves, is saleable, and
    /// matches the type; None accepts every type. If the item lists saleable facilities, the
    /// store's facility type must be among them. If it needs a special chef, it must be in
    /// specialSellable. Example: with type None, an item with no facility list and no chef need is
    /// always included.
    /// </summary>
    List<GameItemInstance> GetGameItemList(GameItemSaleType type)
    {
        List<GameItemInstance> items = new List<GameItemInstance>();
        foreach (var item in FrameworkNs.Module<GameItemModule>.Instance.UnlockedSaleableItems)
        {
            GameItem gameItem;
            if (FrameworkNs.Module<GameItemModule>.Instance.TryGetGameItemById(item, out gameItem))
            {
                if (gameItem
                && gameItem.saleable)
                {
                    if(type == GameItemSaleType.None || gameItem.saleType == type)
                    {
                        if (gameItem.saleableFacilities != null && gameItem.saleableFacilities.Length > 0)
                        {
                            // When any link of the organization-to-facility chain is null, the ID
                            // falls back to the default value of 0.
                            var ft = new FacilityTypeSelectorV2() { FacilityTypeID = (CurrentSchoolStore?.organization?.MapFacility?.Facility?.facilityType.FacilityTypeID).GetValueOrDefault() };
                            if (!gameItem.saleableFacilities.Contains(ft))
                                continue;
                        }
                        if((gameItem.needSpecialChef))
                        {
                            if(CurrentSchoolStore?.specialSellable == null || !CurrentSchoolStore.specialSellable.Contains(gameItem))
                                continue;
                        }
                        items.Add(new GameItemInstance(0, gameItem));
                    }
                }
            }
        }
        return items;
    }
}
