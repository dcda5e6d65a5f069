/*
 * Applies one satisfaction modifier either to a single connected character or to each non-null
 * member of a connected list, as targetType chooses. ModifyCharacter then sets, removes or adds to
 * that modifier according to modifyType. ModifyValue is the amount for Set and Add.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using FrameworkNs.UtilitiesNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class SatisfactionModifyerNode : MissionActionNode
    {
        public SatisfactionModifyerSelecter modifyer;

        public enum Target
        {
            character,

            characterGroup,
        }

        public Target targetType;

        public enum ModifyType
        {
            Set, //设置某一个

            Remove, //删除某一个

            Add, //追加，可以为负数
        }

        public ModifyType modifyType;

        public float ModifyValue;

        public bool TargetCharactrer;

        public bool TargetCharactrerGroup;


        protected override void OnAction(string portName, ref NodeStateType state)
        {

            // Both inputs are read on each run and targetType decides which one is used; an
            // unconnected port yields null.
            var curCharacter = GetInputValue("TargetCharactrer", (CharacterEntity)null);
            var curCharacters = GetInputValue("TargetCharactrerGroup", (List<CharacterEntity>)null);

            switch (targetType)
            {
                case Target.character:
                    if (curCharacter == null)
                    {
                        break;
                    }

                    ModifyCharacter(curCharacter);
                    break;
                case Target.characterGroup:
                    // A null or empty list skips the group branch entirely.
                    if (!curCharacters.IsNotNullOrEmpty())
                    {
                        break;
                    }

                    foreach (var _curCharacter in curCharacters)
                    {
                        if (_curCharacter != null)
                        {
                            ModifyCharacter(_curCharacter);
                        }
                    }
                    break;
            }
        }
        
        private void ModifyCharacter(CharacterEntity curCharacter)
        {
            // Remove ignores ModifyValue. The null check is repeated in each branch, so a null
            // character matches none of them.
            if (curCharacter != null && modifyType == ModifyType.Set)
            {
                curCharacter.SetSatisfactionMdify(modifyer, ModifyValue);
            }
            else if (curCharacter != null && modifyType == ModifyType.Remove)
            {
                curCharacter.RemoveSatisfactionModifyer(modifyer);
            }
            else if (curCharacter != null && modifyType == ModifyType.Add)
            {
                curCharacter.AddSatisfactionMdify(modifyer, ModifyValue);
            }

        }
    }
}
