/*
 * Graph node that scans the character's bag for an item with a self-use function of the configured
 * type. It ends at once through HaveItem when one is found and through notHaveItem otherwise.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using UnityEngine;

namespace CharacterBehaviour
{

    public class CheckHveItem : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty notHaveItem;
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty HaveItem;

        /// <summary>
        /// Matched with ==, unlike the flag test in CheckAndUseBagItem, so a combined flag value
        /// only matches a function of exactly that value.
        /// </summary>
        public Zennerix.GameItemSystem.GameItemSelfUseFuncationType type;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckHveItemBehaviour();
        }

        public class CheckHveItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckHveItem>
        {
            protected override void OnStart()
            {
                ProjectSchoolNs.GameItemInstance gameItemInstance = null;
                // An exception during the scan is logged and not rethrown. The node then routes by
                // whatever was found before it, which is usually notHaveItem.
                try
                {
                    foreach (var item in CharacterEntity.BagItem)
                    {
                        if (item.template.selfUseFuncation != null)
                        {
                            foreach (var selfUse in item.template.selfUseFuncation)
                            {
                                if (selfUse != null && selfUse.type == Node.type)
                                {
                                    gameItemInstance = item;
                                    // This break only leaves the inner loop; the check below
                                    // leaves the outer one.
                                    break;
                                }
                            }
                        }
                        
                        if (gameItemInstance != null)
                        {
                            break;
                        }
                    }

                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }


                if (gameItemInstance == null)
                {
                    OutPutNodeName = "notHaveItem";
                    End();
                }
                else
                {
                    OutPutNodeName = "HaveItem";
                    End();
                }
            }
        }
    }

}
