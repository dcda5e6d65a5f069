/*
 * Buys one item from a store slot for a character: the slot sells it, the item goes into the
 * buyer's right hand, and some items are used at once. For food, if the store's job slot fails on
 * cooking ability, the item is swapped for the configured dark-food item. Items flagged use-on-buy
 * run their self-use functions right away. They may also queue their self-use behaviour group to
 * start once the current behaviour finishes.
 */
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.GameItemNs;

namespace Zennerix.MissionSystem
{
    public class BuyItemEffect : CharacterEventEffect
    {
        internal SchoolStoreItemSlot slot;

        public override void Invoke(CharacterEntity character)
        {
            var item = slot?.item;
            // Nothing is sold when the slot or its item is missing.
            if (!item)
                return;

            // The sale uses the slot's own item; only the item that goes into the bag may be
            // swapped below.
            slot.SellOne(character);
            if (item.type == GameItemSelfUseFuncationType.food)
            {
                // A store with no job slot counts as no failure.
                bool staffFail = slot.store.jobSlot?.StaffFailDueToLowAbility(StaffAbilityType.CookingAbility) ??
                                 false;
                var module = FrameworkNs.Module<GameItemModule>.Instance;
                // If the dark-food id is not found, the original food is kept.
                if (staffFail && module.TryGetGameItemById(
                    FrameworkNs.Module<CharacterModule>.Instance.OtherStaffSubModule.config.darkFood, out var t))
                {
                    item = t;
                }
            }

            var boughtIns = character.AddBagItem(item, false, CharacterBonePart.RightHand);
            if (item.type == GameItemSelfUseFuncationType.Education)
            {
                boughtIns.ownerCharacter = character;
            }

            if (boughtIns?.template.useItemOnBuy ?? false)
            {
                // Priority is captured now, before the current behaviour ends, so the queued group
                // later starts at the buying behaviour's priority, or 0 when there was none.
                var priority = character.currentBehaviour?.Priority ?? 0;
                if (boughtIns.template.selfUseFuncation != null)
                    foreach (var selfUse in boughtIns.template.selfUseFuncation)
                    {
                        selfUse.InvokeFunc(boughtIns, character);
                    }

                if (boughtIns.template.addBehaviourOnServiceBuy)
                    if (boughtIns.template.selfUseBehaviour != 0)
                        if (character.currentBehaviour!=null)
                            if (!character.currentEventCircle)
                            {
                                var memory = new CharacterBehaviour.MemoryLink[]
                                {
                                        new CharacterBehaviour.MemoryLink(boughtIns, "CurrentGameItem")
                                };
                                // The group starts only after the current behaviour finishes, and
                                // is skipped if an event circle is running by then.
                                character.currentBehaviour.OnBehaviourFinish += () =>
                                {
                                    if (character.currentEventCircle)
                                        return;
                                    character.AddBehaviourGroupById(boughtIns.template.selfUseBehaviour, memory, -1,
                                        priority);
                                };
                            }
                    

            }
        }
    }
}
