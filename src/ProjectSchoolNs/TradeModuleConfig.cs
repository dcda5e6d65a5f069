/*
 * Defines a ScriptableObject asset, created from the DataTable/System menu, that holds trade
 * tuning values. These are response curves, per-category tradability ratios, unit values for money
 * and contribution, relation-change limits and a minimum deal value.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    //这里需要注意一下，不推荐将HashString 的数据放到这里
    [CreateAssetMenu(menuName = "DataTable/System/TradeModuleConfig", fileName = "TradeModuleConfig")]
    public class TradeModuleConfig : ScriptableObject, IConfig
    {
        //学校分数相对差距系数
        public AnimationCurve SchoolScoreGapFactor;
        public AnimationCurve SchoolRelationCurve;
        public AnimationCurve StudentStarMulCurve;
        public AnimationCurve StudentLevelMulCurve;
        //不同类别的可交易性
        public float moneyTradableRelation = 0.25f;
        /// <summary>
        /// The defaults rise by category, from money at 0.25 to teacher at 0.75.
        /// </summary>
        public float studentTradableRelation = 0.35f;
        public float pointTradableRelation = 0.4f;
        public float itemTradableRelation = 0.55f;
        public float furnitureTradableRelation = 0.65f;
        public float teacherTradableRelation = 0.75f;
        //货币的价值
        public float moneyValue = 1f;
        //学校贡献度的价值
        public float contributionScoreValue = 100f;

        //关系改变的相关配置
        public float relationModifyMul = 0.0001f;
        /// <summary>
        /// x is the lower bound and y the upper bound of a relation change; they default to -0.2
        /// and 0.2.
        /// </summary>
        public Vector2 relationModifyMinMax = new Vector2(-0.2f, 0.2f);

        public float TradeSliderValueMul = 0.0001f;

        //最低交易金额
        public float minTradeDealValue = -1000f;
    }
}
