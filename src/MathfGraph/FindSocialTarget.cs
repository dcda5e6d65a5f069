/*
 * Node types for graphs that drive characters and compute values, most pairing an editor-side node
 * with a runtime behaviour class. Most ExecutableNode types keep their logic in a static
 * GetValueFromOperator that both the node and its behaviour call, each passing itself as the
 * operator, so inputs are read the same way in both places. Character nodes compute inside their
 * behaviour against that behaviour's CharacterEntity. FindSocialTarget picks another character by
 * relationship rank, or by a randomly chosen good or bad relation with a fallback to nearby
 * strangers, and blacklists its picks per behaviour until Reset. The other nodes check game state
 * such as spawn areas, furniture, tags, conditions and comparisons.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviourNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.RelationshipNs;
using UnityEngine;
using XNode;
namespace MathfGraph
{
    /// <summary>
    /// Settings live in the public fields below; the behaviour reads them through Node on each
    /// evaluation, so editing a field changes later searches.
    /// </summary>
    [Node.NodeWidth(200)]
    public class FindSocialTarget : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// Runtime half of the node. OnCreateBehaviour makes a new instance on each call, so every
        /// instance has its own blacklist.
        /// </summary>
        public class FindSocialTargetBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindSocialTarget>, BehaviourNs.IResettableNodeBehaviour
        {
            /// <summary>
            /// Holds characters already returned while allowRepeat is off; IsEligible rejects them,
            /// so repeated evaluations move on to different targets until Reset empties the set.
            /// </summary>
            HashSet<CharacterEntity> blacklist = new HashSet<CharacterEntity>();
            public void Reset()
            {
                blacklist.Clear();
            }

            protected override object OnGetValue(NodePort port)
            {
                // With no character module there is nothing to search, so null is returned and the
                // blacklist stays unchanged.
                if (Module<CharacterModule>.Instance == null)
                    return null;
                CharacterEntity target = null;
                // An exception during the search is logged and treated as no target, so the port
                // yields null instead of breaking the graph evaluation.
                try
                {
                    target = FindTarget();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                if (target == null)
                {
                    return null;
                }
                // Reached only with a non-null target, so a failed search never adds to the
                // blacklist.
                if (!Node.allowRepeat)
                    blacklist.Add(target);
                return target;
            }
            private CharacterEntity FindTarget()
            {
                CharacterEntity target = default;
                switch (Node.howToFind)
                {
                    case HowToFind.relationRank:
                        // Takes the first relationship, in list order, whose rank matches and
                        // whose character is eligible. A matching but ineligible entry resets
                        // target to null so the loop goes on, and if nothing qualifies the result
                        // is null.
                        List<Relationship> relationshipLink = CharacterEntity.CharacterInfo.RelationshipLink;
                        if (!relationshipLink.IsNullOrEmpty())
                        {
                            foreach (var relationship in relationshipLink)
                            {
                                if (relationship.GetRank() == Node.relationRank)
                                {
                                    target = Module<CharacterModule>.Instance.GetCharacterEntity(relationship.target);
                                    if (IsEligible(target))
                                        break;
                                    else
                                        target = null;
                                }
                            }
                        }
                        break;
                    case HowToFind.randomFind:
                        // Chooses between positive and negative relations: with
                        // findGoodRelationChance 0.7, a roll below 0.7 gives sign 1, so relation
                        // must be above zero; otherwise the sign is -1 and relation must be below
                        // zero. A relation of zero never qualifies.
                        int relationSign = UnityEngine.Random.value < Node.findGoodRelationChance ? 1 : -1;
                        // Candidates must have a target character, be eligible and have a relation
                        // of the chosen sign; they are ranked by the absolute value of
                        // GetSortingOrder, so large negative and large positive orders rank alike.
                        target = CollectionUtility.MaxOneWithGC(CharacterEntity.CharacterInfo.RelationshipLink.Where(
                            r =>
                            {
                                CharacterEntity targetCharacter = r.targetCharacter;
                                if (targetCharacter == null)
                                    return false;
                                if (!IsEligible(targetCharacter))
                                    return false;
                                if ((r.relation * relationSign) <= 0)
                                    return false;
                                return true;
                            }),
                              r => Mathf.Abs(r.GetSortingOrder()))?.targetCharacter;
                        // Falls back to strangers only when no relation matched, the node allows
                        // finding new ones, and this character can still make new friends.
                        if (target == null
                        && !Node.disallowFindNew
                        && CharacterEntity.CharacterInfo.CanMakeNewFriend())
                        {

                            // The list comes from a pooled scope tied to this using block, so only
                            // the chosen character is carried out of it.
                            using (var localToCharacters = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
                            {
                                // The search extent uses range on both horizontal axes and 1
                                // vertically, around this character's position.
                                Module<CharacterModule>.Instance.GetNearbyCharacter(
                                    CharacterEntity.Position,
                                    new Vector3(Node.range, 1, Node.range),
                                    localToCharacters.Collection,
                                    -1);
                                // break leaves both the using block and the switch, with target
                                // still null.
                                if (!localToCharacters.HasItem)
                                    break;
                                // Walks backwards so that RemoveAt does not shift entries still to
                                // be checked; candidates must be eligible and able to make new
                                // friends too.
                                for (int i = localToCharacters.Collection.Count - 1; i >= 0; i--)
                                {
                                    var c = localToCharacters.Collection[i];
                                    if (!IsEligible(c)
                                    || !c.CharacterInfo.CanMakeNewFriend()
                                    )
                                    {
                                        localToCharacters.Collection.RemoveAt(i);
                                    }
                                }
                                var job = CharacterEntity.Job;
                                // Classmates come first: if this character is a student with a
                                // class and at least one remaining candidate shares it, all other
                                // candidates are dropped; otherwise every eligible candidate
                                // stays.
                                if (job is Student student
                                && student.OwnerClass
                                && localToCharacters.Collection.Any(ce => (ce.Job as Student)?.OwnerClass == student.OwnerClass)
                                )
                                {
                                    var myclass = student.OwnerClass;
                                    localToCharacters.Collection.RemoveAll(ce => (ce.Job as Student)?.OwnerClass != myclass);
                                }
                                // The class filter runs only when a classmate exists, so an empty
                                // list here comes from the eligibility pass.
                                if (!localToCharacters.HasItem)
                                    break;
                                // Picks one remaining candidate at random.
                                target = localToCharacters.Collection.Random();
                            }

                        }
                        break;
                }
                return target;
            }
            /// <summary>
            /// Filter shared by every search path, including the relationship queries: rejects
            /// null, self, the same sex when otherGenderOnly is set, blacklisted characters and a
            /// different job type.
            /// </summary>
            private bool IsEligible(CharacterEntity character)
            {
                if (character == null || character == CharacterEntity)
                    return false;
                if (Node.otherGenderOnly && character.CharacterInfo.Sex == CharacterEntity.CharacterInfo.Sex)
                    return false;
                if (blacklist.Contains(character))
                    return false;
                if (character.CharacterInfo.Job.JobType != CharacterEntity.CharacterInfo.Job.JobType)
                {
                    return false;
                }
                // Without usePriority the checks above are enough.
                if (!Node.usePriority)
                    return true;

                // This graph must outrank what the candidate is doing now, and an idle candidate
                // counts as 0: priority 5 beats a candidate running priority 3, but not one
                // running 5.
                if (CharacterBehaviourGraphBehaviour.Priority <= (character.currentBehaviour?.Priority ?? 0))
                    return false;
                // A candidate missing from the EventCircleModule blacklist passes; one that is
                // listed must also be strictly outranked by this graph's priority.
                if (!Module<EventCircleModule>.Instance.blackList.TryGetValue(character, out var record))
                    return true;
                if (CharacterBehaviourGraphBehaviour.Priority <= record.Priority)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// relationRank scans existing relationships for one fixed rank; randomFind picks a
        /// relation sign at random and may fall back to nearby characters.
        /// </summary>
        public enum HowToFind
        {
            relationRank,
            randomFind
        }

        public HowToFind howToFind;
        /// <summary>
        /// Chance in 0..1 that randomFind searches positive relations; at 0.7, about seven searches
        /// in ten look for good relations.
        /// </summary>
        public float findGoodRelationChance = 0.7f;
        public bool usePriority = true;
        public bool disallowFindNew;
        /// <summary>
        /// Horizontal extent used when searching nearby characters in the stranger fallback.
        /// </summary>
        public float range = 30;
        public RelationRank relationRank;
        public bool FindCharacters;

        bool isRandomFind => howToFind == HowToFind.randomFind;
        /// <summary>
        /// When false, each returned target is blacklisted until Reset.
        /// </summary>
        public bool allowRepeat;
        public bool otherGenderOnly;
        /// <summary>
        /// Each call returns a fresh behaviour with an empty blacklist.
        /// </summary>
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindSocialTargetBehaviour();
        }
    }
    /// <summary>
    /// Chooses an open spawn area, stores it in graph memory under saveMemory and outputs that key.
    /// </summary>
    public class GetSpawnPointMemory : ExecutableNode
    {

        public UnityEngine.Vector3 point;
        public string saveMemory;
        /// <summary>
        /// Lets serialized data stored under the name SpawnAreaName load into this field.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("SpawnAreaName")]
        public SpawnArea.SpaenAreaType spawnAreaType;
        /// <summary>
        /// Editor-side evaluation passes this node as its own operator; the runtime behaviour
        /// passes itself, so both share GetValueFromOperator.
        /// </summary>
        protected override System.Object OnGetValue(XNode.NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetSpawnPointBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, GetSpawnPointMemory node)
        {
            // A connected spawnAreaType port overrides the field; with nothing connected, the
            // field value is used.
            var type = nodeOperator.GetInputValue<SpawnArea.SpaenAreaType>("spawnAreaType", node.spawnAreaType);
            List<SpawnArea> list = new List<SpawnArea>();
            // None, or a type with no entry in the map, widens the pool to open areas of every
            // type; otherwise only open areas of the requested type are collected.
            if (type == SpawnArea.SpaenAreaType.None
            || !Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(type))
            {

                foreach (var value in Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRoot.SpawnAreas)
                {
                    foreach (var i in value.Value)
                    {
                        if (i.isOpen)
                        {
                            list.Add(i);
                        }
                    }
                }
            }
            else if (Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(type))
            {
                foreach (var spawArea in Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapRoot.SpawnAreas[type])
                {
                    if (spawArea.isOpen)
                    {
                        list.Add(spawArea);
                    }
                }
            }

            // Stores a random open area in graph memory under the key and returns the key; with no
            // key set, or no open area, nothing is picked and an empty string is returned.
            if (!string.IsNullOrEmpty(node.saveMemory) && list.Count > 0)
            {
                // At least one open area exists here, so the random index is in range.
                nodeOperator.GetMemory()
                       .SetPorperty(node.saveMemory, list[CydaLin.Kit.GetRandomRange(0, list.Count)]);
                return node.saveMemory;
            }
            return "";
        }





        public class GetSpawnPointBehaviour : GenericExecutableNodeBehaviour<GetSpawnPointMemory>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
    public class GetIsGoOut : AbstractCharacterBehaviourNode
    {
        public bool IsGoOut;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetIsGoOutBehaviour();
        }

        public class GetIsGoOutBehaviour : GeneraicCharacterBehaviourNodeBehaviour<GetIsGoOut>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                var entity = CharacterEntity;
                // False when the behaviour has no character; otherwise the character's own IsGoOut
                // flag.
                return entity != null && entity.IsGoOut;
            }
        }
    }
    [System.Serializable]
    [UnityEngine.CreateAssetMenu(fileName = "New Math Graph", menuName = "DataTable/Tools/MathGraph")]
    public abstract class MathGraph : XNode.NodeGraph
    {
        /// <summary>
        /// Extra data carried by each math graph asset, besides its nodes.
        /// </summary>
        public Zennerix.Common.DynamicPorperty porperty;
    }

    public class AccumulateNode : ExecutableNode
    {
        /// <summary>
        /// Each dynamic port lines up with one element of inputs, and that element is its value
        /// when the port is unconnected.
        /// </summary>
        [Input(dynamicPortList = true, connectionType = XNode.Node.ConnectionType.Override)]
        public float[] inputs;
        public float output;

        protected override System.Object OnGetValue(XNode.NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new AccumulateNodeBehaviour();
        }
        /// <summary>
        /// Sums the dynamic inputs in order, and no ports give 0. For example, inputs {1, 2} with
        /// the second port connected to 5 give 6. inputs needs at least as many entries as there
        /// are dynamic ports.
        /// </summary>
        static float GetValueFromOperator(INodeOperator nodeOperator, AccumulateNode accumulateNode)
        {
            int i = 0;
            float result = 0;
            foreach (var item in accumulateNode.DynamicInputs)
            {
                result += nodeOperator.GetInputValue<float>(item.fieldName, accumulateNode.inputs[i]);
                i++;
            }
            return result;
        }

        public class AccumulateNodeBehaviour : GenericExecutableNodeBehaviour<AccumulateNode>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }

    public class CharacterIsLeave : AbstractCharacterBehaviourNode
    {
        public bool inCharacter;
        public bool isLeave;
        public float Range;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CharacterIsLeaveBehaviour();
        }

        public class CharacterIsLeaveBehaviour : GeneraicCharacterBehaviourNodeBehaviour<CharacterIsLeave>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                // The inCharacter port is read with no fallback, and a missing character counts as
                // having left.
                var character = GetInputValue<Zennerix.CharacterSystem.CharacterEntity>("inCharacter");
                if (character == null)
                {
                    return true;
                }
                // Only a distance strictly greater than Range counts as leaving; at exactly Range
                // the character is still here, and with Range 0 any separation counts.
                return UnityEngine.Vector3.Distance(character.Position, CharacterEntity.Position) > Node.Range;
            }
        }
    }
    public class CheckCanSpeechNode : MissionMathNodeBase
    {
        public bool output;
        protected override System.Object OnGetValue(NodePort port)
        {
            return Module<ProjectSchoolNs.MiniGameNs.SpeechGameNs.SpeechModule>.Instance.CheckCanSpeech();
        }
    }
    [XNode.Node.NodeWidth(400)]
    public class CheckConditionNode : MissionMathNodeBase, I_ConditionNode
    {
        bool isConditionSelector => type == ConditionType.ConditionSelector;
        public ConditionType type;
        public Zennerix.CharacterSystem.RecruitCondition recruitCondition;
        public GlobalCondition globalCondition;
        public ConditionSelecter conditionSelector;
        public CharacterBehaviour.Empty input;
        public bool result;
        /// <summary>
        /// Evaluates the chosen kind of condition. A missing recruit or global condition gives
        /// false, and the selector kind passes the input port value to its condition, giving null
        /// instead of false when that condition is absent.
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            switch (type)
            {
                case ConditionType.RecruitCondition:
                    return recruitCondition?.Check() ?? false;
                case ConditionType.GlobalCondition:
                    if (globalCondition != null)
                        return globalCondition.IsPassed();
                    break;
                case ConditionType.ConditionSelector:
                    return conditionSelector.Condition?.IsPassed(GetInputValue<object>("input"));
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Text explaining the condition; the selector kind and missing conditions give null.
        /// </summary>
        string I_ConditionNode.GetReason()
        {
            switch (type)
            {
                case ConditionType.RecruitCondition:
                    if (recruitCondition != null)
                        return recruitCondition.GetTitleText() + " " + recruitCondition.GetDetialText();
                    break;
                case ConditionType.GlobalCondition:
                    if (globalCondition != null)
                        return globalCondition.GetMessage();
                    break;
            }
            return null;
        }
    }
    public class CheckFurniture : ExecutableNode
    {
        public ProjectSchoolNs.WorldNs.Furniture furniture;
        public FurnitureTypeSelectorV2 targetFurniture;
        public bool outValue;
        public bool checkInFacility;
        public bool facility;
        public bool needIsNotFull;
        public string furnitureSlot;
        protected override System.Object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetMemeryBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, CheckFurniture node, NodePort nodePort)
        {
            // An assigned furniture overwrites targetFurniture with its type on the node itself,
            // and the candidates are then narrowed to instances of that exact furniture.
            if (node.furniture)
                node.targetFurniture = node.furniture.FurnitureType;
            using (var furnitureInstances = CollectionPool.GetCollectionScope<List<ProjectSchoolNs.WorldNs.FurnitureInstance>>())
            {
                Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.GetFurnitureTypeList(node.targetFurniture, furnitureInstances.Collection);
                if (node.furniture && furnitureInstances.Collection != null)
                {
                    furnitureInstances.Collection.RemoveAll(fi => fi.furniture != node.furniture);
                }
                // With checkInFacility, only instances owned by the facility's room remain; an
                // unconnected facility skips this filter.
                if (node.checkInFacility)
                {
                    var facility = nodeOperator.GetInputValue<ProjectSchoolNs.WorldNs.MapFacility>("facility");
                    if (facility != null)
                    {
                        furnitureInstances.Collection.RemoveAll(fi => fi.Owner != facility.Room);
                    }
                }
                // With no candidate left, the result is false whatever needIsNotFull says.
                if (furnitureInstances.Collection.Count == 0)
                    return false;
                // needIsNotFull asks for at least one instance whose furnitureSlot still allows
                // interaction; the check is made with no specific character.
                if (node.needIsNotFull)
                {
                    foreach (var f in furnitureInstances.Collection)
                    {
                        if (f.CheckCanInteractive(null, node.furnitureSlot))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            }
        }

        public class GetMemeryBehaviour : GenericExecutableNodeBehaviour<CheckFurniture>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }

    public class CheckHaveIdleTeacher : MissionMathNodeBase
    {
        public bool result;
        protected override System.Object OnGetValue(NodePort port)
        {
            // True as soon as any teacher lacks a MainJobSlot; an empty teacher list gives false.
            foreach (var t in Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.TeacherSubModule.teacherList)
            {
                if (t.Job.MainJobSlot == null)
                    return true;
            }
            return false;
        }
    }
    public class CheckHaveTag : ExecutableNode
    {
        public bool character;
        [ProjectSchoolNs.TagBuffNs.TagSelecter]
        public long tag;

        public bool outValue;

        protected override System.Object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new CheckHaveTagBehaviour();
        }
        static bool GetValueFromOperator(INodeOperator nodeOperator, CheckHaveTag node)
        {
            var c = nodeOperator.GetInputValue<Zennerix.CharacterSystem.CharacterEntity>("character");
            // A missing character gives false; otherwise the tag must be a key in the character's
            // Tags.
            return c != null && c.CharacterInfo.Tags.ContainsKey(node.tag);
        }
        public class CheckHaveTagBehaviour : GenericExecutableNodeBehaviour<CheckHaveTag>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
    public class CheckIsNotNull : ExecutableNode
    {
        public bool inputData;

        public bool isNotNull;

        protected override System.Object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new CheckIsNotNullBehaviour();
        }

        static bool GetValueFromOperator(INodeOperator nodeOperator, CheckIsNotNull node)
        {
            // With nothing connected the input reads as null, so the node returns false.
            return nodeOperator.GetInputValue<System.Object>("inputData") != null;
        }
        public class CheckIsNotNullBehaviour : GenericExecutableNodeBehaviour<CheckIsNotNull>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }

    public class CheckIsSameSex : AbstractCharacterBehaviourNode
    {
        public bool characterA;
        public bool characterB;
        public bool outValue;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CheckIsSameSexBehaviour();
        }

        public class CheckIsSameSexBehaviour : GeneraicCharacterBehaviourNodeBehaviour<CheckIsSameSex>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                // Each side falls back to the behaviour's own character, so with one port
                // connected the comparison is against self, and with none it is self against self,
                // which gives true.
                var characterA = GetInputValue<Zennerix.CharacterSystem.CharacterEntity>("characterA", CharacterEntity);
                var characterB = GetInputValue<Zennerix.CharacterSystem.CharacterEntity>("characterB", CharacterEntity);
                return characterA.CharacterInfo.Sex == characterB.CharacterInfo.Sex;
            }
        }
    }
    [XNode.Node.NodeWidth(500)]
    public class CheckIsUIOpenNode : MissionMathNodeBase
    {
        /// <summary>
        /// Only types derived from MonoBehaviour can be looked up; a null or other type makes the
        /// node return null.
        /// </summary>
        bool isInvalid => !(type?.IsSubclassOf(typeof(MonoBehaviour)) ?? false);

        string typeName => type?.Name;
        public System.Type type;
        public bool result;
        protected override object OnGetValue(NodePort port)
        {
            if (isInvalid)
            {
                return default;
            }
            // Returns the found MonoBehaviour itself or null, not a bool; FindObjectOfType skips
            // inactive objects.
            return UnityEngine.Object.FindObjectOfType(type) as MonoBehaviour;
        }
    }
    public class CheckSchoolBagItem : ExecutableNode
    {
        public Zennerix.GameItemSystem.GameItemSelfUseFuncationType gameItemSelfUseFuncationType;

        public bool outValue;

        protected override System.Object OnGetValue(NodePort port)
        {
            // Counts the items in SchoolgameItem whose template type matches the selected use
            // type; an empty bag gives 0.
            return FrameworkNs.Module<ProjectSchoolNs.SchoolBagModule>.Instance.SchoolgameItem.Where((i) => { return i.template.type == gameItemSelfUseFuncationType; }).Count();
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new Runtime();
        }
        /// <summary>
        /// Delegates to the node's own OnGetValue, so runtime and editor give the same count.
        /// </summary>
        private class Runtime : GenericExecutableNodeBehaviour<CheckSchoolBagItem>
        {
            protected override System.Object OnGetValue(XNode.NodePort nodePort)
            {
                return Node.OnGetValue(nodePort);
            }
        }
    }

    [System.Serializable]
    public class ComparisonNode : ExecutableNode
    {
        public float a;
        public float b;
        public Comparision comparision;
        public bool resault;
        public float True;
        public float False;
        public bool resaultValue;

        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this, port);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new ComparisonNodeBehaviour();
        }

        static object GetValueFromOperator(INodeOperator nodeOperator, ComparisonNode node, NodePort port)
        {
            // Both operands come from ports, with the fields used when a port is unconnected.
            var a = nodeOperator.GetInputValue<float>("a", node.a);
            var b = nodeOperator.GetInputValue<float>("b", node.b);
            bool result = false;
            // A comparison value not handled here leaves result false.
            switch (node.comparision)
            {
                case Comparision.Equal:
                    result = a == b;
                    break;
                case Comparision.NotEqual:
                    result = a != b;
                    break;
                case Comparision.Greater:
                    result = a > b;
                    break;
                case Comparision.GreaterOrEqual:
                    result = a >= b;
                    break;
                case Comparision.Less:
                    result = a < b;
                    break;
                case Comparision.LessOrEqual:
                    result = a <= b;
                    break;
                default:
                    break;
            }
            // The resaultValue port turns the bool into a float: with a=3, b=2 and Greater, it
            // returns the True input, or the True field if that port is unconnected. Any other
            // port gets the bool.
            if (port.fieldName == "resaultValue")
            {
                return result ? nodeOperator.GetInputValue<float>("True", node.True) : nodeOperator.GetInputValue<float>("False", node.False);
            }
            return result;
        }

        public class ComparisonNodeBehaviour : GenericExecutableNodeBehaviour<ComparisonNode>
        {
            protected override object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node, nodePort);
            }
        }
    }
}
