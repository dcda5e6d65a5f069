/*
 * Facility condition that passes only while the facility's Cleanliness is strictly above 0.75. It
 * is re-checked on facility-detail changes and drives a warning red point while it fails.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class CleanessNeeded : FacilityOpenConditions
    {
        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.CleanessNeeded;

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

            // Strict comparison: a cleanliness of exactly 0.75 fails. The advice x is 1 when clean
            // and 0 otherwise; y is always 1.
            var result = currentFacility.Cleanliness > 0.75f;
            Vector2Int advice = new Vector2Int(result ? 1 : 0, 1);
            return new CheckConditionResult(result, advice);
        }

        protected override string OnGetMessage()
        {
            return I18nMgr.GetText("太脏了");
        }

        protected override string OnGetTips()
        {
            return I18nMgr.GetText("太脏了");
        }

        protected override Sprite OnGetIcon()
        {
            return SpriteTable.GetSprite("I_Common_icon_Dirty_00");
        }

        /// <summary>
        /// Clicking only shows a tip asking for cleaning; it starts no action.
        /// </summary>
        public override void OnUIClick()
        {
            Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetText("这个房间太脏了，需要打扫"));
        }

        public override void RefreshRedPoint(Organization organization)
        {
            if (redPointHandler == null)
            {
                // Created on first refresh, with the organization id in the key; set while the
                // condition fails.
                redPointHandler = new(TypeRedPoint.Warning, "Organization.State.{0}.0.Env.Cleaness", organization.Id);
            }
            redPointHandler.Set = !IsTrue;
        }
    }
}
