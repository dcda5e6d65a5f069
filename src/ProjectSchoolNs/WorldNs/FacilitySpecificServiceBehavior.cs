/*
 * Turns interaction slots on or off by the facility of the room that owns the furniture. Each time
 * the owner changes, a slot whose listed facility equals the room's facility has DisableService
 * cleared, and every other slot has it set.
 */
using Zennerix.Map;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 特定设施独有的服务
    /// </summary>
    public class FacilitySpecificServiceBehavior : FurnitureBehaviour
    {
        [System.Serializable]
        public struct FacilitySpecificService
        {
            public Facility facility;
            public InteractiveSlot slot;
        }

        public FacilitySpecificService[] slots;

        protected override void OnInit()
        {
            base.OnInit();
            CurrentFurniture.OnOwnerChange += Refresh;
        }

        private void Refresh(Area owner)
        {
            if (slots != null)
            {
                // The facility is null when the owner is not a Room or the room has no facility.
                var facility = (owner as Room)?.facility?.Facility;
                foreach (var service in slots)
                {
                    if (service.facility == facility)
                    {
                        service.slot.stateMask &= ~InteractiveSlot.StateMask.DisableService;
                        continue;
                    }

                    service.slot.stateMask |= InteractiveSlot.StateMask.DisableService;
                }
            }
        }
    }
}
