/*
 * A parking slot of one vehicle type that holds at most one vehicle.
 */
using Cinemachine.Utility;
using FrameworkNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class ParkingSpace : FurnitureBehaviour, IParkingSpace
    {
        public VehicleType type;
        [NonSerialized]
        public Vehicle vehicle;
        public Zennerix.OrganizationSystem.ParkingLotWidget parkingLot { get; set; }

        /// <summary>
        /// A null vehicle counts as success and an occupied slot as failure; otherwise both sides
        /// are linked and the vehicle is parented and snapped to this slot's position and rotation.
        /// </summary>
        public bool TryPark(Vehicle vehicle)
        {
            if (!vehicle)
                return true;
            if (this.vehicle)
                return false;
            this.vehicle = vehicle;
            vehicle.parkingSpace = this;
            vehicle.transform.parent = this.transform;
            vehicle.transform.position = this.transform.position;
            vehicle.transform.rotation = this.transform.rotation;
            return true;
        }
    }
}
