/*
 * Changes relationships within a group. Characters from every connection on the curCharacters
 * port, single or in lists, are collected, and each unordered pair gets one ModifyRelation call
 * with the same amount and flags. ModifyValue comes from its input port when connected and
 * otherwise from the stored field, which defaults to 0.5.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs.RelationshipNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class ModifyRelationShipGroupNode : MissionActionNode
    {
        #region Input

        [Tooltip("支持多个角色输入，会自动收集数量")]
        public bool curCharacters;

        public float ModifyValue = 0.5f;

        #endregion

        #region Flag

        public bool useAttraction;

        public bool ignoreMaxFriendCount;

        #endregion

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            ModifyValue = GetInputValue("ModifyValue", ModifyValue);

            List<CharacterEntity> targetCharacter = new List<CharacterEntity>();

            var port = GetPort("curCharacters");
            foreach (var inputValue in port.GetInputValues())
            {
                if (inputValue is CharacterEntity curCharacter)
                {
                    targetCharacter.Add(curCharacter);
                }
                else if (inputValue is List<CharacterEntity> curCharacterList)
                {
                    targetCharacter.AddRange(curCharacterList);
                }
            }

            if (targetCharacter != null)
            {
                // The inner loop starts after i, so each pair is changed once and in one
                // direction; four characters give 3+2+1 = 6 calls. Duplicates in the collected
                // list are not removed.
                for (int i = 0; i < targetCharacter.Count; i++)
                {
                    var currentCharacter = targetCharacter[i];
                    for (int j = i + 1; j < targetCharacter.Count; j++)
                    {
                        var target = targetCharacter[j];

                        Module<RelationshipModule>.Instance.ModifyRelation(currentCharacter.CharacterInfo, target.CharacterInfo, ModifyValue,
                            useAttraction,ignoreMaxFriendCount);
                    }
                }
            }
        }
    }
}
