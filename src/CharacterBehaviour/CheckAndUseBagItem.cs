/*
 * Graph node that picks one item from the character's bag, uses it, and continues through HaveItem
 * or notHaveItem. Category decides the candidates. Any takes items with at least one self-use
 * function, SpecificType takes items whose template type shares a flag with specificType, and
 * SpecificItem takes the first bag item whose template is in itemTempletes. Any and SpecificType
 * pick at random from candidates gathered in a shared static list. Using an item either adds the
 * template's behaviour group or invokes each of its self-use functions.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using System.Linq;
using Helpers2;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using ProjectSchoolNs.GameItemNs;

namespace CharacterBehaviour
{

    public class CheckAndUseBagItem : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// Shared by every instance of this node. It is cleared at the start of each OnStart and
        /// only read within that same call.
        /// </summary>
        static List<ProjectSchoolNs.GameItemInstance> tempItemPool = new List<ProjectSchoolNs.GameItemInstance>();
        public Empty inNode;
        public Category category;
         private bool isSpecificType => category == Category.SpecificType;
        private bool isSpecificItem => category == Category.SpecificItem;
        public enum Category
        {
            /// <summary>
            /// 随便用，用一个啥是啥
            /// </summary>
            Any = 0,
            /// <summary>
            /// 特定类型
            /// </summary>
            SpecificType,
            /// <summary>
            /// 特定物品
            /// </summary>
            SpecificItem
        }
        public Zennerix.GameItemSystem.GameItemSelfUseFuncationType specificType;


        public ProjectSchoolNs.GameItemNs.GameItem[] itemTempletes;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckAndUseBagItemBehaviour();
        }


        public class CheckAndUseBagItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CheckAndUseBagItem>
        {
            protected override void OnStart()
            {
                if (tempItemPool == null)
                {//停止播放时会释放池，这里要处理
                    tempItemPool = new List<ProjectSchoolNs.GameItemInstance>();//有垃圾
                }
                tempItemPool.Clear();

                ProjectSchoolNs.GameItemInstance selectedItem = null;

                switch (Node.category)
                {
                    case Category.Any:
                        foreach (var item in CharacterEntity.BagItem)
                        {
                            if (item.template.selfUseFuncation != null &&
                                item.template.selfUseFuncation.Length > 0)
                            {
                                tempItemPool.Add(item);
                            }
                        }
                        if (tempItemPool.Count > 0)
                        {
                            selectedItem = tempItemPool.Random();
                        }
                        break;
                    case Category.SpecificType:
                        foreach (var item in CharacterEntity.BagItem)
                        {
                            // Flag test, for example: specificType 0b011 and a template type of
                            // 0b010 give 0b010, which is non-zero, so the item is a candidate;
                            // type 0b100 gives 0 and is skipped.
                            if ((item.template.type & Node.specificType) != 0)
                            {
                                tempItemPool.Add(item);
                            }
                        }
                        if (tempItemPool.Count > 0)
                        {
                            selectedItem = tempItemPool.Random();
                        }
                        break;
                    case Category.SpecificItem:
                        // No randomness here: bag order decides which match is used. itemTempletes
                        // must be set for this category, since Contains is called on it.
                        selectedItem = CharacterEntity.BagItem.FirstOrDefault(i => Node.itemTempletes.Contains(i.template));
                        break;
                }

                if (selectedItem != null)
                {
                    // A non-zero selfUseBehaviour takes precedence, and the self-use functions are
                    // then not invoked at all.
                    if (selectedItem.template.selfUseBehaviour != 0)
                    {
                        CharacterEntity.AddBehaviourGroupById(selectedItem.template.selfUseBehaviour);
                    }
                    else
                    {
                        if(selectedItem.template.selfUseFuncation != null)
                        {
                            foreach (var item in selectedItem.template.selfUseFuncation)
                            {
                                // Null entries in the function array are skipped; the rest run in
                                // array order with the item and the character.
                                if (item != null)
                                {
                                    item.InvokeFunc(selectedItem, CharacterEntity);
                                }
                            }
                        }

                    }
                }

                // HaveItem is chosen whenever an item was selected, even one with neither a
                // behaviour group nor functions to run.
                if (selectedItem == null)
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
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty HaveItem;
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty notHaveItem;
    }

}
