/*
 * Config for a staff market: its name, icon, unlocking technology, weighted pool of staff race
 * configs, level range and certificate ids. The nested Price type computes a cost from a base
 * price and two curves. Gold is scaled by moneyFactors and every other currency by
 * contributionFactors, both evaluated at a count capped at maxCount. Each result is truncated to
 * an int.
 */
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/StaffMarketConfig")]
    public class StaffMarketConfig : ScriptableObject
    {
        public I18nText nameI18n;
        public Sprite icon;
        public Zennerix.School.Subject.TechnologyNode unlockedBy;
        public RandomListItem<StaffRaceConfig>[] pool;
        public Vector2Int levelRange = new(1, 5);
        public Price price;
        public int count = 1;

        [CertificateSelector]
        public long[] certificates;
        
        [System.Serializable]
        public class Price
        {
            public int maxCount;
            public CurrencyPacket basePrice;
            public AnimationCurve moneyFactors;
            public AnimationCurve contributionFactors;

            /// <summary>
            /// Example: maxCount 5 and count 8 evaluate at 5. A base of 100 gold with
            /// moneyFactors(5) = 1.5 gives 150, while 1.49 would give 149 after truncation.
            /// </summary>
            public CurrencyPacket GetPrice(int count)
            {
                count = Mathf.Min(count, maxCount);
                CurrencyPacket price = basePrice;

                price.Gold = (int)(price.Gold * this.moneyFactors.Evaluate(count));
                foreach (var item in EnumUtil<CurrencyType>.values)
                {
                    // Gold was already scaled by moneyFactors above, so it is skipped here to
                    // avoid scaling it twice.
                    if (item == CurrencyType.Gold) continue;
                    price.Set(item, (int)(price.Get(item) * this.contributionFactors.Evaluate(count)), true);
                }

                return price;
            }
        }
    }
}
