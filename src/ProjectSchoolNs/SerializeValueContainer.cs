/*
 * Per-element-type storage that Unity can serialize: each container keeps separate lists of
 * single, array and list entries for one TValue. The non-generic base lets SerializeValueDict
 * treat every container alike when enumerating, refilling or clearing it, or when creating an
 * entry of the right shape from a runtime type. The nested entry classes carry the owning
 * container's SerializeValueType, copied in when the factory methods create them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    public abstract class SerializeValueContainer
    {
        public abstract SerializeValueType ValueType { get; }
        public abstract IEnumerable<SerializeValue> GetAllSerializeValue();
        public abstract void SetSerializeValue(SerializeValue serializeValue);
        public abstract void Clear();
        public abstract SerializeValue CreateObjectValue(Type type);
    }
    
    [Serializable]
    public abstract class SerializeValueContainer<TValue> : SerializeValueContainer
    {
        [Serializable]
        public class Value: SerializeValue<TValue>
        {
            /// <summary>
            /// Filled from the owning container's ValueType by the Create methods below.
            /// </summary>
            public SerializeValueType SerializeValueType { get; set; }
            public override SerializeValueType ValueType => SerializeValueType;
            public override ValueCollectionType ValueCollectionType => ValueCollectionType.Single;
        }
        
        [Serializable]
        public class ArrayValue: SerializeArrayValue<TValue>
        {
            public SerializeValueType SerializeValueType { get; set; }
            public override SerializeValueType ValueType => SerializeValueType;
            public override ValueCollectionType ValueCollectionType => ValueCollectionType.Array;
        }
        
        [Serializable]
        public class ListValue: SerializeListValue<TValue>
        {
            public SerializeValueType SerializeValueType { get; set; }
            public override SerializeValueType ValueType => SerializeValueType;
            public override ValueCollectionType ValueCollectionType => ValueCollectionType.List;
        }
        
        
        /// <summary>
        /// Unity-serialized backing lists. Any of them may be null until SetSerializeValue first
        /// adds to it.
        /// </summary>
        [SerializeField] 
        public List<Value> Values;
        [SerializeField] 
        public List<ArrayValue> ArrayValues;
        [SerializeField]
        public List<ListValue> ListValues;

        /// <summary>
        /// Lazy iterator that yields singles, then arrays, then lists, skipping any list that is
        /// null.
        /// </summary>
        public override IEnumerable<SerializeValue> GetAllSerializeValue()
        {
            if (Values != null)
            {
                foreach (var v in Values)
                {
                    yield return v;
                }
            }
            
            if (ArrayValues != null)
            {
                foreach (var v in ArrayValues)
                {
                    yield return v;
                }
            }
            
            if (ListValues != null)
            {
                foreach (var v in ListValues)
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// Files an entry into the list that matches its class, creating that list on first use. An
        /// entry built for another TValue matches no case and is dropped silently.
        /// </summary>
        public override void SetSerializeValue(SerializeValue serializeValue)
        {
            switch (serializeValue)
            {
                case ArrayValue av:
                    ArrayValues ??= new List<ArrayValue>();
                    ArrayValues.Add(av);
                    break;
                case ListValue lv:
                    ListValues ??= new List<ListValue>();
                    ListValues.Add(lv);
                    break;
                case Value v:
                    Values ??= new List<Value>();
                    Values.Add(v);
                    break;
            }
        }

        /// <summary>
        /// Empties the lists but keeps the list objects, and a null list stays null.
        /// </summary>
        public override void Clear()
        {
            ArrayValues?.Clear();
            ListValues?.Clear();
            Values?.Clear();
        }

        public Value CreateValue()
        {
            return new Value
            {
                SerializeValueType = ValueType,
            };
        }

        public ArrayValue CreateArrayValue()
        {
            return new ArrayValue
            {
                SerializeValueType = ValueType,
            };
        }
        
        public ListValue CreateListValue()
        {
            return new ListValue
            {
                SerializeValueType = ValueType,
            };
        }

        /// <summary>
        /// Chooses the shape from the runtime type: int[] gives an ArrayValue, List&lt;int&gt; a
        /// ListValue, and int or any other type a Value. Only List&lt;&gt; itself counts as a list,
        /// so other generic collections fall through to a single Value.
        /// </summary>
        public override SerializeValue CreateObjectValue(Type type)
        {

            if(type.IsArray)
            {
                return new ArrayValue
                {
                    SerializeValueType = ValueType,
                };
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return new ListValue
                {
                    SerializeValueType = ValueType,
                };
            }
            return new Value
            {
                SerializeValueType = ValueType,
            };
        }
    }
}
