/*
 * Club activity condition whose icon and tip are fixed, whose message is null, and whose
 * CheckCondition returns the default value of CheckConditionResult.
 */
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityEngine.UI;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// 社团活动条件
    /// </summary>
    public class ClubActivityNeeded : FacilityOpenConditions
    {
        private bool inited;
        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.ClubActivityNeeded;

        /// <summary>
        /// Adapter that discards its bool argument and runs Check, matching a delegate that passes
        /// a bool.
        /// </summary>
        private void Check(bool a)
        {
            Check();
        }
        protected override CheckConditionResult CheckCondition()
        {
            return default;
        }  

        protected override Sprite OnGetIcon()
        {
            return SpriteTable.GetSprite("Icon_Schedule");
        }

        protected override string OnGetMessage()
        {
            return null;
        }

        protected override string OnGetTips()
        {
            return I18nMgr.GetText("社团没有安排活动");
        }
    }
}
