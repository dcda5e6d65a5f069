/*
 * Runs a list of child events in order, gating each one on its own actionFrequency roll and
 * skipping null entries.
 */
using System.Collections.Generic;
using ProjectSchoolNs;

namespace Zennerix.Map.Object
{
    public class MultiPlaceableEvent : PlaceableEventBase
    {
        public List<PlaceableEventBase> events;

        public override void Excuate(I_FollowableTarget traget)
        {
            if (events == null) return;
            foreach (var placeableEvent in events)
            {
                if (placeableEvent == null) continue;
                if (UnityEngine.Random.Range(0f, 1f) > placeableEvent.actionFrequency)
                {
                    // A failed roll ends the whole call, so later events in the list do not run
                    // either.
                    return;
                }
                placeableEvent.Excuate(traget);
            }
        }
    }
}
