/*
 * Collects the characters within FindSize around a target character, filters them, and outputs the
 * list on FindCharacters or whether it is non-empty on haveFind. The target comes from the
 * TargetCharactrer input, or, when that is empty and the graph is a CharacterBehaviourGroupV2,
 * from the character CharacterBehaviorUtility resolves for the operator. Filters apply in order:
 * other gender only, self and list exclusions, then the condition check. The whole query is
 * rebuilt on every read, for the node and its behaviour alike.
 */
using XNode;
using UnityEngine;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using Zennerix;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using BehaviourNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using FrameworkNs;

namespace MathfGraph
{
    [XNode.Node.NodeWidth(300)]
    public class GetNearCharacters : ExecutableNode
    {
        public ConditionSelecter condition;
        public Vector3Int FindSize;
        public bool FindCharacters;
        public bool haveFind;
        public bool TargetCharactrer;
        /// <summary>
        /// 排除当前角色
        /// </summary>
        public bool excluedeSelf = true;
        /// <summary>
        /// 排除
        /// </summary>
        public bool excluedeCharacters;
        public bool excluedeCharactersList;

        public bool otherGenderOnly;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetNearCharactersBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetNearCharacters node, NodePort nodePort)
        {
            // A target must resolve here or in the fallback below, because its Position is read
            // unconditionally for the search.
            var currentCharacter = nodeOperator.GetInputValue<CharacterEntity>("TargetCharactrer", null);

            if (currentCharacter == null && nodeOperator.NodeGraph is CharacterBehaviour.CharacterBehaviourGroupV2)
            {
                currentCharacter = CharacterBehaviorUtility.GetCharacterEntity(nodeOperator);
            }
            // Connections may deliver single entities or whole lists; both are flattened into
            // dataList and any other value is ignored.
            var inputValues = nodeOperator.GetInputValues<object>("excluedeCharactersList");
            var dataList = new List<CharacterEntity>();
            foreach (var item in inputValues)
            {
                if (item is CharacterEntity info)
                {
                    dataList.Add(info);
                }
                else if (item is List<CharacterEntity> )
                {
                    dataList.AddRange(item as List<CharacterEntity> );
                }
            }
            List<CharacterEntity> infos;

            infos = new List<CharacterEntity>();
            
            Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.GetNearbyCharacter(currentCharacter.Position, node.FindSize, infos);
            // Keeps only characters whose Sex differs from the target's.
            if (node.otherGenderOnly)
            {
                infos.RemoveAll(c => c.CharacterInfo.Sex == 
                currentCharacter.CharacterInfo.Sex);
            }
            // Each exclusion applies on its own: the target with excluedeSelf, the characters on the
            // exclusion port with excluedeCharacters.
            if (node.excluedeSelf)
            {
                infos.Remove(currentCharacter);
            }
            if (node.excluedeCharacters)
            {
                foreach (var item in dataList)
                {
                    infos.Remove(item);
                }
            }


            // Walks backward so RemoveAt does not shift entries still to be checked; with an empty
            // ConditionKey nothing is removed.
            for (int i = infos.Count - 1; i >= 0; i--)
            {
                var servent = infos[i];

                if (!string.IsNullOrEmpty(node.condition.ConditionKey) && !ResourcesLoader.conditionConfig.Check(node.condition, servent))
                {
                    infos.RemoveAt(i);
                }
            }
            // haveFind is true when at least one character survives, e.g. three found, the target
            // among them and excluded, gives a two-item list and true; an unknown port still runs
            // the query and returns null.
            switch (nodePort.fieldName)
            {
                case nameof(haveFind):
                    return infos.Count > 0;
                case nameof(FindCharacters):
                    return infos;
                default:
                    return null;
            }
        }
        public class GetNearCharactersBehaviour : GenericExecutableNodeBehaviour<GetNearCharacters>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
}
