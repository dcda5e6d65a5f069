/*
 * Makes the character use an item after a wait. The item comes from the itemInput port or, when
 * that port is unconnected, from the first bag item whose template has a self-use function of the
 * chosen type. OnStart picks and attaches the item and may start a waiting animation; OnUpdate
 * waits until useTime has passed, then UseItem runs the template's functions, plays the end
 * animation and leaves through useFinish. With no item, flow leaves through notHaveItem.
 */
using System;
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.GameItemSystem;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;

namespace CharacterBehaviour
{
    public class AutoUseItem : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(connectionType = ConnectionType.Override)]
        public Empty notHaveItem;
        [Output(connectionType= ConnectionType.Override)]
        public Empty useFinish;

        public GameItemSelfUseFuncationType type;
        public float useTime;
        public bool playerAnimation;
        public PlayCharacterAnimation WaiteAnimation;
        public PlayCharacterAnimation EndAnimation;

        public bool ShowItem;
        public CharacterBonePart part;
        public GameItem itemInput;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new AutoUseItemBehaviour();
        }

        public class AutoUseItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AutoUseItem>
        {
            /// <summary>
            /// Time of OnStart, compared with CurrentTime on each update.
            /// </summary>
            float startTime;

            GameItemInstance target;
            GameItemSelfUseFuncation targetFunc;

            protected override void OnStart()
            {
                startTime = CurrentTime;
                target = null;
                // A connected input wins even if it yields null; the bag is then not searched.
                if (IsConnected("itemInput"))
                {
                    target = this.GetInputValue<GameItemInstance>("itemInput");
                    if (target != null)
                    {
                        // An item from the port is always made visible, whereas a bag item follows
                        // ShowItem.
                        target.isVisable = true;
                        target.AttchCharacter(this.CharacterEntity, Node.part);
                        if (Node.playerAnimation)
                        {
                            // Uses the animation on the WaiteAnimation port if it is connected,
                            // otherwise the node's own field.
                            var s = this.GetInputValue("WaiteAnimation", this.Node.WaiteAnimation);
                            s.Play(this.CharacterEntity);
                        }
                    }
                }
                else
                {
                    // The outer loop walks bag items and the inner loop walks the template's
                    // functions; the inner break stops at the first type match and the check below
                    // stops the outer loop, so only the first matching item is used.
                    foreach (GameItemInstance gameItem in CharacterEntity.BagItem)
                    {
                        if (gameItem.template.selfUseFuncation != null)
                            foreach (GameItemSelfUseFuncation funcation in gameItem.template.selfUseFuncation)
                            {
                                if (funcation.type == Node.type)
                                {
                                    target = gameItem;
                                    target.isVisable = Node.ShowItem;
                                    target.AttchCharacter(CharacterEntity, Node.part);
                                    if (Node.playerAnimation)
                                    {
                                        var s = this.GetInputValue<PlayCharacterAnimation>("WaiteAnimation", Node.WaiteAnimation);
                                        s.Play(CharacterEntity);
                                        break;
                                    }
                                    break;
                                }
                            }
                        if (target != null)
                            break;
                    }
                }
                // Ends at once, so OnUpdate's wait never runs for a missing item.
                if (target == null)
                {
                    OutPutNodeName = "notHaveItem";
                    End();
                }
            }


            protected override void OnUpdate()
            {
                if (target != null)
                {
                    // The comparison is strictly greater: started at 10 with useTime 2, the item
                    // is used on the first update after 12.
                    if (CurrentTime - startTime > Node.useTime)
                        UseItem();
                }
                else
                {
                    OutPutNodeName = "notHaveItem";
                    End();
                }
            }

            void UseItem()
            {
                //执行
                if (!CollectionUtility.IsNullOrEmpty(target.template.selfUseFuncation))
                    foreach (GameItemSelfUseFuncation f in target.template.selfUseFuncation)
                    {
                        try
                        {
                            f.InvokeFunc(target, CharacterEntity);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                if (Node.playerAnimation)
                    this.GetInputValue<PlayCharacterAnimation>("EndAnimation", Node.EndAnimation).Play(CharacterEntity);
                // UseItem is only reached from OnUpdate with a target set, so this picks
                // useFinish.
                if (target != null)
                    OutPutNodeName = "useFinish";
                else OutPutNodeName = "notHaveItem";
                End();
            }
        }
    }
}
