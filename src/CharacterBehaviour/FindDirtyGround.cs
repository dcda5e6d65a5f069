/*
 * Finds a nearby ground cell whose cleanliness is below a limit and saves its world position to
 * memory. The search starts from the furniture of an interactive slot stored in memory, or from
 * the character's grid cell when no slot is stored. A Gaussian offset can scatter that start.
 * OnStart sets only the isFind flag, and OnEnd turns the flag into the outFind or outNotFind
 * output.
 */
using CharacterBehaviour;
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindDirtyGround : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;

        /// <summary>
        /// Spread of the random start offset on x and z; zero or less disables scattering.
        /// </summary>
        public int deltaSigma;
        /// <summary>
        /// Radius handed to the point search around the start cell.
        /// </summary>
        public int maxSearchRadius;


        /// <summary>
        /// Memory key that receives the world position of the dirty cell.
        /// </summary>
        public string SaveMemoryKey;

        [Tooltip("只实现了交互点")]
        public string startPointKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindDirtyGroundBehaviour();
        }
        /// <summary>
        /// A cell counts as dirty when its cleanliness is strictly below this value; defaults to
        /// 0.5.
        /// </summary>
        public float maxCleanliness = 0.5f;
        public class FindDirtyGroundBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindDirtyGround>
        {
            /// <summary>
            /// Reset at every start; OnEnd reads it to choose the output, so an early End leaves it
            /// false and gives outNotFind.
            /// </summary>
            bool isFind;

            protected override void OnStart()
            {
                isFind = false;
                Vector3Int startBlockPos;
                // A missing key or a value that is not an interactive slot falls through to the
                // character's own grid position.
                if (GetMemoryValue<object>(Node.startPointKey, null) is InteractiveSlot slot)
                {
                    if (slot == null || slot.OwnerFurniture == null)
                    {
                        End();
                        return;
                    }
                    else
                    {
                        startBlockPos = slot.OwnerFurniture.pos;
                    }
                }
                else
                {
                    if (CharacterEntity == null)
                    {
                        End();
                        return;
                    }
                    else
                    {
                        startBlockPos = CharacterEntity.GridPosition;
                    }
                }
                Vector3Int finalBlockPos = startBlockPos;
                // Example: a start of (10,0,4) with samples 1.6 and -0.4 rounds to an offset of
                // (2,0,0), giving (12,0,4). The y component is never moved.
                if (Node.deltaSigma > 0)
                {
                    finalBlockPos = startBlockPos + Vector3Int.RoundToInt(new(CydaLin.Kit.GenGaussianDistribution(Node.deltaSigma)
                        , 0, CydaLin.Kit.GenGaussianDistribution(Node.deltaSigma)));
                }
                var points = PlaceFinderTools.PlaceFinder.PointSearchNoGC(new Unity.Mathematics.int3(finalBlockPos.x, finalBlockPos.y, finalBlockPos.z), Node.maxSearchRadius);
                foreach (var point in points)
                {
                    // Points outside the map are skipped before the block is read, because
                    // GetBlockUnsafe is only called on points that pass this check.
                    if (Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.CheckPointInMap(point))
                    {
                        var maxCleanliness = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.GetBlockUnsafe(point).Cleanliness;
                        if (maxCleanliness < Node.maxCleanliness)
                        {
                            // The first qualifying point in the search's order is kept, and break
                            // stops the scan there.
                            isFind = true;
                            SetMemoryValue(Node.SaveMemoryKey, TiledMapTransfrom.GridPosToworldPos(point));
                            break;
                        }
                    }
                }
                End();
            }
            protected override void OnEnd()
            {
                if (isFind)
                {
                    OutPutNodeName = "outFind";
                }
                else
                {
                    OutPutNodeName = "outNotFind";
                }
            }
            protected override string OnGetState()
            {
                return ("正在寻找脏脏地面");
            }
        }
    }
}
