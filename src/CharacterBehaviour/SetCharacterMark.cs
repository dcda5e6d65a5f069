/*
 * Gives the character a scene icon group as a mark, optionally clears it when the behaviour graph
 * finishes, and passes flow on at once. OnStart sets the mark and ends in the same call, OnEnd
 * names the output port, and DestoryMark is the handler tied to the graph's finish event.
 */
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SetCharacterMark : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;

        public SceneIconElementGroup markConfig;


        public bool RemoveMarkOnGroupFinish;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetCharacterMarkBehaviour
            {
            };
        }


        public class SetCharacterMarkBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SetCharacterMark>
        {
            private SceneIconElementGroup markConfig;

            protected override string OnGetState()
            {
                return "正在设置头衔";
            }

            protected override void OnStart()
            {
                // The entity receives the result of CopyGroup rather than the node's serialized
                // field itself; the cast gives null if the copy is not a SceneIconElementGroup.
                markConfig = Node.markConfig.CopyGroup() as SceneIconElementGroup;
                CharacterEntity.SetCharacterMark(markConfig);
                if (Node.RemoveMarkOnGroupFinish)
                {
                    // Unsubscribing first keeps a single subscription when the node starts again
                    // in the same graph run, so DestoryMark runs once per finish.
                    CharacterBehaviourGraphBehaviour.OnBehaviourFinish -= DestoryMark;
                    CharacterBehaviourGraphBehaviour.OnBehaviourFinish += DestoryMark;
                }

                End();
            }


            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }


            public void DestoryMark()
            {
                CharacterEntity.SetCharacterMark(null);
                CharacterBehaviourGraphBehaviour.OnBehaviourFinish -= DestoryMark;
            }
        }
    }
}
