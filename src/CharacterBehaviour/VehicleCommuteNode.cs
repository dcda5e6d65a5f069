/*
 * Moves a character between the map edge and school by car or bus, finishing through
 * "outParkSucess", "outParkFail" or "noVehicle". OnStart clears any earlier run and ends at once
 * for the Default destination. OnUpdate creates or fetches a vehicle the first time one is
 * available, sets its destination, hides the character where needed and subscribes to onReach and
 * onNavigateFail. Once a vehicle is held, OnUpdate only waits for one of those callbacks. The
 * callback chooses the output, shows the character again for arrivals, destroys the car where the
 * trip is over and ends the node. Teacher cars are stored per character on arrival so a later
 * TeacherSpawn run can drive the same car away.
 */
using FrameworkNs;
using Helpers2;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using System.Linq;

namespace CharacterBehaviour
{
    [global::XNode.Node.NodeWidthAttribute(300)]
    public class VehicleCommuteNode : AbstractCharacterBehaviourNode
    {
        public class CarCommuteBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<VehicleCommuteNode>
        {
            private Vehicle vehicle;

            protected override void OnStart()
            {
                
                //Clean
                if (vehicle)
                {
                    vehicle.onReach -= OnReach;
                    vehicle.onNavigateFail -= OnNavigateFail;
                }
                vehicle = null;
                // A null output lets OnReach tell whether a park attempt has already chosen a
                // result.
                OutPutNodeName = null;
                
                if (Node.destType == VehiclePathNodeUsage.Default)
                {
                    Debug.Log(CharacterBehaviourGraphBehaviour.Graph.name, CharacterBehaviourGraphBehaviour.Graph);
                    End();
                    return;
                }

                
            }

            protected override void OnUpdate()
            {
                // While a vehicle is held the trip is under way and only the callbacks move the
                // node on.
                if (vehicle)
                    return;
                switch (Node.destType)
                {
                    case VehiclePathNodeUsage.TeacherPark:
                        // The spawn and park nodes are picked at random from the module's teacher
                        // node lists. A missing pick sends the flow to "noVehicle".
                        var spawnNode2 = Helpers2.Extensions.Random(Module<VehicleModule>.Instance.teacherSpawnNodes);
                        var parkNode2 = Helpers2.Extensions.Random(Module<VehicleModule>.Instance.teacherParkNodes);

                        if (!spawnNode2 || !parkNode2)
                        {
                            OutPutNodeName = "noVehicle";
                            End();
                            return;
                        }

                        

                        // The car model is chosen by hashing the character name, so the same name
                        // always gets the same car: a hash of -7 with 3 models gives 7 % 3 = 1,
                        // the second model.
                        vehicle = Module<VehicleModule>.Instance.CreateVehicle(
                            Module<VehicleModule>.Instance.config.teacherCars[
                                Mathf.Abs(CharacterEntity.Name.GetHashCode()) %
                                Module<VehicleModule>.Instance.config.teacherCars.Length], spawnNode2,
                            VehicleType.Teacher);

                        // If creation fails, vehicle stays null and the next update tries again.
                        if (!vehicle)
                            return;
                            
                        // Recorded so a TeacherSpawn run can find this character's car later.
                        Module<VehicleModule>.Instance.privateCarDict[CharacterEntity] = vehicle;
                        vehicle.SetDestination(parkNode2);
                        
                        vehicle.onReach += OnReach;
                        vehicle.onNavigateFail += OnNavigateFail;

                        break;
                    case VehiclePathNodeUsage.BusSpawn:
                    case VehiclePathNodeUsage.BusPark:
                        // BusPark brings the character in; BusSpawn takes the character away.
                        var isPark = Node.destType == VehiclePathNodeUsage.BusPark;
                        
                        if(!Module<VehicleModule>.Instance.CanTakeBus(isPark))
                        {
                            OutPutNodeName = "noVehicle";
                            End();
                            return;
                        }
                        // If no bus is returned, vehicle stays null and the next update tries
                        // again.
                        vehicle = Module<VehicleModule>.Instance.GetBus(isPark);
                        
                        if (!vehicle)
                            return;
                        
                        vehicle.AddPassenger(CharacterEntity);

                        // A bus with no destination yet is placed at its parking lot's park node
                        // and sent to a random teacher spawn node.
                        if (!vehicle.destNode)
                        {
                            var controller = vehicle.parkingSpace.parkingLot;
                            vehicle.SetCurrentNode(controller.parkNode);
                            if (controller.parkNode.linkDict.Any())
                            {
                                // The bus faces along the first link out of the park node so it
                                // leaves in the direction of travel.
                                vehicle.transform.forward = controller.parkNode.linkDict.Values.First().direction;
                            }
                            vehicle.SetDestination(Helpers2.Extensions.Random(Module<VehicleModule>.Instance.teacherSpawnNodes));
                        }
                        
                        // A leaving passenger is hidden for the ride, while an arriving one stays
                        // as it is until OnReach.
                        if (!isPark)
                        {
                            CharacterEntity.SetVisable(false);
                        }
                        
                        vehicle.onReach += OnReach;
                        vehicle.onNavigateFail += OnNavigateFail;

                        break;
                    case VehiclePathNodeUsage.TeacherSpawn:
                    {
                        // Leaving by car requires a stored car, a parking space, an organization
                        // owning the lot with its facility open, and a park node. If any of these
                        // is missing the flow goes to "noVehicle".
                        if (!Module<VehicleModule>.Instance.privateCarDict.TryGetValue(CharacterEntity, out vehicle) ||
                            !vehicle || vehicle.parkingSpace == null || !vehicle.parkingSpace.parkingLot.organization ||
                            !vehicle.parkingSpace.parkingLot.organization.MapFacility.IsOpen ||
                            !vehicle.parkingSpace.parkingLot?.parkNode)
                        {
                            OutPutNodeName = "noVehicle";
                            End();
                            return;
                        }

                        var controller = vehicle.parkingSpace.parkingLot;
                        vehicle.SetCurrentNode(controller.parkNode);
                        if (controller.parkNode.linkDict.Any())
                        {
                            vehicle.transform.forward = controller.parkNode.linkDict.Values.First().direction;
                        }
                        vehicle.SetDestination(Helpers2.Extensions.Random(Module<VehicleModule>.Instance.teacherSpawnNodes));
                        // The trip ends when the car is reached or when navigation fails.
                        vehicle.onReach += OnReach;
                        vehicle.onNavigateFail += OnNavigateFail;
                        
                        // The character rides hidden and is not shown again, since the car is
                        // destroyed on arrival.
                        CharacterEntity.SetVisable(false);

                        break;
                    }
                    // Any other destination type ends without choosing an output.
                    default:
                        End();
                        break;
                }
            }

            private void OnReach(VehiclePathNode dest)
            {
                if (vehicle == null)
                    return;

                // Unsubscribed first so this trip cannot be finished a second time by a later
                // event.
                vehicle.onReach -= OnReach;
                vehicle.onNavigateFail -= OnNavigateFail;
                
                switch (Node.destType)
                {
                    case VehiclePathNodeUsage.TeacherSpawn:
                        OutPutNodeName = "outParkSucess";
                        // A teacher leaving school is done with the car, so it is destroyed at the
                        // spawn node.
                        Module<VehicleModule>.Instance.DestroyVehicle(vehicle);
                        break;
                    case VehiclePathNodeUsage.BusSpawn:
                        OutPutNodeName = "outParkSucess";
                        break;
                    case VehiclePathNodeUsage.TeacherPark:
                    case VehiclePathNodeUsage.BusPark:
                        // The arriving character appears where the vehicle stopped.
                        CharacterEntity.SetPosition(vehicle.transform.position);
                        CharacterEntity.SetVisable(true);
                        
                        // Only a teacher car that reaches a node whose organization has a parking
                        // lot that accepts it counts as a success. Buses and teacher cars without
                        // a lot fall through to "outParkFail".
                        if (Node.destType == VehiclePathNodeUsage.TeacherPark && dest.organization &&
                            dest.organization.TryGetModule<ParkingLotWidget>(out var parkingLot))
                        {
                            if (parkingLot.Park(vehicle))
                            {
                                OutPutNodeName = "outParkSucess";
                            }
                        }

                        if (OutPutNodeName == null)
                        { 
                            OutPutNodeName = "outParkFail";
                        }
                        break;
                }

                vehicle = null;
                End();
            }

            private void OnNavigateFail()
            {
                // A reference check is used here, so a vehicle Unity has already destroyed still
                // gets the character shown again, and the later truthiness check then skips
                // destroying it twice.
                if (ReferenceEquals(vehicle, null))
                    return;
                // An arriving character is shown at the vehicle's position even when navigation
                // failed.
                if (Node.destType == VehiclePathNodeUsage.TeacherPark ||
                    Node.destType == VehiclePathNodeUsage.BusPark)
                {
                    CharacterEntity.SetPosition(vehicle.transform.position);
                    CharacterEntity.SetVisable(true);
                }

                // Only teacher cars on the way in are destroyed on failure. Buses are kept, and a
                // leaving teacher's car is left as it is.
                if (vehicle && Node.destType == VehiclePathNodeUsage.TeacherPark)
                {
                    Module<VehicleModule>.Instance.DestroyVehicle(vehicle);
                }

                OutPutNodeName = "outParkFail";
                End();
            }

            protected override void OnEnd()
            {
                base.OnEnd();
                // Ending from outside mid-trip still unsubscribes, so no callback reaches this
                // node later.
                if (vehicle != null)
                {
                    vehicle.onReach -= OnReach;
                    vehicle.onNavigateFail -= OnNavigateFail;
                }

                vehicle = null;
            }
        }
        public Empty inPort;
        public Empty outParkSucess;
        public Empty outParkFail;
        public Empty noVehicle;
        /// <summary>
        /// Chooses the trip: TeacherPark and BusPark arrive, TeacherSpawn and BusSpawn leave, and
        /// Default ends at once.
        /// </summary>
        public VehiclePathNodeUsage destType;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CarCommuteBehaviour();
        }
    }
}
