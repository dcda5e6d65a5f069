/*
 * Collects item instances from up to three sources chosen by flag bits: a memory entry, the
 * character's bag and the items it owns. It then detaches each collected item, sets its
 * visibility, and optionally removes it from the game item module and clears its owner. The bag
 * and owner searches match by template Id against each configured template, and Dettachall decides
 * whether they stop at the first match. OnStart does all of this and is called again on every
 * update. The node always leaves through its single output.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterBehaviour
{
    public class DettachItem : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)]
        public Empty outNode;

        public GameItem[] itemTemplete;

        /// <summary>
        /// Flag values start at bit 1, so memory|bag is 6, and a value of 0 runs no search.
        /// </summary>
        [System.Flags]
        public enum FindType
        {
            memory = 1 << 1,
            bag = 1 << 2,
            owner = 1 << 3,
        }

        public FindType findType;

        public string findInMemoryKey;

        /// <summary>
        /// When false, the bag search and the owner search each stop at their first match, so each
        /// adds at most one item.
        /// </summary>
        public bool Dettachall;

        public bool visable;
        public bool destoryItem;
        public bool cleanOwner;


        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new DettachItemBehaviour();
        }
        
        public class DettachItemBehaviour:GenericCharacterBehaviourFlowNodeBehaviour<DettachItem>
        {
            
            protected override void OnStart()
            {
                // With no templates configured, the node ends without searching.
                if(Node.itemTemplete.Length==0)
                {
                    End();
                    return;
                }
                var temp = GetInputValue<GameItem>("item", Node.itemTemplete[0]);
                List<GameItemInstance> curList = new List<GameItemInstance>();
                // Each bit is tested on its own. With findType bag|owner (12), the memory search
                // is skipped and the bag search runs before the owner search.
                if ((Node.findType & DettachItem.FindType.memory) > 0)
                {
                    FindInMemory(curList);
                }
                if ((Node.findType & DettachItem.FindType.bag) > 0)
                {
                    FindInBag(curList);
                }
                if ((Node.findType & DettachItem.FindType.owner) > 0)
                {
                    FindInOwner(curList);
                }
                // The list is processed from the end backward. An instance found by more than one
                // search appears more than once and is processed each time.
                if (curList.Count > 0)
                {
                    for (int i = curList.Count - 1; i >= 0; i--)
                    {
                        SetItem(curList[i]);
                    }
                }
                End();
            }

            void FindInOwner(List<GameItemInstance> current)
            {
                foreach(var item in Node.itemTemplete)
                {
                    // For each template, owned items are scanned from last to first. With
                    // Dettachall off, the result is the last matching entry for the first template
                    // that has any match.
                    for (int i = CharacterEntity.OwnerItem.Count - 1; i >= 0; i--)
                    {
                        if(CharacterEntity.OwnerItem[i].template.Id==item.Id)
                        {
                            current.Add(CharacterEntity.OwnerItem[i]);
                            if (!Node.Dettachall)
                            {
                                // Returns from the whole method, not just the inner loop, so later
                                // templates are not checked.
                                return;
                            }
                        }
                    }
                }
            }

            void FindInBag(List<GameItemInstance> current )
            {
                foreach (var item in Node.itemTemplete)
                {
                    for (int i = CharacterEntity.BagItem.Count - 1; i >= 0; i--)
                    {
                        if (CharacterEntity.BagItem[i].template.Id == item.Id)
                        {
                            current.Add(CharacterEntity.BagItem[i]);
                            if (!Node.Dettachall)
                            {
                                return;
                            }
                        }
                    }
                }
            }

            void FindInMemory(List<GameItemInstance> current)
            {
               // Adds whatever memory holds under the key, with no template check.
               current.Add(GetMemoryValue<GameItemInstance>(Node.findInMemoryKey));
            }

            void SetItem(GameItemInstance current)
            {
                // Detaching comes first, then visibility, then the optional removal. Owner
                // clearing runs after removal, so it still applies to a removed item.
                current.DeattchAll();
                current.isVisable = Node.visable;
                if (Node.destoryItem)
                {
                    Module<GameItemModule>.Instance.RemoveGameItem(current);
                }
                if (Node.cleanOwner)
                {
                    current.ownerCharacter = null;
                }
            }
            protected override void OnUpdate()
            {
                // Repeats the full search and processing on every update.
                OnStart();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(Node.outNode);
            }

        }
    }
}
