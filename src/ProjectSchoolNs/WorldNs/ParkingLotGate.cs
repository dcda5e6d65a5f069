/*
 * Opens and closes a parking lot gate tween as vehicles approach or leave, as reported by the
 * ParkingLotWidget of the organization owning the furniture's room. It rebinds when the map loads
 * or the owner changes.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.WorldNs
{
    public class ParkingLotGate : FurnitureBehaviour
    {
        public TweenPlayer tween;
        Zennerix.OrganizationSystem.ParkingLotWidget parkingLot;

        protected override void OnInit()
        {
            base.OnInit();
            FrameworkNs.Module<MapModule>.Instance.ActOrWaitAfterLoadMap(Refresh);
            CurrentFurniture.OnOwnerChange += OnOwnerChange;
        }

        private void OnOwnerChange(Area obj)
        {
            Refresh();
        }

        void Refresh()
        {
            if (parkingLot != null)
            {
                parkingLot.onVehicleNearGate -= OnVehicleNearGate;
            }
            // Any missing link in this chain yields null, which leaves the gate unbound.
            this.parkingLot = (CurrentFurniture.Owner as Zennerix.Map.Room)?.facility?.organization?.modules?.FirstT<Zennerix.OrganizationSystem.ParkingLotWidget>();
            if (parkingLot != null)
            {
                parkingLot.onVehicleNearGate += OnVehicleNearGate;
            }
        }

        private void OnVehicleNearGate(bool hasVehicle)
        {
            // Skips calls that reach a destroyed gate.
            if (!this)
                return;
            if (this.tween == null)
                return;
            // The tween plays forward when a vehicle arrives and backward when none remains.
            if (hasVehicle)
            {
                this.tween.SetForwardDirectionAndEnabled();
            }
            else
            {
                this.tween.SetBackDirectionAndEnabled();
            }
        }
    }
}
