/*
 * Facility open condition that holds while the facility's organization exists and its stress state
 * is anything other than 管理压力超负荷. It subscribes to the stress sub-module's OnStressChange event
 * and re-checks only for this facility's own organization. Clicking it clears the main UI state
 * stack and opens the organization panel.
 */
using FrameworkNs;
using FrameworkNs.RedPointNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

public class OrganizationStressHeighNeeded : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.OrganizationStressHeighNeeded;

    public override void OnStart()
    {
        base.OnStart();
        Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressChange += OnStressChange;
    }

    /// <summary>
    /// Changes to other organizations are filtered out so they cause no check.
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
        // Fails when the facility or its organization is null, as well as in the named stress
        // state.
        bool is_true = currentFacility?.organization != null &&
                       (currentFacility.organization.organizationStressState !=
                        OrganizationStressState.管理压力超负荷);
        var preValue = new UnityEngine.Vector2Int(is_true ? 1 : 0, 1);
        return new CheckConditionResult(is_true, preValue);
    }

    protected override UnityEngine.Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("OrgStressHigh");
    }

    protected override string OnGetMessage()
    {
        return I18nMgr.GetText("组织压力异常");
    }

    protected override string OnGetTips()
    {
        // Tips reuse the message text.
        return OnGetMessage();
    }
}
