/*
 * Facility open condition that holds while the facility's organization exists and its stress state
 * is anything other than 失控. It listens to the stress sub-module's OnStressChange event. It
 * re-checks only when the changed organization is this facility's own. Clicking it clears the main
 * UI state stack and opens the organization panel.
 */
using FrameworkNs;
using FrameworkNs.RedPointNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

public class OrganizationStressCrashesNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.OrganizationStressCrashesNeeded;


    public override void OnStart()
    {
        base.OnStart();
        Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressChange += OnStressChange;
    }

    /// <summary>
    /// Ignores other organizations' stress changes so they don't trigger a check here.
    /// </summary>
    void OnStressChange(Organization obj)
    {
        if (currentFacility.organization == obj)
        {
            Check();
        }
    }

    public override void OnEnd()
    {
        Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressChange -= OnStressChange;
        base.OnEnd();
    }

    public override void OnUIClick()
    {
        UI_Main.Instance.PopAllStates();
        UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
    }

    protected override CheckConditionResult CheckCondition()
    {
        // A null facility or a facility with no organization counts as failing.
        bool is_true = currentFacility?.organization != null &&
                       (currentFacility.organization.organizationStressState !=
                        OrganizationStressState.失控);
        var preValue = new Vector2Int(is_true ? 1 : 0, 1);
        return new CheckConditionResult(is_true, preValue);
    }

    protected override Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("OrgStressCrash");
    }

    protected override string OnGetMessage()
    {
        return I18nMgr.GetText("该组织管理者的工作压力过大，处于崩溃状态。");
    }

    protected override string OnGetTips()
    {
        // Tips reuse the message text.
        return OnGetMessage();
    }
}
