/*
 * A facility opening condition that holds while the facility's temperature is below a limit, 30 by
 * default. Starting the condition hooks Check to the facility's detail-changed event so the
 * condition is re-evaluated whenever the facility changes, and ending it removes the hook. It
 * supplies a localized message, a tooltip and a hot icon for the UI, and raises a warning red
 * point while the condition is not met.
 */
using FrameworkNs.RedPointNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using FrameworkNs;
using UnityEngine;
namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    // 是否太热
    public class TooHot : FacilityOpenConditions
    {
        public float Tempturelimit = 30f;

        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.TooHot;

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
            // Strictly below, so a temperature of exactly 30 fails with the default limit.
            var result = currentFacility.Temperature < Tempturelimit;
            return new CheckConditionResult(result, new Vector2Int(0, 1), false);
        }

        protected override string OnGetMessage()
        {
            return Framework.I18nMgr.GetText("太热了，要求温度不高于", null) + Tempturelimit;
        }

        protected override string OnGetTips()
        {
            return OnGetMessage();
        }

        protected override Sprite OnGetIcon()
        {
            return SpriteTable.GetSprite("I_Common_icon_Hot_00");
        }

        public override void OnUIClick()
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("室内太热了", null));
        }

        public override void RefreshRedPoint(Organization organization)
        {
            if (redPointHandler == null)
            {
                // The handler is created once from the first organization's id and reused
                // afterwards; the warning is set whenever IsTrue is false.
                redPointHandler = new RedPointHandler(TypeRedPoint.Warning, "Organization.State.{0}.0.Env.Temperature.Hot", organization.Id);
            }

            redPointHandler.Set = !IsTrue;
        }
    }
}
