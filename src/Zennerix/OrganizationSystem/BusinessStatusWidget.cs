/*
 * Tracks whether a business facility is working, stores that on its map facility, and adds up the
 * money taken at its buy slots. The facility counts as working when it has no single-person job
 * slot, or when it is open and that slot has at least one member. The result sets the facility's
 * override state and turns each buy slot on or off. OnInit hooks the day-start reset. OnStart
 * finds the job slot and buy slots and subscribes to member and furniture changes. OnEnd undoes
 * those subscriptions and clears the override. Each finished slot use adds to today's income, and
 * both income fields are saved to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using Newtonsoft.Json;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityExtensions;
using Object = System.Object;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
namespace Zennerix.OrganizationSystem;

/// <summary>
/// With OptIn, only the two [JsonProperty] income fields are written by OnWriteWidgetData and
/// restored by OnReadWidgetData.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class BusinessStatusWidget : OrganizationWidget
{
    private JobSlot jobSlot;

    private bool isWork;

    public bool IsWork => isWork;

    public InteractiveSlotSelector buySlotType;

    private List<InteractiveSlot> buySlots;

    [JsonProperty]
    private int dailyIncome;

    [JsonProperty]
    private int yesterdayIncome;

    private SalesDataWidget saleWidget;

    /// <summary>
    /// If no single job slot was found, isWork stays true. Otherwise the facility must be open and
    /// staffed: an open facility with 0 members gives false.
    /// </summary>
    private void RefreshWorkState()
    {
        isWork = true;
        if (jobSlot != null)
        {
            isWork = organization.MapFacility.IsOpen && jobSlot.MemberCount > 0;
        }

        // Any exception from setting the state is logged rather than thrown, so the buy slots
        // below are still enabled or disabled to match isWork.
        try
        {
            var state = isWork ? WorkState.State : (IFacilityState)UnworkState.State;
            if (organization)
            {
                organization.MapFacility?.SetOverrideState(state);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        if (buySlots != null)
        {
            foreach (var spawner in buySlots)
            {
                if (spawner)
                {
                    spawner.enabled = isWork;
                }
            }
        }
    }

    protected override void OnInit()
    {
        base.OnInit();
        // The handler is removed before it is added so that a repeated OnInit subscribes only
        // once. A double subscription would run the reset twice at day start, and the second run
        // would copy the already-zeroed income, leaving yesterdayIncome at 0.
        Module<TimeModule>.Instance.OnGameDayStart -= ResetDailyIncome;
        Module<TimeModule>.Instance.OnGameDayStart += ResetDailyIncome;
    }

    protected override void OnRelease()
    {
        Module<TimeModule>.Instance.OnGameDayStart -= ResetDailyIncome;
        base.OnRelease();
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Only the first SingleJobSlot in the dictionary is watched. Other job slots have no
        // effect on the work state.
        jobSlot = organization.JobSlotDict.Values.FirstOrDefault(j => j is SingleJobSlot);
        if (jobSlot != null)
        {
            // The facility starts in the unworking state, and RefreshWorkState at the end of
            // OnStart then sets the actual state.
            organization.MapFacility.SetOverrideState(UnworkState.State);
            jobSlot.OnMemberChanged += OnJobSlotMemberChanged;
        }

        FindBuySlot();
        // Remove-then-add keeps one subscription, so the buy slots are searched for again once
        // each time the room's furniture changes.
        organization.MapFacility.Room.OnFurnitureListChanged -= FindBuySlot;
        organization.MapFacility.Room.OnFurnitureListChanged += FindBuySlot;
        RefreshWorkState();
    }

    private void OnJobSlotMemberChanged()
    {
        RefreshWorkState();
    }

    protected override void OnEnd()
    {
        if (jobSlot != null)
        {
            jobSlot.OnMemberChanged -= OnJobSlotMemberChanged;
        }

        organization.MapFacility.Room.OnFurnitureListChanged -= FindBuySlot;
        // Passing null drops the override this widget imposed on the facility.
        organization.MapFacility.SetOverrideState(null);
        base.OnEnd();
    }

    public int DailyIncome => dailyIncome;

    public int YesterdayIncome => yesterdayIncome;

    /// <summary>
    /// Rebuilds buySlots from scratch. First it unhooks AddIncome from the old slots, so removed
    /// furniture no longer adds income. It takes the slots from a SchoolStoreModule if the
    /// organization has one, and otherwise searches the facility for buySlotType. Each new slot is
    /// hooked and gets the current isWork.
    /// </summary>
    private void FindBuySlot()
    {
        buySlots ??= new List<InteractiveSlot>();
        if (buySlots.Count > 0)
        {
            foreach (var interactiveSlot in buySlots)
            {
                interactiveSlot.onEndUseWithParameter -= AddIncome;
            }
        }

        buySlots.Clear();

        if(CollectionUtility.FirstT<SchoolStoreModule>(organization.modules) is { } store)
        {
            buySlots.AddRange(store.GetInteractiveSlots());
        }
        else
        {
            organization.MapFacility.FindInteractiveSlot(buySlotType, buySlots);
        }

        if (buySlots.Count == 0) return;
        foreach (var interactiveSlot in buySlots)
        {
            interactiveSlot.onEndUseWithParameter += AddIncome;
            interactiveSlot.enabled = isWork;
        }
    }

    /// <summary>
    /// Adds the slot's finalMoneyCost once per finished use, then updates the sales widget if one
    /// is open.
    /// </summary>
    private void AddIncome(InteractiveSlot slot)
    {
        if (buySlots != null)
        {
            dailyIncome += slot.finalMoneyCost;
        }

        RefreshDailyIncomeText();
    }

    private void RefreshDailyIncomeText()
    {
        if (saleWidget)
        {
            saleWidget.SetDailyIncome(dailyIncome);
            saleWidget.SetYesterdayIncome(yesterdayIncome);
        }
    }

    /// <summary>
    /// At each game day start today's total becomes yesterday's: a dailyIncome of 350 gives
    /// yesterdayIncome 350 and dailyIncome 0.
    /// </summary>
    private void ResetDailyIncome(int day)
    {
        yesterdayIncome = dailyIncome;
        dailyIncome = 0;
        try
        {
            RefreshDailyIncomeText();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
    {
        base.GetInspectorWidgetProviders(inspectorWidgetProviders);
        // The factory creates the sales widget whenever the inspector asks for it and keeps it in
        // saleWidget, so later income changes refresh the same widget.
        inspectorWidgetProviders.Add(new InspectorWidgetProvider<GameObject>(() =>
            {
                saleWidget = ObjectTable.GetUIDataInstanceComponment<SalesDataWidget>("", UILayer.MiddleUI);
                RefreshDailyIncomeText();
                return saleWidget.gameObject;
            }, 2
        ));
    }

    public override bool NeedSaveData => true;

    public override void OnReadWidgetData(WidgetData widgetData)
    {
        // PopulateObject fills only the serialized income fields on this existing instance.
        // Runtime state such as jobSlot and buySlots is left as it is.
        JsonConvert.PopulateObject(widgetData.Json, this, NewtonJson.defaultSettings);
    }

    public override void OnWriteWidgetData(ref WidgetData widgetData)
    {
        widgetData.Json = JsonConvert.SerializeObject(this, NewtonJson.defaultSettings);
    }
}
