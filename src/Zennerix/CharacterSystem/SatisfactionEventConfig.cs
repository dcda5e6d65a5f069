/*
 * A data asset for satisfaction events. It holds fields for the satisfaction modifiers it refers
 * to, a student-only flag, and a trigger condition compared against a value or a count. It also
 * holds an event group or event circle with its actor name and description override, a cooldown,
 * and memory links to set. An obsolete selector struct is kept that converts an older Guid
 * selection into a long Id on load.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace Zennerix.CharacterSystem
{
    [CreateAssetMenu(menuName = "DataTable/Character/SatisfactionEventConfig")]
    public class SatisfactionEventConfig : SerializedScriptableObject
    {
        [UniqueId]
        public long Id;

        public SatisfactionModifyerSelecterV2[] Types;

        public bool studentOnly = true;

        public TriggerConditionType triggerConditionType;

        public Comparision comparision;

        public float targetValue;

        public int targetCount;

        public EventGroup triggerEvent;
        [FacilityServiceSelector]
        public long relatedService;
        public EventCircle.EventCircleInstanceV2 triggerEventCircle;

        public string EventCircleActorName = "抗议者";
        public float coolDown;

        public I18nText EventCircleDescriptiOnoverWride;

        public CharacterBehaviour.MemoryLink[] SetPorperty;

        /// <summary>
        /// The two members mirror the targetValue and targetCount fields.
        /// </summary>
        public enum TriggerConditionType
        {
            targetValue,
            targetCount,
        }
    }

    [Obsolete("use SatisfactionModifyerSelecterV2")]
    public struct SatisfactionModifyerSelecter : ISerializationCallbackReceiver
    {
        public SatisfactionModifyerConfig satisfactionModifyer
        {
            get
            {
                // Yields null while no CharacterModule instance exists instead of dereferencing
                // it.
                if (Module<CharacterModule>.Instance == null)
                    return null;
                return Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfactionModifyerConfig(Id);
            }
        }

        public Guid currentSelect;
        public long Id;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {

        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // One-way migration: a non-empty Guid with Id still 0 is converted and then cleared,
            // so it runs once and a non-zero Id is never overwritten.
            if (currentSelect != Guid.Empty && Id == 0)
            {
                Id = Utilities.ConvertGuid2Int64(currentSelect);
                currentSelect = Guid.Empty;
            }
        }
    }
}
