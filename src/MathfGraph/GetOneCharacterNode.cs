/*
 * Picks one character from the list on the input port: a random one, the first, the last or the
 * one at Index, as Type selects. The node and its behaviour both call the static
 * GetValueFromOperator.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class GetOneCharacterNode : ExecutableNode
    {
        public CharacterGroupLink input;

        public CharacterLink outCharacter;

        public enum GetTypeEnum
        {
            /// <summary>
            /// 随机选择一个
            /// </summary>
            Random,
            /// <summary>
            /// 列表第一个
            /// </summary>
            First,
            /// <summary>
            /// 列表最后一个
            /// </summary>
            Last,
            /// <summary>
            /// 指定序号
            /// </summary>
            Index,
        }

        public GetTypeEnum Type;

        public int Index;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetOneCharacterNodeBehaviour();
        }

        public class GetOneCharacterNodeBehaviour : GenericExecutableNodeBehaviour<GetOneCharacterNode>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetOneCharacterNode node)
        {
            var list = nodeOperator.GetInputValue<List<CharacterEntity>>("input");
            // A missing or empty list gives null for every Type, so the cases below can index
            // without a count check.
            if (list == null || list.Count <= 0)
                return null;
            switch (node.Type)
            {
                case GetTypeEnum.Random:
                    // The integer overload of Random.Range excludes its upper bound, so a list of
                    // 4 yields an index from 0 to 3.
                    return list[UnityEngine.Random.Range(0, list.Count)];
                case GetTypeEnum.First:
                    return list[0];
                case GetTypeEnum.Last:
                    return list[list.Count - 1];
                case GetTypeEnum.Index:
                    // Out-of-range indices give null rather than clamping: with 3 characters,
                    // Index 3 or -1 returns null.
                    if(node.Index < 0 || node.Index >= list.Count)
                        return null;
                    return list[node.Index];

            }
            // Reached only for a Type value outside the enum's cases, which falls back to the
            // first character.
            return list[0];
        }
    }
}
