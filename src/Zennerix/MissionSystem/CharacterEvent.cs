/*
 * Defines effects that a mission or event can apply to one CharacterEntity: granting or removing
 * buffs, tags, satisfaction modifiers, custom properties and behaviours, plus a conditional effect
 * that runs a nested effect when a custom property passes a comparison. Each class overrides
 * Invoke to change the character and getEventMessage to build localized text describing the
 * change. The parameterless getEventMessage variants mostly forward a null character or ignore it.
 * Several effects gate Invoke on a random roll or on a selector ID of 0. The behaviour effects
 * convert an obsolete Guid field into BehaviourId after deserialization, and AddCharacterBehaviour
 * keeps per-instance state that InvokeFromItem sets and Invoke reads.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;
using XNode;
using JetBrains.Annotations;
using static FrameworkNs.Framework;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// Operators PPTValueConditionEffect applies with the property's current value on the left and
    /// compareValue on the right, so Greater means current &gt; compareValue.
    /// </summary>
    public enum Comparision
    {
        Equal, NotEqual, Greater, GreaterOrEqual, Less, LessOrEqual
    }
    #region CharacterValue
    /// <summary>
    /// Grants the selected buff after an ID check and a probability roll; unRefresh is passed
    /// negated as the third AddBuff argument.
    /// </summary>
    public class AddCharacterBuff : CharacterEventEffect
    {
        /// <summary>
        /// -1则使用buff本身默认的持续时间
        /// </summary>
        public float ovwerwrideTime = -1;
        public CharacterSystem.BuffSelecter buff;
        /// <summary>
        /// Chance in [0,1] that Invoke applies the buff: a roll above it skips. 1 always applies
        /// because Random.Range(0f, 1f) never exceeds 1, and 0.25 applies only on rolls up to 0.25.
        /// </summary>
        public float Probability = 1f;
        public bool unRefresh;
        public bool SpecificInformation = true;
        /// <summary>
        /// With a character, formats the character name and the buff name into the localized gain
        /// message; with null, returns only the buff's localized name.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            return character != null ? I18nMgr.GetFormartText("让{0}获得效果{1}", "让{0}获得效果{1}", character?.CharacterInfo.CharacterName,buff.buff.buffNameI18n.GetText()) : buff.buff.buffNameI18n.GetText();
        }

        public override void Invoke(CharacterEntity character)
        {
            // A selector ID of 0 makes the effect do nothing, and it returns before any random
            // number is drawn.
            if (buff.buffID == 0) return;
            //增加buff触发概率
            if (UnityEngine.Random.Range(0f, 1f) > Probability)
                return;

            character.AddBuff(buff.buff, ovwerwrideTime, !unRefresh);
        }
    }

    /// <summary>
    /// Removes a buff by the Value of the buff's localized name rather than by ID; unlike
    /// AddCharacterBuff there is no ID-0 guard and no probability roll.
    /// </summary>
    public class RemoveCharacterBuff : CharacterEventEffect
    {
        public CharacterSystem.BuffSelecter buff;
        public bool SpecificInformation = true;
        public override string getEventMessage(CharacterEntity character)
        {
            return character != null ? I18nMgr.GetFormartText("{0}失去效果{1}", "让{0}失去效果{1}", character?.CharacterInfo.CharacterName, buff.buff.buffNameI18n.GetText()) : buff.buff.buffNameI18n.GetText();
        }

        public override void Invoke(CharacterEntity character)
        {
            character.RemoveBuff(buff.buff.buffNameI18n.Value);
        }
    }


    /// <summary>
    /// Grants the selected tag with the same ID-0 guard and probability roll as AddCharacterBuff.
    /// </summary>
    public class AddCharacterTag : CharacterEventEffect
    {
        public float Probability = 1f;
        public TagSelecter tag;

        public bool SpecificInformation = true;

        /// <summary>
        /// Dereferences character without a null check, so it needs a real character, and it uses
        /// the tag name's raw Value rather than GetText.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            return I18nMgr.GetFormartText("让{0}获得标签{1}", "让{0}获得标签{1}", character.CharacterInfo.CharacterName, tag.tag.TagNameI18n.Value);
        }

        public override void Invoke(CharacterEntity character)
        {
            if (tag.tagID == 0) return;
            //增加Tag触发概率
            if (UnityEngine.Random.Range(0f, 1f) > Probability)
                return;

            character.AddTag(tag.tag);
        }
    }

    public class RemoveCharacterTag : CharacterEventEffect
    {
        public TagSelecter tag;

        public bool SpecificInformation = true;

        public override string getEventMessage(CharacterEntity character)
        {
            return character != null ? I18nMgr.GetFormartText("{0}移除特性{1}", "让{0}移除特性{1}", character?.CharacterInfo.CharacterName,tag.tag.TagNameI18n.GetText()) : tag.tag.TagNameI18n.GetText();
        }

        /// <summary>
        /// Removes the tag by its id, with no ID-0 guard; the message above uses the same
        /// null-character fallback as RemoveCharacterBuff.
        /// </summary>
        public override void Invoke(CharacterEntity character)
        {
            character.RemoveTag(tag.tag.id);
        }
    }

    /// <summary>
    /// Applies a satisfaction modifier from the selected template with the configured value,
    /// optionally overriding its duration, and describes the change with wording chosen by the sign
    /// of the computed modify value.
    /// </summary>
    public class AddSatisfactionModifyer : CharacterEventEffect
    {
        /// <summary>
        /// Not serialized, so it holds 0 after loading unless set at runtime; GetPeopleCount
        /// returns it unchanged.
        /// </summary>
        [NonSerialized]
        [HideInInspector]
        public int peopleCount = 0;

        public SatisfactionModifyerSelecter cur;
        public float value;

        /// <summary>
        /// Stores the chance to skip rather than the chance to apply, so the default of 0 means the
        /// modifier always applies; the probability property converts between the two, e.g. setting
        /// probability 0.8 stores 0.2.
        /// </summary>
        [SerializeField,HideInInspector]
        float invertProbability = 0;
        float probability { get { return 1f - invertProbability; } set { invertProbability = 1f - value; } }

        public bool SpecificInformation;

        public bool useoverwrideDuration;
        public float overwrideDuration;

        public override int GetPeopleCount()
        {
            return peopleCount;
        }

        public override string getEventIcon { get {  return base.getEventIcon; } }

        /**获取描述
        */
        public override string GetText()
        {
            string text = "";
            try
            {
                var modifyer = cur.satisfactionModifyer;
                //满意度原因
                string reason = modifyer.GetReason(value);
                //浮动值
                float mValue = modifyer.GetmModifyValue(value);

                text = I18nMgr.GetFormartText("key满意度效果", "{0}（满意度{1}）", reason, ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinusWithColor(mValue));
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }

            return text;
        }

        /// <summary>
        /// A modify value above 0 uses the increase format (5 gives "+5"); 0 or below uses the
        /// decrease format, where the number carries its own sign (-3 shows as "-3").
        /// SpecificInformation appends the rise or fall phrase. An exception is logged and the
        /// message may come back empty.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            string message = "";
            try
            {
                var satModifyer = cur.satisfactionModifyer;
                string reason = satModifyer.GetReason(this.value);
                string sateText = "";
                if (satModifyer.GetmModifyValue(value) > 0)
                {
                    sateText = I18nMgr.GetText("满意度上升了");
                    message = I18nMgr.GetFormartText("Key增加满意度原因", "满意度+{0}（{1}）", satModifyer.GetmModifyValue(value), reason);
                }
                else
                {
                    sateText = I18nMgr.GetText("满意度下降了");
                    message = I18nMgr.GetFormartText("Key减少满意度原因", "满意度{0}（{1}）", satModifyer.GetmModifyValue(value), reason);
                }
                if (SpecificInformation)
                {
                    message += sateText;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return message;
        }

        /// <summary>
        /// The message never reads the character, so null is passed.
        /// </summary>
        public override string getEventMessage()
        {
            return getEventMessage(null);
        }

        /// <summary>
        /// Skips when Random.value falls below invertProbability, so 0.3 skips about 30% of calls.
        /// Otherwise it sets the modifier, passing overwrideDuration only when useoverwrideDuration
        /// is set.
        /// </summary>
        public override void Invoke(CharacterEntity character)
        {
            //增加满意度浮动概率
            if (UnityEngine.Random.value < invertProbability)
                return;

            //满意度的变化
            if (useoverwrideDuration)
            {
                character.SetSatisfactionMdify(cur.satisfactionModifyer, value, overwrideDuration);
            }
            else
            {
                character.SetSatisfactionMdify(cur.satisfactionModifyer, value);
            }
        }

        /// <summary>
        /// Replaces value, which drives both the applied modifier and the message text.
        /// </summary>
        public override void SetValue(float value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Removes the selected satisfaction modifier template from the character; the message asks the
    /// template for its reason and direction using a value of -1.
    /// </summary>
    public class RemoveSatisfactionModifyer : CharacterEventEffect
    {
        public SatisfactionModifyerSelecter cur;
        public bool SpecificInformation;


        /// <summary>
        /// Ignores the character and forwards to the parameterless overload.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            return getEventMessage();
        }

        public override void Invoke(CharacterEntity character)
        {
            character.RemoveSatisfactionModifyer(cur.satisfactionModifyer);
        }

        public override string getEventMessage()
        {
            var modifyer = cur.satisfactionModifyer;
            string reason = modifyer.GetReason(-1);
            string sateText = "";
            // A modify value above 0 picks the rise phrase; 0 or below picks the fall phrase.
            if (modifyer.GetmModifyValue(-1) > 0)
            {
                sateText = I18nMgr.GetText("满意度上升了");
            }
            else
            {
                sateText = I18nMgr.GetText("满意度下降了");
            }

            // With SpecificInformation false, the rise or fall phrase is appended after a
            // full-width comma; with it true, only the removal text is returned.
            if (!SpecificInformation)
            {
                return I18nMgr.GetFormartText("失去满意度原因", "失去满意度（{0}）", reason) + "，" + sateText;
            }

            return I18nMgr.GetFormartText("失去满意度原因", "失去满意度（{0}）", reason);
        }
    }

    /// <summary>
    /// Reads a numeric custom property from the character and, when the value satisfies cpmparision
    /// against compareValue, invokes the nested EffectWhenMatch on the same character.
    /// </summary>
    public class PPTValueConditionEffect : CharacterEventEffect
    {
        private Type propertyValueType
        {
            get
            {
                if (CharacterCustomPropertyFactory.TryGetPropertyFactory(templete, out var factory))
                {
                    return factory.ValueType;
                }

                return null;
            }
        }

        public bool CreateifNotHave=true;

        public CharacterCustomPropertyType templete;

        public Comparision cpmparision;

        public float compareValue;

        public CharacterEventEffect EffectWhenMatch;

        public override void Invoke(CharacterEntity character)
        {
            var result = character.GetCharacterCustomProperty(templete, CreateifNotHave);

            // A null result or a property of any unlisted type leaves curValue at 0, so
            // LessOrEqual with compareValue 5 still matches.
            float curValue = 0;
            // Cases are tested in order and the first matching type wins; int values are widened
            // to float.
            switch (result)
            {
                case CommonCharacterConfigProperty_Float commonProperty:
                    curValue = commonProperty.Value;
                    break;
                case CommonCharacterProperty_Float cpf:
                    curValue = cpf.Value;
                    break;
                case CharacterCustomProperty_Float cpf2:
                    curValue = cpf2.Value;
                    break;
                case CharacterCustomProperty_Int cpi:
                    curValue = cpi.Value;
                    break;
            }

            bool matchCondition = false;
            switch (cpmparision)
            {
                case Comparision.Equal:
                    // Equal and NotEqual compare floats exactly, with no tolerance.
                    matchCondition = curValue == compareValue;
                    break;
                case Comparision.NotEqual:
                    matchCondition = curValue != compareValue;
                    break;
                case Comparision.Greater:
                    matchCondition = curValue > compareValue;
                    break;
                case Comparision.GreaterOrEqual:
                    matchCondition = curValue >= compareValue;
                    break;
                case Comparision.Less:
                    matchCondition = curValue < compareValue;
                    break;
                case Comparision.LessOrEqual:
                    matchCondition = curValue <= compareValue;
                    break;
            }

            // Example: Greater with compareValue 10 runs EffectWhenMatch for a current value of 12
            // but not for 10. A null EffectWhenMatch makes a match do nothing.
            if (matchCondition)
            {
                EffectWhenMatch?.Invoke(character);
            }
        }
    }
    #endregion

    /// <summary>
    /// Adds to, multiplies or sets a character's custom property, choosing the value field from the
    /// property's runtime type; config-backed float properties also have their behaviour priority
    /// changed first.
    /// </summary>
    public class AddAndSetCustomProperty : CharacterEventEffect
    {
        public bool CreateifNotHave = true;

        public CharacterCustomPropertyType templete;
        public int value_int;
        public float value_float;
        public bool value_bool;
        public Vector4 value_vector;

        public Method method;

        public float value_behaviourPriority;
        public Method behaviourPrioritymethod;

        private Type propertyValueType
        {
            get
            {
                if (CharacterCustomPropertyFactory.TryGetPropertyFactory(templete, out var factory))
                {
                    return factory.ValueType;
                }

                return null;
            }
        }

        private Type productType
        {
            get
            {
                if (CharacterCustomPropertyFactory.TryGetPropertyFactory(templete, out var factory))
                {
                    return factory.ProductType;
                }

                return null;
            }
        }

        /// <summary>
        /// True when the float field is the input that applies: float properties, or vector
        /// properties under Mutiply, which scale by value_float.
        /// </summary>
        private bool showValueFloat
        {
            get
            {
                return this.propertyValueType == typeof(float) ||
                    (this.propertyValueType == typeof(Vector4) && this.method == Method.Mutiply);
            }
        }

        public override string getEventMessage(CharacterEntity character)
        {
            return GetEventMessage();
        }

        /// <summary>
        /// Returns null when CharacterPropertyModule has no instance and empty text when the
        /// property type has no display text. The direction comes from value_float, negated when
        /// the property's config block sets invertValue, and 0 reads as a decrease; e.g.
        /// value_float 2 with invertValue becomes -2 and gives the decrease text.
        /// </summary>
        public string GetEventMessage()
        {
            if (FrameworkNs.Module<CharacterPropertyModule>.Instance == null)
                return null;

            string text = "";

            var apText = TextTable.CustomPropertyTypeText(templete);

            if (apText != null)
            {
                bool invert = false;
                if (FrameworkNs.Module<CharacterPropertyModule>.Instance.TryGetPropertyFactory(templete, out var factory))
                {
                    if (factory.Config is CustomPropertyConfigBlock block)
                    {
                        invert = block.invertValue;
                    }
                }

                float dataValue = this.value_float;

                if (invert)
                {
                    dataValue = -dataValue;
                }

                text = dataValue > 0 ? I18nMgr.GetFormartText("key属性增加", "{0}增加", apText) : I18nMgr.GetFormartText("key属性减少", "{0}减少", apText);
            }


            return text;
        }

        public override string getEventMessage()
        {
            return GetEventMessage();
        }

        /// <summary>
        /// Sets both the base value and value_float, so the message and the float-based operations
        /// use the new amount.
        /// </summary>
        public override void SetValue(float value)
        {
            base.SetValue(value);
            this.value_float = value;
        }

        public override void Invoke(CharacterEntity character)
        {
            var result = character.GetCharacterCustomProperty(templete, CreateifNotHave);

            // A null or unlisted property type matches no case and changes nothing.
            switch (result)
            {
                case CommonCharacterConfigProperty_Float commonProperty:
                    // Behaviour priority is updated with its own Method field before the value
                    // itself; a Method other than Add, Mutiply or Set leaves that part unchanged.
                    switch (behaviourPrioritymethod)
                    {
                        case Method.Add:
                            commonProperty.AddBehaviourPriority(value_behaviourPriority);
                            break;
                        case Method.Mutiply:
                            commonProperty.MulBehaviourPriority(value_behaviourPriority);
                            break;
                        case Method.Set:
                            commonProperty.SetBehaviourPriority(value_behaviourPriority);
                            break;
                    }

                    switch (method)
                    {
                        case Method.Add:
                            commonProperty.AddValue(value_float);
                            break;
                        case Method.Mutiply:
                            commonProperty.MulValue(value_float);
                            break;
                        case Method.Set:
                            commonProperty.SetValue(value_float);
                            break;
                        default:
                            break;
                    }
                    break;
                case CommonCharacterProperty_Float commonProperty:
                    switch (method)
                    {
                        case Method.Add:
                            commonProperty.AddValue(value_float);
                            break;
                        case Method.Mutiply:
                            commonProperty.MulValue(value_float);
                            break;
                        case Method.Set:
                            commonProperty.SetValue(value_float);
                            break;
                        default:
                            break;
                    }
                    break;
                case CharacterCustomProperty_Float property:
                    switch (method)
                    {
                        case Method.Add:
                            property.AddValue(value_float);
                            break;
                        case Method.Mutiply:
                            property.MulValue(value_float);
                            break;
                        case Method.Set:
                            property.SetValue(value_float);
                            break;
                        default:
                            break;
                    }
                    break;
                // Int properties use value_int and ignore value_float.
                case CharacterCustomProperty_Int property:
                    switch (method)
                    {
                        case Method.Add:
                            property.AddValue(this.value_int);
                            break;
                        case Method.Mutiply:
                            property.MulValue(this.value_int);
                            break;
                        case Method.Set:
                            property.SetValue(this.value_int);
                            break;
                        default:
                            break;
                    }
                    break;
                // Vector properties add or set value_vector but multiply by the scalar
                // value_float.
                case CharacterCustomProperty_Vector property:
                    switch (method)
                    {
                        case Method.Add:
                            property.AddValue(this.value_vector);
                            break;
                        case Method.Mutiply:
                            property.MulValue(this.value_float);
                            break;
                        case Method.Set:
                            property.SetValue(this.value_vector);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Marks an existing custom property with isDestroy instead of removing it directly; passing
    /// false means a missing property is not created, and nothing happens when none is found.
    /// </summary>
    public class RemoveCustomProperty : CharacterEventEffect
    {

        public CharacterCustomPropertyType templete;

        /// <summary>
        /// Ignores the character; returns empty text when the property type has no display text.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            string text = "";

            var apText = TextTable.CustomPropertyTypeText(templete);

            if (apText != null)
            {
                text = I18nMgr.GetFormartText("key属性移除", "{0}key属性移除", apText);
            }

            return text;
        }

        public override string getEventMessage()
        {
            return getEventMessage(null);
        }

        public override void Invoke(CharacterEntity character)
        {
            var result = character.GetCharacterCustomProperty(templete, false);

            if (result != null)
            {
                result.isDestroy = true;
            }
        }
    }


    /// <summary>
    /// Adds a behaviour group by template ID, optionally only when the template outranks the
    /// character's current behaviour, with an extra memory link for the item when triggered through
    /// InvokeFromItem.
    /// </summary>
    public class AddCharacterBehaviour : CharacterEventEffect ,ISerializationCallbackReceiver
    {
        /// <summary>
        /// Kept so serialized data holding the Guid still loads; OnAfterDeserialize converts it
        /// into BehaviourId.
        /// </summary>
        [System.Obsolete("废弃")]
        [HideInInspector]
        [SerializeField]
        Guid cur;

        [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
        public long BehaviourId;

        public CharacterBehaviour.MemoryLink[] memoryLink;

        public float porperty = -1;
        public bool greatThanPorperty;

        /// <summary>
        /// Set by InvokeFromItem and appended to memoryLink in Invoke when not null.
        /// </summary>
        CharacterBehaviour.MemoryLink[] appendMemoryLink;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Only fills BehaviourId while it is still 0, so an ID already set is never
            // overwritten.
            if (BehaviourId == 0)
                BehaviourId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(cur);
        }

        public override string getEventMessage()
        {
            return "";
        }

        /// <summary>
        /// Falls back to the numeric BehaviourId when no name is found, so an unknown ID 42 is
        /// shown as "42".
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            string behaviourName;
            if (FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourNameById(BehaviourId, out behaviourName))
            {
                return I18nMgr.GetFormartText("带来行为{0}", "带来行为{0}", behaviourName);
            }
            else
            {
                return I18nMgr.GetFormartText("带来行为{0}", "带来行为{0}", BehaviourId.ToString());
            }
        }

        public override void Invoke(CharacterEntity character)
        {
            // Stops silently when CharacterModule has no instance or no template exists for
            // BehaviourId.
            if (FrameworkNs.Module<CharacterModule>.Instance == null)
                return;

            CharacterBehaviour.CharacterBehaviourGroupV2 rs;
            if (!FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourTemplate(BehaviourId, out rs))
                return;

            var list = this.memoryLink;

            // list starts as the configured memoryLink and gains the item links through AddRange
            // when there are any.
            if (appendMemoryLink != null)
                CydaLin.ArraryToolKit.AddRange(ref list, appendMemoryLink);

            // The group is added only if the character already has a current behaviour whose
            // Priority is below the template's priority: current 3 against template 5 adds, 5
            // against 5 does not, and no current behaviour adds nothing.
            if (greatThanPorperty)
            {
                if (character.currentBehaviour != null && character.currentBehaviour.Priority < rs.priority)
                {
                    character.AddBehaviourGroupById(BehaviourId,list, -1, porperty);
                }
            }
            else
            {
                character.AddBehaviourGroupById(BehaviourId, list, -1, porperty);
            }
        }

        /// <summary>
        /// Records the used item as a memory link named CurrentGameItem, then delegates to the
        /// position-and-range Invoke overload.
        /// </summary>
        public override void InvokeFromItem(Vector3 position, float range, ProjectSchoolNs.GameItemInstance useItem)
        {
            this.appendMemoryLink = new CharacterBehaviour.MemoryLink[]
            {
                new CharacterBehaviour.MemoryLink(useItem,"CurrentGameItem")
            };
            Invoke(position, range);
        }

        /// <summary>
        /// Same item link as the positional overload, then delegates to the target-based Invoke
        /// overload.
        /// </summary>
        public override void InvokeFromItem(ProjectSchoolNs.I_FollowableTarget target, ProjectSchoolNs.GameItemInstance useItem)
        {
            this.appendMemoryLink = new CharacterBehaviour.MemoryLink[]
            {
                new CharacterBehaviour.MemoryLink(useItem,"CurrentGameItem")
            };
            Invoke(target);
        }
    }

    /// <summary>
    /// Removes the character's behaviour with BehaviourId; its Guid conversion also requires a
    /// non-empty Guid.
    /// </summary>
    public class RemoveCharacterBehaviour : CharacterEventEffect, ISerializationCallbackReceiver
    {
        [System.Obsolete("废弃")]
        [HideInInspector]
        [SerializeField]
        Guid cur;

        [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
        public long BehaviourId;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
           
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            if (BehaviourId == 0 && cur != Guid.Empty)
                BehaviourId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(cur);
        }

        public override string getEventMessage(CharacterEntity character)
        {
           
            string behaviourName;
            if (FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourNameById(BehaviourId, out behaviourName))
            {
                return I18nMgr.GetFormartText("移除行为{0}", "移除行为{0}", behaviourName);
            }
            else
            {
                return I18nMgr.GetFormartText("移除行为{0}", "移除行为{0}", BehaviourId.ToString());
            }
        }

        public override void Invoke(CharacterEntity character)
        {
            character.RemoveBehaviourById(BehaviourId);
        }
    }
}
