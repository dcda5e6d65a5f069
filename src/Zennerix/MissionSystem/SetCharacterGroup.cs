/*
 * Dresses every character from the TargetCharactrer connections, single or in lists, in the suit
 * from group. Without isOverwride, the suit is set on the character's appearance and the
 * appearance is written back through the Appearance property. With isOverwride, the changed
 * appearance is fixed behind a new AppearanceProxy instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class SetCharacterGroup : MissionActionNode
    {
        public CharacterPartGroup group;

        [Tooltip("支持多个角色输入，会自动收集数量")]
        public bool TargetCharactrer;

        public bool isOverwride;

        private Dictionary<CharacterCustomPropertyType , float> typeList = new Dictionary<CharacterCustomPropertyType , float>();

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            typeList.Clear();
            List<CharacterEntity> targetCharacter = new List<CharacterEntity>();

            var port = GetPort("TargetCharactrer");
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
                foreach (var curCharacter in targetCharacter)
                {
                    if (isOverwride)
                    {
                        var appearance = curCharacter.CharacterInfo.Appearance;
                        appearance.SetSuit(group);
                        // The new proxy always returns this captured appearance and its setter
                        // discards any value, so later writes through the proxy leave the suited
                        // appearance in place.
                        curCharacter.CharacterInfo.AppearanceProxy =
                            new CommonValueProxy<Appearance>(() => appearance, value => { });
                    }
                    else
                    {
                        var appearance = curCharacter.CharacterInfo.Appearance;
                        appearance.SetSuit(group);
                        // Assigning the appearance back passes the changed appearance to the
                        // property's setter.
                        curCharacter.CharacterInfo.Appearance = appearance;
                    }
                }
            }
        }

    }
}
