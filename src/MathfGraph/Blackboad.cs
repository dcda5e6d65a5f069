/*
 * Supplies value nodes for an XNode-based math graph that look up characters, event-circle actors,
 * organizations and investment blocks, read game flags, and convert or pass along simple numbers.
 * Plain value nodes compute their output in OnGetValue, often from a singleton reached through
 * Module<T>.Instance, and several return default when that module or the data they look for is
 * absent. Each executable node also creates a nested behaviour. The node and its behaviour both
 * forward to one private static GetValueFromOperator that takes an INodeOperator, so the same
 * logic answers whether the graph is read directly or through a running behaviour. Nodes with
 * several outputs choose the result by the requested port's fieldName.
 */
using UnityEngine;
using XNode;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using BehaviourNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.EventCircleNs;
using ActorFinder;
using EventCircle;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using System;
using System.Linq;

namespace MathfGraph
{
    /// <summary>
    /// Yields the first available of two inputs: input1's connected value when it is non-null,
    /// otherwise input2's, which may itself be null.
    /// </summary>
    internal class FallbackValueNode : MissionMathNodeBase
    {
        [Input]
        public float input1;
        [Input]
        public float input2;
        [Output]
        public float output;

        protected override object OnGetValue(NodePort port)
        {
            // Because ?? tests for null, a non-null input1 value such as 0 still wins. input2 is
            // read only when input1's port yields null.
            return GetPort("input1").GetInputValue() ?? GetPort("input2").GetInputValue();
        }
    }
    
    /// <summary>
    /// Filters an incoming character list by job flag and an optional condition. It exposes either
    /// a capped list or the first match.
    /// </summary>
    class FilterCharacterGroup : ExecutableNode
    {
        /// <summary>
        /// Compared with HasFlag, so a character passes when its job type contains every bit set
        /// here. A job value with no bits set lets every character pass.
        /// </summary>
        [SerializeField]
        CharacterJobType job;
        /// <summary>
        /// Used as the fallback when maxCount is read through the operator. A value of 0 or less
        /// makes outCharacterGroup an empty list.
        /// </summary>
        public int maxCount;
        /// <summary>
        /// When its Condition is null, every job-matching character is accepted.
        /// </summary>
        public ConditionSelecter condition;
        [Input]
        public CharacterGroupLink inputCharacterGroup;
        [Output]
        public CharacterGroupLink outCharacterGroup;

        [Output]
        public CharacterLink outCharacter;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new FilterCharacterGroupBehaviour();
        }

        /// <summary>
        /// Returns default when no character list arrives on inputCharacterGroup, and also for any
        /// port other than the two outputs.
        /// </summary>
        private static object GetValueFromOperator(INodeOperator nodeOperator, FilterCharacterGroup node, NodePort nodePort)
        {
            var characters = nodeOperator.GetInputValue<List<CharacterEntity>>(nameof(inputCharacterGroup));
            if (characters is null)
            {
                return default;
            }

            var maxCount = nodeOperator.GetInputValue(nameof(node.maxCount), node.maxCount);

            switch (nodePort.fieldName)
            {
                case nameof(outCharacterGroup):
                    var result = new List<CharacterEntity>();
                    // Example with maxCount 2 and four matching characters: the cap check sees
                    // counts 0 and 1 and adds both, then returns when the third is reached. The
                    // check runs before the condition, so rejected characters don't use up the
                    // cap.
                    foreach (var c in characters.Where(c => c.CharacterInfo.Job.JobType.HasFlag(node.job)))
                    {
                        if (result.Count >= maxCount)
                        {
                            return result;
                        }
                        var cond = node.condition.Condition;
                        
                        if (cond != null)
                        {
                            if (cond.CheckCondition(c).Item1)
                            {
                                result.Add(c);
                            }
                        }
                        else
                        {
                            result.Add(c);
                        }
                    }
                    return result;
                
                case nameof(outCharacter):
                    // Returns the first job match that passes the condition, or the first job
                    // match when there is no condition. If none qualifies, control breaks out to
                    // the final return default.
                    foreach (var c in characters.Where(c => c.CharacterInfo.Job.JobType.HasFlag(node.job)))
                    {
                        var cond = node.condition.Condition;

                        if (cond != null)
                        {
                            if (!cond.CheckCondition(c).Item1)
                            {
                                continue;
                            }

                            return c;
                        }
                        else
                        {
                            return c;
                        }
                    }
                    break;
            }
            
            return default;
        }
        
        
        
        /// <summary>
        /// Runtime counterpart made by OnCreateBehaviour. It acts as the operator itself and passes
        /// its Node to the shared method.
        /// </summary>
        public class FilterCharacterGroupBehaviour : GenericExecutableNodeBehaviour<FilterCharacterGroup>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
    
    /// <summary>
    /// Builds a candidate list from CharacterFinder.GetSuitableGroup, applies RandomSort to it,
    /// then filters by the optional condition. With all set, it returns every passing character and
    /// ignores count. Otherwise, count 1 returns a single CharacterEntity (not a list), count above
    /// 1 returns a list of at most count characters, and count 0 or less returns default.
    /// </summary>
    [Node.NodeWidth(300)]
    public class FindCharacter : ValueGetNodeBase
    {
        public int count = 1;

        public SuitableGroupType suitableGroupType;
        public ConditionSelecter Condition;
        public bool all;
        public bool FirstCharacter;
        [Output]
        public CharacterGroupLink characterGroup;
        
        protected override object OnGetValue(NodePort port)
        {
            // Without a CharacterModule instance, no lookup is attempted.
            if (Module<CharacterModule>.Instance is null)
            {
                return default;
            }

            var suitableCharacters = new List<CharacterEntity>();
            
            foreach (var item in CharacterFinder.GetSuitableGroup(suitableGroupType))
            {
                
                suitableCharacters.Add(item);
            }

            // RandomSort works on this new list, and the order it leaves decides which characters
            // the count-limited branches pick.
            suitableCharacters.RandomSort();

            if (all)
            {
                var characters = new List<CharacterEntity>();
                foreach (var item in suitableCharacters)
                {
                    if (Condition.Condition != null)
                    {
                        var (isValid, _) = Condition.Condition.CheckCondition(item);
                        if (isValid)
                        {
                            characters.Add(item);
                        }
                    }
                    else
                    {
                        characters.Add(item);
                    }
                }
                return characters;
            }
            else
            {
                if (count == 1)
                {
                    // If no candidate passes, the loop ends and control reaches the final return
                    // default.
                    foreach (var item in suitableCharacters)
                    {
                        if (Condition.Condition != null)
                        {
                            var (isValid, _) = Condition.Condition.CheckCondition(item);
                            if (isValid)
                            {
                                return item;
                            }
                        }
                        else
                        {
                            return item;
                        }
                    }
                }
                else if (count > 1)
                {
                    var _SuitableCharacters = new List<CharacterEntity>();
                    foreach (var item in suitableCharacters)
                    {
                        if (Condition.Condition != null)
                        {
                            var (isValid, _) = Condition.Condition.CheckCondition(item);
                            
                            if (isValid)
                            {
                                _SuitableCharacters.Add(item);
                                // Example with count 3: the loop stops once three passing
                                // characters are collected. Fewer candidates simply give a shorter
                                // list, possibly an empty one.
                                if (_SuitableCharacters.Count >= count)
                                {
                                    break;
                                }
                            }
                            continue;
                        }
                        else
                        {
                            _SuitableCharacters.Add(item);
                            if (_SuitableCharacters.Count >= count)
                            {
                                break;
                            }
                        }
                    }
                    return _SuitableCharacters;
                }
            }

            return default;
        }
    }

    /// <summary>
    /// Returns the investment block for the first id in products that is a key in
    /// OtherForcesModule's investmentBlocks, so array order decides ties. Returns default when the
    /// module is absent or no id matches.
    /// </summary>
    [Node.NodeWidth(400)]
    public class FindInvestmentBlock : MissionMathNodeBase
    {
        [OtherForceSelector]
        public long[] products;
        public bool output;
        protected override object OnGetValue(NodePort port)
        {
            if (Module<OtherForcesModule>.Instance is null)
            {
                return default;
            }
            foreach (var item in products)
            {
                if(Module<OtherForcesModule>.Instance.investmentBlocks.TryGetValue(item, out var investmentBlock))
                {
                    return investmentBlock;
                }
            }
            return default;
        }
    }

    /// <summary>
    /// Looks up the runtime organizations created from the selected template id.
    /// </summary>
    [Node.NodeWidth(400)]
    public class FindOrganization : MissionMathNodeBase
    {
        /// <summary>
        /// Hidden string form of the template. OnAfterDeserialize converts it into
        /// OrganizationTempleteId.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        [Obsolete]
        string organizationTemplete;
        [OrganizationSelector]
        public long OrganizationTempleteId;
        public string findOrganization;

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Conversion happens only when no id is stored and the string is non-empty, so an id
            // that is already set is never overwritten.
            if (OrganizationTempleteId == 0 && !string.IsNullOrEmpty(organizationTemplete))
            {
                OrganizationTempleteId = Utilities.ConvertGuid2Int64(organizationTemplete);
            }
        }

        protected override object OnGetValue(NodePort port)
        {
            // The bool result of TryGetOrgainzations isn't checked. The out list is returned
            // whenever it is non-null; otherwise the result is default.
            Module<OrganizationModule>.Instance.TryGetOrgainzations(OrganizationTempleteId, out var organizationRunTimeDatas);
            if (organizationRunTimeDatas is not null)
            {
                return organizationRunTimeDatas;
            }
            return default;
        }
        
    }

    /// <summary>
    /// Same template lookup as FindOrganization, but it yields only the Id of the first
    /// organization. It returns 0 when the lookup fails or the list is empty.
    /// </summary>
    [Node.NodeWidth(400)]
    public class FindOrganizationFromContainer : MissionMathNodeBase
    {
        [Obsolete]
        [SerializeField]
        string organizationTemplete;
        [OrganizationSelector]
        public long OrganizationTempleteId;
        public long FirstOrganizationGuid;

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (OrganizationTempleteId == 0 && !string.IsNullOrEmpty(organizationTemplete))
            {
                OrganizationTempleteId = Utilities.ConvertGuid2Int64(organizationTemplete);
            }
        }
        
        protected override object OnGetValue(NodePort port)
        {
            if (Module<OrganizationModule>.Instance.TryGetOrgainzations(OrganizationTempleteId, out var organizationRunTimeDatas))
            {
                if (organizationRunTimeDatas.Count > 0)
                {
                    return organizationRunTimeDatas[0].Id;
                }
            }
            return 0;
        }
        
    }

    /// <summary>
    /// Constant source: returns the serialized value whichever port is requested.
    /// </summary>
    public class Float : ValueGetNodeBase
    {
        public float value;
        [Output]
        public float outValue;
        
        protected override object OnGetValue(NodePort port)
        {
            return value;
        }
    }

    /// <summary>
    /// Converts one float to int four ways, one per output port.
    /// </summary>
    public class FloatToInt : MissionMathNodeBase
    {
        public float value;

        [Output]
        public int Int;
        [Output]
        public int Floor;
        [Output]
        public int Ceil;
        [Output]
        public int Round;

        protected override object OnGetValue(NodePort port)
        {
            // A value connected to the value port takes precedence over the serialized field.
            var inputValue = GetInputValue<float>(nameof(value), value);
            // Example with -2.5: Int truncates toward zero to -2, Floor gives -3, Ceil gives -2,
            // and Round gives -2 because Unity's RoundToInt rounds halves to the even integer.
            // Unlisted ports fall back to truncation.
            switch (port.fieldName)
            {
                case nameof(Int):
                    return (int)inputValue;
                case nameof(Floor):
                    return Mathf.FloorToInt(inputValue);
                case nameof(Ceil):
                    return Mathf.CeilToInt(inputValue);
                case nameof(Round):
                    return Mathf.RoundToInt(inputValue);
                default:
                    return (int)inputValue;
            }
        }
    }

    /// <summary>
    /// Always reports false. OnGetValue overwrites the field with false before returning it, so any
    /// value set in the inspector is ignored.
    /// </summary>
    public class GameConstIsPreview : ValueGetNodeBase
    {
        [Output]
        public bool IsPreview;

        protected override object OnGetValue(NodePort port)
        {
            IsPreview = false;
            return IsPreview;
        }
    }

    /// <summary>
    /// Reads one named actor from an event circle and returns one of its characters, all of them,
    /// or their count, depending on the port.
    /// </summary>
    public class GetActorV2 : ExecutableNode
    {
        /// <summary>
        /// Key into the event circle's ActorsDic. When no event circle is found, it is read instead
        /// as a property name on the MissionGrph.
        /// </summary>
        public string actorName;
        /// <summary>
        /// Position of the character returned on outCharacter. It is clamped to the valid range.
        /// </summary>
        public int index;
        [Input(connectionType = ConnectionType.Override)]
        public EventCircleInstanceV2 inputEventCircle;
        [Output]
        public CharacterLink outCharacter;
        [Output]
        public CharacterGroupLink outCharacterGroup;
        [Output]
        public float count;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetActorV2Behaviour();
        }
        
        private static object GetValueFromOperator(INodeOperator nodeOperator, GetActorV2 node, NodePort nodePort)
        {
            // The event circle is resolved in order: the connected input first, then the
            // "EventCircle" property of the operator's memory, then the serialized field.
            var eventCircle = nodeOperator.GetInputValue<EventCircleInstanceV2>(nameof(inputEventCircle));
            if (eventCircle == null)
            {
                var memory = nodeOperator.GetMemory();
                eventCircle = memory?.GetPorpertyValue<EventCircleInstanceV2>("EventCircle");
            }

            if (eventCircle == null)
            {
                eventCircle = node.inputEventCircle;
            }
            if (eventCircle != null)
            {
                // A missing ActorsDic or an unknown actorName yields default for every port.
                if (eventCircle.ActorsDic is null || !eventCircle.ActorsDic.TryGetValue(node.actorName, out var actor))
                {
                    return default;
                }

                switch (nodePort.fieldName)
                {
                    case nameof(outCharacter):
                        if (actor.agentCharacterList.Count <= 0)
                        {
                            return null;
                        }

                        // Example with three characters: index 5 clamps to 2 and -1 clamps to 0.
                        // The loop then walks the dictionary's entries to that position in
                        // enumeration order and returns that key.
                        var index = Mathf.Clamp(node.index, 0, actor.agentCharacterList.Count - 1);
                        int i = 0;
                        foreach (var item in actor.agentCharacterList)
                        {
                            if (i == index)
                            {
                                return item.Key;
                            }

                            i++;
                        }

                        break;
                    case nameof(outCharacterGroup):
                        // Returns a list of the dictionary's keys.
                        return actor.agentCharacterList.Keys.ToList();
                    case nameof(count):
                        // Returns how many characters are mapped to this actor.
                        return actor.agentCharacterList.Count;
                }
            }
            else
            {
                // Reached only when no event circle was found. The value comes from the mission
                // graph's properties under actorName. For the count port, an enumerable of
                // characters yields its length and a single character yields 1f; any other port
                // gets the raw value.
                if (nodeOperator.NodeGraph as MissionGrph is { } grph)
                {
                    var value = grph.porperty.GetPorpertyValue(node.actorName);
                    if (nodePort.fieldName == nameof(count))
                    {
                        if (value is IEnumerable<CharacterEntity> characters)
                        {
                            return characters.Count();
                        }
                        if (value is CharacterEntity)
                        {
                            return 1f;
                        }
                        return default;
                    }
                    return value;
                }
            }

            return default;
        }
        
        public class GetActorV2Behaviour : GenericExecutableNodeBehaviour<GetActorV2>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
    
    /// <summary>
    /// Gathers the characters of every actor in the resolved event circle into one list.
    /// </summary>
    public class GetAllActors : ExecutableNode
    {
        [Input(connectionType = ConnectionType.Override)]
        public EventCircleInstanceV2 inputEventCircle;
        [Output]
        public CharacterGroupLink outCharacterGroup;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetAllActorsBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, GetAllActors node)
        {
            // Resolves the event circle like GetActorV2, but without falling back to the
            // serialized field. With no connection and no memory entry, the result is default.
            var eventCircle = nodeOperator.GetInputValue<EventCircleInstanceV2>(nameof(inputEventCircle));
            if (eventCircle == null)
            {
                var memory = nodeOperator.GetMemory();
                eventCircle = memory?.GetPorpertyValue<EventCircleInstanceV2>("EventCircle");
            }

            if (eventCircle != null)
            {
                var list = new List<CharacterEntity>();
                foreach (var actor in eventCircle.Actors)
                {
                    // Actors with a null or empty character map are skipped. A character mapped
                    // under several actors appears once per actor.
                    if (!actor.agentCharacterList.IsNullOrEmpty())
                    {
                        list.AddRange(actor.agentCharacterList.Keys);
                    }
                }
                
                return list;
            }

            return default;
        }

        public class GetAllActorsBehaviour : GenericExecutableNodeBehaviour<GetAllActors>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }

    /// <summary>
    /// Only the behaviour computes a value: the running graph's Priority when it is a
    /// CharacterBehaviourInstance, otherwise 0.
    /// </summary>
    public class GetBehaviourPriority : ExecutableNode
    {
        [Output]
        public float outPriority;

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetBehaviourPriorityBehaviour();
        }

        public class GetBehaviourPriorityBehaviour : GenericExecutableNodeBehaviour<GetBehaviourPriority>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                if (GetGraphBehaviour() is CharacterBehaviourInstance characterBehaviour)
                {
                    return characterBehaviour.Priority;
                }
                return 0;
            }
        }
    }

    /// <summary>
    /// Reports EventCircleModule's BullyCanHappen flag.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GetCanBully : ValueGetNodeBase
    {
        [Output]
        public bool CanBully;

        protected override object OnGetValue(NodePort port)
        {
            return Module<EventCircleModule>.Instance.BullyCanHappen;
        }
    }

    /// <summary>
    /// Reports EventCircleModule's WorriedCanHappen flag.
    /// </summary>
    [Node.NodeWidth(300)]
    public class GetCanWorried : ValueGetNodeBase
    {
        [Output]
        public bool CanWorried;

        protected override object OnGetValue(NodePort port)
        {
            return Module<EventCircleModule>.Instance.WorriedCanHappen;
        }
    }

    public class GetCatTalk : ExecutableNode
    {
        public string outValue;

        protected override object OnGetValue(NodePort port)
        {
            // The node alone has no character context, so a value exists only through its
            // behaviour.
            return null;
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new Behaviour();
        }

        public class Behaviour : GenericExecutableNodeBehaviour<GetCatTalk>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                if (GetGraphBehaviour() is CharacterBehaviourInstance behaviourInstance)
                {
                    // Only a character whose Job is a Cat yields text: a random entry from its
                    // special config's randomTalks. A null config or talk list gives null.
                    if (behaviourInstance.CharacterEntity?.Job is Cat cat)
                    {
                        return cat.specialCatConfig?.randomTalks?.GetRandomOne().GetText();
                    }
                }
                return default;
            }
        }
    }
    
    
    /// <summary>
    /// Returns the live CharacterEntity for the asset's character UniqueId. Returns default when no
    /// asset is assigned and null when there is no CharacterModule instance.
    /// </summary>
    public class GetCharacter : MissionMathNodeBase
    {
        public SecificCharacterAsset asset;
        [Output]
        public CharacterLink outCharacter;

        protected override object OnGetValue(NodePort port)
        {
            if (asset == null)
            {
                return default;
            }

            return Module<CharacterModule>.Instance?.GetCharacterEntity(asset.CharacterConfig.UniqueId);
        }
    }
}
