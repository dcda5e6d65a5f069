/*
 * Counts the seats an organization provides in one of two ways, chosen by findSlotByType at init.
 * One way finds the facility's interactive slots that match type. The other asks the facility's
 * SlotNeeded operating condition for its provider slot count.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

public class SeatProviderWidget : OrganizationWidget
{
    public SlotNeeded slotNeeded { get; private set; }
    public bool findSlotByType;
    public InteractiveSlotSelectorV2 type;
    /// <summary>
    /// Reusable buffer, created only in type mode and cleared before each search.
    /// </summary>
    List<InteractiveSlot> tempList;
    protected override void OnInit()
    {
        base.OnInit();
        if (findSlotByType)
        {
            tempList = new List<InteractiveSlot>();
        }
        else
        {
            slotNeeded = organization.MapFacility.OperatingConditionsInstance.FirstT<SlotNeeded>();
        }
    }
    public int CalculateCapacity()
    {
        if (findSlotByType)
        {
            tempList.Clear();
            organization.MapFacility.FindInteractiveSlot(type, tempList);
            return tempList.Count;
        }
        else
        {
            // Gives 0 when the facility had no SlotNeeded condition at init.
            return slotNeeded?.GetProviderSlotCount() ?? 0;
        }
    }
}
