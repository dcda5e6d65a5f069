/*
 * ScriptableObject config asset holding shared settings for other forces: rank change messages and
 * icons, the list of forces, stake levels and tuning curves.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [CreateAssetMenu(fileName = "OtherForcesModuleConfig", menuName = "DataTable/GamePlay/OtherForces/OtherForcesModuleConfig")]
    public class OtherForcesModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public I18nText RankChangeTitleI18n;
        public I18nText RankUpMessageFormartI18n;
        public I18nText RankDownMessageFormartI18n;
        public Sprite RankChangeIcon;
        public Sprite RankChangeDownIcon;
        public int ShowRankMessageTime;
        public float HideMessageTime;
        public FriendlySchoolMailReminder FriendlySchoolMailReminderPrefab;
        public int RankUpdateInterval;
        public List<OtherForces> OtherForcesList = new();
        public List<OtherForces> InltCreateForce = new();
        public StakeLevel[] stakeLevels;
        public AnimationCurve OtherSchoolInfluenceRangeByScore;
        public AnimationCurve[] JoinByTotalInvestorStake;
        public float joinFactor;
        public float LeisureDialogTime = -1f;
        public AnimationCurve scoreByStudentScources;
        /// <summary>
        /// Shop evaluates this at the raw Relation value and uses the result as a multiplier on
        /// each listing's price.
        /// </summary>
        public AnimationCurve ShopValueByRelationCurve;
        /// <summary>
        /// Shop evaluates this at Relation × 100 to get the currency needed per relation point; a
        /// Shop with overwrideShop set uses its own curve instead.
        /// </summary>
        public AnimationCurve ShopRelationGrowCurve;
    }
}
