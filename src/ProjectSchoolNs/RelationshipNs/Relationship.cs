/*
 * Models one directed relationship from a current character toward a target character, holding a
 * relation score, a love rank with its own favor score, and a special-relation tag. ModifyRelation
 * is the main entry point. It clamps the score, compares the rank before and after via GetRank,
 * fires module events, sounds and icons, and may start hidden love, a confession or a breakup.
 * SetLoveRank checks the love preconditions and clears other hidden loves once a lover is chosen.
 * Characters, ranks and config come from the RelationshipModule and CharacterModule singletons on
 * every call, so nothing is cached here.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using System;
using System.Linq;
using TriLibCore.Extensions;
using UnityEngine;

namespace ProjectSchoolNs.RelationshipNs
{
    /// <summary>
    /// s玩家设想是关系以玩家为中心呈现辐射状
    /// 注意：与XXX的关系   这里的“与”顺序是 XXX是唯一索引
    /// </summary>
    public class Relationship
    {
        /// <summary>
        /// Bounds relation to the range -100 to 100 and favor to the range 0 to 100.
        /// </summary>
        public const float max = 100f;
        /// <summary>
        /// These two sound event paths are picked in ModifyRelation by whether relation ended
        /// higher than it started.
        /// </summary>
        public const string FriendshipPlusEventRef = "event:/Receiving/FriendshipPlus";
        public const string FriendshipMinusEventRef = "event:/Receiving/FriendshipMinus";

        /// <summary>
        /// GetCorrespondingRelation maps each value to the one the reverse relationship should
        /// hold.
        /// </summary>
        public enum SpecialRelation
        {
            none,
            eldestbrotherSister,
            youngerbrotherSister,
            parent,
            child,
            benefactor,
            familyFeud,
            childhood
        }

        /// <summary>
        /// Raised by ModifyRelation after any nonzero change where both characters are found, and
        /// by SetSpecialRelation; SetLoveRank does not raise it.
        /// </summary>
        public event Action onChanged;

        /// <summary>
        /// loveRank takes priority over the score-based rank in GetRankConfig and GetSortingOrder.
        /// </summary>
        public bool isHiddenLove => loveRank == LoveRank.HiddenLove;
        public bool isLover => loveRank == LoveRank.Lover;
        public bool isLoverOrHiddenLove => isHiddenLove || isLover;

        /// <summary>
        /// 既然左边的人愿意和右边的人发生关系那么就说明左边的人有意愿和右边的发生动作。这种意愿不一定是爱，也可能是友谊或者其他
        /// 所以只有双方都有了friendship级别的关系的时候，就说明右边的人也愿意和左边的人发生关系
        /// </summary>
        /// <param name="current"></param>
        /// <param name="target"></param>
        public Relationship(long id, long current, long target) : this(id)
        {
            // relation starts at 0, while favor, loveRank and specialRelation keep their default
            // values.
            this.current = current;
            this.target = target;
            relation = 0;
        }


        /// <summary>
        /// Sets only Id, so current and target stay 0 until they are assigned.
        /// </summary>
        public Relationship(long id)
        {
            Id = id;
        }

        public long Id;
        [RuntimeCharacterSelecter]
        public long current;
        [RuntimeCharacterSelecter]
        public long target;
        public float relation;
        public float favor;//好感度 只有当relation > 0并且恋人的时候才显示
        public LoveRank loveRank;
        public SpecialRelation specialRelation;
        /// <summary>
        /// Set at the start of ModifyRelation, even when it returns early; nothing in this class
        /// clears it.
        /// </summary>
        public bool changedToday;

        /// <summary>
        /// Recomputed on every read, with the argument order swapped between the two properties.
        /// </summary>
        public float attractionToCurrent => Module<RelationshipModule>.Instance.CalculateAttraction(currentCharacter, targetCharacter);
        public float attractionToTarget => Module<RelationshipModule>.Instance.CalculateAttraction(targetCharacter, currentCharacter);

        /// <summary>
        /// Looks the character up through CharacterModule on every access.
        /// </summary>
        public CharacterEntity currentCharacter { get { Module<CharacterModule>.Instance.TryGetCharacterEntity(current, out CharacterEntity characterEntity); return characterEntity; } }
        public CharacterEntity targetCharacter { get { Module<CharacterModule>.Instance.TryGetCharacterEntity(target, out CharacterEntity characterEntity); return characterEntity; } }

        public void ModifyRelation(float addValue)
        {
            // The flag is set before the early returns, so a zero change or a missing character
            // still marks the day as changed.
            changedToday = true;
            if (!Module<CharacterModule>.Instance.TryGetCharacterEntity(current, out var currentEntity)) { return; }
            if (!Module<CharacterModule>.Instance.TryGetCharacterEntity(target, out var targetEntity)) { return; }

            if (addValue == 0) { return; }

            var config = Module<RelationshipModule>.Instance.config;

            // The rank before the change is kept so later steps can detect a rank crossing.
            var currentRank = GetRank();

            var lastRelation = relation;

            float maxValue;
            // If attraction in either direction is below minBestFriendAttraction, the ceiling sits
            // just below the best-friend range start. For example, if range.x is 60, then 55 + 10
            // clamps to 59.99.
            if (attractionToCurrent < Module<RelationshipModule>.Instance.config.minBestFriendAttraction || attractionToTarget < Module<RelationshipModule>.Instance.config.minBestFriendAttraction)
            { //没有达到最低吸引力要求的都不能到座上宾关系
                maxValue = Module<RelationshipModule>.Instance.rankDict[RelationRank.bestFriend].range.x - 0.01f;
            }
            else
            {
                maxValue = max;
            }

            relation += addValue;
            // The lower bound is always -max, whatever the attraction.
            relation = Mathf.Clamp(relation, -max, maxValue);

            var newRank = GetRank();

            // When the rank is unchanged, whether the change was up or down, the rank's
            // communication event applies to current and lovers get the date buff.
            if ((int)newRank == (int)currentRank)
            { //信赖度不变 只是通用事件
                if(Module<RelationshipModule>.Instance.communicationEventDict.TryGetValue(newRank, out var relationEvent))
                {
                    relationEvent.Apply(currentEntity);
                }

                if (isLover)
                {
                    currentEntity.AddBuff(config.dateBuff, -1, true);
                }
            }

            // Only decreases that cross a rank outside love reach here, so currentRank is
            // score-based. When the old rank's integer value is above 2, the lose-friend counter
            // event fires and updates the character's counter by ref.
            if (addValue < 0 && !isLoverOrHiddenLove && (int)newRank != (int)currentRank)
            { //出现了coutner事件
                if ((int)currentRank > 2)
                {
                    Module<RelationshipModule>.Instance.TriggerCountEvent(currentEntity, RelationCountEventEnum.loseFriend, ref currentEntity.CharacterInfo.loseFriendCounter);
                }
                if (newRank == RelationRank.enemy)
                {
                    // The sound plays at the midpoint between the two characters.
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/MakeEnemy", Vector3.Lerp(currentEntity.Position, targetEntity.Position, .5f));
                }
                else if (newRank == RelationRank.friend)
                {
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/MakeFriends", Vector3.Lerp(currentEntity.Position, targetEntity.Position, .5f));
                }

                //这个配置是一种跨关系判定
                if (Module<RelationshipModule>.Instance.loseRelationEventConfigDict.TryGetValue(currentRank, out var relationEventField))
                {
                    relationEventField.Apply(currentEntity);
                }
            }

            // Any rank crossing, up or down, notifies the module.
            if((int)newRank != (int)currentRank)
            {
                Module<RelationshipModule>.Instance.NotifyRelationRankChanged(this);
            }


            onChanged?.Invoke();


            // The icon shows addValue. The sound compares before and after values, so a change
            // fully absorbed by clamping picks the minus event.
            SceneIconElementGroup.CreateIconValueChange("friendship", addValue, currentEntity, lastRelation < relation ? FriendshipPlusEventRef : FriendshipMinusEventRef, ColorPlatteUtil.GetColorByPhysicalPropertyCount, default, true);


            // Favor uses the raw addValue, not the clamped change. If both share a
            // MainOrganization, it is scaled by favorFactor: 4 with a factor of 1.5 gives 6. When
            // that organization is null, the factor falls back to 1.
            float favorValue = addValue;

            if (currentEntity.Job.MainOrganization == targetEntity.Job.MainOrganization)
            {
                float favorFactor = currentEntity.Job.MainOrganization?.Organization.favorFactor.Value ?? 1;
                favorValue *= favorFactor;
            }

            // Favor only moves while in some form of love, and it is clamped to the range 0 to
            // 100.
            if (isLoverOrHiddenLove)
            { //恋人一定有
                favor += favorValue;
                favor = Mathf.Clamp(favor, 0, max);

                // A negative relation or zero favor ends the love. Hidden love is simply cleared
                // through the module, while a lover starts the loveBreakBehaviour with target
                // linked as "Target".
                if (relation < 0 || favor == 0)
                { //分手
                    if (isHiddenLove)
                    {
                        //这一瞬间relation优先级太高   如果执行了下一句relation会瞬间变为-45   使其出现播放BadEndingDialogue
                        Module<RelationshipModule>.Instance.SetLoveRelation(currentEntity.CharacterInfo, targetEntity.CharacterInfo, LoveRank.None);
                    }
                    else
                    {
                        var param = new CharacterBehaviour.MemoryLink[]
                        {
                            new CharacterBehaviour.MemoryLink(targetEntity, "Target")
                        };
                        currentEntity.AddBehaviourGroupById(config.loveBreakBehaviour, param);
                    }
                }
                else if (isHiddenLove && !currentEntity.CharacterInfo.hasLover && !targetEntity.CharacterInfo.hasLover)
                { //表白概率
                    var probability = Module<RelationshipModule>.Instance.config.confessChanceCurve.Evaluate(favor);
                    if (UnityEngine.Random.Range(0f, 1f) <= probability)
                    {
                        var param = new CharacterBehaviour.MemoryLink[]
                        {
                            new CharacterBehaviour.MemoryLink(targetEntity, "Target")
                        };
                        currentEntity.AddBehaviourGroupById(config.confessBehaviour, param);
                    }
                }
                else if (isLover)
                {
                    // The love icon shows the scaled favor change, offset upward by Vector3.up.
                    SceneIconElementGroup.CreateIconValueChange("love", favorValue, currentEntity, null, ColorPlatteUtil.GetColorByPhysicalPropertyCount, (Vector3.up), true);
                }
            }
            else if (relation >= Module<RelationshipModule>.Instance.config.hiddenLoveStartRelation)
            {
                // Outside love, reaching hiddenLoveStartRelation plus the attraction threshold
                // asks SetLoveRank for hidden love, which can still refuse.
                if (attractionToCurrent >= Module<RelationshipModule>.Instance.config.hiddenLoveStartAttraction)
                {
                    SetLoveRank(LoveRank.HiddenLove);
                }
            }
        }

        public void SetLoveRank(LoveRank rank)
        {
            // The rank before the change is captured so the module is notified only when the love
            // rank actually moves the rank.
            var currrentRank = GetRank();
            // Love ranks need a non-negative relation and a current-to-target orientation check. A
            // refused request returns without changing anything.
            if (rank == LoveRank.Lover || rank == LoveRank.HiddenLove)
            {
                if (relation < 0)
                { //如果消极关系恋人不顶用
                    return;
                }

                var current = currentCharacter?.CharacterInfo;
                var target = targetCharacter?.CharacterInfo;

                //current-target在情侣里不能出轨
                if (!RelationshipModule.CheckSexualOriention(current, target)) { return; }

                // Hidden love is refused if this is already a lover relationship or current
                // already has a lover. Lover also needs the orientation check from target back to
                // current.
                if(rank == LoveRank.HiddenLove)
                {
                    if (isLover) { return; }
                    if (current.hasLover) return;
                }
                else
                {
                    if (!RelationshipModule.CheckSexualOriention(target, current)) { return; }
                }

                // Favor starts at least at 5. At 0 it would meet the breakup condition in
                // ModifyRelation on the next change.
                favor = Mathf.Max(favor, 5);
            }

            // None, or any other rank, is set without checks.
            loveRank = rank;

            // loveRank is already Lover here, so this relationship is skipped while every hidden
            // love in current's RelationshipLink is reset to None.
            if(rank == LoveRank.Lover)
            { //current选择一个lover 就抹除暗恋
                foreach (var relationship in currentCharacter.CharacterInfo.RelationshipLink)
                {
                    if (relationship.isHiddenLove)
                    {
                        relationship.SetLoveRank(LoveRank.None);
                    }
                }
            }

            // GetRank reads loveRank first, so changing the love rank alone can change the rank.
            if (GetRank() != currrentRank)
            {
                Module<RelationshipModule>.Instance.NotifyRelationRankChanged(this);
            }
        }

        public void SetSpecialRelation(SpecialRelation specialRelation)
        {
            // Only this direction is updated; GetCorrespondingRelation gives the value for the
            // reverse direction.
            this.specialRelation = specialRelation;
            onChanged?.Invoke();
        }

        /// <summary>
        /// Builds the label "current &gt; target (Id)". When only one entity is found, that side
        /// uses the entity's string form; in the other cases both ids are printed.
        /// </summary>
        public override string ToString()
        {
            Module<CharacterModule>.Instance.TryGetCharacterEntity(current, out var currentEntity);
            Module<CharacterModule>.Instance.TryGetCharacterEntity(target, out var targetEntity);

            if (currentEntity == null && targetEntity == null)
            {
                return $"{current} > {target} ({Id})";
            }
            else if (currentEntity != null && targetEntity == null)
            {
                return $"{currentEntity} > {target} ({Id})";
            }
            else if (currentEntity == null && targetEntity != null)
            {
                return $"{current} > {targetEntity} ({Id})";
            }
            else
            {
                return $"{current} > {target} ({Id})";
            }
        }

        public string GetSepicialRelationType()
        {
            Module<CharacterModule>.Instance.TryGetCharacterEntity(current, out var currentEntity);
            Module<CharacterModule>.Instance.TryGetCharacterEntity(target, out var targetEntity);

            // Returns null for none, otherwise the text that TextTable builds from both entities.
            if (specialRelation == SpecialRelation.none) { return null; }
            return TextTable.GetSpecialRelationRankText(specialRelation, currentEntity, targetEntity);
        }

        public string GetName()
        {
            string name = "";

            Module<CharacterModule>.Instance.TryGetCharacterEntity(current, out var currentEntity);

            // Returns the target's name, or "***" when the target cannot be found.
            if (Module<CharacterModule>.Instance.TryGetCharacterEntity(target, out var targetEntity))
            {
                name = targetEntity.Name;
            }
            else
            {
                name = "***";
            }

            return name;
        }

        public RelationshipRankConfig GetRankConfig()
        {
            // Lover and hidden love use fixed rankDict entries whatever the relation is; otherwise
            // the rank comes from the score.
            if (isLover)
            {
                return Module<RelationshipModule>.Instance.rankDict[RelationRank.lover];
            }
            else if (isHiddenLove)
            {
                return Module<RelationshipModule>.Instance.rankDict[RelationRank.hiddenLove];
            }
            else
            {
                return Module<RelationshipModule>.Instance.config.GetNormalRank(relation);
            }
        }
        /// <summary>
        /// 用的地方很多不要修改
        /// </summary>
        /// <returns></returns>
        public RelationRank GetRank()
        {
            // Because the rank depends on loveRank as well as relation, comparing GetRank before
            // and after a change detects crossings caused by either.
            return GetRankConfig().rank;
        }

        public float GetSortingOrder()
        {
            // Lovers sort at 10000 and hidden love at 1000 plus relation, which is at most 1100.
            // Everything else sorts by the raw score, from -100 to 100.
            if (isLover) return 10000;
            else if (isHiddenLove) return 1000 + relation;
            return relation;
        }

        public static SpecialRelation GetCorrespondingRelation(SpecialRelation currentRelation)
        {
            // Sibling and parent-child values swap, familyFeud and childhood map to themselves,
            // and benefactor or unknown values give none.
            switch (currentRelation)
            {
                case SpecialRelation.none:
                    return SpecialRelation.none;
                case SpecialRelation.eldestbrotherSister:
                    return SpecialRelation.youngerbrotherSister;
                case SpecialRelation.youngerbrotherSister:
                    return SpecialRelation.eldestbrotherSister;
                case SpecialRelation.parent:
                    return SpecialRelation.child;
                case SpecialRelation.child:
                    return SpecialRelation.parent;
                case SpecialRelation.benefactor:
                    return SpecialRelation.none; //补偿储值系统后 有了不对等关系
                case SpecialRelation.familyFeud:
                    return SpecialRelation.familyFeud;
                case SpecialRelation.childhood:
                    return SpecialRelation.childhood;
                default:
                    return SpecialRelation.none;
            }
        }
    }
}
