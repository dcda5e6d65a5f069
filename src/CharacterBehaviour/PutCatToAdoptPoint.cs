/*
 * Teleports the running character to a point returned by MapRoot.GetRandomPoint for AdoptPoint and
 * turns it to face the same way as that point. It then continues through outNode in the same call
 * that starts it.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace CharacterBehaviour
{
    /// <summary>
    /// 把猫放到领养点
    /// </summary>
    public class PutCatToAdoptPoint : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outNode;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new PutCatToAdoptPointBehaviour();
        }

        // 实际行为实现类
        public class PutCatToAdoptPointBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<PutCatToAdoptPoint>
        {

            protected override void OnStart()
            {
                var targetPoint = Module<MapModule>.Instance.MapRoot.GetRandomPoint("AdoptPoint");
                CharacterEntity.SetPosition(targetPoint.transform.position);
                // Only the yaw is copied, so the point's pitch and roll are ignored.
                CharacterEntity.SetRotation(targetPoint.transform.rotation.eulerAngles.y);
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
    }
}
