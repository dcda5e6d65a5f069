/*
 * Keeps each relationship as a directed record per ordered pair of characters. A record is indexed
 * by its id in RelationDic, by (current, target) in CharacterLinker, and in the current
 * character's RelationshipLink list. ModifyRelation, SetLoveRelation and SetSpecialRelation create
 * or update records in both directions of a pair. Config read in OnLoad drives attraction, decay
 * and event tables. Each update re-evaluates one student's same-class and friend-count events;
 * each game day, unchanged relations decay toward zero and empty or orphaned records are removed.
 * The archive hooks flatten records to plain structs and rebuild them.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.Core.CharacterSystem;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.RelationshipNs
{
    public class RelationshipModule : Module<RelationshipModule>, IArchiveAfterSaveProcessModule, IArchiveAfterLoadProcessModule, IUpdatable
    {
        /// <summary>
        /// Listeners receive the Relationship whose rank changed; the event fires only when a
        /// caller invokes NotifyRelationRankChanged.
        /// </summary>
        public event Action<Relationship> OnRelationRankChanged;
        /// <summary>
        /// Every directed record keyed by its own unique id; the daily pass and saving iterate
        /// this.
        /// </summary>
        public readonly Dictionary<long, Relationship> RelationDic = new Dictionary<long, Relationship>();
        /// <summary>
        /// Directed lookup keyed by (current id, target id). A linked pair normally has two
        /// entries, one per direction, each a separate Relationship.
        /// </summary>
        public readonly Dictionary<(long, long), Relationship> CharacterLinker = new Dictionary<(long, long), Relationship>();
        /// <summary>
        /// Each configured modifier is stored under both (tagA, tagB) and (tagB, tagA), so lookups
        /// ignore order.
        /// </summary>
        public readonly Dictionary<(long tagA, long tagB), TagPairAttractionModifier> tagPairAttractionModifierDict = new Dictionary<(long tagA, long tagB), TagPairAttractionModifier>();
        public readonly Dictionary<RelationRank, SimpleRelationEventConfig> communicationEventDict = new Dictionary<RelationRank, SimpleRelationEventConfig>();
        public readonly Dictionary<RelationRank, SimpleRelationEventConfig> loseRelationEventConfigDict = new Dictionary<RelationRank, SimpleRelationEventConfig>();
        public readonly Dictionary<RelationRank, SimpleRelationEventConfig> sameClassEventDict = new Dictionary<RelationRank, SimpleRelationEventConfig>();
        public readonly Dictionary<RelationCountEventEnum, RelationCountEventConfig> relationCountEventDict = new Dictionary<RelationCountEventEnum, RelationCountEventConfig>();
        public readonly Dictionary<RelationRank, RelationshipRankConfig> rankDict = new Dictionary<RelationRank, RelationshipRankConfig>();
        public RelationshipModuleConfig config { get; private set; }

        /// <summary>
        /// Cached firend entry of relationCountEventDict, whose count is the friend threshold
        /// checked in UpdateCharacter.
        /// </summary>
        private RelationCountEventConfig friendCountEvent;
        /// <summary>
        /// Round-robin index into the student list, wrapped with modulo before each use.
        /// </summary>
        private int updateCounter = 0;

        public void NotifyRelationRankChanged(Relationship relationship)
        {
            OnRelationRankChanged?.Invoke(relationship);
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            config = GetConfig<RelationshipModuleConfig>();

            rankDict.AddRange(config.ranks, (r => r.rank));

            tagPairAttractionModifierDict.AddRange(config.tagPairAttractionModifiers, (tpam) => (tpam.tagA, tpam.tagB));
            // Second registration reverses the key so a pair matches whichever character holds
            // which tag.
            tagPairAttractionModifierDict.AddRange(config.tagPairAttractionModifiers, (tpam) => (tpam.tagB, tpam.tagA));
            communicationEventDict.AddRange(config.communicationEventConfigs, (e) => e.rank);
            loseRelationEventConfigDict.AddRange(config.loseRelationEventConfigs, e => e.rank);
            sameClassEventDict.AddRange(config.sameClassEventConfigs, (e) => e.rank);
            relationCountEventDict.AddRange(config.relationCountEventConfigs, (e) => e.type);
            // The config must contain a firend count event, otherwise the dictionary indexer
            // throws KeyNotFoundException.
            friendCountEvent = relationCountEventDict[RelationCountEventEnum.firend];

            // Daily decay and cleanup run from OnGameDayStart each time a game day begins.
            TimeModule.Instance.OnGameDayStart += OnGameDayStart;
        }

        void IUpdatable.OnUpdate(float dt)
        {
            if (TimeModule.Instance.IsRestOrPause)
            {
                return;
            }

            CharacterGroup students = CharacterModule.Instance.StudentSubModule.studentList;
            // Returning on an empty list also keeps the modulo below from dividing by zero.
            if (students.Count == 0)
            {
                return;
            }

            // Keeps the index valid if the list shrank since the last update; with 4 students and
            // counter 6 it becomes 2. Only one student is updated per call, so each is revisited
            // every Count calls.
            updateCounter %= students.Count;

            var ce = students[updateCounter];

            UpdateCharacter(ce);

            ++updateCounter;
        }

        /// <summary>
        /// Recomputes a student's relationship events from scratch. All same-class events are
        /// cancelled, then re-applied for each relation whose target shares the student's main
        /// organization. The friend-count event is applied or cancelled by how many relations rank
        /// above normal.
        /// </summary>
        private void UpdateCharacter(CharacterEntity character)
        {
            var characterInfo = character.CharacterInfo;

            var mainJob = character.CharacterInfo.Job.MainOrganization;

            foreach (var i in config.sameClassEventConfigs)
            {
                i.Cancel(character);
            }

            int count = 0;

            // Entries whose target character is null are neither counted nor matched.
            foreach (var i in characterInfo.RelationshipLink)
            {
                var tc = i.targetCharacter;
                if (tc != null)
                {
                    // Relies on RelationRank declaration order: any rank declared after normal
                    // counts as a friend here.
                    if (i.GetRank() > RelationRank.normal)
                    {
                        ++count;
                    }

                    if (tc.CharacterInfo.Job.MainOrganization == mainJob)
                    {
                        // Two characters with no main organization pass the equality above, so
                        // this test keeps them from getting same-class events.
                        if (mainJob != null)
                        {
                            if (sameClassEventDict.TryGetValue(i.GetRank(), out var modifier))
                            {
                                modifier.Apply(character);
                            }
                        }
                    }
                }
            }

            // With a configured count of 3, three relations above normal apply the event and two
            // cancel it.
            if (count >= friendCountEvent.count)
            {
                friendCountEvent.Apply(character);
            }
            else
            {
                friendCountEvent.Cancel(character);
            }
        }

        /// <summary>
        /// Daily pass: relations not changed today move toward zero and every changedToday flag is
        /// reset. Then records with a missing character, or non-love records whose relation is
        /// within 0.01 of zero, are removed. Exceptions are logged so they do not escape the
        /// day-start event.
        /// </summary>
        private void OnGameDayStart(int day)
        {
            try
            {
                foreach (var i in RelationDic.Values)
                {
                    if (!i.changedToday)
                    {
                        // The size of the change is capped at the current magnitude. With
                        // dailyDecayAmount 5, relation 12 moves by 5 and relation 3 moves by 3,
                        // and a relation of 0 moves by 0.
                        i.ModifyRelation(-i.relation.Sign() * Mathf.Min(config.dailyDecayAmount, Mathf.Abs(i.relation)));
                    }

                    i.changedToday = false;
                }

                // Iterates a copy because RemoveRelation removes from RelationDic, and changing a
                // Dictionary while enumerating it throws.
                foreach (var i in RelationDic.Values.ToArray())
                {
                    if (i.currentCharacter == null || i.targetCharacter == null || (!i.isLoverOrHiddenLove && Mathf.Abs(i.relation) < 0.01f))
                    {
                        RemoveRelation(i);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        protected override void OnUnload()
        {
            // Drops every directed record and its pair lookup.
            RelationDic.Clear();
            CharacterLinker.Clear();

            base.OnUnload();
        }

        /// <summary>
        /// Creates one directed record only. It registers the record in RelationDic,
        /// CharacterLinker and the current character's RelationshipLink, creating that list if it
        /// is null. Dictionary.Add throws if the pair is already linked, so callers check
        /// CharacterLinker first.
        /// </summary>
        public Relationship AddSingleRelation(Character current, Character target)
        {
            var relation = new Relationship(Utilities.NewUniqueLongId(), current.Id, target.Id);
            this.RelationDic.Add(relation.Id, relation);
            CharacterLinker.Add((current.Id, target.Id), relation);

            current.RelationshipLink ??= new List<Relationship>();
            current.RelationshipLink.Add(relation);

            return relation;
        }

        // 修改一对关系的好感度
        public void ModifyRelation(Character current, Character target, float value, bool useAttraction, bool ignoreMaxFriendCount = true)
        {
            // Scales value, then applies the same result to both directions. It multiplies by
            // teacherRelationFactor if either side is Staff, and by the shared main organization's
            // relationFactor, or 1 when both have none. With useAttraction it also multiplies by
            // the sum of attraction both ways, using 1 when that sum is exactly 0. Example: value
            // 2, factor 0.5 and attractions 3 and 4 give 2×0.5×7 = 7; a negative sum flips the
            // sign.
            if (current is null || target is null)
            {
                return;
            }

            if (current.Job is Staff || target.Job is Staff)
            {
                value *= config.teacherRelationFactor;
            }

            if (current.Job.MainOrganization == target.Job.MainOrganization)
            {
                var factor = current.Job.MainOrganization?.Organization.relationFactor.Value ?? 1f;
                value *= factor;
            }

            if (useAttraction)
            {
                var attr = CalculateAttraction(current, target) + CalculateAttraction(target, current);
                value *=  attr == 0 ? 1 : attr;
            }

            Relationship relation;
            if (!CharacterLinker.ContainsKey((current.Id, target.Id)))
            {
                // && binds tighter than ||. A positive change is blocked by current's friend limit
                // only when ignoreMaxFriendCount is false, but a full target blocks any new pair.
                // With the default true, only the target's limit applies. The reverse record below
                // is created without this check.
                if ((value > 0 && !ignoreMaxFriendCount && !current.CanMakeNewFriend()) || !target.CanMakeNewFriend())
                {
                    return;
                }

                relation = this.AddSingleRelation(current, target);
            }
            else
            {
                relation = CharacterLinker[(current.Id, target.Id)];
            }
            relation.ModifyRelation(value);

            Relationship relationReverse;
            if (!CharacterLinker.ContainsKey((target.Id, current.Id)))
            {
                relationReverse = this.AddSingleRelation(target, current);
            }
            else
            {
                relationReverse = CharacterLinker[(target.Id, current.Id)];
            }
            relationReverse.ModifyRelation(value);
        }

        // 设置两个人的爱情关系
        public void SetLoveRelation(Character current, Character target, LoveRank rank)
        {
            // Lover is refused if either side already has a lover, and None on an unlinked pair
            // returns without creating a record. HiddenLove sets only the forward rank, though the
            // reverse record is still created if missing.
            if (current is null || target is null)
            {
                return;
            }

            if (rank == LoveRank.Lover)
            {
                if (current.hasLover || target.hasLover)
                {
                    return;
                }
            }

            Relationship relation;
            // Read only from an existing forward record, so a newly created pair never shows the
            // break icon.
            bool formerIsLover = false;
            if (!CharacterLinker.ContainsKey((current.Id, target.Id))) // 当前人和目标人没有关系
            {
                if (rank == LoveRank.None)
                {
                    return;
                }

                relation = this.AddSingleRelation(current, target);
            }
            else
            {
                relation = CharacterLinker[(current.Id, target.Id)];
                formerIsLover = relation.isLover;
            }
            relation.SetLoveRank(rank);

            Relationship relationReverse;
            if (!CharacterLinker.ContainsKey((target.Id, current.Id)))
            {
                relationReverse = this.AddSingleRelation(target, current);
            }
            else
            {
                relationReverse = CharacterLinker[(target.Id, current.Id)];
            }
            if (rank != LoveRank.HiddenLove)
            {
                relationReverse.SetLoveRank(rank);
            }

            // Icons appear only when both characters resolve to entities, placed halfway between
            // their positions.
            if (CharacterModule.Instance.TryGetCharacterEntity(current.Id, out var ce) && CharacterModule.Instance.TryGetCharacterEntity(target.Id, out var te))
            {
                if (rank == LoveRank.Lover)
                {
                    SceneIconElementGroup.CreateSingleIcon("establishLove", new Vector3Agent(Vector3.Lerp(ce.Position, te.Position, .5f)), null, new Vector3(0, 1), 1, true);
                }
                else if (formerIsLover == true && rank == LoveRank.None)
                {
                    SceneIconElementGroup.CreateSingleIcon("breakLove", new Vector3Agent(Vector3.Lerp(ce.Position, te.Position, .5f)), null, new Vector3(0, 1), 1, true);
                }
            }
        }

        // 设置两个人的特殊关系
        public void SetSpecialRelation(Character current, Character target, Relationship.SpecialRelation specialRelation)
        {
            // Creates missing records in both directions. The forward record takes
            // specialRelation, and the reverse takes the value GetCorrespondingRelation returns
            // for it.
            Relationship relation;
            if (!CharacterLinker.ContainsKey((current.Id, target.Id))) // 当前人和目标人没有关系
            {
                relation = this.AddSingleRelation(current, target);
            }
            else
            {
                relation = CharacterLinker[(current.Id, target.Id)];
            }
            relation.specialRelation = specialRelation;

            Relationship relationReverse;
            if (!CharacterLinker.ContainsKey((target.Id, current.Id)))
            {
                relationReverse = this.AddSingleRelation(target, current);
            }
            else
            {
                relationReverse = CharacterLinker[(target.Id, current.Id)];
            }
            relationReverse.specialRelation = Relationship.GetCorrespondingRelation(specialRelation);
        }

        /// <summary>
        /// Null entities pass on as null characters, which yields 0.
        /// </summary>
        public float CalculateAttraction(CharacterEntity current, CharacterEntity attractor)
        {
            return CalculateAttraction(current?.CharacterInfo, attractor?.CharacterInfo);
        }

        /// <summary>
        /// Directed score of how attractive attractor is to current. It sums shared tag count ×
        /// sameTagAttraction, each attractor tag's positive or negative bonus, and tag-pair
        /// modifiers for every (current tag, attractor tag) pair. It then adds
        /// ModifyAttractionEffect values on the attractor's tags and buffs, and current's
        /// Attractive extended property × relationshipFator. Example: 2 shared tags at 10, plus one
        /// positive (5) and one negative (-5) attractor tag, give 20 before modifiers.
        /// </summary>
        public float CalculateAttraction(Character current, Character attractor)
        {
            if (current is null || attractor is null)
            {
                return 0;
            }

            var attractiveness = 0f;

            var curTags = current.Tags;
            var attractorTags = attractor.Tags;

            attractiveness += curTags.Keys.Count(k => attractorTags.ContainsKey(k)) * config.sameTagAttraction; // 同tag吸引力加成
            attractiveness += attractorTags.Values.Sum(cti => cti.Tag.tagType switch // 被爱慕者tag类型决定加成
            {
                Tag.TagType.Positive => config.positiveTagAttraction,
                Tag.TagType.Negative => config.negativeTagAttraction,
                _ => 0
            });

            // tag组合修正器
            foreach (var tag in curTags.Keys)
            {
                foreach (var atag in attractorTags.Keys)
                {
                    // A configured pair matches in either order because of the double registration
                    // in OnLoad. If both sides hold both tags, it matches twice, once per
                    // ordering.
                    if (tagPairAttractionModifierDict.TryGetValue((tag, atag), out var tpam))
                    {
                        attractiveness += tpam.value;
                    }
                }
            }

            // 被爱慕者特性修正器
            foreach (var cti in attractorTags.Values)
            {
                foreach (var e in cti.Effects)
                {
                    if (e is ModifyAttractionEffect mae)
                    {
                        attractiveness += mae.value;
                    }
                }
            }

            // 被爱慕者buff带来的修正器
            foreach (var cbi in attractor.Buffs)
            {
                foreach (var e in cbi.Effects)
                {
                    if (e is ModifyAttractionEffect mae)
                    {
                        attractiveness += mae.value;
                    }
                }
            }

            // Reads current's Attractive property and scales it by the character config's
            // relationshipFator.
            attractiveness += current.ExtendedProperty[CharacterNs.PropertyNs.InternalExtendedPropertyType.Attractive] * CharacterModule.Instance.InternalExtendedPropertyConfig.relationshipFator;

            return attractiveness;
        }

        /// <summary>
        /// False when current's SexualOrientation excludes target's Sex: a female target with male
        /// orientation, or a male target with female orientation. Any other combination gives true,
        /// and null arguments give false.
        /// </summary>
        public static bool CheckSexualOriention(Character current, Character target)
        {
            if (current is null || target is null)
            {
                return false;
            }
            if (target.Sex == Sex.female && current.SexualOrientation == Sex.male)
            {
                return false;
            }

            if (target.Sex == Sex.male && current.SexualOrientation == Sex.female)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Increments the caller's counter. On reaching the configured count it applies the event,
        /// resets the counter and sets the Psychology custom property to 0; with count 3, the third
        /// call fires. For confessFail and loseFriend, a researched troubleTechnologyNode returns
        /// before the reset, so the counter keeps growing and nothing fires.
        /// </summary>
        public void TriggerCountEvent(CharacterEntity curCharacter, RelationCountEventEnum type, ref int counter)
        {
            var relationCountEvent = relationCountEventDict[type];
            ++counter;
            if (counter >= relationCountEvent.count)
            {
                if (type == RelationCountEventEnum.confessFail || type == RelationCountEventEnum.loseFriend)
                {
                    if (TechnologyModule.Instance.CheckIsResearched(config.troubleTechnologyNode))
                    {
                        return;
                    }
                }

                counter = 0;
                relationCountEvent.Apply(curCharacter);

                if (curCharacter.CharacterInfo.TryGetCharacterCustomProperty<CharacterCustomProperty_Float>(CharacterCustomPropertyType.Psychology, out var property))
                {
                    property.SetValue(0);
                }
            }
        }

        /// <summary>
        /// Removes the record from both lookups and its owner's list, then removes the reverse
        /// record the same way. The recursion ends because the forward key is already gone when the
        /// reverse call looks up its own reverse.
        /// </summary>
        public void RemoveRelation(Relationship relation)
        {
            if (relation is null)
            {
                return;
            }

            RelationDic.Remove(relation.Id);
            CharacterLinker.Remove((relation.current, relation.target));
            relation.currentCharacter?.CharacterInfo.RelationshipLink.Remove(relation);

            if (CharacterLinker.TryGetValue((relation.target, relation.current), out var reverseRelation))
            {
                RemoveRelation(reverseRelation);
            }
        }

        /// <summary>
        /// Archive payload holding a flat array of directed records.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("Character.RelationshipData")]
        private class RelationshipModuleArchiveData : ArchiveData
        {
            public Relationship_PO[] Relationships = new Relationship_PO[0];
        }

        /// <summary>
        /// Plain save form of one directed Relationship; the Guid id fields are kept so older saves
        /// can still be read.
        /// </summary>
        [Serializable]
        public struct Relationship_PO
        {
            public long Id;
            [Obsolete("use CharacterUniqueId")]
            public SerializedGuid CharacterId;
            [Obsolete("use TargetCharacterUniqueId")]
            public SerializedGuid TargetCharacterId;
            public long CharacterUniqueId;
            public long TargetCharacterUniqueId;
            public float Relation;
            /// <summary>
            /// Holds the record's favor value.
            /// </summary>
            public float Ambiguous;
            public LoveRank loveRank;
            public bool changedToday;
            public Relationship.SpecialRelation SpecialRelation;
        }

        /// <summary>
        /// Writes only records whose two characters both resolve to entities. Legacy Guid fields
        /// are written as default, so loading uses the long ids.
        /// </summary>
        void IArchiveAfterSaveProcessModule.OnAfterSaveArchive(ArchiveContext archiveContext)
        {
            var list = new List<Relationship_PO>(RelationDic.Count);
            foreach (var (_, r) in RelationDic)
            {
                if (CharacterModule.Instance.TryGetCharacterEntity(r.current, out var c) && CharacterModule.Instance.TryGetCharacterEntity(r.target, out var t))
                {
                    var item = new Relationship_PO();
                    item.Id = r.Id;
                    item.CharacterId = default;
                    item.TargetCharacterId = default;
                    item.CharacterUniqueId = r.current;
                    item.TargetCharacterUniqueId = r.target;
                    item.Relation = r.relation;
                    item.Ambiguous = r.favor;
                    item.loveRank = r.loveRank;
                    item.changedToday = r.changedToday;
                    item.SpecialRelation = r.specialRelation;
                    list.Add(item);
                }
            }
            var relationshipModuleArchiveData = archiveContext.GetData<RelationshipModuleArchiveData>();
            relationshipModuleArchiveData.Relationships = list.ToArray();
        }

        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            // A new archive has no saved relationships to rebuild.
            if (archiveContext.IsNewArchive)
            {
                return;
            }

            var relationshipModuleArchiveData = archiveContext.GetData<RelationshipModuleArchiveData>();
            for (var i = 0; i < relationshipModuleArchiveData.Relationships.Length; i++)
            {
                var relationship_PO = relationshipModuleArchiveData.Relationships[i];
                var charactetId0 = relationship_PO.CharacterUniqueId;
                // Older saves may carry only a Guid, so a zero long id with a non-empty Guid is
                // converted with ConvertGuid2Int64.
                if (charactetId0 == 0 && relationship_PO.CharacterId.ToGuid() != Guid.Empty)
                {
                    charactetId0 = Utilities.ConvertGuid2Int64(relationship_PO.CharacterId.ToGuid());
                }
                var charactetId1 = relationship_PO.TargetCharacterUniqueId;
                if (charactetId1 == 0 && relationship_PO.TargetCharacterId.ToGuid() != Guid.Empty)
                {
                    charactetId1 = Utilities.ConvertGuid2Int64(relationship_PO.TargetCharacterId.ToGuid());
                }
                // Records whose characters no longer resolve are dropped. Indexer assignment lets
                // a repeated id or pair overwrite the earlier entry rather than throw.
                if (CharacterModule.Instance.TryGetCharacterEntity(charactetId0, out var c) && CharacterModule.Instance.TryGetCharacterEntity(charactetId1, out var t))
                {
                    var relation = new Relationship(relationship_PO.Id, c.Id, t.Id);
                    relation.relation = relationship_PO.Relation;
                    relation.favor = relationship_PO.Ambiguous;
                    relation.loveRank = relationship_PO.loveRank;
                    relation.changedToday = relationship_PO.changedToday;
                    relation.specialRelation = relationship_PO.SpecialRelation;
                    RelationDic[relation.Id] = relation;
                    CharacterLinker[(relation.current, relation.target)] = relation;
                    c.CharacterInfo.RelationshipLink.Add(relation);
                }
            }
        }
    }
}
