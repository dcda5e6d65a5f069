/*
 * When the item is put into the bag, fires the configured game event and, if DestoryItemOnTrigger
 * is set, removes the item from the bag one frame later.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class TriggerOnAddBag : GameItemBehaviour
    {
        public GameEvent onAddBagTrigger;

        public bool DestoryItemOnTrigger;
        public override void OnPutOnBag()
        {
            base.OnPutOnBag();
            onAddBagTrigger?.Invoke();
            if (DestoryItemOnTrigger)
            {
                // The one-frame delay means removal happens after OnPutOnBag and the event's
                // listeners have returned, not during the add.
                Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
                {
                    Module<SchoolBagModule>.Instance.RemoveItem(item);
                });
            
            }
        }
    }
}
