/*
 * Gives a character an item instance for the item template taken from the "item" port or the node
 * field, then ends through outNode. The instance is resolved in priority order: an item the
 * character owns with a matching template type, then a bag item with the same template, and
 * otherwise a freshly created one. The resolved instance is optionally given an owner and put in
 * the bag, then attached to the character. It also gets a hold style, may be registered as
 * temporary with the running graph, and is given the node's visibility.
 */
using XNode;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using System.Linq;

namespace CharacterBehaviour
{
    public class TakeItem : AbstractCharacterBehaviourNode
    {
        public class TakeItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<TakeItem>
        {
            protected override void OnStart()
            {
                // A connected "item" port wins over the node's own item field; with neither set
                // the node ends without doing anything.
                GameItem item = GetInputValue<GameItem>("item", Node.item);

                if (item == null)
                {
                    End();
                    return;
                }

                GameItemInstance itemInstatn = null;
                // Every owned instance whose template type matches is detached, and the last match
                // found is the one kept.
                if (Node.findOwnerByType)
                {
                    foreach (var gameItemInstance in CharacterEntity.OwnerItem)
                    {
                        if (gameItemInstance.template.type == item.type)
                        {
                            itemInstatn = gameItemInstance;
                            gameItemInstance.DeattchAll();
                        }
                    }   
                }

                // The bag search compares the template itself, not its type.
                if (itemInstatn == null &&  Node.findInBag)
                {
                    itemInstatn = CharacterEntity.BagItem.FirstOrDefault(i => i.template == item);
                }
                
                // The created instance starts at the origin with zero rotation.
                if (itemInstatn == null)
                {
                    itemInstatn = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(item, Vector3.zero,
                        0f, true);
                }
                

                if (Node.SetOwner)
                {
                    itemInstatn.ownerCharacter = CharacterEntity;
                }

                if (Node.addToBag)
                {
                    CharacterEntity.AddBagItem(itemInstatn, true, CharacterBonePart.RightHand);
                }
                itemInstatn.AttchCharacter(CharacterEntity);
                 
                // A useStyle of -1 means no explicit style, so the bone part is passed instead.
                if (Node.useStyle != -1)
                {
                    itemInstatn.SetHoldStyle(Node.useStyle);
                }
                else
                {
                    itemInstatn.SetHoldStyle(Node.part);
                }

                if (Node.isTemporary)
                {
                    CharacterBehaviourGraphBehaviour.AddTempItem(itemInstatn);
                }
                itemInstatn.isVisable = Node.visable;
                End();
            }

            /// <summary>
            /// Each update reruns the whole of OnStart.
            /// </summary>
            protected override void OnUpdate()
            {
                OnStart();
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

        public bool isTemporary = true;

        public bool addToBag;
        public bool SetOwner;
        public bool findOwnerByType;
        public bool findInBag;
        /// <summary>
        /// -1 selects the bone part for the hold style.
        /// </summary>
        public int useStyle = -1;

        public bool visable = true;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new TakeItemBehaviour();
        }
    }
}
