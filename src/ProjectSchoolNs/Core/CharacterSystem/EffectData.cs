/*
 * Defines the effect types a character can carry, all built on one abstract base with a shared
 * float value. OnTick may run more than once while an effect lasts, and OnEnd runs when it stops.
 * Many effects register a modifier on a character, job or world property, subscribe a handler to a
 * game event, or add an entry to a per-character collection. Because OnTick can repeat, several
 * effects guard their setup with a null check, a registered flag or a remove-then-add
 * subscription, and OnEnd undoes that setup in many of them.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    /// <summary>
    /// Each subclass implements the four abstract members. Value text and colour are derived from
    /// the shared value field.
    /// </summary>
    public abstract class EffectData
    {
        /// <summary>
        /// The shared magnitude. Several subclasses use it as the amount of an additive modifier,
        /// some after truncating it to int. The cat effect multiplies it by a count.
        /// </summary>
        public float value;
        public abstract void OnTick(CharacterEntity character);
        public abstract void OnEnd(CharacterEntity character);
        public abstract string GetInfo();
        public abstract Sprite GetIcon();

        /// <summary>
        /// The lesson effects override this to false.
        /// </summary>
        protected virtual bool showValue => true;

        /// <summary>
        /// A positive value gets an explicit plus sign and any other value gets a minus before its
        /// absolute value, so 3 gives "+3" and -2.5 gives "-2.5".
        /// </summary>
        public virtual string GetValueText()
        {
            return value > 0 ? $"+{value}" : $"-{Mathf.Abs(value)}";
        }

        /// <summary>
        /// Only a strictly positive value gets the good colour. Zero and negatives get the bad
        /// colour.
        /// </summary>
        public virtual Color GetValueColor()
        {
            return value > 0 ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
    }

    [System.Serializable]
    public class ModifyCharacterPropertyValueRateFactor : EffectData
    {
        [SerializeField]
        private float rate;
        [SerializeField]
        private CharacterNs.CharacterCustomPropertyType propertyType;
        private MathFloatPropertyModifier floatPropertyModifier;

        public override void OnTick(CharacterEntity character)
        {
            // Only the first tick that finds the property registers the multiplier. Later ticks
            // return here, so the rate is applied once no matter how often OnTick runs.
            if (floatPropertyModifier != null
                || !character.TryGetCharacterCustomProperty(propertyType, out CharacterNs.ICharacterCustomProperty cProperty)) return;

            floatPropertyModifier = new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Multiply,
                Value = rate
            };
            
            cProperty.SelfValueRateFactor.RegisterModifier(floatPropertyModifier);
        }

        public override void OnEnd(CharacterEntity character)
        {
            // No modifier exists if no tick registered one, so there is nothing to unregister. The field
            // is reset, so after OnEnd a later OnTick registers again.
            if (floatPropertyModifier == null) return;

            // If the property can no longer be found, the unregister is skipped. The field is
            // still cleared below.
            if (character.TryGetCharacterCustomProperty(propertyType, out CharacterNs.ICharacterCustomProperty cProperty))
                cProperty.SelfValueRateFactor.UnregisterModifier(floatPropertyModifier);
            floatPropertyModifier = null;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class ModifyMoralityType : EffectData
    {
        [SerializeField]
        private MoralityType moralityType;

        public override void OnTick(CharacterEntity character)
        {
            character.CharacterInfo.SetMoralityType(moralityType);
        }

        public override void OnEnd(CharacterEntity character)
        {
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class AddCharacterBehaviour : EffectData, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Kept only so older serialized data that stored the behaviour as a Guid can still be
        /// read.
        /// </summary>
        [System.Obsolete("废弃"), HideInInspector, SerializeField] private System.Guid cur;

        [CharacterNs.CharacterBehaviourSelecter]
        public long BehaviourId;
        public CharacterBehaviour.MemoryLink[] memoryLink;

        public bool greatThanPorperty;

        CharacterBehaviour.MemoryLink[] appendMemoryLink;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // The Guid is converted only when no id was saved and the old field is set. An id that
            // is already present is never overwritten.
            if (BehaviourId == 0 && cur != System.Guid.Empty)
                BehaviourId = FrameworkNs.UtilitiesNs.Utilities.ConvertGuid2Int64(cur);
        }

        public override Sprite GetIcon()
        {
            return null;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override void OnEnd(CharacterEntity character)
        {
        }

        public override void OnTick(CharacterEntity character)
        {
            // Random.Range with float bounds can return 1, so Probability 1 never returns here.
            // With Probability 0.3, about 30% of ticks go on.
            if (Random.Range(0f, 1f) > Probability) return;

            if (Module<CharacterNs.CharacterModule>.Instance == null)
                return;

            if (Module<CharacterNs.CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourTemplate(BehaviourId, out var bh) == false)
                return;

            var memory = memoryLink;
            // Extra links, when present, are appended after the serialized memoryLink entries
            // before the behaviour is added.
            if (appendMemoryLink != null)
                CydaLin.ArraryToolKit.AddRange(ref memory, appendMemoryLink);

            // In this mode the behaviour is added only when the character is already running a
            // behaviour whose Priority is below the template's priority. With no current
            // behaviour, nothing is added.
            if (greatThanPorperty)
            {
                if (character.currentBehaviour != null && character.currentBehaviour.Priority < bh.priority)
                    character.AddBehaviourGroupById(BehaviourId, memory, -1, porperty);
            }
            else
            {
                character.AddBehaviourGroupById(BehaviourId, memory, -1, porperty);
            }
        }

        public float porperty = -1;
        public float Probability = 1f;
    }

    [System.Serializable]
    public class AddItemByDayStart : EffectData
    {
        [GameItemNs.ItemSelector]
        public long ItemId;

        public float Probability = 1f;

        private CharacterEntity character;

        public override void OnTick(CharacterEntity character)
        {
            // The day-start handler has no character argument, so it reads the character from this
            // field. A later tick with another character replaces it.
            this.character = character;

            Module<TimeNs.TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
            Module<TimeNs.TimeModule>.Instance.OnGameDayStart += OnGameDayStart;

            // The immediate grant on tick makes no probability roll. Only the day-start grant
            // does.
            var item = character.OwnerItem.Find(C => C.template.Id == ItemId);
            if (item != null)
            {
                item.DeattchAll();
                character.AddBagItem(item, false, Zennerix.GameItemSystem.CharacterBonePart.RightHand);
                return;
            }

            var newItem = Module<GameItemNs.GameItemModule>.Instance.CreateGameItem(ItemId, Vector3.zero);
            character.AddBagItem(newItem, false, Zennerix.GameItemSystem.CharacterBonePart.RightHand);
        }

        private void OnGameDayStart(int day)
        {
            try
            {
                // The handler unsubscribes itself once its character is gone or no longer valid,
                // so a stale effect stops reacting to later days.
                if (character == null || Module<CharacterNs.CharacterModule>.Instance.IsValidCharacter(character) == false)
                {
                    Module<TimeNs.TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
                    return;
                }

                if (Random.Range(0f, 1f) > Probability) return;

                var item = character.OwnerItem.Find(C => C.template.Id == ItemId);
                if (item != null)
                {
                    item.DeattchAll();
                    character.AddBagItem(item, false, Zennerix.GameItemSystem.CharacterBonePart.RightHand);
                }
                else
                {
                    var newItem = Module<GameItemNs.GameItemModule>.Instance.CreateGameItem(ItemId, Vector3.zero);
                    character.AddBagItem(newItem, false, Zennerix.GameItemSystem.CharacterBonePart.RightHand);
                }
            }
            catch (System.Exception e)
            {
                // Any exception is logged here instead of leaving the handler, so the code raising
                // OnGameDayStart never sees it.
                Debug.LogException(e);
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Only the subscription is removed. Items already given stay with the character.
            Module<TimeNs.TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class AppendSatisfactionEffectData : EffectData
    {
        public SatisfactionModifyerSelecter TargetSatisfaction;
        public SatisfactionModifyerSelecter AppendSatisfaction;

        CharacterEntity character;

        public override void OnTick(CharacterEntity character)
        {
            this.character = character;
            // The handler is removed before it is added, so repeated ticks leave exactly one
            // handler attached, which OnEnd removes.
            character.CharacterInfo.OnSatisfactionChanged -= Check;
            character.CharacterInfo.OnSatisfactionChanged += Check;
        }

        private void Check()
        {
            if (character == null) return;
            // A character that is no longer valid makes the handler detach itself and stop.
            if (!Module<CharacterNs.CharacterModule>.Instance.IsValidCharacter(character))
            {
                character.CharacterInfo.OnSatisfactionChanged -= Check;
                return;
            }

            if (character.CharacterInfo.satisfactionModifyer.ContainsKey(TargetSatisfaction.Id))
            {
                if (!character.CharacterInfo.satisfactionModifyer.ContainsKey(AppendSatisfaction.Id))
                {
                    // The handler is detached around the change, so if that change raises
                    // OnSatisfactionChanged, Check is not re-entered.
                    character.CharacterInfo.OnSatisfactionChanged -= Check;
                    // 没有触发满意度变化
                    character.SetSatisfactionMdify(AppendSatisfaction, 0);
                    character.CharacterInfo.OnSatisfactionChanged += Check;
                }
            }
            else
            {
                character.CharacterInfo.OnSatisfactionChanged -= Check;
                // Once the target modifier is gone, the appended one is removed as well.
                character.RemoveSatisfactionModifyer(AppendSatisfaction);
                character.CharacterInfo.OnSatisfactionChanged += Check;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            character.CharacterInfo.OnSatisfactionChanged -= Check;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class RepSatisfactionEffectData : EffectData
    {
        public SatisfactionModifyerSelecter TargetSatisfaction;
        public SatisfactionModifyerSelecter RepSatisfaction;

        CharacterEntity character;

        public override void OnTick(CharacterEntity character)
        {
            this.character = character;
            character.CharacterInfo.OnSatisfactionChanged -= Check;
            character.CharacterInfo.OnSatisfactionChanged += Check;
        }

        private void Check()
        {
            if (character == null) return;
            if (!Module<CharacterNs.CharacterModule>.Instance.IsValidCharacter(character))
            {
                character.CharacterInfo.OnSatisfactionChanged -= Check;
                return;
            }

            if (character.CharacterInfo.satisfactionModifyer.ContainsKey(TargetSatisfaction.Id))
            {
                // The handler is detached around the remove and set calls, so a change event they
                // raise does not re-enter Check.
                character.CharacterInfo.OnSatisfactionChanged -= Check;

                character.RemoveSatisfactionModifyer(TargetSatisfaction);
                // 没有触发满意度变化
                character.SetSatisfactionMdify(RepSatisfaction, 0);

                character.CharacterInfo.OnSatisfactionChanged += Check;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            character.CharacterInfo.OnSatisfactionChanged -= Check;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class KeepCharacterPropertyTypeEffectData : EffectData
    {
        public CharacterNs.CharacterCustomPropertyType CharacterCustomPropertyType;

        public override void OnTick(CharacterEntity character)
        {
            character.CharacterInfo.KeepPropertyTypes.Add((int)CharacterCustomPropertyType);
            // This call is made for its effect on the character, and its result is discarded.
            character.GetCharacterCustomProperty(CharacterCustomPropertyType);
        }

        public override void OnEnd(CharacterEntity character)
        {
            character.CharacterInfo.KeepPropertyTypes.Remove((int)CharacterCustomPropertyType);
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class BanCharacterPropertyTypeEffectData : EffectData
    {
        public CharacterNs.CharacterCustomPropertyType CharacterCustomPropertyType;

        public override void OnTick(CharacterEntity character)
        {
            character.CharacterInfo.BanPropertyTypes.Add((int)CharacterCustomPropertyType);
            character.CharacterInfo.RemoveCharacterCustomProperty(CharacterCustomPropertyType);
        }

        public override void OnEnd(CharacterEntity character)
        {
            character.CharacterInfo.BanPropertyTypes.Remove((int)CharacterCustomPropertyType);
        }

        public override string GetInfo()
        {
            return "";
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    /// <summary>
    /// Adds a buff on each tick that passes the checks. OnEnd is empty, so the buff's own lifetime
    /// decides when it goes.
    /// </summary>
    public class AddChracterBuff : EffectData
    {
        public BuffSelecter buff;
        public float Probability = 1;

        public override Sprite GetIcon()
        {
            return null;
        }

        public override string GetInfo()
        {
            return "";
        }

        public override void OnEnd(CharacterEntity character)
        {
        }

        public override void OnTick(CharacterEntity character)
        {
            // A selector whose buffID is 0 is skipped.
            if (buff.buffID == 0)
                return;

            // While a save is read the buff comes back from it (or has run out), so it is given only once.
            if (Singleton<GameLoadingManager>.Instance.IsProcessArchive)
                return;

            if (Random.Range(0f, 1f) > Probability)
                return;

            character.AddBuff(buff.buff);
        }
    }

    public class ModifyMoveSpeedEffect : EffectData
    {
        MathFloatPropertyModifier modifier;
        private bool isRegistered;

        public override Sprite GetIcon()
        {
            return null;
        }

        public override string GetInfo()
        {
            return "";
        }

        /// <summary>
        /// Creates the modifier once and then only refreshes its Value from value, so a changed
        /// value takes effect on the next tick or end.
        /// </summary>
        void InitModifier()
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add
            };
            modifier.Value = value;
        }

        public override void OnEnd(CharacterEntity character)
        {
            // The modifier is created here too, so OnEnd has an object to pass even when no tick
            // ran first.
            InitModifier();
            character.MoveSpeedFactor.UnregisterModifier(modifier);
            isRegistered = false;
        }

        public override void OnTick(CharacterEntity character)
        {
            InitModifier();
            var speed = character.MoveSpeedFactor.Value;
            // The modifier is registered on the first tick only, so repeated ticks don't stack
            // and OnEnd's single unregister removes it.
            if (!isRegistered)
            {
                isRegistered = true;
                character.MoveSpeedFactor.RegisterModifier(modifier);
            }
        }
    }

    public class ModifyAttractionEffect : EffectData
    {
        public float value;

        public override void OnTick(CharacterEntity character)
        {

        }

        public override void OnEnd(CharacterEntity character)
        {
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }
    /// <summary>
    /// Sets pauseUpdatingBehaviour on a float config property while the effect lasts. OnEnd clears
    /// it when the property can still be found.
    /// </summary>
    public class PauseCustomePropertyBehaviourEffect : EffectData
    {
        public CharacterNs.CharacterCustomPropertyType type;
        public override void OnTick(CharacterEntity character)
        {
            // Nothing changes when the character has no property of this type in the float config
            // form.
            if (character.TryGetCharacterCustomProperty(type, out CharacterNs.CommonCharacterConfigProperty_Float p))
            {
                p.pauseUpdatingBehaviour = true;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            if ((character.TryGetCharacterCustomProperty(type, out CharacterNs.CommonCharacterConfigProperty_Float p)))
            {
                p.pauseUpdatingBehaviour = false;
            }
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    /// <summary>
    /// Adds the integer part of value to the character's usage property for one facility service.
    /// That property is created if it is missing.
    /// </summary>
    public class ModifyServiceUsageEffect : EffectData
    {
        [FacilityServiceSelectorAttribute]
        public long servideID;

        MathIntPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            // A new modifier replaces the previous one on every tick, so OnEnd unregisters the one
            // from the latest tick. The fractional part of value is truncated, so 2.9 adds 2.
            if (modifier != null)
                character.GetOrCreateServiceUsageProperty(servideID).UnregisterModifier(modifier);
            modifier = new MathIntPropertyModifier()
            {
                Type = MathIntPropertyModifier.MathType.Add,
                Value = (int)value,
            };
            character.GetOrCreateServiceUsageProperty(servideID).RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {
            // The field keeps the modifier after this call, so a later OnTick unregisters it again
            // before it registers a new one.
            character.GetOrCreateServiceUsageProperty(servideID).UnregisterModifier(modifier);
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class CustomPropertySpeedEffect : EffectData
    {
        public CharacterNs.CharacterCustomPropertyType type;
        MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            // The modifier is built once with the value it sees at that point. Later changes to
            // value do not reach it.
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = this.value,
            };

            if (character.GetCharacterCustomProperty(type) is CharacterNs.CharacterCustomProperty_Float p)
                p.speedFactor.RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {

        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class ModifyManagementDifficultyEffect : EffectData
    {
        MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = this.value,
            };

            character.CharacterInfo.ManagementDifficulty.RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {

        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class ModifyMaxFriendCountEffect : EffectData
    {
        MathIntPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathIntPropertyModifier()
            {
                Type = MathIntPropertyModifier.MathType.Add,
                Value = (int)this.value,
            };

            character.CharacterInfo.maxFriendCount.RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {

        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class PayFactorEffect : EffectData
    {
        MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = this.value,
            };

            character.CharacterInfo.payFactor.RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {

        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class CultivationFeeFactorEffect : EffectData
    {
        MathFloatPropertyModifier modifier;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = this.value,
            };

            if (character.Job is CharacterNs.Staff staff)
                staff.cultivationFeeFactor.RegisterModifier(modifier);
        }

        public override void OnEnd(CharacterEntity character)
        {

        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    /// <summary>
    /// Base for effects that act on students during a teacher's lessons. While active, the effect
    /// sits in the teacher's giveLessonEffects collection, and subclasses define what happens to
    /// each student when a lesson starts and ends.
    /// </summary>
    public abstract class GiveLessonEffect : EffectData
    {
        public abstract void OnGiveLesson(CharacterEntity student);
        public abstract void OnEndLesson(CharacterEntity student);

        public override void OnTick(CharacterEntity character)
        {
            if (character.Job is CharacterNs.Teacher tea)
                tea.giveLessonEffects.Add(this);
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Takes this effect out of the teacher's collection, which stops the per-student calls
            // through that collection.
            if (character.Job is CharacterNs.Teacher tea)
                tea.giveLessonEffects.Remove(this);
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }


    [System.Serializable]
    public class GiveLessonBuffEffect : GiveLessonEffect
    {
        [TagBuffNs.BuffSelecter]
        public long buffID;

        protected override bool showValue => false;

        public override void OnGiveLesson(CharacterEntity student)
        {
            student.AddBuff(buffID);
        }

        public override void OnEndLesson(CharacterEntity student)
        {
            student.RemoveBuff(buffID);
        }
    }

    /// <summary>
    /// At lesson start, each student may get a balloon that shows an item. A student gets at most
    /// one balloon at a time, and it goes when the lesson ends, when the student's current
    /// behaviour finishes, or when the balloon is destroyed elsewhere.
    /// </summary>
    public class GiveLessonItemEffect : GiveLessonEffect
    {
        public float chance; // 爆率
        [GameItemNs.ItemSelector]
        public long itemID; // 触发物品

        protected override bool showValue => false;

        Dictionary<CharacterEntity, ContrabandHarvestTitle> balloonDict;

        public override void OnTick(CharacterEntity character)
        {
            base.OnTick(character);
            // Each tick replaces the dictionary with an empty one.
            balloonDict = new();
        }

        public override void OnGiveLesson(CharacterEntity student)
        {
            // A student who already has a balloon is skipped.
            if (balloonDict.ContainsKey(student)) return;

            // Random.value lies in [0, 1], so a chance of 0.25 shows a balloon for about a quarter
            // of the students who get this far.
            if (Random.value > chance) return;

            if (!Module<GameItemNs.GameItemModule>.Instance.TryGetGameItemById(itemID, out var template)) return;

            var balloon = Zennerix.ObjectTable.GetUIDataInstanceComponment<ContrabandHarvestTitle>(null, UINs.UILayer.SceneUI);
            balloonDict[student] = balloon;
            balloon.SetData(student, template);
            

            // The dictionary entry is removed when the balloon is destroyed from anywhere, which
            // keeps the map in step with live balloons.
            balloon.onDestroy += () =>
            {
                balloonDict.Remove(student);
            };
            student.currentBehaviour.OnBehaviourFinish += () =>
            {
                RemoveBalloon(student);
            };
        }

        public override void OnEndLesson(CharacterEntity student)
        {
            RemoveBalloon(student);
        }

        void RemoveBalloon (CharacterEntity student)
        {
            // The Unity object test fails for a destroyed balloon, so only a live one is destroyed
            // here.
            if (balloonDict.TryGetValue(student, out var balloon) && balloon)
            {
                Helpers.DestroySelf(balloon.gameObject);
                balloonDict.Remove(student);
            }
        }
    }

    [System.Serializable]
    public class GlobalModifierEffect : EffectData
    {
        public GlobalModifierType type;

        MathFloatPropertyModifier modifier;
        private bool isRegistered;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = value,
            };

            // The flag makes only the first tick register. OnEnd clears it, so the effect can be
            // registered again later.
            if (!isRegistered)
            {
                isRegistered = true;
                GetProperty()?.RegisterModifier(modifier);
            }
        }
        
        public override void OnEnd(CharacterEntity character)
        {
            GetProperty()?.UnregisterModifier(modifier);
            isRegistered = false;
        }

        private Property<float> GetProperty()
        {
            if (type == GlobalModifierType.BuildingTime)
                return Module<WorldNs.MapModule>.Instance.BuildingSubModule.buildingTimeFactorProperty;

            return null;
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }

    [System.Serializable]
    public class FurnitureDiscountEffect : EffectData
    {
        public WorldNs.PlaceableBase.UIPanelType type;

        MathFloatPropertyModifier modifier;
        private bool isRegistered;

        public override void OnTick(CharacterEntity character)
        {
            modifier ??= new MathFloatPropertyModifier()
            {
                Type = MathFloatPropertyModifier.MathType.Add,
                Value = value,
            };

            if (!isRegistered)
            {
                isRegistered = true;
                // A panel type with no entry in priceFactorDict yields null, so nothing is
                // registered.
                Module<WorldNs.MapModule>.Instance.MapFurnitureSubModule.priceFactorDict.GetValueOrDefault(type)?.RegisterModifier(modifier);
            }
        }



        public override void OnEnd(CharacterEntity character)
        {
            Module<WorldNs.MapModule>.Instance.MapFurnitureSubModule.priceFactorDict.GetValueOrDefault(type)?.UnregisterModifier(modifier);
            isRegistered = false;
        }

        public override string GetInfo()
        {
            return null;
        }

        public override Sprite GetIcon()
        {
            return null;
        }
    }
}
