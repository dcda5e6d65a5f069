/*
 * Facility open condition that passes while the facility's temperature is strictly above
 * Tempturelimit. It re-checks on every facility detail change. It also keeps a warning red point
 * for the organization, which is set whenever the condition fails.
 */
using FrameworkNs.RedPointNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using static FrameworkNs.Framework;
using AssetNs = ProjectSchoolNs.AssetNs;

public class TooCold : FacilityOpenConditions
{
    public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.TooCold;
    /// <summary>
    /// Defaults to 16; a temperature exactly at the limit fails.
    /// </summary>
    public float Tempturelimit = 16;

    public override void OnStart()
    {
        base.OnStart();
        currentFacility.OnFacilityDetailChanged += Check;
    }

    public override void OnEnd()
    {
        base.OnEnd();
        currentFacility.OnFacilityDetailChanged -= Check;
    }

    protected override CheckConditionResult CheckCondition()
    {
        bool is_true = currentFacility.Temperature > Tempturelimit;
        // Progress is fixed at 0 of 1 whatever the temperature.
        var preValue = new Vector2Int(0, 1);
        return new CheckConditionResult(is_true, preValue);
    }
    
    
    protected override string OnGetMessage()
    {
        return I18nMgr.GetText("太冷了，要求温度不低于" )+ Tempturelimit;
    }

    protected override string OnGetTips()
    {
        return OnGetMessage();
    }

    protected override Sprite OnGetIcon()
    {
        return AssetNs.SpriteTable.GetSprite("I_Common_icon_Cold_00");
    }

    public override void OnUIClick()
    {
        UIManager.Instance.ShowTips(I18nMgr.GetText("室内太冷了"));
    }

    public override void RefreshRedPoint(Organization organization)
    {
        // Created on the first call with that organization's Id formatted into its key, then
        // reused on every later call.
        if (redPointHandler == null)
        {
            redPointHandler = new RedPointHandler(TypeRedPoint.Warning,
                "Organization.State.{0}.0.Env.Temperature.Cold", organization.Id);
        }

        // Mirrors the last check result, so call it after Check to reflect the current
        // temperature.
        redPointHandler.Set = !IsTrue;
    }
}
