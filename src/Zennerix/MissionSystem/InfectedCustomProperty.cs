/*
 * Spreads custom properties among characters gathered from every connection on the
 * TargetCharactrer port, whether a connection supplies a single character or a list. First it
 * records each property type that any gathered character carries with a positive infect intensity.
 * Then every gathered character, carriers included, rolls once per recorded type and gains the
 * property when the roll falls within that intensity.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using XNode;
using ProjectSchoolNs.CharacterNs;
 
namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class InfectedCustomProperty : MissionActionNode
    {
        [Tooltip("支持多个角色输入，会自动收集数量")]
        public bool TargetCharactrer;

        /// <summary>
        /// Kept as a field and cleared at the start of each run, so types from an earlier run do
        /// not carry over.
        /// </summary>
        private Dictionary<int , float> typeList = new Dictionary<int , float>();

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
                    foreach (var property in  curCharacter.CharacterInfo.CharacterCustomProperties)
                    {
                        // When several characters carry the same type, the first one seen sets its
                        // intensity.
                        if (property.Value.InfectIntensity > 0 && !typeList.ContainsKey(property.Key))
                        {
                            typeList.Add(property.Key ,  property.Value.InfectIntensity);
                        }
                    }
                }

                foreach (var curCharacter in targetCharacter)
                {
                    foreach (var type in typeList)
                    {
                        // The float overload of Random.Range returns a value from 0 to 1. An
                        // intensity of 0.3 therefore gives roughly a 30% chance per character, and
                        // an intensity of 1 or more always succeeds.
                        if (UnityEngine.Random.Range(0, 1f) <= type.Value)
                        {
                            curCharacter.GetCharacterCustomProperty((CharacterCustomPropertyType)type.Key, true);
                        }
                    }
                }
            }
        }

    }
}
