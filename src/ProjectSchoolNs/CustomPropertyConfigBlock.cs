/*
 * Serializable settings for one config-driven float property: name key, rate, value range,
 * satisfaction threshold and modifier, behaviour id, priority curve and speeds, display data and
 * the service to seek. CharacterPropertyModule indexes blocks by Name, and ValueRate seeds each
 * property's self rate factor at setup.
 */
using System;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    [Serializable]
    public class CustomPropertyConfigBlock : ICustomPropertyConfigBlock
    {
        public string                           Name;
        public float                            valueRate;
        public Vector2                          propertyRange;
        public float                            InfectIntensity;
        public SatisfactionModifyerSelecterV2  Satisfaction;
        public float                            baseSatisfactionThreshold;
        [CharacterBehaviourSelecter]
        public long                             BehaviourId;

        [Tooltip("2个作用: 小于0的话移除行为; 如果不是当前行为, 根据曲线逐渐改变优先级")]
        public AnimationCurve priorityByPropertyValue;
        public float          overridePriority;   //大于0代表强制行为优先级
        public float          priorityLerpSpeed; //行为优先级变化线性缓慢速度
        public bool hideInInspector;
        public Sprite         icon;
        public I18nText       description;
        public bool            invertValue;
        /// <summary>
        /// Sort key the module uses to assign deltaPriority; lower order means a smaller penalty.
        /// </summary>
        public int            order;
        
        /// <summary>
        /// Not serialized; filled in by CharacterPropertyModule at load from this block's sort
        /// position.
        /// </summary>
        [NonSerialized]
        public float           deltaPriority;

        /// <summary>
        /// Five rate factors ordered from the highest value band to the lowest; ignored unless it
        /// has more than four entries.
        /// </summary>
        public float[] facorByValue;

        public string ConfigName => Name;
        public float  ValueRate  => valueRate;

        public FacilityService service;
    }
}
