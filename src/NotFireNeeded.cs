/*
 * Facility open condition that fails while any furniture in the facility's room is a key in the
 * fire module's fires. It subscribes Check to the fire module's new-fire and fire-end events and
 * removes both in OnEnd. CheckCondition also changes the owning organization's schedule. While
 * fires burn it installs a ScheduleInstance built from the organization config's FireSchedule
 * asset, and once none remain it clears that override. Each run of the check therefore has this
 * side effect as well as returning a result.
 */
using FrameworkNs.RedPointNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

public class NotFireNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.NotFireNeeded;
    /// <summary>
    /// Looked up on every access instead of stored, so subscribe and unsubscribe both target the
    /// fire module the disaster module exposes at that moment.
    /// </summary>
    private FireModule module => Module<DisasterModule>.Instance.FireModule;

    public override void OnStart()
    {
        base.OnStart();
        module.OnNewFireHappened += Check;
        module.OnFireEnd += Check;
    }

    public override void OnEnd()
    {
        base.OnEnd();
        module.OnNewFireHappened -= Check;
        module.OnFireEnd -= Check;
    }

    protected override CheckConditionResult CheckCondition()
    {
        var fireCount = 0;
        foreach (var instance in currentFacility.Room.FurnitureInstances)
        {
            if (module.fires.ContainsKey(instance))
            {
                fireCount++;
            }
        }

        if (currentFacility.Owner)
        {
            // A new schedule instance is made only when there is no override or it uses another
            // timeline, so repeated checks during one fire keep the same instance. Clearing
            // touches only an override built on FireSchedule, so an override on any other timeline
            // is left in place.
            var asset = Module<OrganizationModule>.Instance.GetConfig<OrganizationModuleConfig>().FireSchedule;
            if (fireCount > 0)
            {
                if (currentFacility.Owner.OverrideSchedule == null ||
                    currentFacility.Owner.OverrideSchedule.TimelineAsset != asset)
                {
                    currentFacility.Owner.OverrideSchedule = new ScheduleInstance(asset);
                }
            }
            else
            {
                if (currentFacility.Owner.OverrideSchedule != null &&
                    currentFacility.Owner.OverrideSchedule.TimelineAsset == asset)
                {
                    currentFacility.Owner.OverrideSchedule = null;
                }
            }
        }

        // Progress is 1 of 1 with no fire and 0 of 1 with any number of fires.
        var preValue = new Vector2Int(fireCount > 0 ? 0 : 1, 1);
        return new CheckConditionResult(fireCount <= 0, preValue);
    }

    protected override Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("I_icon_fire_00");
    }

    protected override string OnGetMessage()
    {
        int fireCount = 0;
        foreach (var instance in currentFacility.Room.FurnitureInstances)
        {
            if (module.fires.ContainsKey(instance))
            {
                fireCount++;
            }
        }

        // Appends the burning-furniture count in parentheses, counted the same way as in
        // CheckCondition.
        return I18nMgr.GetText("紧急事态：火灾") + string.Format("({0})", fireCount);
    }

    protected override string OnGetTips()
    {
        return I18nMgr.GetText("设施内发生火灾");
    }

    public override void OnUIClick()
    {
        UIManager.Instance.ShowTips(I18nMgr.GetText("设施发生火灾，及时组织教师灭火！"));
    }
}
