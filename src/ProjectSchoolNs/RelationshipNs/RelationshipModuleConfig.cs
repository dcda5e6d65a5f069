/*
 * Holds the relationship tuning asset and the serializable entries it contains. These are rank
 * ranges, tag-pair attraction modifiers, and event configs that add or remove a satisfaction
 * modifier and a buff on a character. RelationshipModule loads this asset in OnLoad and indexes
 * its arrays by rank or type.
 */
using System;
using System.Linq;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;

namespace ProjectSchoolNs.RelationshipNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/RelationshipModuleConfig")]
    public class RelationshipModuleConfig : ScriptableObject, IConfig
    {
        public RelationshipRankConfig[] ranks;
        public AnimationCurve confessChanceCurve;
        public TagPairAttractionModifier[] tagPairAttractionModifiers;
        public SimpleRelationEventConfig[] communicationEventConfigs;
        public SimpleRelationEventConfig[] loseRelationEventConfigs;
        public SimpleRelationEventConfig[] sameClassEventConfigs;
        public RelationCountEventConfig[] relationCountEventConfigs;

        [BuffSelecter]
        public long dateBuff;

        [TechnologyNs.TechnologySelecter]
        public long troubleTechnologyNode;
        [CharacterBehaviourSelecter]
        public long confessBehaviour;
        [CharacterBehaviourSelecter]
        public long loveBreakBehaviour;

        /// <summary>
        /// Picks the first non-love rank whose inclusive range [x, y] holds relation, so a value on
        /// a shared boundary goes to the earlier entry. With no match it falls back to ranks[0].
        /// Example: ranges [-20, 20] and [20, 60] put 20 in the first.
        /// </summary>
        public RelationshipRankConfig GetNormalRank(float relation) => ranks.FirstOrDefault(r => !r.rank.isLoverOrHiddenLove() && r.range.x <= relation && r.range.y >= relation) ?? ranks[0];

        /// <summary>
        /// Largest daily move toward zero for a relation not changed that day.
        /// </summary>
        public float dailyDecayAmount = 5;
        /// <summary>
        /// Multiplies relation changes when either character is Staff.
        /// </summary>
        public float teacherRelationFactor = 1;
        public int defaultMaxFriendCount = 5;
        public float hiddenLoveStartRelation = 30;
        public float hiddenLoveStartAttraction = 20;
        public float confessSuccessFavorWeight = .005f;
        public float confessSuccessAttractionWeight = .005f;
        /// <summary>
        /// Added once per tag that both characters hold.
        /// </summary>
        public float sameTagAttraction = 10;
        public float positiveTagAttraction = 5;
        public float negativeTagAttraction = -5;
        [Tooltip("吸引力低于该值无法成为挚友")]
        public float minBestFriendAttraction = 10;
    }

    [Serializable]
    [I18nText]
    public class RelationshipRankConfig
    {
        public RelationRank rank;
        public I18nText textI18n;
        public Vector2 range;
        public Color color;
        public Sprite icon;
        public RandomEventCircleItem[] socialEventCirclePool;
    }

    [Serializable]
    public class TagPairAttractionModifier
    {
        [TagBuffNs.TagSelecter]
        public long tagA;
        [TagBuffNs.TagSelecter]
        public long tagB;
        /// <summary>
        /// Added to attraction for either ordering of tagA and tagB.
        /// </summary>
        public float value;
    }

    [Serializable]
    public abstract class RelationEventConfig
    {
        [SerializeField]
        private SatisfactionModifyerConfig satisfactionModifier;
        [SerializeField]
        [BuffSelecter]
        public long buff;
        /// <summary>
        /// The buff is added only for a positive id, while Cancel removes both the modifier and the
        /// buff without that check. A null character is ignored by both methods.
        /// </summary>
        public void Apply(Zennerix.CharacterSystem.CharacterEntity character)
        {
            if (character == null)
            {
                return;
            }
            character.AddSatisfactionMdify(satisfactionModifier, 0f);
            if (this.buff > 0)
            {
                character.AddBuff(this.buff, -1f, true);
            }
        }

        public void Cancel(Zennerix.CharacterSystem.CharacterEntity character)
        {
            if (character == null)
            {
                return;
            }
            character.RemoveSatisfactionModifyer(this.satisfactionModifier);
            character.RemoveBuff(this.buff);
        }
    }

    [Serializable]
    public class SimpleRelationEventConfig : RelationEventConfig
    {
        public RelationRank rank;
    }

    [Serializable]
    public class RelationCountEventConfig : RelationEventConfig
    {
        public RelationCountEventEnum type;
        /// <summary>
        /// Threshold: for the friend event, the number of relations above normal; for other types,
        /// the calls counted before TriggerCountEvent fires.
        /// </summary>
        public int count;
    }

    [Serializable]
    public class OtherRelationEventConfig : RelationEventConfig
    {
        public OtherRelationEventEnum type;
    }
}
