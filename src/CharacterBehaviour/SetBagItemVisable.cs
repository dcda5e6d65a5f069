/*
 * Sets visibility, and optionally the hold style, on every bag item built from the given template.
 * When holdStyle is non-empty, the style is looked up by name in the template's HoldStyle list;
 * otherwise holdStype is assigned directly. A null template changes nothing, and the node ends in
 * the same start.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using XNode;

namespace CharacterBehaviour
{
    public class SetBagItemVisable : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(ShowBackingValue.Never,
            connectionType = ConnectionType.Override)]
        public Empty outNode;

        public GameItem template;
        public bool visable;
        public bool SetHoldStyle;
        public string holdStyle;
        public HoldStyleV2 holdStype;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SetBagItemVisableBehaviour();
        }

        public class SetBagItemVisableBehaviour: GenericCharacterBehaviourFlowNodeBehaviour<SetBagItemVisable>
        {
            protected override void OnStart()
            {
                if (Node.template != null)
                {
                    foreach (var item in CharacterEntity.BagItem)
                    {
                        // Matching is by template reference, and every matching item is updated,
                        // not just the first.
                        if (item.template == Node.template)
                        {
                            item.isVisable = Node.visable;
                            if (Node.SetHoldStyle)
                            {
                                if (!string.IsNullOrEmpty(Node.holdStyle))
                                {
                                    // The first entry with that name wins; if none matches,
                                    // currentHoldStyle is left unchanged.
                                    foreach (var hold in item.template.HoldStyle)
                                    {
                                        if(hold.name==Node.holdStyle)
                                        {
                                            item.currentHoldStyle = hold;
                                            break;
                                        }
                                    }  
                                }
                                else
                                {
                                    // An empty name falls back to the holdStype value set on the
                                    // node.
                                    item.currentHoldStyle = Node.holdStype;
                                }                                                          
                            }
                            item.isVisable = Node.visable;
                        }
                    }
                }
                
                End();
            }
            
            /// <summary>
            /// An update re-applies the same settings and ends again.
            /// </summary>
            protected override void OnUpdate()
            {
                OnStart();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outNode);
            }
        }
    }

}
