/*
 * Reads one piece of data about a character, or combines it over a list of characters, and hands
 * it out as a graph node value. The node's own OnGetValue and the runtime
 * GetCharacterDataBehaviour both pass into the static GetValueFromNodeOperator. The node supplies
 * the configuration fields, and the operator supplies the input ports and the current character.
 * In single mode the character comes from the inputCharacter port or, failing that, from the
 * operator. In multi mode a list arrives on the same port and numeric results are folded by
 * calculateType. GetCharacterPorperty does the per-character lookup and hands base properties,
 * knowledge and teacher abilities to helpers.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviourNs;
using Cinemachine;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RelationshipNs;
using UnityEngine;
using UnityEngine.Pool;
using XNode;
using EmojiTable = ProjectSchoolNs.EmojiTable;
using EventCircle;

namespace MathfGraph
{
    public class GetCharacterData : ExecutableNode, I_PropertyNode
    {
        /// <summary>
        /// Selects which character value the node reads. Unity stores serialized enum fields by
        /// their integer value, and Score is pinned to 3, so the members after it are numbered from
        /// there. Inserting or reordering members changes what already saved nodes point at.
        /// </summary>
        public enum ValueType
        {
            BaseProperty,
            Knowledge,
            Score = 3,
            ClassRanking,
            icon,
            name,
            natureX,
            natureY,
            CharacterCustomProperty,
            HaveLover,//與恋人は1
            HaveHideLover,//秘密的关系
            NatureV2X,
            NatureV2Y,
            TeacherAbilityType,
            Satisfaction,
            commutingType,
            job,
            Position,
            StudentSourceID,
            jobOrganziation,
            CheckHaveItemCount,
        }

        /// <summary>
        /// How multi-character mode folds per-character numbers into one float. It is ignored in
        /// single mode and for the name, custom-property and item-count types.
        /// </summary>
        public enum CalculateType
        {
            Sum,
            Average,
            Max,
            Min,
        }

        public ValueType dataType;
        /// <summary>
        /// Sub-selectors: only the one matching dataType is read, e.g. basePropertyType for
        /// BaseProperty and secondPropertyType for Knowledge.
        /// </summary>
        public BasePropertyType basePropertyType;
        public CategoryType secondPropertyType;
        public CharacterCustomPropertyType CustomProperty;
        public StaffAbilityType teacherAbilityType;
        /// <summary>
        /// When set, TeacherAbilityType returns the mean of the four abilities instead of
        /// teacherAbilityType, and the label changes to match.
        /// </summary>
        public bool avgTeacherAbility;
        /// <summary>
        /// Template id compared with each bag item's template Id for CheckHaveItemCount.
        /// </summary>
        [ItemSelector]
        public long ItemTemplate;
        public float outValue;
        /// <summary>
        /// The name inputCharacter is the input port read by GetValueFromNodeOperator. It carries a
        /// single CharacterEntity or a List&lt;CharacterEntity&gt;, depending on isMutilCharacter.
        /// </summary>
        public bool inputCharacter;
        public bool isMutilCharacter;
        [SerializeField]
        private CalculateType calculateType;

        /// <summary>
        /// Builds the display label. A few types map to their own localized text, and the rest are
        /// looked up in characterDataTypeDictI18n. The raw enum name is the last fallback when
        /// neither has an entry.
        /// </summary>
        public string GetValueType()
        {
            switch (dataType)
            {
                case ValueType.BaseProperty:
                    return TextTable.BasePropertyDicText(basePropertyType);
                case ValueType.Knowledge:
                    return TextTable.CategoryTypeText(secondPropertyType);
                case ValueType.name:
                    return Framework.I18nMgr.GetText("姓名");
                case ValueType.CharacterCustomProperty:
                    return TextTable.CustomPropertyTypeText(CustomProperty);
                case ValueType.TeacherAbilityType:
                    if (avgTeacherAbility)
                        return Framework.I18nMgr.GetText("平均能力");
                    return TextTable.StaffAbilityTypeDicText(teacherAbilityType);
                case ValueType.Satisfaction:
                    return Framework.I18nMgr.GetText("满意度");
            }

            if (TextTable.GlobalTable.characterDataTypeDictI18n.TryGetValue(dataType, out var result))
            {
                return result.GetText();
            }

            return dataType.ToString();
        }

        string I_PropertyNode.GetTypeText()
        {
            return GetValueType();
        }

        /// <summary>
        /// Returns an emoji only for the three types that carry a sub-selector; every other type
        /// falls back to the text label from GetValueType.
        /// </summary>
        public string GetTypeEmoji()
        {
            switch (dataType)
            {
                case ValueType.BaseProperty:
                    return EmojiTable.globalTable.basePropertyGroup.Get(basePropertyType);
                case ValueType.Knowledge:
                    return EmojiTable.globalTable.KnowledgeGroup.Get(secondPropertyType);
                case ValueType.TeacherAbilityType:
                    return EmojiTable.globalTable.teacherAbilityGroup.Get(teacherAbilityType);
            }

            return GetValueType();
        }

        /// <summary>
        /// Here the node acts as its own operator, so input values and the character lookup resolve
        /// against the node itself; the runtime behaviour below passes itself instead.
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromNodeOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetCharacterDataBehaviour();
        }

        /// <summary>
        /// Returns a boxed result whose type depends on dataType and mode. It returns null when no
        /// character or list is available, or when the type has no multi-character handling.
        /// </summary>
        private static object GetValueFromNodeOperator(INodeOperator nodeOperator, GetCharacterData node)
        {
            // While RandomInvokeNode testing is active, every query short-circuits to 0f without
            // touching characters.
            if (RandomInvokeNode.IsTesting)
            {
                return 0f;
            }

            if (!node.isMutilCharacter)
            {
                // The port value wins; the operator's own character is used only when the input is
                // null.
                CharacterEntity characterEntity =
                    nodeOperator.GetInputValue<CharacterEntity>("inputCharacter", null)
                    ?? CharacterBehaviorUtility.GetCharacterEntity(nodeOperator);
                if (characterEntity != null)
                    return GetCharacterPorperty(node, characterEntity, node.dataType);
            }
            else
            {
                // In multi mode a null list yields null, while an empty list still reaches the
                // type-specific branches below.
                var characterEntity = nodeOperator.GetInputValue<List<CharacterEntity>>("inputCharacter");
                if (characterEntity == null)
                    return null;

                // Custom properties are combined by their factory rather than by calculateType.
                // Values found on the characters go to PropertyAddition, and when no character has
                // the property the factory's default is returned. An unknown property type gives
                // null.
                if (node.dataType == ValueType.CharacterCustomProperty)
                {
                    if (!Module<CharacterPropertyModule>.Instance.TryGetPropertyFactory(node.CustomProperty, out var abstractCharacterPropertyFactory))
                    {
                        return null;
                    }

                    // Pooled list that goes back to the pool when the using scope ends, so it must
                    // not escape this block; only the factory's combined result leaves it.
                    using var tempCollection = CollectionPool.GetCollectionScope<List<ICharacterCustomProperty>>();
                    foreach (CharacterEntity character in characterEntity)
                    {
                        if (character.TryGetCharacterCustomProperty<ICharacterCustomProperty>(node.CustomProperty, out var value))
                        {
                            tempCollection.Collection.Add(value);
                        }
                    }

                    return tempCollection.HasItem ? abstractCharacterPropertyFactory.PropertyAddition(tempCollection.Collection) : abstractCharacterPropertyFactory.DefaultPropertyValue;
                }

                switch (node.dataType)
                {
                    case ValueType.name:
                        // Appends each name followed by a comma, so characters A and B give "A,B,"
                        // and an empty list gives an empty string.
                        string name = "";
                        foreach (CharacterEntity character in characterEntity)
                        {
                            name += GetCharacterPorperty(node, character, node.dataType) + ",";
                        }

                        return name;

                    case ValueType.BaseProperty:
                    case ValueType.Knowledge:
                    case ValueType.Score:
                    case ValueType.ClassRanking:
                    case ValueType.natureX:
                    case ValueType.natureY:
                    case ValueType.CharacterCustomProperty:
                    case ValueType.HaveLover:
                    case ValueType.HaveHideLover:
                    case ValueType.TeacherAbilityType:
                    case ValueType.Satisfaction:
                        // Per-character results are boxed ints or floats, or null, so each one
                        // goes through Convert.ToSingle, which turns null into 0. For example,
                        // Average of Satisfaction for values 80 and 60 gives 0.8 and 0.6, then
                        // 0.7. An empty list returns 0 for every calculateType.
                        float resultValue = 0;
                        if (characterEntity.Count > 0)
                        {
                            // For teacher abilities only characters whose Job is Teacher take
                            // part, so non-teachers, whose value would convert to 0, do not pull
                            // an Average or Min down.
                            var entities = node.dataType == ValueType.TeacherAbilityType ? characterEntity.Where(c => c.Job is Teacher) : characterEntity;
                            // If the list holds characters but no teachers, the maths is skipped and
                            // every calculateType gives 0.
                            if (entities.Any())
                            switch (node.calculateType)
                            {
                                case CalculateType.Sum:
                                    resultValue = entities.Sum(c => System.Convert.ToSingle(GetCharacterPorperty(node, c, node.dataType)));
                                    break;
                                case CalculateType.Average:
                                    resultValue = entities.Average(c => System.Convert.ToSingle(GetCharacterPorperty(node, c, node.dataType)));
                                    break;
                                case CalculateType.Max:
                                    resultValue = entities.Max(c => System.Convert.ToSingle(GetCharacterPorperty(node, c, node.dataType)));
                                    break;
                                case CalculateType.Min:
                                    resultValue = entities.Min(c => System.Convert.ToSingle(GetCharacterPorperty(node, c, node.dataType)));
                                    break;
                            }
                        }
                        
                        return resultValue;
                    
                    // Sums matching bag entries across all characters, e.g. 2 and 1 matches give
                    // 3; calculateType is not used.
                    case ValueType.CheckHaveItemCount:
                        int count = 0;
                        foreach (CharacterEntity character in characterEntity)
                        {
                            count += CheckHaveItemCount(character, node.ItemTemplate);
                        }
                        return count;
                }
            }

            // Reached when single mode has no character, or when the multi-mode dataType has no
            // case above, such as icon, the NatureV2 axes, commutingType, job or Position.
            return null;
        }

        /// <summary>
        /// Looks up one value on one character and returns it boxed. Types are mixed (float, int,
        /// string, icon, position, organization), which is why callers convert before aggregating.
        /// A null character gives 0f.
        /// </summary>
        private static object GetCharacterPorperty(GetCharacterData node, CharacterEntity character, ValueType dataType)
        {
            if (character == null)
            {
                return 0f;
            }

            // Most values come from the Character info. Position, StudentSourceID, jobOrganziation
            // and item counts read the CharacterEntity itself.
            Character _character = character.CharacterInfo;
            object resultValue = null;
            switch (dataType)
            {
                case ValueType.BaseProperty:

                    resultValue = GetBasePropertyValue(node, _character);
                    break;
                case ValueType.Knowledge:

                    resultValue = GetKnowledgeValue(node, _character);
                    break;
                case ValueType.ClassRanking:

                    resultValue = 0;
                    break;
                case ValueType.Score:

                    resultValue = -1;
                    break;
                case ValueType.icon:

                    return _character.Icon;
                case ValueType.name:

                    return _character.CharacterName;
                case ValueType.natureX:

                    return _character.Nature.x;
                case ValueType.natureY:

                    return _character.Nature.y;
                // Fallback order is the character's stored value, then the factory default for
                // that property type, then -1 when no factory exists.
                case ValueType.CharacterCustomProperty:
                    //エラー対応でGetで解決しているが、ここにパターン化作成の処理が来るのは良くない。

                    if (_character.TryGetCharacterCustomProperty<ICharacterCustomProperty>(node.CustomProperty, out var value))
                        return value.Value;

                    if (CharacterCustomPropertyFactory.TryGetPropertyFactory(node.CustomProperty, out var factory))
                    {
                        return factory.DefaultPropertyValue;
                    }

                    return -1;

                // Becomes 1 as soon as any relationship is flagged as lover, and is otherwise 0,
                // including for an empty RelationshipLink. It is returned as an int.
                case ValueType.HaveLover:
                    resultValue = 0;
                    foreach (Relationship relationship in _character.RelationshipLink)
                    {
                        if (relationship.isLover)
                        {
                            resultValue = 1;
                            break;
                        }
                    }
                    break;
                case ValueType.HaveHideLover:
                    resultValue = 0;
                    foreach (Relationship relationship in _character.RelationshipLink)
                    {
                        if (relationship.isHiddenLove)
                        {
                            resultValue = 1;
                            break;
                        }
                    }
                    break;
                case ValueType.NatureV2X:
                    resultValue = _character.NaturePro.x;
                    break;
                case ValueType.NatureV2Y:
                    resultValue = _character.NaturePro.y;
                    break;
                case ValueType.TeacherAbilityType:
                    resultValue = GetTeacherAbilityValue(node, _character);
                    break;
                case ValueType.Satisfaction:
                    // Scaled down by 100, e.g. 75 becomes 0.75.
                    resultValue = _character.Satisfaction / 100f;
                    break;
                // Enum values are returned as their int codes.
                case ValueType.commutingType:
                    resultValue = (int)_character.CommutingType;
                    break;
                case ValueType.job:
                    resultValue = (int)_character.Job.JobType;
                    break;
                case ValueType.Position:
                    resultValue = character.Position;
                    break;
                case ValueType.StudentSourceID:
                    // Null for non-students, since the as-cast fails.
                    resultValue = (character.Job as Student)?.studentSourceID;
                    break;
                case ValueType.jobOrganziation:
                    // Null when the character has no job.
                    resultValue = character.Job?.MainJobSlot.Organization;
                    break;
                case ValueType.CheckHaveItemCount:
                    resultValue = CheckHaveItemCount(character, node.ItemTemplate);
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// Counts bag entries whose template Id equals itemid, one per entry; an empty bag gives 0.
        /// </summary>
        private static int CheckHaveItemCount(CharacterEntity character ,long itemid)
        {
            int itemcount = 0;
            foreach (var itemins in character.BagItem)
            {
                if (itemins.template.Id == itemid)
                {
                    itemcount++;
                }
            }
            return itemcount;
        }

        /// <summary>
        /// Returns the current Value of the chosen base property; a basePropertyType outside the
        /// four cases leaves null.
        /// </summary>
        private static object GetBasePropertyValue(GetCharacterData node, Character character)
        {
            object resultValue = null;
            switch (node.basePropertyType)
            {
                case BasePropertyType.Perceptivity:

                    resultValue = character.baseProperty.perceptivity.Value;
                    break;
                case BasePropertyType.Intelligence:

                    resultValue = character.baseProperty.intelligence.Value;
                    break;
                case BasePropertyType.Memory:

                    resultValue = character.baseProperty.memory.Value;
                    break;
                case BasePropertyType.Corporeity:
                    resultValue = character.baseProperty.corporeity.Value;
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// Knowledge is read only from students; any other job yields 0f.
        /// </summary>
        private static object GetKnowledgeValue(GetCharacterData node, Character character)
        {
            if (!(character.Job is Student student))
            {
                return 0f;
            }

            return student.SecondProperty.GetValueFromType(node.secondPropertyType);
        }

        /// <summary>
        /// Non-teachers give null. With avgTeacherAbility the four raw abilities are averaged, e.g.
        /// 60, 70, 80 and 90 give 75. Otherwise it returns the chosen ability's RawValue, or 0 if
        /// the teacher lacks it.
        /// </summary>
        private static object GetTeacherAbilityValue(GetCharacterData node, Character character)
        {
            if (!(character.Job is Teacher teacher))
            {
                return null;
            }

            if (node.avgTeacherAbility)
            {
                return (teacher.TeachingAbility.RawValue + teacher.ResearchingAbility.RawValue + teacher.CultivatingAbility.RawValue +
                        teacher.ManagingAbility.RawValue) / 4f;
            }
            if (teacher.TryGetAbility(node.teacherAbilityType, out var ability))
            {
                return ability.RawValue;

            }
            return 0;
        }

        /// <summary>
        /// Runtime counterpart that passes itself as operator, so ports and the current character
        /// resolve against the running graph, while Node supplies the configuration.
        /// </summary>
        public class GetCharacterDataBehaviour : GenericExecutableNodeBehaviour<GetCharacterData>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetCharacterData.GetValueFromNodeOperator(this, Node);
            }
        }
    }
}
