/*
 * Teleports a character in one step. The destination is read from graph memory under
 * DestnationKey, with the expected memory type chosen by DestnationType. For the static type, it
 * comes from the StaticPosition port or field. A resolved target is snapped onto the navmesh when
 * a point lies within 2 units, and the character is placed there. OnStart then ends at once, and
 * OnEnd picks outArrive when a position was set or outNotArrive when the destination could not be
 * resolved.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Serialization;
using Zennerix.Map;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class WarpNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outArrive;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotArrive;

        public Vector3 StaticPosition;
        /// <summary>
        /// Memory key looked up in OnStart; ignored for StaticPosition.
        /// </summary>
        public string DestnationKey;
        public DestinationType DestnationType;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new WarpNodeBehaviour();
        }

        public class WarpNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<WarpNode>
        {
            private Vector3 targetPos;
            private UnityEngine.AI.NavMeshPath path;
            private bool isArrive;
            /// <summary>
            /// Reports a fixed state text while the step runs.
            /// </summary>
            protected override string OnGetState()
            {
                return "正在穿越";
            }

            protected override void OnStart()
            {
                // The NavMeshPath is allocated on the first start only and kept for later starts.
                path ??= new UnityEngine.AI.NavMeshPath();
                // Reset on every start so a failed lookup cannot reuse the previous run's target
                // or arrival result.
                targetPos = Vector3.zero;
                isArrive = false;

                switch (Node.DestnationType)
                {
                    case DestinationType.GameObject:
                        // Checked with TryGet, then read again through GetMemoryValue to take its
                        // transform position.
                        if (TryGetMemoryValue<GameObject>(Node.DestnationKey, out _))
                        {
                            targetPos = GetMemoryValue<GameObject>(Node.DestnationKey).transform.position;
                        }
                        else
                        {
                            End();
                            return;
                        }
                        break;

                    case DestinationType.Facility:
                        if (TryGetMemoryValue<MapFacility>(Node.DestnationKey,out var facility))
                        {
                            targetPos = facility.GetFacilityWorldPositionCenter();
                        }
                        else
                        {
                            End();
                            return;
                        }
                        break;

                    case DestinationType.Furniture:
                    // Furniture and ClassSit both expect a FurnitureInstance in memory and target
                    // its placed object's position.
                    case DestinationType.ClassSit:
                        if (TryGetMemoryValue<FurnitureInstance>(Node.DestnationKey,out var furni))
                        {
                            targetPos = furni.Furnitureinstance.transform.position;
                        }
                        else
                        {
                            End();
                            return;
                        }
                        break;

                    case DestinationType.Slot:
                        if (TryGetMemoryValue<InteractiveSlot>(Node.DestnationKey,out var slot))
                        {
                            if (slot.Lineofpoint.Count > 0)
                            {
                                targetPos = slot.Lineofpoint[^1].position;//获取slot队列最后一个港口的位置信息
                            }
                            else
                            {
                                targetPos = slot.transform.position;// 否则使用slot的位置信息
                            }
                        }
                        else
                        {
                            End();
                            return;
                        }
                        break;
                    // This type always logs an error and ends with isArrive false.
                    case DestinationType.empty1:
                        Debug.LogError("鞋盒已废弃");
                        End();
                        return;
                    case DestinationType.Point:
                        if (TryGetMemoryValue<Vector3>(Node.DestnationKey,out var point))
                        {
                            targetPos = point;
                        }
                        else
                        {
                            End();
                            return;
                        }
                        break;
                    case DestinationType.StaticPosition:
                        // No memory lookup here: the StaticPosition port, if it has a value,
                        // overrides the node's field.
                        targetPos = GetInputValue<Vector3>(nameof(Node.StaticPosition), Node.StaticPosition);
                        break;
                    // Any unhandled type ends without moving the character.
                    default:
                        End();
                        return;
                }
                // The sampled point is used when one is found within a 2-unit distance on any
                // area. Otherwise the raw target is used.
                if (Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(targetPos, out Vector3 hit, 2f, UnityEngine.AI.NavMesh.AllAreas))
                {
                    isArrive = true;
                 
                    CharacterEntity.SetPosition(hit);// 传送人员
                }
                else
                {
                    // Both branches set isArrive, so every resolved target exits through
                    // outArrive, on the navmesh or not.
                    isArrive = true;

                    CharacterEntity.SetPosition(targetPos);// 传送人员
                }
          
                End();

            }

            protected override void OnEnd()
            {
                // isArrive stays false only when an earlier End in OnStart skipped the teleport,
                // which sends flow to outNotArrive.
                this.OutPutNodeName = isArrive ? nameof(Node.outArrive) : nameof(Node.outNotArrive);
            }
        }
    }

}
