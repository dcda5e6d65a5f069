/*
 * A furniture design in a trade, counted as one. It becomes tradable above the furniture relation
 * threshold. The school's own offer is priced at the plain trade value, while the partner's is
 * scaled by the panel's relation and score-gap multipliers. Dealing has an effect only when the
 * partner gives: the design is then unlocked for the school.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TradableFurniture : Tradable
    {
        public override string getName => furniture.GetFurnitureName();
        public override Sprite getIcon => furniture.icon;
        public override int getCount => 1;
        /// <summary>
        /// Sorted by furniture type ID within the furniture group.
        /// </summary>
        public override int subOrder => furniture.FurnitureType.FurnitureTypeID;
        public override BlockUIType uiType => BlockUIType.cell;
        public override BlockGroupType groupType => BlockGroupType.furniture;
        public Furniture furniture;
        public float RelationNeed;

        public TradableFurniture(bool self, FriendlySchoolInstance target) : base(self, target)
        {
        }

        public override void CalculateTradable()
        {
            tradable = target.config.Relation > panel.config.furnitureTradableRelation;
            RelationNeed = panel.config.furnitureTradableRelation;
        }

        public override void CalculateValue()
        {
            // Without a furniture, Value keeps its previous number.
            if (furniture == null)
            {
                return;
            }

            if (self)
            {
                Value = furniture.TradeValue;
            }
            else
            {
                // A trade value of 200 with multipliers 1.2 and 0.9 gives 216.
                Value = furniture.TradeValue * panel.SchoolRelationMul * panel.SchoolScoreGapMul;
            }
        }

        public override void Deal()
        {
            if (!self)
            {
                Module<SchoolModule>.Instance.UnlockFurniture(furniture, true, null);
            }
        }
    }
}
