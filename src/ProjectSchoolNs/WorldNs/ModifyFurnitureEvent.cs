/*
 * Game event that finds a facility by type, then opens or closes the OpenCloseBehaviour on each
 * furniture in its room whose type matches the selector. It does nothing when no facility is
 * found.
 */
using ProjectSchoolNs.TimeNs;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class ModifyFurnitureEvent : GameEvent
    {
        public FacilityTypeSelector facility;
        public FurnitureTypeSelector furniture;
        public bool open;


        public override void Invoke()
        {
            var room = FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.FindFacility(facility.FacilityTypeID, true);
            if (room == null)
                return;
            {
                // Where is lazy, so the type match runs as the loop walks the room's furniture.
                var targets = room.Room.FurnitureInstances.Where(f => f.PlaceableBase.FurnitureType == furniture);
                foreach (var target in targets)
                {
                    var openClose = target.Furnitureinstance.GetComponent<OpenCloseBehaviour>();

                    if (open)
                    {
                        openClose.Open();
                    }
                    else
                    {
                        openClose.Close();
                    }
                }
            }
        }
    }
}
