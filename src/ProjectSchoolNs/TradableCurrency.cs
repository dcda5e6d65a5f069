/*
 * A currency amount in a trade. CalculateTradable compares the partner's relation against the
 * money threshold for Gold and the point threshold for the four score types. CalculateValue prices
 * the count at the matching per-unit rate. Deal moves count between the school and the partner in
 * the direction set by self.
 */
using FrameworkNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TradableCurrency : Tradable
    {
        public override string getName => TextTable.CurrencyTypeText(type);
        public override Sprite getIcon => AssetNs.SpriteTable.GetCurrenyTypeIcon(type);
        public override int getCount => count;
        /// <summary>
        /// Currencies sort by their enum value within the currency group.
        /// </summary>
        public override int subOrder => (int)type;
        public override BlockUIType uiType => BlockUIType.vertical;
        public override BlockGroupType groupType => BlockGroupType.currency;
        public int count;
        public CurrencyType type;
        public int StartValue;

        public TradableCurrency(bool self, FriendlySchoolInstance target) : base(self, target)
        {
        }

        /// <summary>
        /// The comparison is strict, so a relation equal to the threshold is not enough. Other
        /// currency types leave tradable and RelationNeed unchanged.
        /// </summary>
        public override void CalculateTradable()
        {
            switch (type)
            {
                case CurrencyType.Gold:
                    tradable = target.config.Relation > panel.config.moneyTradableRelation;
                    RelationNeed = panel.config.moneyTradableRelation;
                    break;
                case CurrencyType.ArtsScore:
                    tradable = target.config.Relation > panel.config.pointTradableRelation;
                    RelationNeed = panel.config.pointTradableRelation;
                    break;
                case CurrencyType.ScienceScore:
                    tradable = target.config.Relation > panel.config.pointTradableRelation;
                    RelationNeed = panel.config.pointTradableRelation;
                    break;
                case CurrencyType.CultureScore:
                    tradable = target.config.Relation > panel.config.pointTradableRelation;
                    RelationNeed = panel.config.pointTradableRelation;
                    break;
                case CurrencyType.SportsScore:
                    tradable = target.config.Relation > panel.config.pointTradableRelation;
                    RelationNeed = panel.config.pointTradableRelation;
                    break;
                default:
                    break;
            }
        }

        public override void CalculateValue()
        {
            // Value is reset first, so an unlisted currency type ends at 0. As an example, 300
            // Gold at a moneyValue of 0.5 gives 150.
            Value = 0;
            switch (type)
            {
                case CurrencyType.Gold:
                    Value = OtherSchoolShopPanel.instance.config.moneyValue * count;
                    break;
                case CurrencyType.ArtsScore:
                    Value = OtherSchoolShopPanel.instance.config.contributionScoreValue * count;
                    break;
                case CurrencyType.ScienceScore:
                    Value = OtherSchoolShopPanel.instance.config.contributionScoreValue * count;
                    break;
                case CurrencyType.CultureScore:
                    Value = OtherSchoolShopPanel.instance.config.contributionScoreValue * count;
                    break;
                case CurrencyType.SportsScore:
                    Value = OtherSchoolShopPanel.instance.config.contributionScoreValue * count;
                    break;
                default:
                    return;
            }
        }

        public override void Deal()
        {
            // When self is true the school gives: a count of 100 yields -100 for the school and
            // +100 for the partner. Otherwise the signs flip.
            int schoolMoney = self ? -count : count;
            int friendMoney = -schoolMoney;
            Module<SchoolModule>.Instance.ModifyCurrency(type, schoolMoney, MoneyUseType.TradeWithOtherForce);
            target.CurrencyPacket.Modify(type, friendMoney, true);
        }
    }
}
