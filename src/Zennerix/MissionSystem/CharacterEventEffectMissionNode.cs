/*
 * Applies a list of CharacterEventEffect objects either to one character or to every member of a
 * character list, as targetType chooses; the input for the other mode is read but not used. Each
 * applied effect is also passed to TryAddEffect. GetText joins the effects' event messages with a
 * full-width comma for display.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using System.Linq;
using ProjectSchoolNs.CharacterNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(300)]
    public class CharacterEventEffectMissionNode : MissionActionNode, I_EffectNode
    {
        public CharacterEventEffect[] characterEffect;

        public enum Target
        {
            character,
            characterGroup,
        }

        public Target targetType;

        public bool TargetCharactrer;

        public bool TargetCharactrerGroup;


        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The bool fields only name the input ports. The entities arrive through
            // GetInputValue, which falls back to null when a port is unconnected.
            var curCharacter = GetInputValue("TargetCharactrer", (CharacterEntity)null);
            var curCharacters = GetInputValue("TargetCharactrerGroup", (List<CharacterEntity>)null);

            switch (targetType)
            {
                case Target.character:
                    // With no connected character, no effect is applied and the switch exits.
                    if (curCharacter == null)
                    {
                        break;
                    }

                    foreach (var effect in characterEffect)
                    {
                        if (effect != null)
                        {
                            effect.Invoke(curCharacter);
                            TryAddEffect(effect);
                        }
                    }

                    break;
                case Target.characterGroup:

                    if (curCharacters != null)
                    {
                        foreach (var effect in characterEffect)
                        {
                            if (effect != null)
                            {
                                // A satisfaction effect is told the group size before it is
                                // invoked, so for a group of five its peopleCount is 5 on each of
                                // the five invocations.
                                if (effect is AddSatisfactionModifyer AddSatisfactionModifyer)
                                {
                                    AddSatisfactionModifyer.peopleCount = curCharacters.Count;
                                }

                                // In group mode TryAddEffect runs once per effect, not once per
                                // character.
                                TryAddEffect(effect);
                                foreach (var _curCharacter in curCharacters)
                                {
                                    effect.Invoke(_curCharacter);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        public string GetText()
        {
            return string.Join("，", characterEffect.ConvertTo(e => e.getEventMessage(null)));
        }
    }
}
