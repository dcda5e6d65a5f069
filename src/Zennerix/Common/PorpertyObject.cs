/*
 * Stores values of mixed types under string keys and turns them into entries for a
 * SerializeValueDict and back again. Each PorpertyObject holds one value plus a tag for its
 * element type and its shape: single, array, List or HashSet. DynamicPorperty is a dictionary of
 * these objects, keyed by name. On write, engine and game objects become lists of ID strings,
 * while plain values are passed through unchanged. On read, those lists are resolved back into
 * live objects through the game modules. DynamicPorpertyAgent wraps one key of a DynamicPorperty
 * as a typed read/write property with a fallback value.
 */
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.MissionSystem;
using CharacterBehaviour;
using EventCircle;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.EventCircleNs;
namespace Zennerix.Common {
    /// <summary>
    /// Holds one dynamic value together with the tags that WriteToSVD uses to decide how to save
    /// it.
    /// </summary>
    public class PorpertyObject {
        /// <summary>
        /// Element type of the stored value. unDefine is the zero value, so it is also the default
        /// for a new object and the result for any type missing from PorpertyTypeLink.
        /// </summary>
        public enum PorpertyType {
            unDefine,
            Bool,
            Int,
            Float,
            Vector2,
            Vector2Int,
            Vector3,
            Vector3Int,
            Vector4,
            Character,
            CharacterEntity,
            Furniture,
            InteractiveSlot,
            Facility,
            Organization,
            Course,
            Lesson,
            Mission,
            CharacterBehaviour,
            EventCircle,
            GameObject,
            DalogueConfig,
            Bounds,
            Long,
            String,
            GameItem
        }
        /// <summary>
        /// Shape of the stored value. single is the zero value and stays in place until SetValue
        /// sees an array, List or HashSet.
        /// </summary>
        public enum ValueType {
            single,
            array,
            list,
            hashSet
        }
        /// <summary>
        /// Built lazily on the first read of PorpertyTypeLink and reused afterwards.
        /// </summary>
        private static Dictionary<Type, PorpertyType> _porpertyTypeLink;
        /// <summary>
        /// Maps exact runtime types to their tag. Lookups match the Type itself, so a derived class
        /// that is not listed gets no tag. Class, Organization and CommonOrganization are listed on
        /// their own beside OrganizationBase, so all four map to the Organization tag.
        /// </summary>
        public static Dictionary<Type, PorpertyType> PorpertyTypeLink {
            get {
                if (_porpertyTypeLink is null) {
                    _porpertyTypeLink = new Dictionary<Type, PorpertyType>();
                    _porpertyTypeLink.Add(typeof(bool), PorpertyType.Bool);
                    _porpertyTypeLink.Add(typeof(int), PorpertyType.Int);
                    _porpertyTypeLink.Add(typeof(float), PorpertyType.Float);
                    _porpertyTypeLink.Add(typeof(long), PorpertyType.Long);
                    _porpertyTypeLink.Add(typeof(Vector2), PorpertyType.Vector2);
                    _porpertyTypeLink.Add(typeof(Vector2Int), PorpertyType.Vector2Int);
                    _porpertyTypeLink.Add(typeof(Vector3), PorpertyType.Vector3);
                    _porpertyTypeLink.Add(typeof(Vector3Int), PorpertyType.Vector3Int);
                    _porpertyTypeLink.Add(typeof(Vector4), PorpertyType.Vector4);
                    _porpertyTypeLink.Add(typeof(Character), PorpertyType.Character);
                    _porpertyTypeLink.Add(typeof(CharacterEntity), PorpertyType.CharacterEntity);
                    _porpertyTypeLink.Add(typeof(InteractiveSlot), PorpertyType.InteractiveSlot);
                    _porpertyTypeLink.Add(typeof(FurnitureInstance), PorpertyType.Furniture);
                    _porpertyTypeLink.Add(typeof(MapFacility), PorpertyType.Facility);
                    _porpertyTypeLink.Add(typeof(OrganizationBase), PorpertyType.Organization);
                    _porpertyTypeLink.Add(typeof(Class), PorpertyType.Organization);
                    _porpertyTypeLink.Add(typeof(Organization), PorpertyType.Organization);
                    _porpertyTypeLink.Add(typeof(CommonOrganization), PorpertyType.Organization);
                    _porpertyTypeLink.Add(typeof(Course), PorpertyType.Course);
                    _porpertyTypeLink.Add(typeof(Lesson), PorpertyType.Lesson);
                    _porpertyTypeLink.Add(typeof(GameItem), PorpertyType.GameItem);

                    _porpertyTypeLink.Add(typeof(MissionGrph), PorpertyType.Mission);
                    _porpertyTypeLink.Add(typeof(CharacterBehaviourGroupV2), PorpertyType.CharacterBehaviour);
                    _porpertyTypeLink.Add(typeof(EventCircleInstanceV2), PorpertyType.EventCircle);
                    _porpertyTypeLink.Add(typeof(GameObject), PorpertyType.GameObject);
                    _porpertyTypeLink.Add(typeof(DialogueConfig), PorpertyType.DalogueConfig);
                    _porpertyTypeLink.Add(typeof(Bounds), PorpertyType.Bounds);
                    _porpertyTypeLink.Add(typeof(string), PorpertyType.String);
                }
                return _porpertyTypeLink;
            }
        }
        #region obj
        /// <summary>
        /// Set to the key by DynamicPorperty.SetPorperty. WriteToSVD skips any entry whose
        /// debugName is null or empty.
        /// </summary>
        public string debugName;
        public PorpertyType type;
        public ValueType valueType;
        /// <summary>
        /// Either a single element or an array, List&lt;T&gt; or HashSet&lt;T&gt; of elements,
        /// matching valueType.
        /// </summary>
        public object value;
        #endregion
        /// <summary>
        /// Builds an empty container of the requested shape. For single, the object is allocated
        /// without running a constructor, so a value type comes back zeroed; for example, int gives
        /// 0 and Vector3 gives (0,0,0). An unknown shape returns default(T), which is null for
        /// reference types.
        /// </summary>
        public static object CreateByType<T>(ValueType type) {
            switch (type) {
                case ValueType.single:
                return FormatterServices.GetUninitializedObject(typeof(T));
                case ValueType.array:
                return new T[0];
                case ValueType.list:
                return new List<T>();
                case ValueType.hashSet:
                return new HashSet<T>();
                default:
                return default(T);
            }
        }
        /// <summary>
        /// Fills value with an empty default only for the primitive, vector, Bounds and string
        /// tags. Reference-type tags fall into the default case and leave value as it is.
        /// </summary>
        private void Create() {
            switch (type) {
                case PorpertyType.Bool:
                value = CreateByType<bool>(valueType);
                break;
                case PorpertyType.Int:
                value = CreateByType<int>(valueType);
                break;
                case PorpertyType.Float:
                value = CreateByType<float>(valueType);
                break;
                case PorpertyType.Long:
                value = CreateByType<long>(valueType);
                break;
                case PorpertyType.Vector2:
                value = CreateByType<UnityEngine.Vector2>(valueType);
                break;
                case PorpertyType.Vector2Int:
                value = CreateByType<UnityEngine.Vector2Int>(valueType);
                break;
                case PorpertyType.Vector3:
                value = CreateByType<UnityEngine.Vector3>(valueType);
                break;
                case PorpertyType.Vector3Int:
                value = CreateByType<UnityEngine.Vector3Int>(valueType);
                break;
                case PorpertyType.Vector4:
                value = CreateByType<UnityEngine.Vector4>(valueType);
                break;
                case PorpertyType.Bounds:
                value = CreateByType<UnityEngine.Bounds>(valueType);
                break;
                case PorpertyType.String:
                value = CreateByType<string>(valueType);
                break;
                default:
                break;
            }
        }
        /// <summary>
        /// Makes an empty object with only debugName set. Its type and valueType start at unDefine
        /// and single, and are filled in by the first SetValue call.
        /// </summary>
        public static PorpertyObject Create(string debugName) {
            PorpertyObject o = new PorpertyObject();
            o.debugName = debugName;
            return o;
        }
        /// <summary>
        /// Stores the value and derives both tags from its runtime type. For example, new
        /// List&lt;int&gt;{1} unwraps to int, so valueType becomes list and type becomes Int. A
        /// Dictionary&lt;string,int&gt; is not unwrapped and is not in the table, so type becomes
        /// unDefine.
        /// </summary>
        public void SetValue(object value) {

            this.value = value;
            // For null, value is cleared but both tags keep their earlier settings.
            if (value is null) {
                return;
            }
            var t = value.GetType();
            // Only arrays, List<> and HashSet<> are unwrapped to their element type. For any other
            // value, valueType keeps whatever it held before.
            if (t.IsArray) {
                t = t.GetElementType();
                valueType = ValueType.array;
            } else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                t = t.GetGenericArguments()[0];
                valueType = ValueType.list;
            } else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>)) {
                t = t.GetGenericArguments()[0];
                valueType = ValueType.hashSet;
            }
            PorpertyType tempType;
            // The final tag is always the table's tag for the element type, whatever the previous
            // tag was.
            if (PorpertyTypeLink.TryGetValue(t, out tempType)) {
                if (type != default && type != tempType) {
                    type = PorpertyType.unDefine;
                }
                type = tempType;
            } else {
                type = PorpertyType.unDefine;
            }
        }
        /// <summary>
        /// Returns the stored object as it is, without checking it against the tags.
        /// </summary>
        public object GetValue() {
            return this.value;
        }

        /// <summary>
        /// Reverse lookup in PorpertyTypeLink: returns the first Type whose tag equals this.type,
        /// or null for unDefine. For Organization, four types share the tag, so the result is
        /// whichever of them the enumeration reaches first.
        /// </summary>
        public System.Type GetType() {
            foreach (var item in PorpertyTypeLink) {
                if (item.Value == this.type) {
                    return item.Key;
                }
            }
            return null;
        }

    }
    /// <summary>
    /// Dictionary of named PorpertyObjects. Writes go through SetPorperty so that each entry gets
    /// its debugName and tags, and WriteToSVD/ReadBySVD convert the whole set to and from a
    /// SerializeValueDict.
    /// </summary>
    public class DynamicPorperty : Dictionary<string, PorpertyObject> {
        /// <summary>
        /// Well-known key names. Nothing in this class reads these constants.
        /// </summary>
        public const string EffectKey = "effect list";
        public const string ItemKey = "item list";
        public const string CharacterKey = "character list";
        public DynamicPorperty() : this(null) {
        }
        /// <summary>
        /// The name passed in is not stored.
        /// </summary>
        public DynamicPorperty(string debugName) {
            
        }
        #region set porperty
        /// <summary>
        /// Creates the entry on first use, named after its key, then re-tags it from the new value.
        /// A null or empty key is ignored.
        /// </summary>
        public void SetPorperty(string key, object value) {
            if (string.IsNullOrEmpty(key)) {
                return;
            }
            PorpertyObject po;
            if (!this.TryGetValue(key, out po)) {
                po = PorpertyObject.Create(key);
                this.Add(key, po);
            }
            // Reuses the existing PorpertyObject, so references to it held elsewhere see the new
            // value.
            po.SetValue(value);
        }

        /// <summary>
        /// Treats a null or empty key as missing, where calling ContainsKey directly would throw on
        /// null.
        /// </summary>
        public bool ContainPorperty(string key) {
            if (string.IsNullOrEmpty(key)) {
                return false;
            }
            return ContainsKey(key);
        }
        #endregion
        #region get porperty
        /// <summary>
        /// Returns the whole entry, including its tags, or null when the key is empty or absent.
        /// </summary>
        public PorpertyObject GetPorperty(string key) {
            PorpertyObject po;
            if (!string.IsNullOrEmpty(key)) {
                if (this.TryGetValue(key, out po)) {
                    return po;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null for an empty or absent key, so a missing entry cannot be told apart from
        /// one that holds null.
        /// </summary>
        public object GetPorpertyValue(string key) {
            PorpertyObject po;
            if (!string.IsNullOrEmpty(key)) {
                if (TryGetValue(key, out po)) {
                    return po.GetValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Succeeds only when the stored value is a T; a stored null also fails. For example, a
        /// stored int 3 read as long fails, because a boxed int is not a long.
        /// </summary>
        public bool TryGetPorpertyValue<T>(string key, out T value) {
            PorpertyObject po;
            if (!string.IsNullOrEmpty(key)) {
                if (TryGetValue(key, out po)) {
                    var t = po.GetValue();
                    if (t is T) {
                        value = (T)t;
                        return true;
                    }
                }
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Sets the value only when the key is absent and never replaces an existing one.
        /// </summary>
        public void TryAdd(string key, object value) {
            if (!ContainsKey(key)) {
                SetPorperty(key, value);
            }
        }

        /// <summary>
        /// Unlike GetPorpertyValue&lt;T&gt;, this casts directly. A stored value of another type
        /// throws InvalidCastException instead of returning the fallback, and the fallback is used
        /// only when the key is absent.
        /// </summary>
        public T TryGet<T>(string key, T fallbback = default) {
            var po = GetPorperty(key);
            if (po != null) {
                return (T)po.value;
            } else {
                return fallbback;
            }
        }

        /// <summary>
        /// Reads the value as an int, adds one and stores it back, returning the new count. A
        /// missing key starts from 0, so the first call stores and returns 1.
        /// </summary>
        public int Increment(string key) {
            var value = TryGet<int>(key, 0);
            value++;
            SetPorperty(key, value);
            return value;
        }
        /// <summary>
        /// Type-checked read: returns defaultValue when the key is empty or absent, or when the
        /// stored value is not a T.
        /// </summary>
        public T GetPorpertyValue<T>(string key, T defaultValue = default(T)) {
            PorpertyObject po;
            if (!string.IsNullOrEmpty(key)) {
                if (TryGetValue(key, out po)) {
                    var value = po.GetValue();
                    if (value is T) {
                        return (T)value;
                    }
                    return defaultValue;
                }
            }
            return defaultValue;
        }
        public void RemovePorperty(string key) {
            this.Remove(key);
        }

        #endregion
        #region serialize
        /// <summary>
        /// Copies every named entry into the dictionary, with the prefix added to each key. Values
        /// tagged with a reference type are replaced by ID lists from SaveReferenceData, and all
        /// other tags are written as the raw value.
        /// </summary>
        public void WriteToSVD(SerializeValueDict serializeValueDict, string prefix = "") {
            if (serializeValueDict is null) {
                return;
            }
            foreach ((string key, PorpertyObject po) in this) {
                if (!string.IsNullOrEmpty(po.debugName)) {
                    string realKey = key;
                    // Starts as the raw value, so if a converter throws, the exception is logged
                    // and the raw object is written in its place.
                    object value = po.value;
                    try {
                        // Each case turns one object into a string ID that ReadReferenceDataList
                        // can resolve again. Organization uses the OrganizationBase ID for all
                        // four organization types.
                        switch (po.type) {
                            case PorpertyObject.PorpertyType.Character:
                            value = SaveReferenceData<Character>(po, (Character character) => { return character.Id.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.CharacterEntity:
                            value = SaveReferenceData<CharacterEntity>(po, (CharacterEntity entity) => { return entity.Id.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.Furniture:
                            value = SaveReferenceData<FurnitureInstance>(po, (FurnitureInstance entity) => { return entity.InstanceId.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.InteractiveSlot:
                            // Slot IDs join three numbers with underscores, in the form
                            // furnitureInstanceId_slotTypeId_index; for example, 12_3_0 is slot 0
                            // of type 3 on furniture 12.
                            value = SaveReferenceData<InteractiveSlot>(po, (InteractiveSlot entity) => { return entity.OwnerFurnitureInstanceId.ToString() + "_" + entity.Type.InteractiveSlotTypeID.ToString() + "_" + entity.index.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.Facility:
                            value = SaveReferenceData<MapFacility>(po, (MapFacility entity) => { return entity.InstanceId.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.Organization:
                            value = SaveReferenceData<OrganizationBase>(po, (OrganizationBase entity) => { return entity.Id.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.GameItem:
                            value = SaveReferenceData<GameItem>(po, (GameItem entity) => { return entity.Id.ToString(); });
                            break;

                            case PorpertyObject.PorpertyType.Course:
                            value = SaveReferenceData<Course>(po, (Course entity) => { return entity.Id.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.Mission:
                            value = SaveReferenceData<MissionGrph>(po, (MissionGrph entity) => { return entity.InstanceId.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.CharacterBehaviour:
                            // An InstanceId of 0 is saved as an empty string. On read, the empty
                            // string fails long.Parse, and that exception is caught and logged
                            // inside the reader.
                            value = SaveReferenceData<CharacterBehaviourGroupV2>(po, (CharacterBehaviourGroupV2 entity) => { return entity.InstanceId == 0 ? "" : entity.InstanceId.ToString(); });
                            break;
                            case PorpertyObject.PorpertyType.EventCircle:
                            value = SaveReferenceData<EventCircleInstanceV2>(po, (EventCircleInstanceV2 entity) => { return (entity != null && entity.InstanceId != 0) ? entity.InstanceId.ToString() : ""; });
                            break;
                            case PorpertyObject.PorpertyType.GameObject:
                            // A GameObject is saved by the name that SceneObjectLibrary has
                            // registered for it. An unregistered object is saved as an empty
                            // string.
                            value = SaveReferenceData<GameObject>(po, (GameObject entity) => { return SceneObjectLibrary.Instance.ObjectNameDict.TryGetValue(entity, out string id) ? id : ""; });
                            break;
                            case PorpertyObject.PorpertyType.DalogueConfig:
                            value = SaveReferenceData<DialogueConfig>(po, (DialogueConfig entity) => { return entity.Id.ToString(); });
                            break;
                            default:
                            break;
                        }
                        if (!string.IsNullOrEmpty(prefix)) {
                            realKey = prefix + key;
                        }
                    }
                    catch (Exception e) {

                        Debug.LogException(e);
                    }
                    // Written for every named entry, including unDefine ones, so the
                    // SerializeValueDict must accept whatever raw object is stored.
                    serializeValueDict.SetObjectValue(realKey, value);
                }

            }
        }
        /// <summary>
        /// Builds a header of three strings, the marker, the type tag and the shape tag, followed
        /// by one ID per element. For example, a list of two Characters with IDs 5 and 7 gives
        /// ReferenceData, Character, list, 5, 7. Null elements are skipped, and a value that does
        /// not match the shape produces a header with no IDs.
        /// </summary>
        private static List<string> SaveReferenceData<T>(PorpertyObject po, Func<T, string> saveFunc) {
            List<string> dataList = new List<string>();
            // ReadBySVD checks for this marker in the first slot to tell reference lists apart
            // from ordinary string lists.
            dataList.Add("ReferenceData");
            dataList.Add(po.type.ToString());
            dataList.Add(po.valueType.ToString());
            switch (po.valueType) {
                case PorpertyObject.ValueType.single:
                {
                    if (po.value is T data) {
                        dataList.Add(saveFunc.Invoke(data));
                    }
                }
                break;
                case PorpertyObject.ValueType.array:
                {
                    if (po.value is T[] datas) {
                        foreach (var item in datas) {
                            if (item != null) {
                                dataList.Add(saveFunc.Invoke(item));
                            }
                        }
                    }

                }
                break;
                case PorpertyObject.ValueType.list:
                {
                    if (po.value is List<T> datas) {
                        foreach (var item in datas) {
                            if (item != null) {
                                dataList.Add(saveFunc.Invoke(item));
                            }
                        }
                    }

                }
                break;
                case PorpertyObject.ValueType.hashSet:
                {
                    if (po.value is HashSet<T> datas) {
                        foreach (var item in datas) {
                            if (item != null) {
                                dataList.Add(saveFunc.Invoke(item));
                            }

                        }
                    }

                }
                break;
                default:
                break;
            }
            return dataList;

        }
        /// <summary>
        /// Reverses SaveReferenceData. It reads the type and shape from the header, strips the
        /// three header strings from the list passed in (changing that list in place), and resolves
        /// each remaining ID through the module that owns that kind of object.
        /// </summary>
        private object ReadReferenceDataList(List<string> dataList) {
            object obj = null;
            // Enum.Parse throws on an unknown tag name. ReadBySVD catches that and skips the key.
            PorpertyObject.PorpertyType type = Enum.Parse<PorpertyObject.PorpertyType>(dataList[1]);
            PorpertyObject.ValueType valueType = Enum.Parse<PorpertyObject.ValueType>(dataList[2]);
            dataList.RemoveAt(0);
            dataList.RemoveAt(0);
            dataList.RemoveAt(0);
            switch (type) {
                case PorpertyObject.PorpertyType.Character:
                // Saved values may be numeric IDs or GUID text. Numeric text is tried first, and
                // GUIDs are folded to a long with ConvertGuid2Int64. Unparseable text leaves the
                // ID at 0.
                obj = ReadReferenceData<Character>(valueType, dataList, (string data) => {
                    long result = 0;
                    if (!long.TryParse(data, out result) && System.Guid.TryParse(data, out Guid guid)) {
                        result = guid.ConvertGuid2Int64();
                    }
                    // A Character is found through its entity and returned as
                    // entity.CharacterInfo.
                    if (Module<CharacterModule>.Instance.TryGetCharacterEntity(result, out CharacterEntity entity)) {
                        return entity.CharacterInfo;
                    }
                    return null;

                }
                );
                break;
                case PorpertyObject.PorpertyType.CharacterEntity:
                obj = ReadReferenceData<CharacterEntity>(valueType, dataList, (string data) => {
                    long result = 0;
                    if (!long.TryParse(data, out result) && System.Guid.TryParse(data, out Guid guid)) {
                        result = guid.ConvertGuid2Int64();
                    }
                    if (!Module<CharacterModule>.Instance.TryGetCharacterEntity(result, out CharacterEntity entity)) {
                        return null;
                    }
                    return entity;

                }
                );
                break;
                case PorpertyObject.PorpertyType.Furniture:
                obj = ReadReferenceData<FurnitureInstance>(valueType, dataList, (string data) => {
                    // long.Parse throws on text that is not a number. The exception leaves this
                    // method, and ReadBySVD logs it and drops the whole key.
                    return Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureByInstanceId(long.Parse(data));
                }
                );
                break;
                case PorpertyObject.PorpertyType.InteractiveSlot:
                obj = ReadReferenceData<InteractiveSlot>(valueType, dataList, (string data) => {
                    // Splits the ID back into furniture ID, slot type and index. The slot is
                    // returned only when the index is in range and the type ID still matches, so a
                    // furniture whose slots have changed gives null.
                    string[] data2 = data.Split("_");
                    FurnitureInstance furniture = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureByInstanceId(long.Parse(data2[0]));
                    int type = -1;
                    int index = -1;
                    int.TryParse(data2[1], out type);
                    int.TryParse(data2[2], out index);
                    if (furniture != null && index >= 0 && furniture.interactiveSlot.Length > index && furniture.interactiveSlot[index].Type.InteractiveSlotTypeID == type) {
                        return furniture.interactiveSlot[index];
                    }
                    return null;
                }
                );
                break;
                case PorpertyObject.PorpertyType.Facility:
                obj = ReadReferenceData<MapFacility>(valueType, dataList, (string data) => {
                    if (long.TryParse(data, out long result)) {
                        return Module<MapModule>.Instance.FacilitySubModule.GetMapFacility(result);
                    }
                    return null;
                }
                );
                break;
                case PorpertyObject.PorpertyType.Organization:
                // GUID text is tried before numeric text here, the reverse of the Character order.
                // An ID that stays 0 means nothing parsed, and null is returned.
                obj = ReadReferenceData<OrganizationBase>(valueType, dataList, (string data) => {
                    long id = 0;
                    if (Guid.TryParse(data, out Guid guid)) {
                        id = guid.ConvertGuid2Int64();
                    } else {
                        if (long.TryParse(data, out long id2)) {
                            id = id2;
                        }
                    }
                    if (id == 0) {
                        return null;
                    } else {
                        if (!Module<OrganizationModule>.Instance.TryGetOrgainzation(id, out OrganizationBase organizationBase)) {
                            return null;
                        }
                        return organizationBase;
                    }
                }
                );
                break;
                case PorpertyObject.PorpertyType.Course:
                obj = ReadReferenceData<Course>(valueType, dataList, (string data) => { return Module<LessonModule>.Instance.GetCourse(long.Parse(data)); });
                break;
                case PorpertyObject.PorpertyType.Mission:
                obj = ReadReferenceData<MissionGrph>(valueType, dataList, (string data) => {
                    try {
                        // The looked-up IMission is cast to MissionGrph. A failed cast or parse is
                        // logged, and null is returned for that element.
                        Module<MissionModule>.Instance.TryGetOpenedMissionById(long.Parse(data), out IMission mission);
                        return (MissionGrph)mission;
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                    return null;
                });
                break;
                case PorpertyObject.PorpertyType.CharacterBehaviour:
                obj = ReadReferenceData<CharacterBehaviourGroupV2>(valueType, dataList, (string data) => {
                    try {
                        CharacterBehaviourGroupV2 behaviour = null;
                        Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourTemplate(long.Parse(data), out behaviour);
                        return behaviour;
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                    return null;
                });
                break;
                case PorpertyObject.PorpertyType.EventCircle:
                obj = ReadReferenceData<EventCircleInstanceV2>(valueType, dataList, (string data) => {
                    try {
                        // Only a parsed, non-zero-length ID reaches the lookup. The empty string
                        // written for InstanceId 0 fails TryParse and gives null.
                        if (long.TryParse(data, out long instanceId) && Module<EventCircleModule>.Instance.TryGetBehaviourByInstanceId(instanceId, out var eventCircle)) {
                            return eventCircle;
                        }
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                    return null;
                });
                break;
                case PorpertyObject.PorpertyType.GameObject:
                obj = ReadReferenceData<GameObject>(valueType, dataList, (string data) => {
                    // Resolves the name saved by WriteToSVD through the same SceneObjectLibrary.
                    return SceneObjectLibrary.Instance.GetGameObject(data);
                });
                break;
                case PorpertyObject.PorpertyType.DalogueConfig:
                obj = ReadReferenceData<DialogueConfig>(valueType, dataList, (string data) => {
                    long dialogueID = 0;
                    // Uses the same numeric-then-GUID parsing as the Character case.
                    if (!long.TryParse(data, out dialogueID) && System.Guid.TryParse(data, out Guid guid)) {
                        dialogueID = guid.ConvertGuid2Int64();
                    }
                    return Module<ProjectSchoolNs.DialogueNs.DialogueModule>.Instance.GetDalogueData(dialogueID);
                }
                );
                break;
                case PorpertyObject.PorpertyType.GameItem:
                obj = ReadReferenceData<GameItem>(valueType, dataList, (string data) => {
                    // The lookup's result is returned whether it succeeded or not, so an unknown
                    // ID yields whatever the out parameter holds.
                    Module<GameItemModule>.Instance.TryGetGameItemById(long.Parse(data), out GameItem configForTest);
                    return configForTest;
                }
                );
                break;
                default:
                break;
            }
            return obj;

        }
        /// <summary>
        /// Rebuilds the container shape from the ID strings. Unlike saving, which skips null
        /// elements, an ID that resolves to null stays in the array or list as null. For HashSet,
        /// duplicates and repeated nulls collapse to one entry.
        /// </summary>
        private object ReadReferenceData<T>(PorpertyObject.ValueType valueType, List<string> dataList, Func<string, T> deserialization) {
            switch (valueType) {
                case PorpertyObject.ValueType.single:
                {
                    // single takes the first ID, or passes null to the resolver when no IDs follow
                    // the header.
                    return deserialization.Invoke(dataList?.Count > 0 ? dataList[0] : null);
                }
                case PorpertyObject.ValueType.array:
                {
                    // The array length equals the number of IDs, so each element lines up with its
                    // saved ID in order.
                    T[] arr = new T[dataList.Count];
                    for (int i = 0; i < arr.Length; i++) {
                        arr[i] = deserialization.Invoke(dataList[i]);
                    }
                    return arr;
                }
                case PorpertyObject.ValueType.list:
                {
                    List<T> list = new List<T>();
                    foreach (var item in dataList) {
                        list.Add(deserialization.Invoke(item));
                    }
                    return list;
                }
                case PorpertyObject.ValueType.hashSet:
                {
                    HashSet<T> list = new HashSet<T>();
                    foreach (var item in dataList) {
                        list.Add(deserialization.Invoke(item));
                    }
                    return list;
                }
                default:
                break;
            }
            return null;
        }
        /// <summary>
        /// Loads entries back from the dictionary. With a prefix, only names starting with it are
        /// read, and the prefix is removed, so npc_mood with prefix npc_ becomes mood. Each entry
        /// is wrapped in its own try, so one bad entry is logged and skipped without stopping the
        /// rest.
        /// </summary>
        public void ReadBySVD(SerializeValueDict serializeValueDict, string prefix = "") {
            if (serializeValueDict is null) {
                return;
            }
            // Uses sv.Name, not the dictionary key, as the stored name.
            foreach ((string key, SerializeValue sv) in serializeValueDict.Dict) {
                if (!string.IsNullOrEmpty(sv.Name)) {
                    try {
                        string realKey = sv.Name;
                        if (!string.IsNullOrEmpty(prefix)) {
                            // The comparison is ordinal, so the prefix must match exactly,
                            // including case.
                            if (!realKey.StartsWith(prefix, StringComparison.Ordinal)) {
                                continue;
                            }
                            realKey = realKey.Substring(prefix.Length);
                        }
                        object data = sv.GetValue();
                        // Only lists whose first string is the marker are resolved. An empty list
                        // throws on datas[0], and the catch below logs it and skips the entry.
                        if (data is List<string> datas && datas[0] == "ReferenceData") {
                            data = ReadReferenceDataList(datas);

                        }
                        // Goes through SetPorperty so the tags are re-derived from the resolved
                        // objects instead of being taken from the saved header.
                        SetPorperty(realKey, data);
                    }
                    catch (Exception c) {
                        Debug.LogException(c);
                    }
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// A small struct that binds one key of a DynamicPorperty, with a fallback, to a typed value
    /// property. Copies of the struct share the same DynamicPorperty, so a write through one copy
    /// is seen by every other.
    /// </summary>
    [Serializable]
    public struct DynamicPorpertyAgent<T> {
        public string Key;
        [UnityEngine.HideInInspector]
        public DynamicPorperty dp;
        [UnityEngine.HideInInspector]
        public T DefualtValue;

        public DynamicPorpertyAgent(DynamicPorperty dp, string key) {
            Key = key;
            this.dp = dp;
            this.DefualtValue = default;
        }
        public DynamicPorpertyAgent(DynamicPorperty dp, string key, T DefualtValue) {
            Key = key;
            this.dp = dp;
            this.DefualtValue = DefualtValue;
        }
        /// <summary>
        /// Reads and writes go through the dictionary each time, and nothing is cached. A stored
        /// value of another type reads as DefualtValue.
        /// </summary>
        public T value {
            get {
                // With no dictionary, the getter returns default(T) rather than DefualtValue.
                if (dp == null) {
                    return default;
                }
                return dp.GetPorpertyValue(Key, DefualtValue);
            }
            set {
                if (dp != null) {
                    // With no dictionary, the setter does nothing.
                    dp.SetPorperty(Key, value);
                }
            }
        }
        /// <summary>
        /// Removes the key from the shared dictionary, so every agent bound to the same key reads
        /// its fallback afterwards.
        /// </summary>
        public void Dispose() {
            dp.RemovePorperty(this.Key);
        }
    }
}
