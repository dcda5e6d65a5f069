/*
 * A stack of game items in a trade. Value starts at trade value times count. For the school's own
 * items it is scaled by how interesting the item is to the partner and divided by the panel
 * multipliers; for the partner's items it is multiplied by them. When the school gives, Deal
 * removes matching instances from the school bag; when the partner gives, it reduces the partner's
 * stack and grants the item once per unit.
 */
using System.Linq;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TradableGameItem : Tradable
    {
        public override string getName => item.GameItem.GetName();
        public override Sprite getIcon => item.GameItem.Icon;
        /// <summary>
        /// Items sort by sales price within the item group.
        /// </summary>
        public override int subOrder => item.GameItem.salesPrice;
        public override int getCount => item.Count;
        public override BlockUIType uiType => BlockUIType.cell;
        public override BlockGroupType groupType => BlockGroupType.item;


        public ItemStack item;

        public TradableGameItem(bool self, FriendlySchoolInstance target) : base(self, target)
        {
        }

        public override void CalculateTradable()
        {
            tradable = target.config.Relation > panel.config.itemTradableRelation;
            RelationNeed = panel.config.itemTradableRelation;
        }

        public override void CalculateValue()
        {
            if (item.GameItem == null)
            {
                return;
            }

            // A trade value of 10 and a count of 3 give 30. With an interestingness total of 1.5
            // and multipliers 1.2 and 0.9, that becomes 30 × 1.5 / 1.2 / 0.9 ≈ 41.7.
            Value = item.GameItem.TradeValue * item.Count;
            if (self)
            {
                // Interestingness combines the item's trade interestingness with the partner's
                // config, and only its total is used.
                InterestingnessConfig interestingness = item.GameItem.tradeInterestingness * target.config.InterestingnessConfig;
                Value *= interestingness.total;
                Value /= panel.SchoolRelationMul;
                Value /= panel.SchoolScoreGapMul;
            }
            else
            {
                Value *= panel.SchoolRelationMul * panel.SchoolScoreGapMul;
            }
        }

        public override void Deal()
        {
            if (self)
            {
                // One instance is removed per unit. The lookup matches by template id, so any
                // instance of that item type may be taken, and a missing one is skipped.
                for (int i = 0; i < getCount; i++)
                {
                    SchoolBagModule sc = Module<SchoolBagModule>.Instance;
                    GameItemInstance gameItemIns =
                        sc.SchoolgameItem.FirstOrDefault(c => c.template.Id == item.GameItem.Id);
                    if (gameItemIns != null)
                    {
                        Module<SchoolBagModule>.Instance.SchoolgameItem.Remove(gameItemIns);
                    }
                }
            }
            else
            {
                // Iterating backwards keeps indices valid when an entry is removed. Each matching
                // stack is read, reduced by getCount and stored back at the same index: 5 minus 3
                // leaves 2, and at 0 or below the entry is removed.
                for (int i = target.items.Count - 1; i >= 0; i--)
                {
                    if (target.items[i].GameItem.Id == item.GameItem.Id)
                    {
                        ItemStack oldItemStack = target.items[i];
                        oldItemStack.Count -= getCount;
                        target.items[i] = oldItemStack;
                        if (target.items[i].Count <= 0)
                        {
                            target.items.Remove(target.items[i]);
                        }
                    }
                }

                for (int i = 0; i < getCount; i++)
                {
                    // GetOrUnlockItem is called once per unit received.
                    Module<GameItemModule>.Instance.GetOrUnlockItem(item.GameItem);
                }
            }
        }
    }
}
