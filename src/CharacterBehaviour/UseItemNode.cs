/*
 * Makes the character use an item and routes the flow to "useFinish" or, when no item is found, to
 * "notHaveItem". The item comes from a connected "itemInput" port, else from the memory key in
 * itemMemory, else from the first bag item whose template has a self-use function of the node's
 * type. Templates with a self-use behaviour id run that behaviour as a child graph. OnUpdate
 * drives the child each frame until it finishes, and the node ends on the next update. Templates
 * without one invoke their self-use functions at once and end the node immediately.
 */
using XNode;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;

namespace CharacterBehaviour
{
    public class UseItemNode : AbstractCharacterBehaviourNode
    {
        public class UseItemNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<UseItemNode>
        {
            /// <summary>
            /// Holds the child behaviour while it is running, and is null when none is running.
            /// </summary>
            private ICharacterSubBehaviour subBehaviour;
            private GameItemInstance target;

            protected override void OnStart()
            {
                // Cleared so an earlier run's item is not reused when no new one is found.
                target = null;
                if (IsConnected("itemInput"))
                {
                    target = GetInputValue<GameItemInstance>("itemInput");
                }
                else if(!string.IsNullOrEmpty(Node.itemMemory))
                {
                    target = GetMemoryValue<GameItemInstance>(Node.itemMemory);
                }
                else
                {
                    // Scans bag items in order and stops at the first one with a matching function
                    // type. Templates with no function list are skipped.
                    foreach (var gameItemInstance in CharacterEntity.BagItem)
                    {
                        if (gameItemInstance.template.selfUseFuncation != null)
                        {
                            foreach (var selfUseFuncation in gameItemInstance.template.selfUseFuncation)
                            {
                                if (selfUseFuncation.type == Node.type)
                                {
                                    target = gameItemInstance;
                                    break;
                                }
                            }
                        }

                        if (target != null)
                        {
                            break;
                        }
                    }
                }

                if (target == null)
                {
                    OutPutNodeName = "notHaveItem";
                    End();
                    return;
                }

                // The output is set before use so both the immediate and the child-behaviour paths
                // leave through "useFinish".
                OutPutNodeName = "useFinish";
                UseItem();
            }
            
            private void UseItem()
            {
                if (target.template.selfUseBehaviour != 0)  
                {
                    // The child behaviour can read the used item under "CurrentGameItem".
                    MemoryLink[] memory = { new MemoryLink(target, "CurrentGameItem") };
                    // The behaviour comes from the character module's sub-module, and
                    // UpdateBehaviour or OnEnd hands it back through ReturnBehaviour.
                    var behaviour= Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TakeBehaviour(target.template.selfUseBehaviour, CharacterEntity, memory);

                    subBehaviour = new CharacterSubBehaviour(behaviour);

                }
                else
                {
                    // Every function on the template runs, not only the one whose type matched.
                    foreach (var selfUseFuncation in target.template.selfUseFuncation)
                    {
                        selfUseFuncation.InvokeFunc(target, CharacterEntity);
                    }
                    End();
                }
            }

            /// <summary>
            /// Once the child has finished and been cleared, the following update ends this node.
            /// </summary>
            protected override void OnUpdate()
            {
                if (subBehaviour != null)
                {
                    UpdateBehaviour();
                }
                else
                {
                    End();
                }
            }

            private void UpdateBehaviour()
            {
                if (subBehaviour == null)
                    return;
                // The child graph runs on the parent's clock, so it gets the parent's scaled and
                // unscaled delta times before stepping.
                subBehaviour.Behaviour.DeltaTime = CharacterBehaviourGraphBehaviour.DeltaTime;
                subBehaviour.Behaviour.UnscaleDeltaTime = CharacterBehaviourGraphBehaviour.UnscaleDeltaTime;
                subBehaviour.Update();
                // A null current node means the child graph has run out, so its instance is
                // returned right away.
                if (subBehaviour.CurrentNodeBehaviour == null)
                {
                    Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(subBehaviour.Behaviour as CharacterBehaviourInstance);
                    subBehaviour = null;
                }
            }
            
            protected override void OnEnd()
            {
                // Covers the node being ended while the child is still running: the child is
                // stopped and returned so it is not left running.
                if (subBehaviour != null)
                {
                    
                    subBehaviour?.End();
                    Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(subBehaviour.Behaviour as CharacterBehaviourInstance);
                    subBehaviour = null;
                }
            }
        }
        
        
        public Empty inNode;
        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty notHaveItem;
        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty useFinish;

        /// <summary>
        /// The self-use function type looked for when neither the port nor memory supplies an item.
        /// </summary>
        public GameItemSelfUseFuncationType type;

        public GameItem itemInput;
        /// <summary>
        /// Memory key that is read only when the "itemInput" port is not connected.
        /// </summary>
        public string itemMemory;
        
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new UseItemNodeBehaviour();
        }
    }
}
