/*
 * Named, untyped wrappers for one stored value, an array of values or a list of values. The
 * abstract base exposes the value as object along with its CLR type, its SerializeValueType
 * category and its collection shape, so callers can read and write entries without knowing TValue.
 * The three generic subclasses hold the actual field and fix ObjectType and the shape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public abstract class SerializeValue
    {
        /// <summary>
        /// Key under which the entry is stored; SerializeValueDict rebuilds its lookup from this
        /// field after deserialization.
        /// </summary>
        public string Name;
        public abstract Type ObjectType { get; }
        public abstract SerializeValueType ValueType { get; }
        public abstract ValueCollectionType ValueCollectionType { get; }
        public abstract System.Object GetValue();
        public abstract void SetValue(System.Object setValue);
    }
    
    [Serializable]
    public abstract class SerializeValue<TValue>: SerializeValue
    {
        public TValue Value;

        public override Type ObjectType => typeof(TValue);

        public override System.Object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Any object that is not a TValue, null included, is ignored and the old Value is kept.
        /// </summary>
        public override void SetValue(System.Object setValue)
        {
            if(setValue is TValue value)
            {
                Value = value;
            }
        }
    }
    
    [Serializable]
    public abstract class SerializeArrayValue<TValue>: SerializeValue
    {
        public TValue[] Value;

        public override Type ObjectType => typeof(TValue[]);

        public override ValueCollectionType ValueCollectionType => ValueCollectionType.Array;

        public override System.Object GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Same rule: only a TValue[] replaces Value.
        /// </summary>
        public override void SetValue(System.Object setValue)
        {
            if(setValue is TValue[] value)
            {
                Value = value;
            }
        }
    }
    
    [Serializable]
    public abstract class SerializeListValue<TValue>: SerializeValue
    {
        public List<TValue> Value;

        public override Type ObjectType => typeof(List<TValue>);
        
        public override ValueCollectionType ValueCollectionType => ValueCollectionType.List;

        public override System.Object GetValue()
        {
            return Value;
        }

        public override void SetValue(System.Object setValue)
        {
            if(setValue is List<TValue> value)
            {
                Value = value;
            }
        }
    }
}
