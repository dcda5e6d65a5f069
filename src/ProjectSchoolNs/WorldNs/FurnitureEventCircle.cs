/*
 * Stops the attached event circle just before its furniture moves, and does nothing when no circle
 * is assigned.
 */
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureEventCircle : FurnitureBehaviour
    {
        public EventCircle.EventCircleInstanceV2 eventCircle;

        public override void OnFurnitureBeforeMove()
        {
            if (!eventCircle)
                return;
            eventCircle.Stop();
        }
    }
}
