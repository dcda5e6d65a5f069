/*
 * Defines the effects a character triggers by using an item on themselves. Each subclass first
 * calls the base InvokeFunc, which sets the hold style and visibility. It then applies its own
 * effect: queuing a behaviour group, running a character event, changing custom, base or internal
 * extended properties, or granting a satisfaction modifier. When DestoryItemOnUse is set, several
 * subclasses then remove the item from GameItemModule and from the character's bag. GetEffect lets
 * a subclass add display lines that describe its effect.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using OdinSerializer;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using UnityEngine;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;

namespace Zennerix.GameItemSystem
{
    public abstract class GameItemSelfUseFuncation
    {
        public GameItemSelfUseFuncationType type;
        public bool visable = true;
        public bool DestoryItemOnUse;
        public string useHoldType;
        public virtual void InvokeFunc(GameItemInstance item, CharacterEntity character)
        {
            // Only a non-empty useHoldType changes the hold style. Every style with that name is
            // assigned in turn, so the last match wins, and with no match the current style stays
            // as it is.
            if (item.template.HoldStyle != null && item.template.HoldStyle.Count > 0)
            {
                foreach (var style in item.template.HoldStyle)
                {
                    if (!string.IsNullOrEmpty(useHoldType))
                    {
                        if (style.name == useHoldType)
                        {
                            item.currentHoldStyle = style;
                        }
                    }
                }
            }

            // Visibility is set on every use, even when no hold style matched.
            item.isVisable = visable;
        }

        /// <summary>
        /// Appends display text for this effect to the caller's list; the base version adds
        /// nothing.
        /// </summary>
        public virtual void GetEffect(List<string> effect)
        {

        }
    }
    public class GameItemSelfUseTriggerBehaviour : GameItemSelfUseFuncation
    {
        public CharacterBehaviour.CharacterBehaviourGroupV2 behaviour;
        public CharacterBehaviour.MemoryLink[] memoryLink;
        public float overwridePriority = -1;
        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);
            if (behaviour != null)
            {
                List<CharacterBehaviour.MemoryLink> memoryLinks = new List<CharacterBehaviour.MemoryLink>();
                if (memoryLink != null)
                {
                    memoryLinks.AddRange(memoryLink);
                }
                // The item itself goes after any configured links, under the key
                // "CurrentGameItem", so the behaviour group can reach the item that started it.
                memoryLinks.Add(new CharacterBehaviour.MemoryLink(gameItem, "CurrentGameItem"));
                character.AddBehaviourGroup(behaviour, memoryLinks.ToArray(), overwridePriority);
                
            }
            if (DestoryItemOnUse)
            {
                 // Besides removing the item from the module and the bag, this variant also hides
                 // the item and detaches everything attached to it.
                 Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                character.BagItem.Remove(gameItem);
                gameItem.isVisable = false;
                gameItem.DeattchAll();
            }
        }
    }

    public class GameItemSelfUseCharacterEvent : GameItemSelfUseFuncation
    {
        public CharacterEventEffect effect ;
        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);
            if (effect != null)
            {
                 // The effect runs when no condition is set, or when the first element of the
                 // condition check is true.
                 if (effect.condition.Condition?.CheckCondition(character).Item1 ?? true)
                {
                    effect.Invoke(character);
                }
            }

            if (DestoryItemOnUse)
            {
                 Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                 character.BagItem.Remove(gameItem);
                
            }
        }
    }
    public class ModifyCustomProperty : GameItemSelfUseFuncation
    {
        public AddAndSetCustomProperty[] customPropertyType;
        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);
            if (customPropertyType != null)
            {
                // Null entries are skipped, and each remaining entry is applied to the character
                // in array order.
                foreach (var item in customPropertyType)
                {
                    if (item != null)
                    {
                        item.Invoke(character);
                    }
                }
            }
            if (DestoryItemOnUse)
            {
                Module < GameItemModule >.Instance.RemoveGameItem(gameItem);
                character.BagItem.Remove(gameItem);
            }
        }

        /// <summary>
        /// Collects the event message of each property change and skips empty ones; a null or empty
        /// array adds nothing.
        /// </summary>
        public override void GetEffect(List<string> effect)
        {
            if(customPropertyType == null || customPropertyType.Length == 0)
            {
                return;
            }

            foreach (var item in customPropertyType)
            {
                var effectText = item.GetEventMessage();
                if (!string.IsNullOrEmpty(effectText))
                {
                    effect.Add(effectText);
                }
            }
        }
    }

    public class AddCharacterBaseProperty : GameItemSelfUseFuncation
    {
        public BasePropertyType type;
        public float value;
        [Range(0f,1f)]
        public float probability = 1;

        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);
            // The roll is drawn from 0 to 1 inclusive, so a probability of 1 always applies the
            // change, and with 0.25 about one use in four does.
            if(UnityEngine.Random.Range(0f,1f) <= probability)
            {
                character.ModifyBaseProperty(value, type);
            }

            if (DestoryItemOnUse)
            {
                Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                character.BagItem.Remove(gameItem);
                
            }
        }

        public override void GetEffect(List<string> effect)
        {
            // The percentage is probability times 100, so 0.5 formats as 50. It is followed by the
            // property's name, a plus sign and the value.
            var probText =Framework.I18nMgr.GetFormartText("{0}%概率", "{0}%概率", probability * 100);
            var fixText = probText + TextTable.BasePropertyDicText(type) + "+" + TextTable.GetTwoColorNumber(value);
            effect.Add(fixText);
        }
    }
    public class PutFireTool :GameItemSelfUseFuncation
    {
        public PlayCharacterAnimation animation;
        public float putOutEfficiency =3;
        public float putOutRange = 1;
        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);

            if (DestoryItemOnUse)
            {
                Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                character.BagItem.Remove(gameItem);
                
            }
        }
    }

    public class EmptyFuncation: GameItemSelfUseFuncation
    {
        public override void InvokeFunc(GameItemInstance gameItem, CharacterEntity character)
        {
            base.InvokeFunc(gameItem, character);
        }
    }

    [Obsolete("use ModifyInternalExtendedProperty")]
    public class ModifyOtherProperty :GameItemSelfUseFuncation
    {
        public InternalExtendedPropertyType otherPropertyType;
        public float delta;
        public override void InvokeFunc(GameItemInstance item, CharacterEntity character)
        {
            base.InvokeFunc(item, character);

            // Adds delta to the character's internal extended property of the chosen type on each
            // use.
            character.CharacterInfo.ModifyInternalExtendedProperty(otherPropertyType, delta);
        }
    }

    [Serializable]
    public class ModifyInternalExtendedProperty : GameItemSelfUseFuncation
    {
        public InternalExtendedPropertyType Type;
        public float Delta;
        public override void InvokeFunc(GameItemInstance item, CharacterEntity character)
        {
            base.InvokeFunc(item, character);

            character.CharacterInfo.ModifyInternalExtendedProperty(Type, Delta);
        }
    }

    public class CollectionItemFunction:GameItemSelfUseFuncation
    {
        public int count;
        public SatisfactionModifyerSelecter satisfactionModifier;

        public override void InvokeFunc(GameItemInstance item, CharacterEntity character)
        {
            base.InvokeFunc(item, character);
            // The count covers every bag item that shares this item's template, and the modifier
            // is granted only when the total equals count exactly. With count 3, holding 3 grants
            // it and holding 4 does not.
            var allItem = character.BagItem.FindAll((i) => { return i.template == item.template; });
            if (allItem.Count == count)
            {
                character.AddSatisfactionMdify(satisfactionModifier);
            }
        }
    }

}
