/*
 * Mission action that applies a CharacterEventEffect to one character or a list from the
 * TargetCharactrer input, then records what happened. When the mission properties hold a speech
 * panel, list members are kept by chance based on its atmosphere, and the outcome goes to the
 * panel's buff list and text. Otherwise the node reports a SingleCharacterEffect or
 * MultiCharacterEffect through TryAddEffect. Those two small classes adapt the effect to I_Effect
 * for that report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;

namespace Zennerix.MissionSystem
{
    
    /// <summary>
    /// Adapts the effect for one character: the text is the effect's message for that character,
    /// the icon is the character's portrait, and the value is always 0.
    /// </summary>
    class SingleCharacterEffect : I_Effect
    {
        CharacterEventEffect effect;
        CharacterEntity character;

        public SingleCharacterEffect(CharacterEventEffect effect, CharacterEntity character)
        {
            this.effect = effect;
            this.character = character;
        }

        float I_Effect.GetPriority() => effect.GetPriority();

        string I_Effect.GetText() => effect.getEventMessage(character);

        UnityEngine.Sprite I_Effect.GetIcon() => character.CharacterInfo.Icon;

        int I_Effect.GetValue() => 0;
        public int GetPeopleCount() => ((I_Effect)effect).GetPeopleCount();
    }

    /// <summary>
    /// Adapts the effect for several characters: the generic message and the effect's own icon,
    /// with count as the people count.
    /// </summary>
    class MultiCharacterEffect : I_Effect
    {
        CharacterEventEffect effect;
        public int count;
        public MultiCharacterEffect(CharacterEventEffect effect, int count)
        {
            this.effect = effect;
            this.count = count;
        }

        float I_Effect.GetPriority() => effect.GetPriority();

        string I_Effect.GetText() => effect.getEventMessage();

        UnityEngine.Sprite I_Effect.GetIcon() => effect.GetIcon();

        int I_Effect.GetValue() => 0;

        public int GetPeopleCount() => count;
    }
    [XNode.Node.NodeWidth(500)]
    public class SetCharacterData : MissionActionNode, I_EffectNode
    {

        public CharacterEventEffect effect;

        public bool dynamicValue;
        public float value;

        public bool TargetCharactrer;
        public bool isDebuff;
        public bool ignoreSpeechPorperty;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var speechPanel = CurrentMission.porperty.GetPorperty("SpeechPanel")?.value as ProjectSchoolNs.SpeechPanel;

            var character = GetInputValue<CharacterEntity>("TargetCharactrer");
            // The same port is read both as one character and as a list; the single character is
            // checked first below.
            var characterList = GetInputValue<List<CharacterEntity>>("TargetCharactrer");

            if (dynamicValue)
            {
                // With dynamicValue set, the connected value replaces the effect's value before
                // any character is affected.
                var cv = GetInputValue<float>("value");
                effect?.SetValue(cv);
            }
            if (character != null)
            {
                Act(character);
            }
            else if (characterList != null)
            {
                if (speechPanel)
                {
                    var arr = characterList;
                    characterList = new List<CharacterEntity>();
                    var rate = 1f;
                    // The keep chance per character is atmosphere for a buff, 1 - atmosphere for a
                    // debuff, or 1 with ignoreSpeechPorperty; e.g. atmosphere 0.7 keeps each
                    // target with chance 0.7 as a buff and 0.3 as a debuff.
                    if(!ignoreSpeechPorperty) rate = isDebuff ? (1f - speechPanel.atmosphere) : speechPanel.atmosphere;
                    foreach (var c in arr)
                    {
                        if (UnityEngine.Random.value < rate)
                        {
                            characterList.Add(c);
                        }
                    }
                }

                foreach (var c in characterList)
                {
                    Act(c);
                }
            }

            if (speechPanel)
            {
                // count is 1 for a single character, the filtered list size for a list, and 0 when
                // neither input is set.
                var count = character != null ? 1 : characterList?.Count ?? 0;
                if (count > 0)
                {
                    speechPanel.buffs.Add((effect, count));
                    speechPanel.GetbuffTween.SetForwardDirectionAndEnabled();
                    string buffText = Framework.I18nMgr.GetText("key获得效果：", "获得效果：");
                    speechPanel.GetbuffText.text = $"{count}" + Framework.I18nMgr.GetText("UI人", "人") + " " + buffText + GetText();
                }
                // With a speech panel the result goes only to the panel, and TryAddEffect below is
                // skipped.
                return;
            }
            
            if (character != null)
            {
                TryAddEffect(new SingleCharacterEffect(effect, character));
            }
            else if(characterList?.Count > 0)
            {
                TryAddEffect(new MultiCharacterEffect(effect, characterList.Count));
            }
        }

        private void Act(CharacterEntity character)
        {
            // An exception from one character's effect is logged, so the remaining characters in
            // the list are still processed.
            try
            {
                effect?.Invoke(character);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        public string GetText()
        {
            // Returns an empty string when getting the message throws, including when effect is
            // null.
            try
            {
               return effect.getEventMessage();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return "";
        }
    }
}
