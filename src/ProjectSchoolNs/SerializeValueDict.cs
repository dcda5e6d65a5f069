/*
 * Name-to-value store whose entries Unity can serialize, even though Unity does not serialize a
 * Dictionary itself. At runtime all reads and writes go through dict, keyed by entry name. Before
 * serialization each entry is copied into the serialized container for its SerializeValueType, and
 * after deserialization dict is rebuilt from every container using each entry's Name field. Two
 * lazily built lookups find containers: one by element CLR type for the setters, and one by
 * SerializeValueType for serialization. The getters and setters share one rule: an entry is reused
 * only when both its shape and type match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public class SerializeValueDict : ISerializationCallbackReceiver
    {
        private Dictionary<Type, SerializeValueContainer> _valueContainerDict = null;

        /// <summary>
        /// Maps each supported element type to its container field, and is built on first use.
        /// </summary>
        private Dictionary<Type, SerializeValueContainer> valueContainerDict
        {
            get
            {
                if (_valueContainerDict == null)
                {
                    _valueContainerDict = new Dictionary<Type, SerializeValueContainer>();
                    _valueContainerDict[typeof(string)] = stringSVC;
                    _valueContainerDict[typeof(bool)] = boolSVC;
                    _valueContainerDict[typeof(int)] = intSVC;
                    _valueContainerDict[typeof(uint)] = uintSVC;
                    _valueContainerDict[typeof(long)] = longSVC;
                    _valueContainerDict[typeof(ulong)] = ulongSVC;
                    _valueContainerDict[typeof(float)] = floatSVC;
                    _valueContainerDict[typeof(Vector2)] = vector2SVC;
                    _valueContainerDict[typeof(Vector2Int)] = vector2IntSVC;
                    _valueContainerDict[typeof(Vector3)] = vector3SVC;
                    _valueContainerDict[typeof(Vector3Int)] = vector3IntSVC;
                    _valueContainerDict[typeof(Vector4)] = vector4SVC;
                 
                    _valueContainerDict[typeof(Rect)] = rectSVC;
                    _valueContainerDict[typeof(RectInt)] = rectIntSVC;
                    _valueContainerDict[typeof(Bounds)] = boundsSVC;
                    _valueContainerDict[typeof(BoundsInt)] = boundsIntSVC;

                }

                return _valueContainerDict;
            }
        }

        private Dictionary<SerializeValueType, SerializeValueContainer> _valueTypeContainerDict = null;
        /// <summary>
        /// Reverse lookup keyed by each container's ValueType, derived from valueContainerDict and
        /// used to route entries in OnBeforeSerialize.
        /// </summary>
        private Dictionary<SerializeValueType, SerializeValueContainer> valueTypeContainerDict
        {
            get
            {
                if (_valueTypeContainerDict == null)
                {
                    _valueTypeContainerDict = new Dictionary<SerializeValueType, SerializeValueContainer>();

                    foreach (var (_,svc) in valueContainerDict)
                    {
                        _valueTypeContainerDict[svc.ValueType] = svc;
                    }
                }

                return _valueTypeContainerDict;
            }
        }

        /// <summary>
        /// 不可序列化的类型
        /// </summary>
        private readonly HashSet<Type> nonserializedTypes = new()
        {
            typeof(DispatchNs.DispatchTask),
            typeof(I_Effect),
            typeof(Dictionary<GameItemNs.GameItem,int>),
            typeof(CutSceneV2),
            typeof(EventCircle.EventCircleInstanceV2),
        };

        /// <summary>
        /// Element type used to pick a container: int[] and List&lt;int&gt; both map to int, and
        /// any other type maps to itself.
        /// </summary>
        private static Type GetValueType(Type type)
        {
            if(type.IsArray)
            {
                return type.GetElementType();
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }

            return type;
        }
        
        /// <summary>
        /// Serialized containers, one per supported element type, which dict is spread into before
        /// serialization.
        /// </summary>
        [SerializeField]
        private StringSVC stringSVC = new();
        [SerializeField]
        private BoolSVC boolSVC = new();
        [SerializeField]
        private IntSVC intSVC = new();
        [SerializeField]
        private UintSVC uintSVC = new();
        [SerializeField]
        private LongSVC longSVC = new();
        [SerializeField]
        private UlongSVC ulongSVC = new();
        [SerializeField]
        private FloatSVC floatSVC = new();
        [SerializeField]
        private Vector2SVC vector2SVC = new();
        [SerializeField]
        private Vector2IntSVC vector2IntSVC = new();
        [SerializeField]
        private Vector3SVC vector3SVC = new();
        [SerializeField]
        private Vector3IntSVC vector3IntSVC = new();
        [SerializeField]
        private Vector4SVC vector4SVC = new();
        [SerializeField]
        private RectSVC rectSVC = new();
        [SerializeField]
        private RectIntSVC rectIntSVC = new();
        [SerializeField]
        private BoundsSVC boundsSVC = new();
        [SerializeField]
        private BoundsIntSVC boundsIntSVC = new();

        /// <summary>
        /// Runtime view keyed by name. It is not serialized itself and is rebuilt from the
        /// containers in OnAfterDeserialize.
        /// </summary>
        Dictionary<string, SerializeValue> dict = new();

        public Dictionary<string, SerializeValue> Dict => dict;

        /// <summary>
        /// Clears the entries and every container, so a following serialization writes nothing.
        /// </summary>
        public void Clear()
        {
            dict.Clear();
            foreach (var (_, container) in valueContainerDict)
            {
                container.Clear();
            }
        }

        /// <summary>
        /// Returns defaultValue for a null or empty name, a missing name, an array or list entry,
        /// or a single entry of another type. For example, after SetValue("a", 5),
        /// GetValue&lt;long&gt;("a", 0) gives 0 because the entry is an int Value.
        /// </summary>
        public TValue GetValue<TValue>(string name, TValue defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return defaultValue;
            }
            if(!dict.TryGetValue(name, out var sValue))
            {
                return defaultValue;
            }
            if(sValue.ValueCollectionType != ValueCollectionType.Single || sValue is not SerializeValueContainer<TValue>.Value v)
            {
                return defaultValue;
            }
            return v.Value;
        }
        
        /// <summary>
        /// Array counterpart of GetValue: only an ArrayValue of exactly TValue is returned, and it
        /// is the stored array field itself.
        /// </summary>
        public TValue[] GetArrayValue<TValue>(string name, TValue[] defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return defaultValue;
            }

            if (!dict.TryGetValue(name, out var sValue))
            {
                return defaultValue;
            }
            if (sValue.ValueCollectionType != ValueCollectionType.Array || sValue is not SerializeValueContainer<TValue>.ArrayValue av)
            {
                return defaultValue;
            }

            return av.Value;
        }
        
        /// <summary>
        /// List counterpart, which hands out the stored list, so changes to it alter the entry.
        /// </summary>
        public List<TValue> GetListValue<TValue>(string name, List<TValue> defaultValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return defaultValue;
            }

            if (!dict.TryGetValue(name, out var sValue))
            {
                return defaultValue;
            }

            if (sValue.ValueCollectionType != ValueCollectionType.List || sValue is not SerializeValueContainer<TValue>.ListValue lv)
            {
                return defaultValue;
            }

            return lv.Value;
        }
        
        /// <summary>
        /// Writes a single value. If TValue has no container, the call does nothing and leaves any
        /// existing entry under the name as it was.
        /// </summary>
        public void SetValue<TValue>(string name, TValue setValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!dict.TryGetValue(name, out var serializeValue))
            {
                if (!valueContainerDict.TryGetValue(typeof(TValue), out var container))
                {
                    return;
                }

                if (container is SerializeValueContainer<TValue> vc)
                {
                    var sValue = vc.CreateValue();
                    sValue.Name = name;
                    dict[name] = sValue;
                    sValue.Value = setValue;
                }
                return;
            }

            // An entry of the same shape and type is overwritten in place, so the same entry
            // object stays in dict.
            if (serializeValue is SerializeValueContainer<TValue>.Value sValue1)
            {
                sValue1.Value = setValue;
                return;
            }
            
            // Otherwise the name held another type, an array or a list, and a fresh Value replaces
            // it in dict.
            if (!valueContainerDict.TryGetValue(typeof(TValue), out var container1))
            {
                return;
            }

            if (container1 is SerializeValueContainer<TValue> vc1)
            {
                var sValue = vc1.CreateValue();
                sValue.Name = name;
                dict[name] = sValue;
                sValue.Value = setValue;
            }
        }

        /// <summary>
        /// Follows the same three paths as SetValue but creates or reuses an ArrayValue, and a null
        /// array is stored as given.
        /// </summary>
        public void SetArrayValue<TValue>(string name, TValue[] setValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!dict.TryGetValue(name, out var serializeValue))
            {
                if (!valueContainerDict.TryGetValue(typeof(TValue), out var container))
                {
                    return;
                }

                if (container is SerializeValueContainer<TValue> vc)
                {
                    var sValue = vc.CreateArrayValue();
                    sValue.Name = name;
                    dict[name] = sValue;
                    sValue.Value = setValue;
                }
                return;
            }

            if (serializeValue is SerializeValueContainer<TValue>.ArrayValue sValue1)
            {
                sValue1.Value = setValue;
                return;
            }
            
            if (!valueContainerDict.TryGetValue(typeof(TValue), out var container1))
            {
                return;
            }

            if (container1 is SerializeValueContainer<TValue> vc1)
            {
                var sValue = vc1.CreateArrayValue();
                sValue.Name = name;
                dict[name] = sValue;
                sValue.Value = setValue;
            }
        }
        
        /// <summary>
        /// Follows the same three paths for List&lt;TValue&gt; entries.
        /// </summary>
        public void SetListValue<TValue>(string name, List<TValue> setValue)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (!dict.TryGetValue(name, out var serializeValue))
            {
                if (!valueContainerDict.TryGetValue(typeof(TValue), out var container))
                {
                    return;
                }

                if (container is SerializeValueContainer<TValue> vc)
                {
                    var sValue = vc.CreateListValue();
                    sValue.Name = name;
                    dict[name] = sValue;
                    sValue.Value = setValue;
                }
                return;
            }

            if (serializeValue is SerializeValueContainer<TValue>.ListValue sValue1)
            {
                sValue1.Value = setValue;
                return;
            }
            
            if (!valueContainerDict.TryGetValue(typeof(TValue), out var container1))
            {
                return;
            }

            if (container1 is SerializeValueContainer<TValue> vc1)
            {
                var sValue = vc1.CreateListValue();
                sValue.Name = name;
                dict[name] = sValue;
                sValue.Value = setValue;
            }
        }

        /// <summary>
        /// Untyped setter driven by the runtime type of setValue, so a null value returns early and
        /// leaves the entry unchanged.
        /// </summary>
        public void SetObjectValue(string name, System.Object setValue)
        {
            if (setValue == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var type = setValue.GetType();
            // For example, a List<int> gives baseType int, so intSVC's CreateObjectValue returns a
            // ListValue for it.
            var baseType = GetValueType(type);
            if (!dict.TryGetValue(name, out var serializeValue))
            {
                // Listed types are refused before any container lookup when the name is new.
                if (nonserializedTypes.Contains(baseType))
                {
                    return;
                }
                if (!valueContainerDict.TryGetValue(baseType, out var container))
                {
                    return;
                }

                var sValue = container.CreateObjectValue(type);
                sValue.SetValue(setValue);
                sValue.Name = name;
                dict[name] = sValue;
                return;
            }

            // An exact type match reuses the entry, while a different shape or element type falls
            // through to a replacement entry.
            if (serializeValue.ObjectType == type)
            {
                serializeValue.SetValue(setValue);
                return;
            }
            
            if (!valueContainerDict.TryGetValue(baseType, out var newContainer))
            {
                return;
            }
            var newSValue = newContainer.CreateObjectValue(type);
            newSValue.SetValue(setValue);
            newSValue.Name = name;
            dict[name] = newSValue;
            
        }
        
        /// <summary>
        /// Containers are emptied first so entries from an earlier pass are not added twice. Each
        /// entry then goes to the container for its ValueType, and an entry with no such container
        /// is left out of the saved data.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            foreach (var (_, svc) in valueTypeContainerDict)
            {
                svc.Clear();
            }
            foreach (var (_,sv) in dict)
            {
                if (valueTypeContainerDict.TryGetValue(sv.ValueType, out var svc))
                {
                    svc.SetSerializeValue(sv);
                }
            }
        }

        /// <summary>
        /// dict is refilled from every container. Entries with no Name are skipped, and if two
        /// share a name, the one enumerated later wins.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            dict.Clear();
            foreach (var (_, svc) in valueContainerDict)
            {
                foreach (var sv in svc.GetAllSerializeValue())
                {
                    if (!string.IsNullOrEmpty(sv.Name))
                    {
                        dict[sv.Name] = sv;
                    }
                }
            }
        }
        
    }

}
