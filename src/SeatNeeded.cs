/*
 * Facility open condition that compares the seats in the room with the members of the
 * organization's first MutiplyJobSlot. It also adds or removes a satisfaction modifier on each
 * member. OnStart defers setup until the facility's organization is set. Init then picks the job
 * slot and subscribes Check to furniture-list and member changes, but only when the slot does not
 * use a fixed capacity. With no usable slot, jobSlot stays null and the condition always passes.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;
using static FrameworkNs.Framework;
using Map = Zennerix.Map;
using WorldNs = ProjectSchoolNs.WorldNs;

public class SeatNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.SeatNeeded;
    MutiplyJobSlot jobSlot;

    public override void OnStart()
    {
        base.OnStart();
        currentFacility.OnSetOrganization += Init;
    }

    void Init()
    {
        // Unsubscribes itself first so setup runs only on the first organization assignment.
        currentFacility.OnSetOrganization -= Init;
        jobSlot = currentFacility.organization.JobSlotDict?.Values.FirstTWithGC<MutiplyJobSlot>();
        if (jobSlot == null)
        {
            return;
        }

        // A fixed-capacity slot is discarded, so the facility is then treated as having no job
        // slot.
        if (jobSlot.UseFixedCapacity)
        {
            jobSlot = null;
        }
        else
        {
            currentFacility.Room.OnFurnitureListChanged += Check;
            jobSlot.OnMemberChanged += Check;
        }
    }

    public override void OnUIClick()
    {
        GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Add);
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility,
            WorldNs.PlaceableBase.UIPanelType.especial);
    }

    protected override CheckConditionResult CheckCondition()
    {
        if (jobSlot == null)
        {
            return new CheckConditionResult { IsTrue = true };
        }

        // The pooled list goes back to the pool when the scope is disposed at method end. Seats
        // are the room's interactive slots of the kind bound to the job slot.
        using var scope = CollectionPool.GetCollectionScope(out List<Map.InteractiveSlot> slots);
        currentFacility.Room.FindInteractiveSlotList(jobSlot.BindInteractiveSlot, false, slots);
        int seatCount = slots.Count;
        var is_true = seatCount >= jobSlot.GetMembers().Count;
        // x is seats and y is members. For example, 3 seats and 5 members show 3/5 and fail.
        var preValue = new Vector2Int(seatCount, jobSlot.MemberCount);
        var modify = Framework.ConfigMgr.GetConfig<CommonModuleConfig>().noOrganizationSeatModifier;
        // The first seatCount members get the no-seat satisfaction penalty removed, and the rest receive
        // it. With 3 seats and 5 members, members 3 and 4 are penalized.
        for (int i = 0; i < jobSlot.MemberCount; i++)
        {
            if (i < seatCount)
            {
                jobSlot.GetMembers()[i].RemoveSatisfactionModifyer(modify);
            }
            else
            {
                jobSlot.GetMembers()[i].AddSatisfactionMdify(modify);
            }
        }

        return new CheckConditionResult(is_true, preValue);
    }

    protected override Sprite OnGetIcon()
    {
        return null;
    }

    protected override string OnGetMessage()
    {
        // No message while the condition holds, so OnGetTips also returns null then.
        if (IsTrue)
        {
            return null;
        }

        using var scope = CollectionPool.GetCollectionScope(out List<Map.InteractiveSlot> slots);
        currentFacility.Room.FindInteractiveSlotList(jobSlot.BindInteractiveSlot, false, slots);
        int seatCount = slots.Count;
        // Shows the shortage, members minus seats, in red. For example, 5 members and 3 seats
        // shows 2.
        return I18nMgr.GetText("座位不足") + "<color=#CD1616>" + (jobSlot.MemberCount - seatCount) + "</color>" +
               I18nMgr.GetText("人");
    }

    protected override string OnGetTips()
    {
        return OnGetMessage();
    }
}
