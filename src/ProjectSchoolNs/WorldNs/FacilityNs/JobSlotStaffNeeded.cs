/*
 * Implements an open condition that is met when every necessary job slot of the facility's owner
 * has at least one member. It listens to organization module events for necessary slots becoming
 * empty or filled, and passes on to Check only those whose organization's MapFacility is this
 * facility. CheckCondition reports filled against needed necessary slots, and OnGetMessage lists
 * each unfilled one. The click handler selects the owner, opens its crew page and adds a prompt
 * box per necessary slot.
 */
namespace ProjectSchoolNs.WorldNs.FacilityNs;

using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using UINs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;

public class JobSlotStaffNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.JobSlotStaffNeeded;

    public override void OnStart()
    {
        base.OnStart();
        // Removing before adding keeps repeated OnStart calls from stacking duplicate handlers on
        // the module events.
        Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty -= this.Check;
        Module<OrganizationModule>.Instance.onNessaryJobSlotFill -= this.Check;
        Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty += this.Check;
        Module<OrganizationModule>.Instance.onNessaryJobSlotFill += this.Check;
        this.progress.x = -1;
    }

    public override void OnEnd()
    {
        base.OnEnd();
        Module<OrganizationModule>.Instance.onNessaryJobSlotEmpty -= this.Check;
        Module<OrganizationModule>.Instance.onNessaryJobSlotFill -= this.Check;
    }

    private void Check(JobSlot obj)
    {
        if (obj.Organization.MapFacility == this.currentFacility)
            this.Check();
    }

    protected override CheckConditionResult CheckCondition()
    {
        var result = true;
        var needStaffJobCount = 0;
        var haveStaffJobCount = 0;

        // With HaveNecessaryProblem set or no owner, nothing is counted, so the result is true
        // with progress (0,0).
        if (!this.currentFacility.HaveNecessaryProblem && this.currentFacility.Owner != null)
        {
            foreach (var (id, jobSlot) in this.currentFacility.Owner.JobSlotDict)
            {
                if (jobSlot.nessary)
                {
                    needStaffJobCount++;
                    if (jobSlot.GetMembers().Count == 0)
                    {
                        // For example, three necessary slots with two staffed fail with progress
                        // (2,3).
                        result = false;
                    }
                    else
                    {
                        haveStaffJobCount++;
                    }
                }
            }
        }


        var currentOpenLimit = new Vector2Int(haveStaffJobCount, needStaffJobCount);

        return new FacilityOpenConditions.CheckConditionResult(result, currentOpenLimit, false);
    }

    protected override string OnGetMessage()
    {
        // Stays empty when every necessary slot is staffed; each empty necessary slot adds its
        // name, the hint and a newline.
        var jobName = "";
        var hint = Framework.I18nMgr.GetText("职位未分配人员，设施部分功能会关闭");
        if (!this.currentFacility.HaveNecessaryProblem && this.currentFacility.Owner != null)
        {
            foreach (var (id, jobSlot) in this.currentFacility.Owner.JobSlotDict)
            {
                if (jobSlot.nessary && jobSlot.GetMembers().Count == 0)
                {
                    jobName += jobSlot.GetJobSlotName() + hint + "\n";
                }
            }
        }

        return jobName;
    }

    protected override string OnGetTips()
    {
        return Framework.I18nMgr.GetText("职位未分配人员，设施部分功能会关闭");
    }

    protected override Sprite OnGetIcon() => SpriteTable.GetSprite("NoStaffIcon");

    public override void OnUIClick()
    {

        // When another object is selected, all UI states are popped and the inspector is unlocked
        // before the selection changes.
        if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget != this.currentFacility.organization)
        {
            UI_Main.Instance.PopAllStates();
            ObjectInspectorPanel.Instance.Islock = false;
        }
        
        // The owner is selected and the crew page opened only when the organization mode panel is
        // not editing.
        if (!UI_BuildMode_OrganizationModePanel.instance.isEditing)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(this.currentFacility.Owner);
            ObjectInspectorPanel.Instance.organizationInspector.SelectPage(OrganizationInspector.CrewPageIndex);
        }

        // Adds a prompt box keyed "JobSlot_" plus the slot id for every necessary slot, staffed or
        // not.
        foreach (var jobslot in this.currentFacility.Owner.JobSlotDict)
        {
            if (jobslot.Value.nessary)
            {
                CommonUIToolKit.AddPromptBox("JobSlot_" + jobslot.Value.Id.ToString());
            }
        }
    }

    public override bool AutoInvokeTool()
    {
        // Always returns true, because the click path reports no failure.
        this.OnUIClick();
        return true;
    }
}
