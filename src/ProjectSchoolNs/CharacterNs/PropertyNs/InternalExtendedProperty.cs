/*
 * Config asset holding the internal extended property definitions plus tuning data for height,
 * weight and muscle tags: curves that map height to a model value and age to height, tag ids, a
 * height threshold, a normal weight range and a strength threshold. Each definition exposes its
 * fields through IExtendedPropertyDefinition.
 */
using System;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.TagBuffNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
    [CreateAssetMenu(fileName = "InternalExtendedPropertyConfig", menuName = "DataTable/Character/InternalExtendedPropertyConfig")]
    public class InternalExtendedPropertyConfig : ScriptableObject, IConfig
    {
        public InternalExtendedPropertyDefinition[] definitions;

        [Tooltip("cm to [0,1]")]
        public AnimationCurve heightModelMap;

        [Tooltip("cm")]
        public AnimationCurve heightAgeCurve;

        [TagSelecter]
        public long shortTag;

        [TagSelecter]
        public long tallTag;
        
        [Tooltip("cm. 身高与年龄标准值差距超过theashold时添加tag")]
        public float tagThreshold = 10f;

        [Tooltip("超出范围获得tag")]
        public Vector2 normalWeightRange;

        [TagSelecter]
        public long thinTag;

        [TagSelecter]
        public long fatTag;

        [TagSelecter]
        public long strongTag;

        public float relationshipFator = 0.05f;
        public Vector2Int muscleModelRange = new Vector2Int(0, 10);

        [Tooltip(">=给tag")]
        public float strongThreashold = 0.8f;
    }

    [Serializable]
    [I18nText]
    public class InternalExtendedPropertyDefinition : IExtendedPropertyDefinition
    {
        public InternalExtendedPropertyType type;

        public I18nText nameI18n;

        public Sprite icon;

        /// <summary>
        /// Clamp range for stored values: x is the minimum and y the maximum.
        /// </summary>
        public Vector2 range;

        public bool isInt;

        /// <summary>
        /// The enum value cast to int becomes the property id, the same key that ExtendedProperty's
        /// enum indexer looks up.
        /// </summary>
        long IExtendedPropertyDefinition.Id => (int)type;

        string IExtendedPropertyDefinition.Name => nameI18n.GetText();

        Sprite IExtendedPropertyDefinition.Icon => icon;

        Vector2 IExtendedPropertyDefinition.Range => range;

        bool IExtendedPropertyDefinition.IsInt => isInt;
    }
}
