/*
 * Moves an event circle to a destination as a mission step. OnAction registers a point move with
 * MoveModule and registers the node with UpdatableManager, and OnUpdate then ticks the move every
 * frame. When the move ends, EndMove unregisters the node and follows OnArriveDestination on
 * success, or OnmovingField on timeout, failure or a missing character.
 */
using ActorFinder;
using EventCircle;
using FrameworkNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace EventCircle
{
    [NodeWidth(300)]
    public class EventCircleMoverNode : MissionActionNode, IUpdatable
    {
        [Tooltip("当到达目的地")]
        public MissionActionLink OnArriveDestination;
        /// <summary>
        /// Followed through EndMove(false) when the move times out, fails or reports
        /// characterNotFound.
        /// </summary>
        [Tooltip("当到达目的地")]
        public MissionActionLink OnmovingField;
        public float moveSpeed;


        EventCircleInstanceV2 currentEventCircle;
        /// <summary>
        /// Fallbacks passed to GetInputValue; each run overwrites them with what the DestinationPos
        /// and DestinationRot ports yield.
        /// </summary>
        public float DestinationRot = -1;
        public Vector3 DestinationPos;
        protected override void OnAction(string port, ref NodeStateType state)
        {
            currentEventCircle = (EventCircleInstanceV2)CurrentMission.porperty.GetPorpertyValue("EventCircle");
            // An ended circle starts no move and registers no updates.
            if (currentEventCircle.state == EventCircleState.ended)
            {
                return;
            }

            DestinationPos = GetInputValue("DestinationPos", DestinationPos);
            DestinationRot = GetInputValue("DestinationRot", DestinationRot);

            Module<MoveModule>.Instance.RegisterQuest(currentEventCircle, DestinationPos, this, CharacterBehaviour.DestinationType.Point, false, null, DestinationRot, FindPathStrategyMask.Normal);
            currentEventCircle.MoveSpeed = moveSpeed;
            Singleton<UpdatableManager>.Instance.Register(this);

        }
        public void OnUpdate(float dt)
        {
            // After the circle ends, ticks return without moving it or following a link.
            if (currentEventCircle.state == EventCircleState.ended)
            {
                return;
            }
            var state = Module<MoveModule>.Instance.MoveTick(currentEventCircle, moveSpeed, dt, this);
            switch (state)
            {
                // Moving and rotating are still in progress, so the node keeps ticking.
                case MoveQuestState.moving:
                case MoveQuestState.rotating:
                    break;
                case MoveQuestState.timeout:
                case MoveQuestState.failed:
                    EndMove(false);
                    break;
                case MoveQuestState.characterNotFound:
                    EndMove(false);
                    break;
                case MoveQuestState.succeed:
                    EndMove(true);
                    break;
            }
        }
        private void EndMove(bool isArrive)
        {
            Singleton<UpdatableManager>.Instance.Unregister(this);
            if (isArrive)
            {
                TryActionConnectNode(nameof(OnArriveDestination));
            }
            else
            {
                TryActionConnectNode(nameof(OnmovingField));
            }
        }
    }
}
