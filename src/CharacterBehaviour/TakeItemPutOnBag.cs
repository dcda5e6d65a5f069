/*
 * Creates a new instance of an item template and puts it straight into the character's bag at the
 * chosen bone part, then ends through outNode. The template comes from the connected "item" port
 * or the node field. A null template skips the creation and only ends the node. IsVisable is
 * passed both to the creation and to the bag call.
 */
using XNode;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

namespace CharacterBehaviour
{
    public class TakeItemPutOnBag : AbstractCharacterBehaviourNode
    {
        public class TakeItemPutOnBagBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<TakeItemPutOnBag>
        {
            protected override void OnStart()
            {
                
                GameItem item = GetInputValue<GameItem>("item", Node.item);

                if (item != null)
                {
                    GameItemInstance itemInstatn = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(item, Vector3.zero,
                        0f, Node.IsVisable);
                    // Items placed this way are marked for saving.
                    itemInstatn.NeedSave = true;
                    CharacterEntity.AddBagItem(itemInstatn, Node.IsVisable, Node.part);
                }
                
                End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
            }
        }
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNode;

        public GameItem item;

        public CharacterBonePart part;
        /// <summary>
        /// Defaults to hidden, so the bagged item is not shown unless enabled.
        /// </summary>
        public bool IsVisable = false;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TakeItemPutOnBagBehaviour();
        }
    }
}
